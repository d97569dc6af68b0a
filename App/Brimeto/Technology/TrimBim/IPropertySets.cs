using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The property sets of a model: names, definitions (a named list of typed properties),
    /// bindings (a definition's values for a group of entities) and the typed value lists.
    /// </summary>
    public interface IPropertySets
    {
        IList<string> PropertySetNames { get; }

        IList<string> PropertyNames { get; }

        IList<PropertySetDefinition> PropertySetDefinitions { get; }

        IList<PropertySetBinding> PropertySetBindings { get; }

        IList<double> LengthMeasures { get; }

        IList<double> AreaMeasures { get; }

        IList<double> VolumeMeasures { get; }

        IList<double> MassMeasures { get; }

        IList<Angle> AngleMeasures { get; }

        IList<string> StringValues { get; }

        IList<double> DoubleValues { get; }

        IList<DateTime> DateTimeValues { get; }
    }
}
