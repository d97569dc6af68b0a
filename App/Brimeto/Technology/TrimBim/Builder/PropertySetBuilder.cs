/*
 * Collects the properties of one set in call order and turns them into a PropertySetHandle.
 * _properties and _values grow together, so entry i of each describes the same property.
 * Value-list types append to the lists reached through the owner's PropertySets, and the position
 * of the new entry becomes the stored value. Build hands the name and property list to the owner
 * for a definition id and pairs that id with the collected values.
 */
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Collects the properties of one property set in order. Measures, strings, doubles and dates
    /// go to the typed value lists and the set keeps their index; booleans, integers and logicals
    /// are kept as the value itself.
    /// </summary>
    public class PropertySetBuilder
    {
        private readonly PropertiesBuilder _owner;
        private readonly string _name;
        /// <summary>
        /// Parallel to _properties: holds either an index into a typed value list or the value
        /// itself, depending on the property's type.
        /// </summary>
        private readonly List<KeyValuePair<string, PropertyType>> _properties = new List<KeyValuePair<string, PropertyType>>();
        private readonly List<uint> _values = new List<uint>();

        internal PropertySetBuilder(PropertiesBuilder owner, string name)
        {
            _owner = owner;
            _name = name;
        }

        /// <summary>
        /// Read from the owner on every call, so stored indexes are positions in the lists the
        /// owner currently exposes, not in lists owned by this builder.
        /// </summary>
        private PropertySets Sets => _owner.PropertySets;

        /// <summary>
        /// Appends the value to its typed list and records where it landed.
        /// </summary>
        private void Add<T>(string name, PropertyType type, IList<T> values, T value)
        {
            values.Add(value);
            // The index is taken after the append: if the list held 3 entries, the value lands at
            // 3 and 3 is stored.
            Add(name, type, (uint)(values.Count - 1));
        }

        private void Add(string name, PropertyType type, uint value)
        {
            _properties.Add(new KeyValuePair<string, PropertyType>(name, type));
            _values.Add(value);
        }

        public void AddLengthMeasure(string name, double value) => Add(name, PropertyType.LengthMeasure, Sets.LengthMeasures, value);

        public void AddAreaMeasure(string name, double value) => Add(name, PropertyType.AreaMeasure, Sets.AreaMeasures, value);

        public void AddVolumeMeasure(string name, double value) => Add(name, PropertyType.VolumeMeasure, Sets.VolumeMeasures, value);

        public void AddMassMeasure(string name, double value) => Add(name, PropertyType.MassMeasure, Sets.MassMeasures, value);

        public void AddAngleMeasure(string name, Angle value) => Add(name, PropertyType.AngleValue, Sets.AngleMeasures, value);

        public void AddStringValue(string name, string value) => Add(name, PropertyType.StringValue, Sets.StringValues, value);

        public void AddDoubleValue(string name, double value) => Add(name, PropertyType.DoubleValue, Sets.DoubleValues, value);

        public void AddDateTimeValue(string name, DateTime value) => Add(name, PropertyType.DateTimeValue, Sets.DateTimeValues, value);

        public void AddIntValue(string name, int value) => Add(name, PropertyType.IntValue, (uint)value);

        /// <summary>
        /// Booleans are stored as 1 for true and 0 for false.
        /// </summary>
        public void AddBooleanValue(string name, bool value) => Add(name, PropertyType.BooleanValue, value ? 1u : 0u);

        /// <summary>
        /// The int is cast to uint and stored directly, not looked up in a list.
        /// </summary>
        public void AddLogicalValue(string name, int value) => Add(name, PropertyType.LogicalType, (uint)value);

        public PropertySetHandle Build()
        {
            // The handle receives this builder's own _values list rather than a copy, so
            // properties added after Build also show up in its Values.
            return new PropertySetHandle(_owner.GetDefinitionId(_name, _properties), _values);
        }
    }
}
