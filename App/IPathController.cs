/*
 * Tracks path objects by string key, switches their visibility on and off, and announces each
 * creation and removal.
 */
using VALVIDEX;
using System;
using System.Collections.Generic;

public interface IPathController
{
    event Action<IPathObject> OnCreated;
    event Action<IPathObject> OnRemoved;

    bool PathsVisible { get; set; }

    Dictionary<string, IPathObject> GuidToPath { get; }
}
