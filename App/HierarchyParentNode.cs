/*
 * A hierarchy node that owns child nodes and carries the expansion, loading and failure flags
 * shown in the hierarchy list. Roots are built from a project object or its data and are checked
 * against the global selection. Nested parents defer to sub-selection, as plain nodes do. Child
 * counts and entity ids are gathered recursively through Children.
 */
using System.Collections.Generic;

public class HierarchyParentNode : HierarchyNode
{
	// a root node has no parent
	public readonly bool IsRoot;
	public readonly int Depth;
	
	public bool isChildlessResource;
	public bool areChildNodesExpanded;
	public bool isObjectLoading;
	public bool failedToLoad;

	public readonly List<HierarchyNode> Children = new List<HierarchyNode>();
	public readonly List<IQualifiedProperty> CustomHierarchyProperties = new List<IQualifiedProperty>();

	public static ISelection Selection => global::Selection.Instance;
	public static ITerrainCutting TerrainCutting => ITerrainCutting.Instance;
	public bool HasCustomHierarchy => CustomHierarchyProperties.Count > 0;

	/// <summary>
	/// Counts every descendant, not just direct children. For example, a root with 2 children, one
	/// of which has 3 children of its own, reports 5.
	/// </summary>
	public int ChildCountRecursive
	{
		get
		{
			var children = Children;
			
			if (children == null)
				return 0;

			int count = children.Count;
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i] is HierarchyParentNode parent)
					count += parent.ChildCountRecursive;
			}
			return count;
		}
	}

	/// <summary>
	/// A root built only from data is treated as a childless resource, so its row shows no
	/// expansion toggle.
	/// </summary>
	public HierarchyParentNode(ProjectObjectData projectObjectData) : base(projectObjectData)
	{
		isChildlessResource = true;
		IsRoot = true;
	}

	public HierarchyParentNode(IProjectObject projectObject, bool isChildlessResource = false) : base(projectObject)
	{
		this.isChildlessResource = isChildlessResource;
		IsRoot = true;
	}

	/// <summary>
	/// Nested parents keep IsRoot false and sit one Depth below their parent.
	/// </summary>
	public HierarchyParentNode(HierarchyParentNode parent) : base(parent)
	{
		Depth = parent.Depth + 1;
	}

	public override bool IsSelected
	{
		get
		{
			if (!IsRoot)
				return base.IsSelected;

            return Selection?.Contains(ProjectObjectOrData) ?? false;
		}
	}

	/// <summary>
	/// Only roots whose project object has data can be terrain cut. A missing project object yields
	/// false rather than throwing.
	/// </summary>
	public virtual bool CanTerrainCut => IsRoot && ProjectObject?.Data != null;
	public virtual bool IsTerrainCutting => IsRoot && TerrainCutting != null && TerrainCutting.Contains(ProjectObject);

	public virtual void Reset()
	{
		// Collapses as well as emptying, so a rebuilt node starts folded.
		Children.Clear();
		areChildNodesExpanded = false;
	}

	public override void GatherEntityIds(HashSet<int> ids)
	{
		base.GatherEntityIds(ids);

		var children = Children;
		for (int i = 0; i < children.Count; i++)
		{
			children[i].GatherEntityIds(ids);
		}
	}
}
