/*
 * Holds a model's property data as flat lists: the set and property name tables, the set
 * definitions, the bindings of sets to entities, and one list per stored value type. Each list
 * starts empty and its reference never changes, so callers fill it in place.
 */
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The lists behind <see cref="IPropertySets"/>, filled by the reader or by the properties builder.
    /// </summary>
    public class PropertySets : IPropertySets
    {
        public IList<string> PropertySetNames { get; } = new List<string>();

        public IList<string> PropertyNames { get; } = new List<string>();

        public IList<PropertySetDefinition> PropertySetDefinitions { get; } = new List<PropertySetDefinition>();

        public IList<PropertySetBinding> PropertySetBindings { get; } = new List<PropertySetBinding>();

        /// <summary>
        /// For a LengthMeasure property, the bound value is an index into this list; e.g. value 3
        /// reads LengthMeasures[3].
        /// </summary>
        public IList<double> LengthMeasures { get; } = new List<double>();

        public IList<double> AreaMeasures { get; } = new List<double>();

        public IList<double> VolumeMeasures { get; } = new List<double>();

        public IList<double> MassMeasures { get; } = new List<double>();

        /// <summary>
        /// Angles use the geometry library's Angle type, while the other measures are plain
        /// doubles.
        /// </summary>
        public IList<Angle> AngleMeasures { get; } = new List<Angle>();

        public IList<string> StringValues { get; } = new List<string>();

        public IList<double> DoubleValues { get; } = new List<double>();

        public IList<DateTime> DateTimeValues { get; } = new List<DateTime>();
    }
}
