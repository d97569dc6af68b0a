/*
 * Holds a view's tasks, animated paths, resource prefabs and annotations. It writes them into a
 * diagnostic dump and copies them into a new container. It also adds or removes, in a
 * caller-supplied set, the resource guids that task assignments reference, and it logs tasks whose
 * dates are unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Contains information about time based things like Tasks and Animated Paths for ArViews
/// </summary>
[Serializable]
public class ArViewTimeData
{
    public List<ArTask> Tasks { get; set; }
    public List<ArPathData> Paths { get; set; }
    public List<ArResourcePrefabData> ResourcePrefabs { get; set; }
    public AnnotationData[] Annotations { get; set; }

    public void AppendDetails(StringBuilder text)
    {
        AppendDetails(text, "Tasks", Tasks);
        AppendDetails(text, "Paths", Paths);
        AppendDetails(text, "ResourcePrefabs", ResourcePrefabs);
        AppendDetails(text, "Annotations", Annotations);
    }

    /// <summary>
    /// Writes a header with the count, or "null", then one line per element using its ToString;
    /// Annotations qualifies because arrays implement IList&lt;T&gt;.
    /// </summary>
    public static void AppendDetails<T>(StringBuilder text, string name, IList<T> list)
    {
        text.AppendLine().Append("  ").Append(name).Append(": ").Append(list == null ? "null" : list.Count.ToString());

        if (list == null) return;
        foreach (var element in list)
        {
            text.AppendLine().Append("  - ").Append(element);
        }
    }

    public ArViewTimeData Clone()
    {
        // The annotations array is rebuilt with ToArray and holds the same element references,
        // while a null array stays null.
        return new ArViewTimeData
        {
            Tasks = Tasks.ToListNew(),
            Paths = Paths.ToListNew(),
            ResourcePrefabs = ResourcePrefabs.ToListNew(),
            Annotations = Annotations?.ToArray()
        };
    }

    /// <summary>
    /// A HashSet ignores duplicate adds, so a resource used by several tasks appears once; tasks
    /// with no resources are skipped.
    /// </summary>
    public void AddResourcesTo(HashSet<string> resources)
    {
        if (Tasks.IsNullOrEmpty())
        {
            return;
        }

        foreach (var task in Tasks)
        {
            if (task.Resources.IsNullOrEmpty())
            {
                continue;
            }

            foreach (var resource in task.Resources)
            {
                resources.Add(resource.ResourceGuid);
            }
        }
    }

    public void RemoveResourcesFrom(HashSet<string> resources)
    {
        if (Tasks.IsNullOrEmpty())
        {
            return;
        }

        foreach (var task in Tasks)
        {
            if (task.Resources.IsNullOrEmpty())
            {
                continue;
            }

            foreach (var resource in task.Resources)
            {
                // Removing a guid that is not in the set does nothing.
                resources.Remove(resource.ResourceGuid);
            }
        }
    }

    public void Validate()
    {
        if (Tasks.IsNullOrEmpty())
        {
            return;
        }

        foreach (var task in Tasks)
        {
            // A task whose Dates equals the type's default is only logged; it stays in the list.
            if (task.Dates == default)
            {
                Log.Error($"Task {task.UniqueId} dates have not been set");
            }
        }
    }
}
