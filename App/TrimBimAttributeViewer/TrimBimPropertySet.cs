/*
 * Turns one property-set entry of a TrimBim model into typed Property objects. The set holds a
 * definition id and a list of raw uint values. Name resolves the definition's name through the
 * model's name table. Properties walks the values alongside the definition's property list and
 * uses each property's type to either look the raw value up in a model table or read it directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Brimeto.Technology.TrimBim;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {_values.Count} Properties")]
  internal class TrimBimPropertySet : IPropertySet
  {
    private readonly IModel _model;
    private uint _definitionId;
    /// <summary>
    /// Raw per-property values, matched by position to the definition's Properties list; most are
    /// indexes into the model's value tables.
    /// </summary>
    private IList<uint> _values;

    public TrimBimPropertySet(IModel model, uint definitionId, IList<uint> values)
    {
      _model = model;
      _definitionId = definitionId;
      _values = values;
    }

    public string Name =>
      _model.Properties.PropertySets.PropertySetNames[(int)_model.Properties.PropertySets.PropertySetDefinitions[(int)_definitionId].NameId];

    public IEnumerable<Property> Properties
    {
      get
      {
        IPropertySets propertySets = _model.Properties.PropertySets;
        PropertySetDefinition definition = propertySets.PropertySetDefinitions[(int)_definitionId];
        // The iterator is lazy, so table lookups and the exception below happen during
        // enumeration, not when Properties is read. The loop count comes from _values, so the
        // definition needs at least that many entries.
        for (int i = 0; i < _values.Count; i++)
        {
          SinglePropertyDefinition propertyDefinition = definition.Properties[i];
          string name = propertySets.PropertyNames[(int)propertyDefinition.PropertyNameId];
          // For table-backed types the raw value is an index: 3 under LengthMeasure yields
          // LengthMeasures[3].
          uint value = _values[i];
          switch (propertyDefinition.Type)
          {
            case PropertyType.LengthMeasure:
              yield return new TrimBimPropertyLengthMeasure(name, propertySets.LengthMeasures[(int)value]);
              break;

            case PropertyType.AreaMeasure:
              yield return new TrimBimPropertyAreaMeasure(name, propertySets.AreaMeasures[(int)value]);
              break;

            case PropertyType.VolumeMeasure:
              yield return new TrimBimPropertyVolumeMeasure(name, propertySets.VolumeMeasures[(int)value]);
              break;

            case PropertyType.MassMeasure:
              yield return new TrimBimPropertyMassMeasure(name, propertySets.MassMeasures[(int)value]);
              break;

            case PropertyType.AngleMeasure:
              yield return new TrimBimPropertyAngleValue(name, propertySets.AngleMeasures[(int)value]);
              break;

            case PropertyType.StringValue:
              yield return new TrimBimPropertyStringValue(name, propertySets.StringValues[(int)value]);
              break;

            case PropertyType.IntValue:
              // Int values are stored inline, so a raw 3 yields 3 itself.
              yield return new TrimBimPropertyIntValue(name, (int)value);
              break;

            case PropertyType.DoubleValue:
              yield return new TrimBimPropertyDoubleValue(name, propertySets.DoubleValues[(int)value]);
              break;

            case PropertyType.DatetimeValue:
              yield return new TrimBimPropertyDateTimeValue(name, propertySets.DateTimeValues[(int)value]);
              break;

            // Text values yield no property, so fewer items can come out than _values.Count.
            case PropertyType.TextValue:
              break;

            case PropertyType.BooleanValue:
              // Any nonzero raw value reads as true.
              yield return new TrimBimPropertyBooleanValue(name, value != 0);
              break;

            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }
    }
  }
}
