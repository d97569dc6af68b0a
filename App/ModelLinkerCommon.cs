/*
 * Translates between entity ids and instance ids. In the list overloads, an instance id is a
 * position in instanceEntityIds, and the element at that position is the instance's entity id. The
 * dictionary overloads look instance ids up by entity id. Results are appended to collections
 * supplied by the caller, which are never cleared.
 */
using System.Collections.Generic;

public class ModelLinkerCommon
{
    /// <summary>
    /// Scans the whole list and adds every position whose entity id matches. Returns true only if
    /// the output's Count grew, so a set that already holds those indices reports false. Example:
    /// list [7, 9, 7] with entity 7 adds 0 and 2.
    /// </summary>
    public static bool TryConvertEntityIdToInstanceIds(IList<int> instanceEntityIds, int entityId,
                                                       ICollection<int> instanceIds)
    {
        var oldInstanceIdCount = instanceIds.Count;
        var instanceEntityIdsCount = instanceEntityIds.Count;

        for (var i = 0; i < instanceEntityIdsCount; ++i)
        {
            var instanceEntityId = instanceEntityIds[i];

            if (entityId != instanceEntityId)
            {
                continue;
            }

            instanceIds.Add(i);
        }

        return oldInstanceIdCount != instanceIds.Count;
    }

    public static bool TryConvertEntityIdToInstanceIds(Dictionary<int, int> entityInstanceIds, int entityId,
                                                       ICollection<int> instanceIds)
    {
        bool result = entityInstanceIds.TryGetValue(entityId, out var instanceId);

        if (result)
        {
            instanceIds.Add(instanceId);
        }

        return result;
    }

    /// <summary>
    /// Returns true whenever the entity has a list, even an empty one.
    /// </summary>
    public static bool TryConvertEntityIdToInstanceIds(Dictionary<int, List<int>> entityInstanceLists, int entityId,
                                                       ICollection<int> instanceIds)
    {
        bool result = entityInstanceLists.TryGetValue(entityId, out var instanceIdList);

        if (result)
        {
            foreach (var instanceId in instanceIdList)
            {
                instanceIds.Add(instanceId);
            }
        }

        return result;
    }

    /// <summary>
    /// Ids at or past the end of the list are skipped.
    /// </summary>
    public static void InstanceIdsToEntityIds(IList<int> instanceEntityIds, IReadOnlyCollection<int> instanceIds,
                                              ICollection<int> entityIds)
    {
        foreach (var instanceId in instanceIds)
        {
            if (instanceId >= instanceEntityIds.Count)
            {
                continue;
            }

            entityIds.Add(instanceEntityIds[instanceId]);
        }
    }

    /// <summary>
    /// Uses entityIds directly when it already is a HashSet; otherwise it copies the ids into a
    /// pooled set for constant-time Contains and returns that set to the pool afterwards.
    /// </summary>
    public static void EntityIdsToInstanceIds(IList<int> instanceEntityIds, ICollection<int> entityIds,
                                              ICollection<int> instanceIds)
    {
        bool release = false;
        if (!(entityIds is HashSet<int> set))
        {
            set = ObjectPool.AcquireSet<int>();
            set.UnionWith(entityIds);
            release = true;
        }

        var instanceEntityIdsCount = instanceEntityIds.Count;

        for (var i = 0; i < instanceEntityIdsCount; ++i)
        {
            var instanceEntityId = instanceEntityIds[i];

            if (set.Contains(instanceEntityId))
            {
                instanceIds.Add(i);
            }
        }

        if (release)
        {
            ObjectPool.Release(set);
        }
    }

    /// <summary>
    /// Entity ids without a list are skipped.
    /// </summary>
    public static void EntityIdsToInstanceIds(Dictionary<int, List<int>> entityInstanceLists, 
                                              ICollection<int>           entityIds,
                                              ICollection<int>           instanceIds)
    {
        foreach (var entityId in entityIds)
        {
            if (!entityInstanceLists.TryGetValue(entityId, out var instanceIdList))
            {
                continue;
            }

            foreach (var instanceId in instanceIdList)
            {
                instanceIds.Add(instanceId);
            }
        }
    }
}
