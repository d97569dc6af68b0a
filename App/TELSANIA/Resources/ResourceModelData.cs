/*
 * Identifies one model to load: a resource library item, a bucket object, or a prefab. It compares
 * by value, so the loader can use it as a dictionary key and share one ResourceModel among equal
 * requests.
 */
using System;
using System.IO;

namespace TELSANIA.Resources
{
	public class ResourceModelData: IEquatable<ResourceModelData>
	{
		/// <summary>
		/// Display name: the resource's name if there is one, otherwise ModelFileName, otherwise
		/// ModelObjectName.
		/// </summary>
		public string Name
		{
			get
			{
				if( this.ResourceData == null )
				{
					if( string.IsNullOrEmpty( this.ModelFileName ) )
						return this.ModelObjectName;
					
					return this.ModelFileName;
				}

				return this.ResourceData.Name;
			}
		}

		public bool HasAssetData;
		/// <summary>
		/// For example, ModelFileName "abc.glb" gives "abc".
		/// </summary>
		public string ResourceDataGUID => Path.GetFileNameWithoutExtension( this.ModelFileName );
		public string ModelFileName;
		public string ModelBucketKey;
		public string ModelObjectName;
		public bool IsPrefab => !string.IsNullOrEmpty( this.PrefabDefinitionGUID );
		public string PrefabDefinitionGUID;
		public ResourceData ResourceData;

		/// <summary>
		/// Library entries set HasAssetData, which allows ResourceModel to apply the discipline
		/// color.
		/// </summary>
		public ResourceModelData( ResourceData resourceData )
		{
			this.HasAssetData  = true;
			this.ResourceData = resourceData;

		}
		
		/// <summary>
		/// Setting the GUID to the object name makes IsPrefab true.
		/// </summary>
		public ResourceModelData( string modelBucketKey, string modelObjectName )
		{
			this.ModelBucketKey     = modelBucketKey;
			this.ModelObjectName    = modelObjectName;
			this.PrefabDefinitionGUID = modelObjectName;
		}
		
		public ResourceModelData( ProjectObjectData data )
		{
			this.HasAssetData     = data.HasAssetData;
			this.ModelFileName    = data.ModelFileName;
			this.ModelBucketKey  = data.ModelBucketKey;
			this.ModelObjectName = data.ModelObjectName;

			if( data is ProjectObjectDataPrefab prefabData ) 
				this.PrefabDefinitionGUID = prefabData.DefinitionGUID;
		}

		/// <summary>
		/// Equality and hashing use these six fields. Changing one after the instance is stored as
		/// a dictionary key would stop lookups from finding it.
		/// </summary>
		public (bool HasAssetData, string ModelFileName, string ModelBucketKey, string 
			ModelObjectName, string PrefabDefinitionGUID, ResourceData ResourceData) Tuple =>
			(this.HasAssetData, this.ModelFileName, this.ModelBucketKey,
			 this.ModelObjectName, this.PrefabDefinitionGUID, 
			 this.ResourceData);
		
		public override int GetHashCode() => this.Tuple.GetHashCode();
		public override bool Equals(object other) => other is ResourceModelData modelData && this.Equals( modelData );
		public bool Equals(ResourceModelData modelData)
		{
			// The cast to object avoids the overloaded ==, which calls Equals and would recurse.
			return (object)modelData!=null && this.Tuple.Equals( modelData.Tuple );
		} 
		public static bool operator==(ResourceModelData modelData1, ResourceModelData modelData2)
		{
			// Two null references are equal; a null side is never equal to a non-null one.
			return (object)modelData1==null ? (object)modelData2==null : modelData1.Equals( modelData2 );
		}
		public static bool operator!=(ResourceModelData modelData1, ResourceModelData modelData2)
		{
			return !(modelData1 == modelData2);
		}
	}
}
