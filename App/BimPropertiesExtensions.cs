/*
 * Wraps GetCategorisedProperties in a Try pattern, treating a null list as failure.
 */
using System.Collections.Generic;

public static class BimPropertiesExtensions
{
    public static bool TryGatherCategories(this IHasBimProperties target, int entityId, out List<BimCategory> categories)
    {
        categories = target.GetCategorisedProperties(entityId);
        return categories != null;
    }
}
