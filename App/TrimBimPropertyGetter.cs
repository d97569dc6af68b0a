/*
 * Turns the properties of one entity of a TrimBimModel into display categories: an Identity
 * category built from the entity's identifier, then one category per property set in the order the
 * model returns them. The model is found as a component on the behaviour's GameObject. Null is
 * returned when that component is missing or the model reports no properties for the entity.
 */
using System;
using System.Collections.Generic;
using Brimeto.Technology.TrimBim;
using TrimBimAttributeViewer;
using UnityEngine;

public class TrimBimPropertyGetter : PropertyGetter
{
    public TrimBimPropertyGetter(IProjectObject behaviour) : base(behaviour)
    {
    }

    public override List<BimCategory> GetCategorisedProperties(int entityId)
    {
        // Behaviour must be a Component; any other type makes the cast throw instead of returning
        // null.
        if (!((Component)Behaviour).TryGetComponent<TrimBimModel>(out var model))
        {
            return null;
        }

        if (!model.GetProperties(entityId, out var identifier, out var properties))
        {
            return null;
        }

        List<BimCategory> output = new List<BimCategory>();
        AppendIdentifier(output, identifier);
        AppendProperties(output, properties);
        return output;
    }

    private void AppendIdentifier(List<BimCategory> result, BaseIdentifier identifier)
    {
        List<BimProperty> localProperties = new List<BimProperty>();

        // Only the listed identifier types add a row; any other type, null included, leaves the
        // Identity category empty, but the category is still added.
        switch (identifier)
        {
            case DwgHandleIdentifier dwgHandleIdentifier:
                localProperties.Add(new BimProperty("GUID(DWG)", dwgHandleIdentifier.ToString()));
                break;
            // Show both forms of the GUID.
            case GuidIdentifier guidIdentifier:
                // A GUID identifier shows both forms: the IFC string and the standard Guid text.
                localProperties.Add(new BimProperty("GUID (IFC)", guidIdentifier.AsIfcString()));
                localProperties.Add(new BimProperty("GUID (MS)", guidIdentifier.Guid.ToString()));
                break;
            case SpatialHashIdentifier spatialHashId:
                localProperties.Add(new BimProperty("GUID (SH)", spatialHashId.ToString()));
                break;
            case NoIdentifier noIdentifier:
                localProperties.Add(new BimProperty("GUID (None)", noIdentifier.ToString()));
                break;
            case StringIdentifier stringIdentifier:
                localProperties.Add(new BimProperty("GUID (String)", stringIdentifier.ToString()));
                break;
        }

        var category = new BimCategory("Identity", localProperties);
        result.Add(category);
    }

    private void AppendProperties(List<BimCategory> result, IList<IPropertySet> properties)
    {
        foreach (var propertySet in properties)
        {
            var localProperties = new List<BimProperty>();
            foreach (var property in propertySet.Properties)
            {
                // Property names and values are copied as they are, one row per property, in the
                // set's order.
                localProperties.Add(new BimProperty(property.Name, property.Value));
            }

            var category = new BimCategory(propertySet.Name, localProperties);
            result.Add(category);
        }
    }
}
