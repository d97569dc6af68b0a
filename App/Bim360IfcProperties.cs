/*
 * Builds a lookup from IFC GUID strings to entity ids, and from entity ids to their child
 * entities, using attribute data from a properties handler. Create runs ExtractIfcData, which
 * first loads and maps the GUID attribute and then loads and maps the parent attribute. Each of
 * those steps runs on the thread pool behind a progress sub-notification, and extraction stops
 * early on cancellation or an empty GUID list. IfcGuidsToEntityIDs then binary-searches the sorted
 * GUID list and walks the child links to add every descendant of each match.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Result of a step run by RunFuncAndCheckCancellation; Result is kept even when Cancelled is true,
/// because the work has already finished.
/// </summary>
internal readonly struct FuncResult<T>
{
    public readonly bool Cancelled;
    public readonly T    Result;

    public FuncResult(bool cancelled, T result)
    {
        Cancelled = cancelled;
        Result    = result;
    }
}

public class Bim360IfcProperties
{
    public static async Task<Bim360IfcProperties> Create(CancellationToken cancellation, IRootNotification notification,
                                                         Bim360PropertiesHandlerCommon bimPropertiesHandler)
    {
        var result = new Bim360IfcProperties();
        await result.ExtractIfcData(cancellation, notification, bimPropertiesHandler);
        return result;
    }

    /// <summary>
    /// Kept sorted; the entity id for _ifcGuids[i] is _ifcGuidEntities[i], so both lists are always
    /// inserted into at the same index.
    /// </summary>
    List<string> _ifcGuids;

    List<int>                                                   _ifcGuidEntities;
    /// <summary>
    /// Built by MapIfcParents; it stays null when extraction stops before the parent step, and then
    /// IfcGuidsToEntityIDs adds nothing.
    /// </summary>
    Dictionary<int, EntityLinks>                                _ifcEntityIdLinksMap;

    Bim360IfcProperties() { } // Create static

    /// <summary>
    /// Inputs must already be in the string form MapIfcGuids stores, because matching is an exact
    /// comparison against the sorted list.
    /// </summary>
    public void IfcGuidsToEntityIDs(HashSet<string> ifcGuids, ICollection<int> entitySet)
    {
        if (ifcGuids is null || _ifcGuids is null || _ifcGuidEntities is null || _ifcEntityIdLinksMap is null)
        {
            return;
        }

        foreach (var ifcGuid in ifcGuids)
        {
            // BinarySearch can land anywhere in a run of equal GUIDs, so the loops below scan
            // backward and forward to collect every duplicate. For example, in [a, b, b, b, c] a
            // search for b may return 2, and the loops then add 1 and 3.
            var index = _ifcGuids.BinarySearch(ifcGuid);

            if (index >= 0 && index < _ifcGuids.Count)
            {
                AddEntityAtIndex(index);

                for (var i = index - 1; i >= 0; --i)
                {
                    var g = _ifcGuids[i];

                    if (g != ifcGuid)
                    {
                        break;
                    }

                    AddEntityAtIndex(i);
                }

                for (var i = index + 1; i < _ifcGuids.Count; ++i)
                {
                    var g = _ifcGuids[i];

                    if (g != ifcGuid)
                    {
                        break;
                    }

                    AddEntityAtIndex(i);
                }
            }

            void AddEntityAtIndex(int index)
            {
                int id = _ifcGuidEntities[index];
                entitySet.Add(id);
                CollectChildEntities(id, entitySet);
            }
        }
    }

    /// <summary>
    /// Adds the direct children first and then recurses into each, so the collection receives every
    /// descendant; an entity with no map entry ends the recursion.
    /// </summary>
    void CollectChildEntities(int entityId, ICollection<int> childSet)
    {
        if (!_ifcEntityIdLinksMap.TryGetValue(entityId, out var links) || links.children is null)
        {
            return;
        }

        for (var i = 0; i < links.children.Count; ++i)
        {
            childSet.Add(links.children[i]);
        }

        for (var i = 0; i < links.children.Count; ++i)
        {
            CollectChildEntities(links.children[i], childSet);
        }
    }

    async Task ExtractIfcData(CancellationToken cancellation, IRootNotification notification,
                              Bim360PropertiesHandlerCommon bimPropertiesHandler)
    {
        var loadIfcGuids =
            await RunFuncAndCheckCancellation("Loading Ifc Guids", cancellation, notification,
                                              () => bimPropertiesHandler.GetAttributeValuesByDisplayName("IfcGUID"));

        var ifcGuids = loadIfcGuids;

        // A null or empty GUID result returns here and leaves every map unset.
        if (ifcGuids.Cancelled || ifcGuids.Result.IsNullOrEmpty())
        {
            return;
        }

        if (await RunActionAndCheckCancellation("Mapping Ifc Guids", cancellation, notification,
                                                () => MapIfcGuids(ifcGuids.Result)))
        {
            return;
        }

        loadIfcGuids = await RunFuncAndCheckCancellation("Loading Ifc Parents", cancellation, notification,
                                                         () => bimPropertiesHandler.GetAttributeValuesByName("parent"));

        var parentLinks = loadIfcGuids;

        if (parentLinks.Cancelled)
        {
            return;
        }

        await RunActionAndCheckCancellation("Mapping Ifc Parents", cancellation, notification,
                                            () => MapIfcParents(parentLinks.Result));
    }

    /// <summary>
    /// Returns true if cancellation was requested by the time the action finished. The token is
    /// only checked afterwards, so the action always runs to completion. Task.Yield hands control
    /// back to the caller before the work is queued and after the status update.
    /// </summary>
    async Task<bool> RunActionAndCheckCancellation(string message, CancellationToken cancellation,
                                                   IRootNotification notification, Action action)
    {
        var subNotification = notification?.AddSubNotification(message, NotificationStatus.Loading, false);
        await Task.Yield();
        await Task.Run(action);

        if (cancellation.IsCancellationRequested)
        {
            subNotification?.Set(message + " Cancelled", NotificationStatus.Completed);
            return true;
        }

        subNotification?.Set(message + " Completed", NotificationStatus.Completed);
        await Task.Yield();

        return false;
    }

    async Task<FuncResult<T>> RunFuncAndCheckCancellation<T>(string message, CancellationToken cancellation,
                                                             IRootNotification notification, Func<T> func)
    {
        var subNotification = notification?.AddSubNotification(message, NotificationStatus.Loading, false);
        await Task.Yield();
        var result = await Task.Run(func);

        if (cancellation.IsCancellationRequested)
        {
            subNotification?.Set(message + " Cancelled", NotificationStatus.Completed);
            return new FuncResult<T>(true, result);
        }

        subNotification?.Set(message + " Completed", NotificationStatus.Completed);
        await Task.Yield();

        return new FuncResult<T>(false, result);
    }

    protected class EntityLinks
    {
        public int?     parent;
        public List<int> children = new List<int>();
    }

    /// <summary>
    /// Inserts each converted GUID at its binary-search position, which keeps the list sorted and
    /// duplicates adjacent. For [a, c] and b, BinarySearch returns -2 and ~-2 gives 1, so the list
    /// becomes [a, b, c] and the entity id goes in at index 1 as well.
    /// </summary>
    void MapIfcGuids(EntityAttributeValue[] objectIfcGuids)
    {
        _ifcGuids        = new List<string>(objectIfcGuids.Length);
        _ifcGuidEntities = new List<int>(objectIfcGuids.Length);

        for (int i = 0; i < objectIfcGuids.Length; ++i)
        {
            var pair     = objectIfcGuids[i];
            var entityId = pair.EntityId;
            var ifcGuid  = IfcGuid.FromIfcGuid(pair.Value).ToString();
            var index    = _ifcGuids.BinarySearch(ifcGuid);
            if (index < 0)
            {
                index = ~index;
            }

            _ifcGuids.Insert(index, ifcGuid);
            _ifcGuidEntities.Insert(index, entityId);
        }
    }

    /// <summary>
    /// Each value is parsed as the parent's entity id; entries are created on demand, so a parent
    /// may appear before or after its children.
    /// </summary>
    void MapIfcParents(EntityAttributeValue[] objectIfcParents)
    {
        _ifcEntityIdLinksMap = new Dictionary<int, EntityLinks>(objectIfcParents.Length);

        for (int i = 0; i < objectIfcParents.Length; ++i)
        {
            var pair        = objectIfcParents[i];
            var entityId    = pair.EntityId;
            var parentId    = int.Parse(pair.Value);
            var entityLinks = GetLinksForId(entityId);
            entityLinks.parent = parentId;
            var parentLink = GetLinksForId(parentId);
            parentLink.children.Add(entityId);
        }

        EntityLinks GetLinksForId(int entityId)
        {
            if (!_ifcEntityIdLinksMap.TryGetValue(entityId, out var links))
            {
                links = new EntityLinks();
                _ifcEntityIdLinksMap.Add(entityId, links);
            }

            return links;
        }
    }
}
