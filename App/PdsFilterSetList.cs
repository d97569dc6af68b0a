/*
 * Holds PDS filters as a list of filter sets and tests programme tasks against them. A task passes
 * when it matches every name/value pair of at least one set, so sets combine with OR and the pairs
 * inside a set combine with AND. The static overloads wrap the instance methods and decide what a
 * null list means. The instance methods let every task through while the list is inactive.
 */
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

public class PdsFilter
{
    public string Name;
    public string Value;
}

public class PdsFilterSetList : List<List<PdsFilter>>
{
    public PdsFilterSetList() : base() { }
    public PdsFilterSetList(IEnumerable<List<PdsFilter>> collection) : base(collection) { }
    public PdsFilterSetList(int capacity) : base(capacity) { }

    public static bool ExistsAndIsActive(PdsFilterSetList pdsFilter)
        => pdsFilter is { IsActive: true };

    /// <summary>
    /// Active means at least one set is neither null nor empty, so a list holding only empty sets
    /// filters nothing.
    /// </summary>
    public bool IsActive
        => Count > 0 && FindIndex(filterList => !filterList.IsNullOrEmpty()) > -1;

    /// <summary>
    /// This is stricter than IsActive: every set must hold a filter and every filter needs a
    /// non-empty name and value, so [[A=1],[]] fails.
    /// </summary>
    public static bool IsValid(PdsFilterSetList pdsFilter)
    {
        if (pdsFilter == null || pdsFilter.Count < 1)
            return false;
        foreach (var filterSet in pdsFilter)
        {
            if (filterSet == null || filterSet.Count == 0)
                return false;
            foreach (var filter in filterSet)
            {
                if (filter == null || string.IsNullOrEmpty(filter.Name) || string.IsNullOrEmpty(filter.Value))
                    return false;
            }
        }
        return true;
    }

    public static bool Filter(PdsFilterSetList pdsFilter, ProgrammeTask task)
    {
        // A null list lets every task pass.
        return pdsFilter is null || pdsFilter.Filter(task);
    }

    public bool Filter(ProgrammeTask task)
    {
        if (!IsActive)
            return true;

        // When the list is active, a task that yields no PDS fields is excluded.
        if (!task.TryGetPdsFields(out var taskPdsFields) || !TaskMatchesAnyFilterSet(taskPdsFields))
            return false;

        return true;
    }

    public static bool TaskMatchesAnyFilterSet(PdsFilterSetList pdsFilter, Dictionary<string, string> taskPdsFields)
    {
        return pdsFilter != null && pdsFilter.TaskMatchesAnyFilterSet(taskPdsFields);
    }

    public bool TaskMatchesAnyFilterSet(Dictionary<string, string> taskPdsFields)
    {
        foreach (var filterSet in this)
        {
            if(TaskMatchesFilterSet(taskPdsFields, filterSet))
                return true;
        }
        return false;
    }

    /// <summary>
    /// For sets [[A=1,B=2],[C=3]], task fields {A:1,B:2} match the first set, {A:1,C:3} match the
    /// second, and {A:1} match neither. An empty set returns true.
    /// </summary>
    public static bool TaskMatchesFilterSet(Dictionary<string, string> taskPdsFields, List<PdsFilter> pdsFilterSet)
    {
        foreach (var pdsFilter in pdsFilterSet)
        {
            var name = pdsFilter.Name;
            var value = pdsFilter.Value;
            if (!taskPdsFields.TryGetValue(name, out var taskPdsFieldValue) || taskPdsFieldValue != value)
                return false;
        }
        return true;
    }

    public static void PdsFilter(PdsFilterSetList pdsFilter, ref IEnumerable<ProgrammeTask> programmeTasks)
    {
        pdsFilter?.PdsFilter(ref programmeTasks);
    }

    public void PdsFilter(ref IEnumerable<ProgrammeTask> programmeTasks)
    {
        if (!IsActive)
            return;

        // Replaces the caller's sequence with a deferred Where, so tasks are only tested when it
        // is enumerated. An inactive or null list leaves the sequence untouched.
        programmeTasks = programmeTasks.Where(task =>
            task.TryGetPdsFields(out var taskPdsFields) && TaskMatchesAnyFilterSet(taskPdsFields));
    }
}
