/*
 * A tree of object ids and names deserialized by Json.NET, with each node's children held in
 * objects.
 */
using Newtonsoft.Json;

public class Bim360HierarchyNode
{
    public int objectid { get; }
    public string name { get; }
    public Bim360HierarchyNode[] objects { get; }

    [JsonConstructor]
    public Bim360HierarchyNode(int objectid, string name, Bim360HierarchyNode[] objects)
    {
        this.objectid = objectid;
        this.name = name;
        this.objects = objects;
    }
}
