/*
 * Declares a disposable controller that focuses a resource, and a rows view that refreshes all
 * rows and reports each updated row.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public interface IResourceTimelineRowsController : IDisposable
{
    void FocusResource(ProgrammeResource resource);
}

public interface IResourceTimelineRowsView
{
    event Action<ResourceTimelineRowView> OnRowUpdated;

    void RefreshAll();
}
