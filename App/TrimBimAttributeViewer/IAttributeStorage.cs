/*
 * Declares queries over attribute data for entities identified by uint ids. Callers can fetch one
 * entity's property sets, find entity ids using per-kind value predicates, list attribute names,
 * and, for each value kind, read the values of one named attribute with the entity ids attached to
 * each.
 */
using System;
using System.Collections.Generic;

using Tekla.Common.Geometry;

namespace TrimBimAttributeViewer
{
  public interface IAttributeStorage
  {
    /// <summary>
    /// Returns the property sets attached to the entity with the given id.
    /// </summary>
    IList<IPropertySet> GetPropertySets(uint entityId);

    /// <summary>
    /// Each predicate is optional and typed to its value kind, so a caller passes only the ones it
    /// needs, e.g. lengthQualifierFunc: v =&gt; v &gt; 1000.
    /// </summary>
    IList<uint> FindByValue(Func<double, bool> lengthQualifierFunc = null,
                            Func<double, bool> areaQualifierFunc = null,
                            Func<double, bool> volumeQualifierFunc = null,
                            Func<double, bool> massQualifierFunc = null,
                            Func<Angle, bool> angleQualifierFunc = null,
                            Func<string, bool> stringQualifierFunc = null,
                            Func<int, bool> intQualifierFunc = null,
                            Func<double, bool> doubleQualifierFunc = null,
                            Func<DateTime, bool> dateTimeQualifierFunc = null,
                            Func<bool, bool> booleanQualifierFunc = null);

    IList<string> FindAttributeNames();

    IList<string> FindFullyQualifiedAttributeNames();

    /// <summary>
    /// Each tuple pairs one value of the named attribute with a list of entity ids. The sibling
    /// Find methods below return the same shape for their own value type.
    /// </summary>
    IList<Tuple<double, IList<uint>>> FindLengthMeasures(string fullyQualifiedAttributeName);

    IList<Tuple<double, IList<uint>>> FindAreaMeasures(string fullyQualifiedAttributeName);

    IList<Tuple<double, IList<uint>>> FindVolumeMeasures(string fullyQualifiedAttributeName);

    IList<Tuple<double, IList<uint>>> FindMassMeasures(string fullyQualifiedAttributeName);

    IList<Tuple<Angle, IList<uint>>> FindAngles(string fullyQualifiedAttributeName);

    IList<Tuple<string, IList<uint>>> FindStringValues(string fullyQualifiedAttributeName);

    IList<Tuple<int, IList<uint>>> FindIntValues(string fullyQualifiedAttributeName);

    IList<Tuple<double, IList<uint>>> FindDoubleValues(string fullyQualifiedAttributeName);

    IList<Tuple<DateTime, IList<uint>>> FindDateTimeValues(string fullyQualifiedAttributeName);

    IList<Tuple<bool, IList<uint>>> FindBooleanValues(string fullyQualifiedAttributeName);
  }
}
