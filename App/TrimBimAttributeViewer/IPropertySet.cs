/*
 * Contract for a named group of typed properties.
 */
using System.Collections.Generic;

namespace TrimBimAttributeViewer
{
  public interface IPropertySet
  {
    string Name { get; }
    IEnumerable<Property> Properties { get; }
  }
}
