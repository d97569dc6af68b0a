/*
 * Plain data record for one item in a project's tree, with a type string that tells folders from
 * files.
 */
using System;
using System.Collections.Generic;

public class BrimetoFolderFile
{
    public const string FolderType = "FOLDER";
    public string id;
    public string name;
    public string type;
    public string versionId;
    public string parentId;
    public string parentType;
    public string permission;
    public object createdBy;
    public DateTime createdOn;
    public DateTime modifiedOn;
    public object modifiedBy;
    public long size;
    public string projectId;
    public List<object> path;
    public bool hasChildren;
    public List<object> tags;
    public List<string> thumbnailUrl;
    public string hash;
    public long revision;
    public string status;

    /// <summary>
    /// An exact, case-sensitive match against FolderType, so a null or differently cased type
    /// counts as not a folder.
    /// </summary>
    public bool IsFolder() => type == FolderType;

}
