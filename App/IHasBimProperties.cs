using System.Collections.Generic;

/// <summary>
/// Item in project that has BIM properties.
/// </summary>
public interface IHasBimProperties
{
    /// <summary>
    /// Properties are grouped by category for one entity.
    /// </summary>
    List<BimCategory> GetCategorisedProperties(int entityId);
}
