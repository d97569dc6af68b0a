/*
 * Represents one row of the object hierarchy tree, tied to a project object or, when none is
 * loaded, only to its data. Selection is checked against the shared sub-selection of the node's
 * project object. A node counts as selected if its node id matches, or if any instance id matches;
 * instance ids are resolved lazily from the entity id through the object's model linker. The
 * indent level grows by one for each level of nesting under a parent node.
 */
using System.Collections.Generic;
using System.Linq;

public class HierarchyNode
{
	public static ISubSelection SubSelection => global::SubSelection.Instance;

	/// <summary>
	/// Unique identifier only between certain root parent <see cref="HierarchyParentNode"/>s.
	/// Non-root <see cref="HierarchyNode"/>s should refer to root's <see cref="NodeId"/>.
	/// </summary>
	public int NodeId { get; private set; }

	public readonly ProjectObjectData ProjectObjectData;

	/// <summary>
	/// Falls back to the plain data when the project object is null or destroyed, so selection can
	/// still refer to an object that isn't loaded.
	/// </summary>
	public ISelectable ProjectObjectOrData => ProjectObject.IsNullOrDestroyed() ? (ISelectable)ProjectObjectData : ProjectObject;

	private IProjectObject _projectObject;
	public IProjectObject ProjectObject
	{
		get => _projectObject;
		// Assigning a non-null object asks it to generate this node's id. Assigning null leaves
		// the previous NodeId in place.
		set
		{
			_projectObject = value;
			if (_projectObject != null)
			{
				_projectObject.GenerateHierarchyNodeId(this, out var nodeId);
				NodeId = nodeId;
			}
		}
	}

	public readonly int IndentLevel;
	public string name;
	public int entityId;
	public bool isObjectHidden;

	private List<int> _instanceIds;

	public float currentOpacityValue = 1.0f;

	public HierarchyNode(ProjectObjectData projectObjectData)
	{
		ProjectObjectData = projectObjectData;
	}
	public HierarchyNode(IProjectObject projectObject) : this(projectObject.Data)
	{
		ProjectObject = projectObject;
	}

	/// <summary>
	/// Chains through the parent's project object, so nested nodes share their root's object and
	/// get their ids from it.
	/// </summary>
	public HierarchyNode(HierarchyParentNode parent) : this(parent.ProjectObject)
	{
		IndentLevel = parent.IndentLevel + 1;
	}

	public virtual bool IsSelected
	{
		get
		{
			// A node is unselected when its project object has no sub-selection entry or the entry
			// is empty. Otherwise its own id is checked first, then each resolved instance id.
			if (!SubSelection.TryGet(ProjectObject, out var subSelection))
				return false;
			
			var subSelectionIds = subSelection.SelectedIds;
			if (subSelectionIds.Count == 0)
				return false;

			if (subSelectionIds.Contains(NodeId))
				return true;
			
			for (int i = 0; i < InstanceIds.Count; i++)
			{
				if (subSelectionIds.Contains(InstanceIds[i]))
					return true;
			}
			return false;
		}
	}

	public virtual void GatherEntityIds(HashSet<int> ids)
	{
		ids.Add(entityId);
	}

	/// <summary>
	/// Convenience. Returns lazily retrieved instanceIds from this entityId. May return empty if model / tile not loaded.
	/// </summary>
	public List<int> InstanceIds
	{
		get
		{
			// The list is built once and cached, including an empty result when there is no model
			// linker or nothing converts. Later loads therefore don't refill it for this node.
			if (_instanceIds == null)
			{
				_instanceIds = new List<int>();
				if (ProjectObject.ModelLinker != null)
				{
					ProjectObject.ModelLinker.TryConvertEntityIdToInstanceIds(entityId, _instanceIds);
				}
			}
			return _instanceIds;
		}
	}

	public override string ToString()
	{
		return name + " (" + GetType().Name + ")";
	}
}
