/*
 * Model entry that wraps a folder file record. Its size and detail rows come from the record, and
 * the modifier's display name is parsed out of the record's JSON.
 */
using System.IO;
using System.Collections.Generic;
using VALVIDEX.Utility;
using Lorsania;

public class ImportableModelBrimeto : ImportableModel
{
    public readonly BrimetoFolderFile FolderFile;

    public ImportableModelBrimeto(string name, BrimetoFolderFile folderFile) : base(name)
    {
        FolderFile = folderFile;
        SetDisplayableInfo(folderFile);
    }

    public void SetDisplayableInfo(BrimetoFolderFile folderFile)
    {
        ModelSize = folderFile.size;

        var info = new List<DisplayableInfo>()
        {
            new DisplayableInfo("Name", folderFile.name),
            new DisplayableInfo("VersionID", folderFile.versionId),
            new DisplayableInfo("Size", $"{((float)ModelSize / (1024f * 1024f)):F2}MB"),
            new DisplayableInfo("Last Update", folderFile.modifiedOn.ToString("MMM dd, yyyy HH:mm tt")),
            new DisplayableInfo("Updated By", GetNameFromFolderFile(folderFile)),
        };

        DisplayableInfo.SetContents(info);
    }

    private string GetNameFromFolderFile(BrimetoFolderFile folderFile)
    {
        if (folderFile == null || folderFile.modifiedBy == null)
        {
            // A missing record or modifier yields an empty "Updated By" value.
            return "";
        }

        // The modifier value is turned into JSON text and read as a string dictionary. The indexer
        // throws KeyNotFoundException if firstName or lastName is absent.
        var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(folderFile.modifiedBy.ToString());
        return dict["firstName"] + " " + dict["lastName"];
    }

    public override ProjectObjectData CreateProjectObjectData()
    {
        // The extension is replaced with ".trb", so "site.dwg" gives "site.trb". The record id
        // serves as the URN and the bucket key is empty.
        return new ProjectObjectData(Path.GetFileNameWithoutExtension(FolderFile.name) + ".trb")
        {
            ModelUrn = FolderFile.id,
            ModelBucketKey = "",
            ModelObjectName = FolderFile.name,
            HasAssetData = false,
            IsTerrainCutting = false,
            DataSourceName = "Brimeto.Connect"
        };
    }
}
