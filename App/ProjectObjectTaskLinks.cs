/*
 * Indexes task BIM links by project object and then by programme task, wrapping each link in a
 * BimLinksSet. Add creates the nested dictionary and list lazily. The typed queries filter links
 * by their concrete type T through the lazy LinksOfType sequence.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using Newtonsoft.Json;

public class ProjectObjectTaskLinks : IProjectObjectTaskLinks {
  /// <summary>
  /// The outer key is the project object and the inner key is the task. Each list keeps every link
  /// added for that pair, in insertion order.
  /// </summary>
  readonly Dictionary<IProjectObject, Dictionary<ProgrammeTask, List<BimLinksSet>>> ObjectToLinks = new();

  public void Add(IProjectObject projectObject, ProgrammeTask task, TaskBimLinks links) {
    if (!ObjectToLinks.TryGetValue(projectObject, out var taskToLinks)) {
      taskToLinks = new();
      ObjectToLinks.Add(projectObject, taskToLinks);
    }

    var bimLinksSet = new BimLinksSet(projectObject, links);
    // Calling Add again with the same object and task appends another set, because nothing is
    // deduplicated.
    if (!taskToLinks.TryGetValue(task, out var list)) taskToLinks.Add(task, list = new());
    list.Add(bimLinksSet);
  }

  /// <summary>
  /// Returns the dictionary's struct enumerator directly. If Add inserts a new task for this object
  /// during enumeration, the next MoveNext call throws.
  /// </summary>
  public bool TryGetEnumerator(IProjectObject projectObject, out Dictionary<ProgrammeTask, List<BimLinksSet>>.Enumerator enumerator) {
    if (ObjectToLinks.TryGetValue(projectObject, out var taskToLinks)) {
      enumerator = taskToLinks.GetEnumerator();
      return true;
    }
    enumerator = default;
    return false;
  }

  public bool TryGetEnumerator<T>(IProjectObject projectObject, out IEnumerator<(ProgrammeTask task, T links)> enumerator) where T : TaskBimLinks {
    // HasAny walks every matching link once to count them, and the enumerator then walks them
    // again. For example, an object with one task holding two links, only one of them of type T,
    // yields true with a single item.
    enumerator = HasAny<T>(projectObject) ? LinksOfType<T>(ObjectToLinks[projectObject]).GetEnumerator() : null;
    return enumerator != null;
  }

  public bool HasAny<T>(IProjectObject projectObject) where T : TaskBimLinks => HasAny<T>(projectObject, out _);

  public bool HasAny<T>(IProjectObject projectObject, out int count) where T : TaskBimLinks {
    count = 0;
    if (ObjectToLinks.TryGetValue(projectObject, out var taskToLinks)) {
      foreach (var _ in LinksOfType<T>(taskToLinks)) count++;
    }
    return count > 0;
  }

  static IEnumerable<(ProgrammeTask task, T links)> LinksOfType<T>(Dictionary<ProgrammeTask, List<BimLinksSet>> taskToLinks) where T : TaskBimLinks {
    foreach (var pair in taskToLinks) {
      foreach (var set in pair.Value) {
        // The type pattern skips links of other types as well as null Links.
        if (set.Links is T links) yield return (pair.Key, links);
      }
    }
  }

  public void Clear() => ObjectToLinks.Clear();
}

public class BimLinksSet {
  public readonly IProjectObject ProjectObject;
  public readonly TaskBimLinks Links;
  IReadOnlyList<int> _linkedInstanceList;
  HashSet<int> _linkedInstanceSet;
  /// <summary>
  /// Linked instances are fetched on first access and cached, so later changes behind Links are not
  /// picked up. The set is built from this list, and duplicate ids collapse into one entry.
  /// </summary>
  public IReadOnlyList<int> LinkedInstanceList => _linkedInstanceList ??= Links.GetLinkedInstances(ProjectObject);
  public HashSet<int> LinkedInstanceSet => _linkedInstanceSet ??= new(LinkedInstanceList);

  public BimLinksSet(IProjectObject projectObject, TaskBimLinks links) {
    ProjectObject = projectObject;
    Links = links;
  }
}
