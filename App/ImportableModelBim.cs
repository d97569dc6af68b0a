/*
 * BIM model entry that records every version of a file, starts at the highest one and rebuilds its
 * size and detail rows whenever a version is chosen. VersionInfo scans the versions once to find
 * the maximum and build a descending list of version numbers. CreateProjectObjectData derives the
 * project object's identifiers from the currently chosen version.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using VALVIDEX.Model.Forge.DataManagement;
using VALVIDEX.Utility;
using Lorsania;

public class ImportableModelBim : ImportableModel
{
    public readonly VersionInfo VersionInfo;

    public int MaxVersionNumber => VersionInfo.MaxVersion.GetVersionNumber();

    public Version CurrentVersion;
    /// <summary>
    /// Position in the descending list. For example, versions 1, 3, 2 give [3, 2, 1], so a current
    /// version 2 gives index 1. List.IndexOf returns −1 if the number is absent.
    /// </summary>
    public int CurrentVersionIndex => VersionInfo.VersionNumbers.IndexOf(CurrentVersion.GetVersionNumber());

    public ImportableModelBim(string name, VersionInfo versionInfo) : base(name)
    {
        VersionInfo = versionInfo;
        SetItemVersionInfo(versionInfo.MaxVersion);
    }

    public void SetItemVersionInfo(Version version)
    {
        CurrentVersion = version;

        ModelSize = CurrentVersion.GetFileSize();

        var info = new List<DisplayableInfo>()
        {
            new DisplayableInfo("Name", CurrentVersion.GetVersionlessName()),
            new DisplayableInfo("Version", CurrentVersion.GetVersion()),
            new DisplayableInfo("Size", $"{((float)ModelSize / (1024f * 1024f)):F2}MB"),
            new DisplayableInfo("Last Update", CurrentVersion.GetLastModifiedDate().ToString("MMM dd, yyyy HH:mm tt")),
            new DisplayableInfo("Updated By", CurrentVersion.GetLastModfiedUser()),
        };

        DisplayableInfo.SetContents(info);
    }

    public override ProjectObjectData CreateProjectObjectData()
    {

        return new ProjectObjectData(Path.GetFileName(CurrentVersion.GetName()))
        {
            // The version id is base64-encoded for the URN. The object name keeps only the text
            // after the last '/', so "a/b/c" becomes "c", and a string with no '/' stays whole.
            ModelUrn = UrlEncoding.Base64Encode(CurrentVersion.GetId()),
            ModelObjectName = CurrentVersion.GetObjectId().Split('/').Last(),
            ModelBucketKey = CurrentVersion.GetBucketKey(),
            HasAssetData = false,
            IsTerrainCutting = false,
            DataSourceName = "Bim360.Project"
        };
    }
}

public class VersionInfo
{
    public readonly Versions Versions;
    public readonly Version MaxVersion;
    public readonly List<int> VersionNumbers;

    public VersionInfo(Versions versions)
    {
        Versions = versions;
        VersionNumbers = new List<int>();

        foreach (var version in versions)
        {
            var number = version.GetVersionNumber();
            VersionNumbers.Add(number);

            // Only a strictly greater number replaces the current maximum, so among equal numbers
            // the first one seen wins. With no versions, MaxVersion stays null.
            if (MaxVersion == null || number > MaxVersion.GetVersionNumber())
            {
                MaxVersion = version;
            }
        }

        // Sort followed by Reverse yields the numbers from highest to lowest.
        VersionNumbers.Sort();
        VersionNumbers.Reverse();
    }
}
