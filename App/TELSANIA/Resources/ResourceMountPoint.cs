/*
 * Named attachment points on a distributable object, and the per-object set that holds them. Each
 * mount point wraps a Transform as a Transformer and registers under an id built from the owner's
 * assignment GUID, instance index and mount name, which TrySplitGuid takes apart again. The set
 * tracks which mount the owner currently hangs from and keeps that mount's CurrentChildren in
 * step. IsAvailableTo walks those links so that no object is mounted below itself.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace TELSANIA.Resources
{
public class ResourceMountPoint : Transformer, ISelectable, ICollectionViewItemData
{
  public const string DefaultMountName = "DefaultMount";
  public readonly IDistributableObject Owner;
  public readonly string Name;
  
  #region ISelectable and ICollectionViewItemData
  string ISelectable.SelectableName => ToString();
  string ISelectable.SelectableType => "Mount Point";
  string ICollectionViewItemData.Name => Name;
  public IThumbnail Thumbnail { get; set; }
  public override ISelectable Selectable => Owner;
  #endregion // ISelectable

  public readonly List<IDistributableObject> CurrentChildren = new();

  public ResourceMountPoint(IDistributableObject owner, string name, Transform transform) : base(transform)
  {
    if (string.IsNullOrWhiteSpace(name))
      name = "Mount";
    Owner = owner;
    Name = name;
    UpdateGuid();
  }

  /// <summary>
  /// This is a sentinel with no owner or Transform. The base Guid setter ignores assignments while
  /// Transform is null, so it is never registered, and DisplayName falls back to its Name.
  /// </summary>
  static public readonly ResourceMountPoint Missing = new ();

  ResourceMountPoint() : base(null)
  {
    Name = "<Missing>";
    Guid = Name;
  }

  public void UpdateGuid()
  {
    // Reassigning Guid through the base setter removes the old id from Transformers before it
    // registers the new one.
    Guid = CreateGuid(Owner.Resource.Assignment.GUID, Owner.Resource.Index, Name);
  }
  public static string CreateGuid(string taskAssignmentGUID, int instanceIndex, string mountName)
  {
    return $"{taskAssignmentGUID}.{instanceIndex}.{mountName}";
  }
  
  public static bool TrySplitGuid(string guid, out string taskAssignmentGUID, out int instanceIndex, out string mountName)
  {
    if (guid != null)
    {
      // Only the first two dots split the id, so the assignment GUID must contain none while the
      // mount name may: "abc.3.Arm.L" gives "abc", 3 and "Arm.L". A leading dot fails the > 0
      // check.
      var instanceStart = guid.IndexOf('.');
      if (instanceStart > 0)
      {
        var mountStart = guid.IndexOf('.', instanceStart + 1);
        if (mountStart > 0)
        {
          taskAssignmentGUID = guid.Substring(0, instanceStart);
          instanceStart++;
          var instanceIndexStr = guid.Substring(instanceStart, mountStart - instanceStart);
          mountStart++;
          mountName = guid.Substring(mountStart, guid.Length - mountStart);
      
          // If the index is not an integer this returns false, but both name outputs keep their
          // parsed values and instanceIndex is 0.
          return int.TryParse(instanceIndexStr, out instanceIndex);
        }
      }
    }
    taskAssignmentGUID = null;
    instanceIndex = 0;
    mountName = null;
    return false;
  }

  /// <summary>
  /// The default mount shows the resource name instead of "DefaultMount".
  /// </summary>
  public string SceneDisplayName => Name != DefaultMountName ? Name : Owner.Resource.Assignment.Resource.Name;
  public override string DisplayName => Owner != null ? $"{Owner.Resource.Assignment.Resource.Name}[{Owner!.Resource.Index}].{Name}" : Name;
  public override string ToString() => DisplayName;

  public override VbTransform LocalToWorld(ITransformer.Parameters parameters)
  {
    if (parameters.DateTime == default)
      return base.LocalToWorld(parameters);
    
    // For a non-default time, the owner is animated to that moment while the prior state is
    // collected in the pooled list. The overload that takes the list then restores it after the
    // base transform is read.
    var previousData = ObjectPool.AcquireList<System.DateTime>();
    ObjectDistribution.ApplyAnimationsRecursive(Owner, parameters.DateTime, previousData);
    var result = base.LocalToWorld(parameters);
    ObjectDistribution.ApplyAnimationsRecursive(Owner, previousData);
    ObjectPool.Release(previousData);
    return result;
  }

  public override VbTransform WorldToLocal(ITransformer.Parameters parameters)
  {
    if (parameters.DateTime == default)
      return base.WorldToLocal(parameters);
    
    var previousData = ObjectPool.AcquireList<System.DateTime>();
    ObjectDistribution.ApplyAnimationsRecursive(Owner, parameters.DateTime, previousData);
    var result = base.WorldToLocal(parameters);
    ObjectDistribution.ApplyAnimationsRecursive(Owner, previousData);
    ObjectPool.Release(previousData);
    return result;
  }
  
  public bool IsAvailableTo(IDistributableObject child)
  {
    var previousParents = ObjectPool.AcquireSet<ResourceMountPoint>();
    // Walks up from this mount through each owner's current parent mount. Meeting the child as an
    // owner means it is this mount's owner or one of its ancestors, so mounting would form a loop.
    // For example, if B hangs on a mount of A, IsAvailableTo(A) on a mount of B returns false. The
    // visited set ends the walk if the links already loop.
    for (var p = this; p != null; p = p.Owner.MountPoints?.CurrentParent)
    {
      if (child == p.Owner)
      {
        ObjectPool.Release(previousParents);
        return false;
      }
      
      if (!previousParents.Add(p))
        break;
    }
    ObjectPool.Release(previousParents);
    return true;
  }
}

public class ResourceMountPointSet : IReadOnlyDictionary<string, ResourceMountPoint>, System.IDisposable
{
  public const string TypeName = "Mount";
  public readonly IDistributableObject Owner;
  
  ResourceMountPoint _currentParent;
  public ResourceMountPoint CurrentParent
  {
    get => _currentParent;
    set
    {
      if (_currentParent == value)
        return;
      
      // The equality check above stops a repeated set from adding the owner twice, and this step
      // moves the owner from the old mount's list to the new one.
      _currentParent?.CurrentChildren.Remove(Owner);
      _currentParent = value;
      _currentParent?.CurrentChildren.Add(Owner);
    }
  }
  
  readonly Dictionary<string, ResourceMountPoint> MountPoints = new();

  public ResourceMountPointSet(IDistributableObject owner)
  {
    Owner = owner;
  }
  
  /// <summary>
  /// Detaches the owner from its current parent first, then disposes each mount, which removes its
  /// id from Transformers.
  /// </summary>
  public void Dispose()
  {
    CurrentParent = null;
    foreach (var child in MountPoints.Values)
    {
      child.Dispose();
    }
    MountPoints.Clear();
  }
  
  public void UpdateGuid()
  {
    foreach (var child in MountPoints.Values)
    {
      child.UpdateGuid();
    }
  }
  
  public bool TryAdd(StringSpliterator name, Transform transform)
  {
    // The next token is the mount name, and if none is left nothing is added.
    if (!name.MoveNext())
      return false;
    
    // The first mount with a given name is kept, and later ones with that name are reported and
    // rejected.
    if (MountPoints.TryAdd((string)name, new ResourceMountPoint(Owner, (string)name, transform)))
      return true;
    
    Debug.LogWarning($"{Owner.name} contains multiple mount points with the same name: {name.Source}", transform);
    return false;
  }
  
  #region IReadOnlyDictionary<string, ResourceMountPoint> Interface
  public IEnumerator<KeyValuePair<string, ResourceMountPoint>> GetEnumerator()
  {
    return MountPoints.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return MountPoints.GetEnumerator();
  }
  
  public bool ContainsKey(string key)
  {
    return MountPoints.ContainsKey(key);
  }

  public bool TryGetValue(string key, out ResourceMountPoint value)
  {
    return MountPoints.TryGetValue(key, out value);
  }

  public ResourceMountPoint this[string key] => MountPoints[key];
  public Dictionary<string, ResourceMountPoint>.KeyCollection Keys => MountPoints.Keys;
  IEnumerable<string> IReadOnlyDictionary<string, ResourceMountPoint>.Keys => MountPoints.Keys;
  public Dictionary<string, ResourceMountPoint>.ValueCollection Values => MountPoints.Values;
  IEnumerable<ResourceMountPoint> IReadOnlyDictionary<string, ResourceMountPoint>.Values => MountPoints.Values;
  public int Count => MountPoints.Count;
  #endregion // IReadOnlyDictionary<string, ResourceMountPoint> Interface
}
}
