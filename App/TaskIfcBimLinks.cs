/*
 * Defines three kinds of task-to-model link. IFC links resolve a set of IFC product ids to
 * instance ids through the project object's model linker. Manual and search-set links carry
 * instance ids directly, and search-set links also keep the property search set behind them.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

public class TaskIfcBimLinks : TaskBimLinks
{
	private IProjectObjectCommon _lastProjectObject;
	private IReadOnlyList<int> _lastLinkedInstances;
	public override string LinkTypeName => "IFC Links";
	public HashSet<string> IfcProducts { get; set; }

	public TaskIfcBimLinks() {}
	public TaskIfcBimLinks(ProgrammeDatabase.TaskIfcModelProductLinks links) : base(links.ModelName, links.BehaviourType)
	{
		// Copies the product ids into a new set, whereas the two-argument constructor keeps the
		// caller's set.
		IfcProducts = new HashSet<string>(links.IfcProducts);
	}
	public TaskIfcBimLinks(string modelName, HashSet<string> ifcProducts) : base(modelName, TaskIfcBehaviourType.Linked)
	{
		IfcProducts = ifcProducts;
	}

	public override IReadOnlyList<int> GetLinkedInstances(IProjectObjectCommon projectObject)
	{
		// Only the last project object is cached, by reference; a repeat call returns the same
		// list without resolving again, and a different object replaces the cache.
		if (projectObject == _lastProjectObject) return _lastLinkedInstances;
		_lastProjectObject = projectObject;

		List<int> linkedInstances = new List<int>();
		projectObject.ModelLinker.IfcGuidsToInstanceIDs(IfcProducts, linkedInstances);
		_lastLinkedInstances = linkedInstances;
		return _lastLinkedInstances;
	}
}

public class TaskManualBimLinks : TaskInstanceBimLinks
{
	public override string LinkTypeName => "Manual Links";

	public TaskManualBimLinks() {}
	public TaskManualBimLinks(string modelName, TaskIfcBehaviourType behaviourType, IReadOnlyList<int> linkedInstances) : base(modelName, behaviourType, linkedInstances) {}
}

public class TaskSearchSetBimLinks : TaskInstanceBimLinks
{
	public override string LinkTypeName => "Search Set Links";

	public PropertySearchSet PropertySearchSet { get; set; }

	public TaskSearchSetBimLinks() {}
	public TaskSearchSetBimLinks(string modelName, TaskIfcBehaviourType behaviourType, IReadOnlyList<int> linkedInstances, PropertySearchSet propertySearchSet) : base(modelName, behaviourType, linkedInstances)
	{
		PropertySearchSet = propertySearchSet;
	}
}
