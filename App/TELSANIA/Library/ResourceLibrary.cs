/*
 * Cloud-backed library of resource data that supplies its folder, API, item names, guids and file
 * paths. It never loads or imports models itself.
 */
using TELSANIA.Resources;
using System;
using System.IO;
using System.Threading.Tasks;
using GLTFast;
using UnityEngine;
using GLTFast.Export;

namespace TELSANIA.Library
{
    public class ResourceLibrary : CloudModelLibrary<ResourceData>, IResourceLibrary
    {
        public override string DefaultDirectory => LorsaniaFolders.ResourcesFolder;
        public override FileLibraryAPI FileLibraryAPI => LorsaniaCloud.ResourcesAPI;

        public ResourceLibrary(IMainToken mainToken, IEnvironments environments) : base(mainToken, environments)
        {
        }
        
        public override string ApiName => "Resources";

        public override string GetName(ResourceData item) => item.Name;
        public override string GetGuid(ResourceData item) => item.Guid;

        /// <summary>
        /// Example: Path "res" and ModelFileName "chair.glb" give "res/chair.glb"; thumbnails are
        /// built the same way.
        /// </summary>
        public override string GetModelPath(ResourceData item) => $"{item.Path}/{item.ModelFileName}";
        public override string GetThumbnailPath(ResourceData item) => $"{item.Path}/{item.ThumbnailFileName}";

        public override bool IsModelLoaded(ResourceData item)
        {
            // Always false, since the library never loads models itself.
            return false; // Only loaded into a scene
        }

        public override Task ImportModelAsync(ResourceData item)
        {
            return null; // Only loaded into a scene
        }
    }
}
