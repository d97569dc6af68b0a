/*
 * Builds task links for the selected shapes, with one link per programme task that any of them
 * refers to. The shapes are grouped by task, and each link shows how many shapes refer to that
 * task and can select them all. As in the annotation provider, the closure in _updateAction is
 * rebuilt on each ProvideData call and rerun whenever the measurement, path or work zone
 * controller reports an OnEditProperties event. Dispose clears that closure and removes all three
 * subscriptions.
 */
using System;
using VALVIDEX.Controller;
using Deets;
using System.Collections.Generic;
using UnityEngine.Events;

public class ShapeTaskLinksDataProvider : IInspectorDataProvider, IDisposable
{
    public Feature Feature => Features.Shapes;

    public readonly IActiveTask ActiveTask;
    public readonly ISelection Selection;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IMeasurementDataController Measurements;
    public readonly IPathDataController Paths;
    public readonly IWorkZoneDataController WorkZones;

    public ShapeTaskLinksDataProvider(IActiveTask activeTask,
                                      ISelection selection,
                                      IProgrammeDataController programmeDataController,
                                      IMeasurementDataController measurements,
                                      IPathDataController paths,
                                      IWorkZoneDataController workZones)
    {
        ActiveTask = activeTask;
        Selection = selection;
        ProgrammeDataController = programmeDataController;
        Measurements = measurements;
        Paths = paths;
        WorkZones = workZones;
        // The same handler serves all three controllers, because any shape edit may change task
        // ids.
        measurements.OnEditProperties += OnEditProperties;
        paths.OnEditProperties += OnEditProperties;
        workZones.OnEditProperties += OnEditProperties;
    }

    public void Dispose()
    {
        _updateAction = null;
        Measurements.OnEditProperties -= OnEditProperties;
        Paths.OnEditProperties -= OnEditProperties;
        WorkZones.OnEditProperties -= OnEditProperties;
    }

    private void OnEditProperties(IShapeData shapeData)
    {
        _updateAction?.Invoke();
    }

    private Action _updateAction;

    public void ProvideData(InspectorData data)
    {
        _updateAction = null;
        // _updateAction is already cleared, so without a current programme no later edit event
        // rebuilds links.
        if (ProgrammeDataController.CurrentProgramme == null) return;
        if (data.Targets.TryConvertAny(out List<IShapeData> shapes))
        {
            GatherLinks(data, shapes);
        }
    }

    private void GatherLinks(InspectorData data, IEnumerable<IShapeData> shapeDatas)
    {
        List<TaskLinkData> links = new();
        var eventfulLinks = data.GetOrCreate<TaskLinkList>();

        _updateAction = () =>
        {
            UpdateAction();
            eventfulLinks.InvokeOnValueChanged();
        };
        UpdateAction();

        void UpdateAction()
        {
            // The dictionary comes from a pool and goes back at the end of UpdateAction, so it
            // must not be kept past that point.
            Dictionary<ProgrammeTask, List<IShapeData>> results = ObjectPool.AcquireDictionary<ProgrammeTask, List<IShapeData>>();
            // Only the links this closure added before are removed, so other providers' entries in
            // the shared list remain.
            foreach (var link in links)
            {
                eventfulLinks.Value.Remove(link);
            }
            links.Clear();
            var idToTask = ProgrammeDataController.CurrentProgramme.TaskMap;
            foreach (var shapeData in shapeDatas)
            {
                if (!shapeData.TaskIds.IsNullOrEmpty())
                {
                    foreach (var id in shapeData.TaskIds)
                    {
                        // Ids not found in the current TaskMap are ignored.
                        if (idToTask.TryGetValue(id, out var task))
                        {
                            // Shapes are grouped by task: two shapes that both list task 7 give
                            // one entry with two shapes, shown as "2".
                            if (!results.TryGetValue(task, out var shapes))
                            {
                                shapes = new List<IShapeData>();
                                results.Add(task, shapes);
                            }
                            shapes.Add(shapeData);
                        }
                    }
                }
            }
            if (results.Count > 0)
            {
                foreach (var pair in results)
                {
                    var task = pair.Key;
                    var shapes = pair.Value;
                    // The first action activates the task, and the second selects every shape
                    // grouped under it.
                    links.Add(new TaskLinkData(task, shapes.Count.ToString(), () => ActiveTask.Value = task, () => Selection.SetContents(shapes)));
                }
                // Links are sorted by task name before being appended; nothing is appended when no
                // task matched.
                links.Sort();
                eventfulLinks.Value.AddRange(links);
            }
            ObjectPool.Release(results);
        }
    }
}
