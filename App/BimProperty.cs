/*
 * Data holders for displayed properties: BimProperty is a name/value pair, and BimCategory groups
 * such pairs under a category name, starting with an empty list.
 */
using System.Collections.Generic;

public class BimProperty
{
    public string Name;
    public string Value;

    public BimProperty(string name, string value)
    {
        Name  = name;
        Value = value;
    }
}

public class BimCategory
{
    public string            Name;
    public List<BimProperty> Attributes;

    public BimCategory(string name)
    {
        Name       = name;
        Attributes = new List<BimProperty>();
    }

    public BimCategory(string name, List<BimProperty> attributes)
    {
        Name       = name;
        Attributes = attributes;
    }
}
