/*
 * Declares the work zone store: one combined dictionary and one each for box, cylinder and polygon
 * zones, all keyed by string. Create calls return a string; edits, removal and transforms take it
 * as guid. Each shape has its own create and edit events, and properties, removal and transform
 * share events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IWorkZoneDataController
{
    Dictionary<string, WorkZoneData> AllWorkZones { get; }
    Dictionary<string, BoxZoneData> BoxZones { get; }
    Dictionary<string, CylinderZoneData> CylinderZones { get; }
    Dictionary<string, PolygonZoneData> PolygonZones { get; }

    event Action<BoxZoneData> OnCreateBox;
    event Action<BoxZoneData> OnEditBox;
    event Action<CylinderZoneData> OnCreateCylinder;
    event Action<CylinderZoneData> OnEditCylinder;
    event Action<PolygonZoneData> OnCreatePolygon;
    event Action<PolygonZoneData> OnEditPolygon;
    event Action<WorkZoneData> OnEditProperties;
    event Action<WorkZoneData> OnRemove;
    event Action<WorkZoneData, bool> OnTransform;

    /// <summary>
    /// Builds a box from a programme task and returns its key, with the created box data in the out
    /// parameter. The second overload also takes a transform and bounds.
    /// </summary>
    string CreateBoxFromBounds(VALVIDEX.Controller.ProgrammeTask task, out WorkZoneCreateBoxData data);
    string CreateBoxFromBounds(VALVIDEX.Controller.ProgrammeTask task, Transform transform, Bounds bounds, out WorkZoneCreateBoxData data);

    string CreateBox(string name, VBColor32 color, HashSet<int> taskIds, BoxZoneData box);

    string CreateCylinder(string name, VBColor32 color, HashSet<int> taskIds, CylinderZoneData cylinder);

    string CreatePolygon(string name, VBColor32 color, HashSet<int> taskIds, PolygonZoneData polygon);

    void EditBox(string guid, BoxZoneData box);

    void EditCylinder(string guid, CylinderZoneData cylinder);

    void EditPolygon(string guid, PolygonZoneData polygon);

    void EditProperties(string guid, string name, VBColor32 color, HashSet<int> taskIds);

    void SetRemoved(string guid, bool removed);

    /// <summary>
    /// The outcome comes back through callbacks: onSuccess receives the event, and onFailure
    /// receives nothing.
    /// </summary>
    void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure);
}
