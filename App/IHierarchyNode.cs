/*
 * Self-typed tree nodes that can collect nodes into a set and apply an operation.
 */
using System.Collections.Generic;

public interface IHierarchyNode<T> where T : IHierarchyNode<T>
{
	void Collect(HashSet<T> nodes);
	void ApplyOperation(HierarchyNodeOperation operation);
}

/// <summary>
/// Parent nodes also hold their children and an expanded flag.
/// </summary>
public interface IHierarchyParentNode<T> : IHierarchyNode<T> where T : IHierarchyNode<T>
{
	List<T> Children { get; }
	bool AreChildNodesExpanded { get; set; }
}
