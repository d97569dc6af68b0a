/*
 * Lets a user choose an ordered list of qualified properties for a hierarchy parent node, then
 * rebuilds that node's children as nested groups with one level per chosen property.
 * EditCustomHierarchy splits the handler's properties into a chosen list and a remaining list and
 * shows both in a popup. On each add or remove it updates both lists, redraws the popup and calls
 * ExecuteChanges. ExecuteChanges runs one rebuild at a time and keeps a single pending request for
 * later. GroupByTerm recurses through the chosen properties, using CreateGroupNode for group nodes
 * and CreateGroupChildNodes for entity leaves.
 */
using System;
using System.Collections.Generic;

public class CustomHierarchyController : ICustomHierarchyController
{
	public readonly ITaskRunner TaskRunner;
	/// <summary>
	/// Entity id that CreateGroupNode gives every group node, so group nodes never carry a real
	/// entity id.
	/// </summary>
	public const int CustomNodeId = int.MaxValue;

	public ICustomHierarchyView CustomHierarchyView { get; private set; }

	public CustomHierarchyController(ITaskRunner taskRunner)
	{
		TaskRunner = taskRunner;
	}

	public void EditCustomHierarchy(HierarchyParentNode parentNode, Action preUpdate, Action postUpdate, Action onClose)
	{
		IBimPropertiesHandler properties = parentNode.ProjectObject.BimPropertiesHandler;
		// Without a properties handler there is nothing to offer, so the popup is not opened.
		if (properties == null)
		{
			return;
		}

		List<IQualifiedProperty> allProperties = new List<IQualifiedProperty>(properties.GetQualifiedProperties());
		List<IQualifiedProperty> currentProperties = new List<IQualifiedProperty>(parentNode.CustomHierarchyProperties);

		foreach (IQualifiedProperty property in currentProperties)
		{
			// List.Remove uses Equals, so a chosen property is taken out of the remaining list
			// only if it compares equal to one returned by the handler.
			allProperties.Remove(property);
		}

		Sort();

		// These two locals are captured by every ExecuteChanges call made during this editing
		// session, so all of its rebuilds share one busy flag and one pending slot.
		bool isWorking = false;
		Action nextCall = null;

		ShowHierarchyView();

		void ShowHierarchyView()
		{
			// The popup is created only when it is missing or destroyed, and onClose is subscribed
			// only at that moment.
			if (CustomHierarchyView.IsNullOrDestroyed())
			{
				CustomHierarchyView = IPopupFactory<ICustomHierarchyView>.Create();
				CustomHierarchyView.PopupContent.OnClose += onClose;
			}

			// The dropdown callback's index points into allProperties and the delete callback's
			// index points into currentProperties, so the names shown must keep the order those
			// lists had when Show was called.
			CustomHierarchyView.Show(parentNode.name, currentProperties.ConvertAllToList(qp => qp.Name), allProperties.ConvertAllToList(qp => qp.Name), (index) =>
			{
				// The picked property goes to the end of the chosen list, which makes it the
				// deepest grouping level.
				currentProperties.Add(allProperties[index]);
				allProperties.RemoveAt(index);
				Sort();

				ShowHierarchyView();

				ExecuteChanges(parentNode, currentProperties);
			},
			(index) =>
			{
				allProperties.Add(currentProperties[index]);
				// Sort only reorders allProperties, so currentProperties[index] still names the
				// removed entry when RemoveAt runs after it.
				Sort();
				currentProperties.RemoveAt(index);

				ShowHierarchyView();

				ExecuteChanges(parentNode, currentProperties);
			});
		}

		async void ExecuteChanges(HierarchyParentNode parentNode, List<IQualifiedProperty> nextProperties)
		{
			IProjectObject projectObject = parentNode.ProjectObject;
			IBimPropertiesHandler bimPropertiesHandler = projectObject.BimPropertiesHandler;
			if (bimPropertiesHandler == null)
			{
				return;
			}

			// The rebuild works on a copy, so later edits to currentProperties cannot change a
			// rebuild that is already running.
			List<IQualifiedProperty> myNextProperties = nextProperties.ToListCopy();

			// While a rebuild runs, a new request only replaces nextCall; with three quick edits
			// the first runs, the second is overwritten by the third, and only the first and third
			// rebuild.
			if (isWorking)
			{
				nextCall = () => ExecuteChanges(parentNode, myNextProperties.ToListCopy());
				return;
			}
			else
			{
				isWorking = true;
			}

			preUpdate();
			await TaskRunner.Yield();

			// With no chosen properties, the handler's default hierarchy is built instead of
			// groups.
			if (myNextProperties.Count < 1)
			{
				await TaskRunner.Run(() => bimPropertiesHandler.GenerateDefaultHierarchy(parentNode));
			}
			else
			{
				await TaskRunner.Run(() =>
				{
					// Every entity starts out ungrouped, and GroupByTerm removes ids from this set
					// as it places them.
					HashSet<int> ungroupedEntityIds = new HashSet<int>(bimPropertiesHandler.GetAllEntityIds());
					GroupByTerm(bimPropertiesHandler, myNextProperties, 0, parentNode, ungroupedEntityIds);
				});
			}

			// The node's stored property list changes only after the rebuild has finished.
			parentNode.CustomHierarchyProperties.Clear();
			parentNode.CustomHierarchyProperties.AddRange(myNextProperties);

			postUpdate.Invoke();

			isWorking = false;
			// isWorking is cleared first so that the queued call can start its own rebuild instead
			// of queuing again.
			nextCall?.Invoke();
			nextCall = null;
		}

		void Sort()
		{
			// Orders by Count descending, then by Name ascending; for example, counts 5 and 2 put
			// the 5 first, and equal counts fall back to name order.
			allProperties.Sort((x, y) =>
			{
				int c = x.Count.CompareTo(y.Count);
				if (c != 0)
				{
					return -c;
				}
				return x.Name.CompareTo(y.Name);
			});
		}
	}

