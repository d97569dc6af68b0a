/*
 * Plain data record describing a project, with its dates, size, item counts and the id of its root
 * item.
 */
using System;

public class BrimetoProject
{
    public string id;
    public string name;
    public string description;
    public string location;
    public DateTime startDate;
    public DateTime endDate;
    public string thumbnail;
    /// <summary>
    /// Kept as untyped objects.
    /// </summary>
    public object address;
    public object crs;
    public long size;
    public string rootId;
    public int filesCount;
    public int foldersCount;
    public DateTime modifiedOn;
    public object modifiedBy;
}
