using System;
using System.Collections.Generic;

/// <summary>
/// A node in the access tree. Passing a parent registers this feature as that parent's child, so
/// the tree is built entirely through constructors.
/// </summary>
public class Feature
{
    private FeatureLevel _level;

    public Feature Parent { get; }
    public string Name { get; set; }

    public bool IgnoreCurrentProjectUserPermissions { get; set; }

    public readonly List<Feature> Children = new List<Feature>();

    public FeatureLevel Level
    {
        get
        {
            // When project user permissions are Read or lower, any stored level above Read is
            // reported as Read. Full and features that ignore project permissions are exempt. The
            // stored level is kept, so raising project permissions brings it back.
            if (!IgnoreCurrentProjectUserPermissions && this != Full && _level > FeatureLevel.Read && CurrentProjectUserPermissions.Instance != null && CurrentProjectUserPermissions.Instance.Value <= UserAccessPermissions.Read)
            {
                return FeatureLevel.Read;
            }
            return _level;
        }
        set
        {
            // Full's level is fixed once it exists, and every later assignment is ignored.
            if (this == Full)
            {
                return;
            }

            _level = value;
            // Setting a level overwrites the whole subtree, so a child's own level must be set
            // after its parent's.
            foreach (Feature child in Children)
            {
                child.Level = value;
            }
        }
    }

    /// <summary>
    /// Get the depth of the feature in the tree.
    /// </summary>
    public int Depth => Parent != null ? Parent.Depth + 1 : 0;

    /// <summary>
    /// Get whether the level is different to the parent.
    /// If not, then it can be omitted from a policy without affecting the policy.
    /// </summary>
    public bool ShouldSerialise => Parent == null || Level != Parent.Level;

    public Feature(Feature parent = null)
    {
        Parent = parent;
        Parent?.Children.Add(this);
    }

    /// <summary>
    /// Full is still null while this initializer runs, so the setter's guard does not apply and the
    /// level is stored.
    /// </summary>
    public static readonly Feature Full = new Feature { Name = "Full", Level = FeatureLevel.Full };

    /// <summary>
    /// Get whether sensors should send data for this feature.
    /// </summary>
    public bool CanWrite => Level >= FeatureLevel.Full;

    /// <summary>
    /// Get whether apps should subscribe to data for this feature.
    /// </summary>
    public bool CanRead => Level >= FeatureLevel.Read;

    public void AssertCanWrite()
    {
        if (!CanWrite)
        {
            throw new UnauthorizedAccessException($"Feature {Name} is set to {Level} which doesn't allow write access.");
        }
    }

    public void AssertCanRead()
    {
        if (!CanRead)
        {
            throw new UnauthorizedAccessException($"Feature {Name} is set to {Level} which doesn't allow read access.");
        }
    }
}

public static class FeatureEnforcerCommon
{
    /// <summary>
    /// Sending needs Full. Anything lower is logged and refused.
    /// </summary>
    public static bool EnforceSend(this IEventData data)
    {
        if (data.Feature.Level >= FeatureLevel.Full)
        {
            return true;
        }
        Log.Error("Attempting to send an event " +
                  $"of Type '{data.GetType()}' " +
                  $"for ObjectType '{data.EventType}' " +
                  $"for Feature '{data.Feature.Name}' " +
                  $"with FeatureLevel '{data.Feature.Level}'. " +
                  "FeatureLevel must be 'Full' to send events.");
        return false;
    }

    /// <summary>
    /// Receiving needs only Read, and a refusal is not logged.
    /// </summary>
    public static bool EnforceReceive(this IEventData data)
    {
        return data.Feature.Level >= FeatureLevel.Read;
    }
}