	/// <summary>
	/// For example, a property named "Level" gives the catch-all group "Null Level".
	/// </summary>
	public static string NoGroupName(string groupName)
	{
		return "Null " + groupName;
	}

	/// <summary>
	/// Groups the ids in ungroupedEntityIds by their value for groupByList[depth]. Empty values are
	/// skipped, and an id is placed only the first time it is seen, because Remove fails
	/// afterwards. For example, with ids {1,2,3,4}, where 1 and 2 have A and 3 has B, the result is
	/// A{1,2}, B{3} and a null group {4}. SortedDictionary orders the groups by value. A group
	/// recurses one level deeper unless this is the last property. The null group always gets
	/// entity leaves directly.
	/// </summary>
	private static void GroupByTerm(IBimPropertiesHandler bimPropertiesHandler, List<IQualifiedProperty> groupByList, int depth, HierarchyParentNode parentNode, HashSet<int> ungroupedEntityIds)
	{
		IQualifiedProperty qualifiedProperty = groupByList[depth];

		SortedDictionary<string, HashSet<int>> value2EntityIds = new SortedDictionary<string, HashSet<int>>();

		foreach (EntityAttributeValue value in bimPropertiesHandler.GetAttributeValuesByQualifiedProperty(qualifiedProperty))
		{
			if (string.IsNullOrEmpty(value.Value))
				continue;

			if (!ungroupedEntityIds.Remove(value.EntityId))
				continue;

			if (!value2EntityIds.TryGetValue(value.Value, out HashSet<int> groupEntities))
			{
				groupEntities = new HashSet<int>();
				value2EntityIds.Add(value.Value, groupEntities);
			}

			groupEntities.Add(value.EntityId);
		}

		foreach (KeyValuePair<string, HashSet<int>> kv_value2EntityIds in value2EntityIds)
		{
			string name = kv_value2EntityIds.Key;
			HashSet<int> groupEntities = kv_value2EntityIds.Value;

			HierarchyParentNode groupNode = CreateGroupNode(parentNode, name);

			if (depth == groupByList.Count - 1)
			{
				CreateGroupChildNodes(bimPropertiesHandler, groupNode, groupEntities);
			}
			else
			{
				GroupByTerm(bimPropertiesHandler, groupByList, depth + 1, groupNode, groupEntities);
			}
		}

		if (ungroupedEntityIds.Count > 0)
		{
			HierarchyParentNode groupNode = CreateGroupNode(parentNode, NoGroupName(qualifiedProperty.Name));
			CreateGroupChildNodes(bimPropertiesHandler, groupNode, ungroupedEntityIds);
		}
	}

	private static HierarchyParentNode CreateGroupNode(HierarchyParentNode parentNode, string groupName)
	{
		HierarchyParentNode groupNode = new HierarchyParentNode(parentNode)
		{
			entityId = CustomNodeId,
			name = groupName
		};
		parentNode.Children.Add(groupNode);
		return groupNode;
	}

	private static void CreateGroupChildNodes(IBimPropertiesHandler bimPropertiesHandler, HierarchyParentNode parentNode, HashSet<int> groupEntities)
	{
		// One leaf per entity, named through the handler, in HashSet enumeration order.
		foreach (int entityId in groupEntities)
		{
			string name = bimPropertiesHandler.GetEntityName(entityId);

			parentNode.Children.Add(new HierarchyNode(parentNode)
			{
				entityId = entityId,
				name = name
			});
		}
	}
}
