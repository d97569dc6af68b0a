/*
 * Keeps an in-memory registry of box, cylinder and polygon work zones that changes only when
 * event-sourcing events are applied. The public Create, Edit, SetRemoved and SetTransform methods
 * never touch the dictionaries. They build a payload and send it through EventSourcingApi. The
 * private handlers registered in the constructor then apply each event to the dictionaries and
 * raise the matching C# event for listeners. The constructor registers every handler before
 * replaying the stored "workzone" events, and Dispose removes the same nine payload types. Live
 * zones sit in AllWorkZones and in their shape dictionary, while removed zones are moved aside
 * into RemovedWorkZones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Quanovia.Runtime.Common;

namespace VALVIDEX.Controller
{
    public class WorkZoneDataController : IWorkZoneDataController, IDisposable
    {
        public readonly IEventSourcingApi EventSourcingApi;
        public readonly IProjectObjectManager ProjectObjectManager;

        /// <summary>
        /// Each event starts with an empty handler, so the handlers can invoke it without a null
        /// check even when nothing has subscribed.
        /// </summary>
        public event Action<BoxZoneData> OnCreateBox = a => { };
        public event Action<BoxZoneData> OnEditBox = a => { };
        public event Action<CylinderZoneData> OnCreateCylinder = a => { };
        public event Action<CylinderZoneData> OnEditCylinder = a => { };
        public event Action<PolygonZoneData> OnCreatePolygon = a => { };
        public event Action<PolygonZoneData> OnEditPolygon = a => { };
        public event Action<WorkZoneData> OnEditProperties = a => { };
        public event Action<WorkZoneData> OnRemove = a => { };
        public event Action<WorkZoneData, bool> OnTransform = (a, b) => { };

        /// <summary>
        /// Keyed by the event object id, which the create methods below generate as a new GUID
        /// string.
        /// </summary>
        public Dictionary<string, WorkZoneData> AllWorkZones { get; } = new Dictionary<string, WorkZoneData>();
        public Dictionary<string, BoxZoneData> BoxZones { get; } = new Dictionary<string, BoxZoneData>();
        public Dictionary<string, CylinderZoneData> CylinderZones { get; } = new Dictionary<string, CylinderZoneData>();
        public Dictionary<string, PolygonZoneData> PolygonZones { get; } = new Dictionary<string, PolygonZoneData>();
        // Zones taken out by a remove event, kept so they can be restored.
        private readonly Dictionary<string, WorkZoneData> RemovedWorkZones = new Dictionary<string, WorkZoneData>();

        /// <summary>
        /// Passed to Safe in each create handler as the fallback colour for the incoming event's
        /// colour.
        /// </summary>
        public static readonly VBColor32 DefaultColor = new VBColor32(255, 127, 0, 75);
        
        public WorkZoneDataController(IEventSourcingApi eventSourcingApi, IProjectObjectManager projectObjectManager)
        {
            EventSourcingApi = eventSourcingApi;
            ProjectObjectManager = projectObjectManager;

            // Each Add binds one payload type to one handler. Dispose must remove the same types,
            // or a disposed controller keeps mutating its dictionaries when events arrive.
            EventSourcingApi.Callbacks.Add<WorkZoneCreateBoxData>(CreateBox);
            EventSourcingApi.Callbacks.Add<WorkZoneEditBoxData>(EditBox);

            EventSourcingApi.Callbacks.Add<WorkZoneCreateCylinderData>(CreateCylinder);
            EventSourcingApi.Callbacks.Add<WorkZoneEditCylinderData>(EditCylinder);

            EventSourcingApi.Callbacks.Add<WorkZoneCreatePolygonData>(CreatePolygon);
            EventSourcingApi.Callbacks.Add<WorkZoneEditPolygonData>(EditPolygon);

            EventSourcingApi.Callbacks.Add<WorkZoneEditData>(EditProperties);

            EventSourcingApi.Callbacks.Add<WorkZoneRemoveData>(Remove);

            EventSourcingApi.Callbacks.Add<WorkZoneTransformData>(Transform);

            // Replay runs after every callback is registered, so no stored workzone event is
            // replayed without a handler to apply it.
            EventSourcingApi.PlayCurrentForObjectType("workzone");
        }

        public void Dispose()
        {
            // Callbacks are removed by payload type alone. Remove and Add must stay in step when a
            // new event type is added.
            EventSourcingApi.Callbacks.Remove<WorkZoneCreateBoxData>();
            EventSourcingApi.Callbacks.Remove<WorkZoneEditBoxData>();

            EventSourcingApi.Callbacks.Remove<WorkZoneCreateCylinderData>();
            EventSourcingApi.Callbacks.Remove<WorkZoneEditCylinderData>();

            EventSourcingApi.Callbacks.Remove<WorkZoneCreatePolygonData>();
            EventSourcingApi.Callbacks.Remove<WorkZoneEditPolygonData>();

            EventSourcingApi.Callbacks.Remove<WorkZoneEditData>();

            EventSourcingApi.Callbacks.Remove<WorkZoneRemoveData>();

            EventSourcingApi.Callbacks.Remove<WorkZoneTransformData>();
        }

        /// <summary>
        /// Builds a box around the combined bounds of every model instance linked to the task. If
        /// no link yields bounds, it returns null with null data and sends no event. The bounds are
        /// axis-aligned, so the box uses identity rotation with bounds.min as its origin.
        /// </summary>
        public string CreateBoxFromBounds(ProgrammeTask task, out WorkZoneCreateBoxData data)
        {
            if (TryCalculateBounds(task, out Bounds bounds))
            {
                return CreateBoxFromBounds(task, bounds.min, Quaternion.identity, bounds.size, out data);
            }

            data = null;
            return null;
        }

        /// <summary>
        /// Only the min corner and the rotation pass through the transform. The size is used as
        /// given in the bounds' own units.
        /// </summary>
        public string CreateBoxFromBounds(ProgrammeTask task, Transform transform, Bounds bounds, out WorkZoneCreateBoxData data)
        {
            return CreateBoxFromBounds(task, transform.TransformPoint(bounds.min), transform.rotation, bounds.size, out data);
        }

        /// <summary>
        /// The zone is named after the task with " Work Zone" appended, and it links only to the
        /// task's UniqueId. Height takes size.z, Width takes size.x and Length takes size.y: size
        /// (4,3,2) gives height 2, width 4, length 3. The returned id exists in the dictionaries
        /// only once the CreateBox handler has applied the event.
        /// </summary>
        public string CreateBoxFromBounds(ProgrammeTask task, Vector3 position, Quaternion rotation, Vector3 size, out WorkZoneCreateBoxData data)
        {
            string uniqueId = Guid.NewGuid().ToString();

            VBColor32 color = task.Colour().ToVBColor32();
            data = new WorkZoneCreateBoxData(
                task.Name + " Work Zone",
                color,
                new HashSet<int> { task.UniqueId },
                VbTransformExtensions.From(position, rotation),
                GetBottomCorners(size),
                size.z,
                size.x,
                size.y);
            
            EventSourcingApi.SendEvent(uniqueId, data);

            return uniqueId;
        }

        /// <summary>
        /// Returns the four corners of the x-z rectangle at y = 0 in the order they go around its
        /// edge, not in a zigzag. For size (4,3,2), x = 0 yields (0,0,0) then (0,0,2), and x = 1
        /// yields (4,0,2) then (4,0,0).
        /// </summary>
        private static List<VbVector3> GetBottomCorners(Vector3 size)
        {
            List<VbVector3> corners = new List<VbVector3>(4);
            for (int x = 0; x <= 1; x++)
            {         
                // Go up or down in z depending on x value.
                int start;
                int end;
                int direction;
                if (x == 0)
                {
                    start = 0;
                    end = 2;
                    direction = 1;
                }
                else
                {
                    start = 1;
                    end = -1;
                    direction = -1;
                }

                // The end value is exclusive because of the != test, so the loop visits z = 0,1
                // when counting up and z = 1,0 when counting down.
                for (int z = start; z != end; z += direction)
                {
                    Vector3 pos = size.x * x * Vector3.right + size.z * z * Vector3.forward;
                    corners.Add(pos.ToVbVector3());
                }
            }
            return corners;
        }

        /// <summary>
        /// Merges the bounds from the task's BIM links, manual links and search-set links, and
        /// returns false when none of them produced bounds.
        /// </summary>
        private bool TryCalculateBounds(ProgrammeTask task, out Bounds bounds)
        {
            bounds = default;
            bool hasBounds = false;

            foreach (TaskBimLinks link in task.BimLinks)
            {
                EncapsulateBounds(link, ref hasBounds, ref bounds);
            }

            // Either of these may be null; EncapsulateBounds returns early for a null link.
            EncapsulateBounds(task.ManualBimLinks, ref hasBounds, ref bounds);
            EncapsulateBounds(task.SearchSetBimLinks, ref hasBounds, ref bounds);

            return hasBounds;
        }

        /// <summary>
        /// Skips the link when it is null, when its model's project object can't be found, or when
        /// the model linker reports no bounds for the linked instances.
        /// </summary>
        private void EncapsulateBounds(TaskBimLinks link, ref bool hasBounds, ref Bounds bounds)
        {
            if (link == null)
            {
                return;
            }
            
            ModelName modelName = link.ManagedModelName;
            if (!ProjectObjectManager.TryFindProjectObject(modelName, out IProjectObject projectObject) ||
                !projectObject.ModelLinker.TryGetInstanceBounds(link.GetLinkedInstances(projectObject), out Bounds newBounds))
            {
                return;
            }

            // Instance bounds are passed through the owning project object's transform, so that
            // bounds from different models can be merged together.
            newBounds = projectObject.transform.TransformBounds(newBounds);

            // The first result replaces the default bounds instead of being encapsulated into
            // them. The default is a zero-size box at the origin, and merging into it would always
            // stretch the result to include the origin.
            if (!hasBounds)
            {
                hasBounds = true;
                bounds = newBounds;
            }
            else
            {
                bounds.Encapsulate(newBounds);
            }
        }

        /// <summary>
        /// Copies the shape from a BoxZoneData into a create payload under a new GUID. Callers get
        /// the id back, but the zone appears only after the handler processes the event.
        /// </summary>
        public string CreateBox(string name, VBColor32 color, HashSet<int> taskIds, BoxZoneData box)
        {
            string uniqueId = Guid.NewGuid().ToString();
            
            WorkZoneCreateBoxData data = new WorkZoneCreateBoxData(
                name,
                color,
                taskIds,
                box.VbTransform,
                box.Positions,
                box.Height,
                box.Width,
                box.Length);
            
            EventSourcingApi.SendEvent(uniqueId, data);

            return uniqueId;
        }

        /// <summary>
        /// If the guid is not a live box, the EditBox handler ignores the event, so nothing
        /// changes.
        /// </summary>
        public void EditBox(string guid, BoxZoneData box)
        {
            WorkZoneEditBoxData data = new WorkZoneEditBoxData(
                box.VbTransform,
                box.Positions,
                box.Height,
                box.Width,
                box.Length);

            EventSourcingApi.SendEvent(guid, data);
        }

        public string CreateCylinder(string name, VBColor32 color, HashSet<int> taskIds, CylinderZoneData cylinder)
        {
            string uniqueId = Guid.NewGuid().ToString();
            
            // No positions are sent for a cylinder; its outline is carried only by the transform,
            // height and radius.
            WorkZoneCreateCylinderData data = new WorkZoneCreateCylinderData(
                name,
                color,
                taskIds,
                cylinder.VbTransform,
                null,
                cylinder.Height,
                cylinder.Radius);
            
            EventSourcingApi.SendEvent(uniqueId, data);

            return uniqueId;
        }
        public void EditCylinder(string guid, CylinderZoneData cylinder)
        {
            WorkZoneEditCylinderData data = new WorkZoneEditCylinderData(
                cylinder.VbTransform,
                cylinder.Height,
                cylinder.Radius);

            EventSourcingApi.SendEvent(guid, data);
        }

        public string CreatePolygon(string name, VBColor32 color, HashSet<int> taskIds, PolygonZoneData polygon)
        {
            string uniqueId = Guid.NewGuid().ToString();
            
            // ToList copies the positions into a new list, so later changes to the polygon's
            // collection don't alter the payload.
            WorkZoneCreatePolygonData data = new WorkZoneCreatePolygonData(
                name,
                color,
                taskIds,
                polygon.VbTransform,
                polygon.Positions.ToList(),
                polygon.Height);
            
            EventSourcingApi.SendEvent(uniqueId, data);

            return uniqueId;
        }

        public void EditPolygon(string guid, PolygonZoneData polygon)
        {
            WorkZoneEditPolygonData data = new WorkZoneEditPolygonData(
                polygon.VbTransform,
                polygon.Positions.ToList(),
                polygon.Height);

            EventSourcingApi.SendEvent(guid, data);
        }

        public void EditProperties(string guid, string name, VBColor32 color, HashSet<int> taskIds)
        {
            WorkZoneEditData data = new WorkZoneEditData(name, color, taskIds);
            
            EventSourcingApi.SendEvent(guid, data);
        }

        /// <summary>
        /// Removal and restore share one payload type; the flag decides which branch the Remove
        /// handler takes.
        /// </summary>
        public void SetRemoved(string guid, bool removed)
        {
            EventSourcingApi.SendEvent(guid, new WorkZoneRemoveData(removed));
        }

        /// <summary>
        /// This is the only send here that passes success and failure callbacks through to
        /// EventSourcingApi.
        /// </summary>
        public void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure)
        {
            WorkZoneTransformData data = new WorkZoneTransformData(transform);

            EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an id already in AllWorkZones. Because that
        /// call comes first, a duplicate create changes no dictionary and raises no event.
        /// </summary>
        private void CreateBox(IEvent<WorkZoneCreateBoxData> iEvent)
        {
            string id = iEvent.ObjectId;
            WorkZoneCreateBoxData createData = iEvent.Data;
            // The colour that Safe resolves is written back onto the event's payload object before
            // the zone is built from it.
            createData.Color = createData.Color.Safe(DefaultColor);

            BoxZoneData data = new BoxZoneData(id, createData);
            // UnionWith throws on a null collection, so a create event without task ids keeps the
            // zone's own set as it is.
            if (createData.TaskIds != null)
            {
                data.TaskIds.UnionWith(createData.TaskIds);
            }
            AllWorkZones.Add(id, data);
            BoxZones.Add(id, data);
            OnCreateBox(data);
        }

        private void CreateCylinder(IEvent<WorkZoneCreateCylinderData> iEvent)
        {
            string id = iEvent.ObjectId;
            WorkZoneCreateCylinderData createData = iEvent.Data;
            // Same colour fallback and ordering as the box create handler.
            createData.Color = createData.Color.Safe(DefaultColor);
               
            CylinderZoneData data = new CylinderZoneData(id, createData);
            if (createData.TaskIds != null)
            {
                data.TaskIds.UnionWith(createData.TaskIds);
            }
            AllWorkZones.Add(id, data);
            CylinderZones.Add(id, data);
            OnCreateCylinder(data);
        }

        private void CreatePolygon(IEvent<WorkZoneCreatePolygonData> iEvent)
        {
            string id = iEvent.ObjectId;
            WorkZoneCreatePolygonData createData = iEvent.Data;
            createData.Color = createData.Color.Safe(DefaultColor);
            
            PolygonZoneData data = new PolygonZoneData(id, createData);
            if (createData.TaskIds != null)
            {
                data.TaskIds.UnionWith(createData.TaskIds);
            }
            AllWorkZones.Add(id, data);
            PolygonZones.Add(id, data);
            OnCreatePolygon(data);
        }
        
        /// <summary>
        /// Ids that are not in BoxZones are ignored. This includes removed zones and zones of
        /// another shape.
        /// </summary>
        private void EditBox(IEvent<WorkZoneEditBoxData> iEvent)
        {
            string id = iEvent.ObjectId;

            if (!BoxZones.TryGetValue(id, out BoxZoneData boxData))
            {
                return;
            }

            WorkZoneEditBoxData editData = iEvent.Data;
            boxData.VbTransform = editData.Transform;
            // ConvertAll builds a new Vector3 list, so the zone does not share the payload's list.
            boxData.Positions = editData.Positions.ConvertAll(x => x.ToVector3());
            boxData.Height = editData.Height;
            boxData.Width = editData.Width;
            boxData.Length = editData.Length;
            
            OnEditBox(boxData);
        }

        private void EditCylinder(IEvent<WorkZoneEditCylinderData> iEvent)
        {
            string id = iEvent.ObjectId;
            
            if (!CylinderZones.TryGetValue(id, out CylinderZoneData cylinderData))
            {
                return;
            }

            WorkZoneEditCylinderData editData = iEvent.Data;
            cylinderData.VbTransform = editData.Transform;
            cylinderData.Height = editData.Height;
            cylinderData.Radius = editData.Radius;
            // The stored circle positions are rebuilt after the transform, height and radius are
            // updated.
            cylinderData.GenerateCirclePositions();
            
            OnEditCylinder(cylinderData);
        }
        
        private void EditPolygon(IEvent<WorkZoneEditPolygonData> iEvent)
        {
            string id = iEvent.ObjectId;
            
            if (!PolygonZones.TryGetValue(id, out PolygonZoneData polygonData))
            {
                return;
            }
            
            WorkZoneEditPolygonData editData = iEvent.Data;
            polygonData.VbTransform = editData.Transform;
            polygonData.Positions = editData.Positions.ConvertAll(x => x.ToVector3());
            polygonData.Height = editData.Height;
            
            OnEditPolygon(polygonData);
        }

        private void EditProperties(IEvent<WorkZoneEditData> iEvent)
        {
            string id = iEvent.ObjectId;
            
            // The lookup uses AllWorkZones, so name, colour and task edits apply to every shape
            // type.
            if (!AllWorkZones.TryGetValue(id, out WorkZoneData workZoneData))
            {
                return;
            }
            
            WorkZoneEditData editData = iEvent.Data;
            // Force the zones to be visible.
            editData.Color = editData.Color.ClampMinAlpha(10);
            workZoneData.Name = editData.Name;
            workZoneData.Color = editData.Color;
            // The zone's set is replaced by the event's own set object, not merged as in the
            // create handlers.
            workZoneData.TaskIds = editData.TaskIds;
            OnEditProperties(workZoneData);
        }
        
        /// <summary>
        /// A removed zone leaves all dictionaries and is kept aside; a Removed flag of false puts
        /// it back and announces it again through its create event.
        /// </summary>
        private void Remove(IEvent<WorkZoneRemoveData> iEvent)
        {
            string id = iEvent.ObjectId;
            WorkZoneRemoveData editData = iEvent.Data;

            // This is the restore branch. If the id is not in RemovedWorkZones, including an id
            // that was never removed, the event does nothing.
            if (!editData.Removed)
            {
                if (RemovedWorkZones.Remove(id, out WorkZoneData removedZone))
                {
                    removedZone.Removed = false;
                    // The indexer is used instead of Add, so restoring overwrites any entry
                    // already under that id instead of throwing.
                    AllWorkZones[id] = removedZone;
                    // A zone that is none of the three shape types is restored only to
                    // AllWorkZones, and no event is raised for it.
                    switch (removedZone)
                    {
                        case BoxZoneData box:
                            BoxZones[id] = box;
                            OnCreateBox(box);
                            break;
                        case CylinderZoneData cylinder:
                            CylinderZones[id] = cylinder;
                            OnCreateCylinder(cylinder);
                            break;
                        case PolygonZoneData polygon:
                            PolygonZones[id] = polygon;
                            OnCreatePolygon(polygon);
                            break;
                    }
                }
                return;
            }
            
            // Removing an id that is unknown or already removed does nothing, so repeated remove
            // events are harmless.
            if (!AllWorkZones.TryGetValue(id, out WorkZoneData workZoneData))
            {
                return;
            }

            workZoneData.Removed = editData.Removed;

            // The zone is removed from all three shape dictionaries without checking its type;
            // Dictionary.Remove just returns false for a missing key.
            AllWorkZones.Remove(id);
            BoxZones.Remove(id);
            CylinderZones.Remove(id);
            PolygonZones.Remove(id);
            RemovedWorkZones[id] = workZoneData;
            OnRemove(workZoneData);
        }
        
        /// <summary>
        /// Applies to any shape type. Only VbTransform is replaced, and listeners also receive the
        /// result of ShouldIgnore for this event.
        /// </summary>
        private void Transform(IEvent<WorkZoneTransformData> iEvent)
        {
            string id = iEvent.ObjectId;
            
            if (!AllWorkZones.TryGetValue(id, out WorkZoneData workZoneData))
            {
                return;
            }

            WorkZoneTransformData transformData = iEvent.Data;
            workZoneData.VbTransform = transformData.Transform;
            OnTransform(workZoneData, transformData.ShouldIgnore(iEvent));
        }
    }
}
