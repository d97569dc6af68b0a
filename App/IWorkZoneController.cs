/*
 * Work zones in a dictionary keyed by string, a settable visibility flag, and events for created,
 * removed and edited shape objects.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using VALVIDEX;

public interface IWorkZoneController
{
    event Action<IShapeObject> OnCreated;
    event Action<IShapeObject> OnRemoved;
    event Action<IShapeObject> OnEdited;

    bool WorkZonesVisible { get; set; }
    Dictionary<string, IWorkZoneObject> AllWorkZones { get; }
}
