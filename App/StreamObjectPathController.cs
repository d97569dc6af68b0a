/*
 * Draws a trail of recorded positions for each selected stream object. ShowPath and HidePath are
 * driven by selection add and remove events. ShowPath takes a pooled PathRenderer under one shared
 * parent and schedules a rebuild whenever the object's data list changes. Changes to playback
 * bounds, path range or current time re-run every shown path; in TimelineBounds mode, time changes
 * are skipped. Visibility changes only toggle renderers. UpdatePath binary-searches the time
 * window, anchors the renderer at the first point and hands the points and matching timestamps to
 * the renderer and its keyframes. Dispose undoes every subscription and releases everything.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Placement;
using Esri.HPFramework;
using UnityEngine;
using static LorsaniaSensGridInstrument;
using VALVIDEX;

#pragma warning disable CS0067

public class StreamObjectPathController : IDisposable
{
    public readonly IStreamedObjectSelection Selection;
    public readonly IAssetReferencesPC AssetReferences;
    public readonly ISceneRaycaster SceneRaycaster;
    public readonly IStreamTimelinePlaybackControls PlaybackControls;
    public readonly IStreamTimeline StreamTimeline;
    public readonly IStreamObjectSettings Settings;

    public StreamObjectPathController(IStreamedObjectSelection selection, IAssetReferencesPC assetReferences, ISceneRaycaster sceneRaycaster,
        IStreamTimelinePlaybackControls playbackControls, IStreamTimeline streamTimeline, IStreamObjectSettings settings)
    {
        this.Selection = selection;
        this.AssetReferences = assetReferences;
        this.SceneRaycaster = sceneRaycaster;
        this.PlaybackControls = playbackControls;
        this.StreamTimeline = streamTimeline;
        this.Settings = settings;
            
        Paths = new PrefabPool<PathRenderer>(AssetReferences.StreamObjectPathRendererPrefab);

        Selection.AddEvents(ShowPath, HidePath);
        PlaybackControls.StreamPlaybackBounds.OnValueChanged += UpdateSelectedPaths;
        StreamTimeline.CurrentDateTime.OnValueChanged += OnCurrentTimeChanged;
        Settings.PathsVisible.OnValueChanged += OnPathsVisibilityChanged;
        Settings.PathRange.OnValueChanged += UpdateSelectedPaths;
    }

    /// <summary>
    /// Holds the exact delegate subscribed to the object's data so HidePath can unsubscribe that
    /// same instance.
    /// </summary>
    public struct PathView
    {
        public PathRenderer renderer;
        public Action onDataChanged;
    }

    private readonly Dictionary<StreamObject, PathView> ObjectToPath = new();
    private readonly PrefabPool<PathRenderer> Paths;
    private Transform _pathParent;
    /// <summary>
    /// Excludes the Shapes layer, which paths and keyframes are placed on, so terrain raycasts do
    /// not hit the trails.
    /// </summary>
    private readonly static int LayerMask = ~(1 << LorsaniaLayers.Shapes);

    public void Dispose()
    {
        Selection.RemoveEvents(ShowPath, HidePath);
        PlaybackControls.StreamPlaybackBounds.OnValueChanged -= UpdateSelectedPaths;
        StreamTimeline.CurrentDateTime.OnValueChanged -= OnCurrentTimeChanged;
        Settings.PathsVisible.OnValueChanged -= OnPathsVisibilityChanged;
        Settings.PathRange.OnValueChanged -= UpdateSelectedPaths;

        // Iterates a copy of the keys because HidePath removes entries from the dictionary.
        foreach (var stream in new List<StreamObject>(ObjectToPath.Keys))
        {
            HidePath(stream);
        }
            
        Paths.Dispose();

        if (_pathParent != null)
        {
            UnityEngine.Object.Destroy(_pathParent.gameObject);
            _pathParent = null;
        }
    }

    private void OnPathsVisibilityChanged()
    {
        foreach (var pathView in ObjectToPath.Values)
        {
            pathView.renderer.SetRenderable(Settings.PathsVisible.Value);
            if (!pathView.renderer.TryGetComponent(out StreamObjectPathKeyframes keyframes)) 
                continue;
                
            keyframes.SetRendererEnabled(Settings.PathsVisible.Value);
        }
    }

    private void ShowPath(StreamObject stream)
    {
        var path = new PathData
        {
            Name = stream.DisplayName,
            GUID = stream.InstrumentId.ToString(),
            Positions = new List<Vector3>(),
            Width = 1f,
            Color = new VBColor32(242, 160, 91, 200),
            IsCurved = true,
        };
        
        // The parent is created lazily on the first show and shared by all renderers.
        if(_pathParent == null)
        {
            _pathParent = new GameObject($"{nameof(StreamObjectPathController)}").transform;
        }
            
        var renderer = Paths.Acquire(_pathParent);
        renderer.SetRenderable(Settings.PathsVisible.Value);
        renderer.gameObject.layer = LorsaniaLayers.Shapes;

        void UpdateAction() => UpdatePath(stream, path, renderer);
            
        var pathView = new PathView()
        {
            renderer = renderer,
            onDataChanged = () => DelayCall.AddUnique(UpdateAction),
        };
            
        ObjectToPath.Add(stream, pathView);
            
        stream.Item.Data.OnCollectionModified += pathView.onDataChanged;
        // The subscription fires only on later changes, so the first build is scheduled here.
        pathView.onDataChanged();
    }
        
    private void UpdateSelectedPaths()
    {
        foreach (var pathDataKvp in ObjectToPath)
        {
            pathDataKvp.Value.onDataChanged.Invoke();
        }
    }

    /// <summary>
    /// TimelineBounds does not depend on the current time; StreamPlaybackBounds changes drive that
    /// mode instead.
    /// </summary>
    private void OnCurrentTimeChanged()
    {
        // Timeline bounds range is handled by the playback bounds
        if (Settings.PathRange.Value == InstrumentPathRange.TimelineBounds)
        {
            return;
        }
            
        UpdateSelectedPaths();
    }

    private void UpdatePath(StreamObject stream, PathData path, PathRenderer renderer)
    {
        // The same PathData is reused across rebuilds, so old positions are cleared first.
        path.Positions.Clear();
            
        using var poolTimes = PooledList<DateTime>.Acquire();
            
        var datums = stream.Item.Data;
            
        if (datums.Count > 0)
        {
            var (start, end) = GetPathRangeBounds();

            // IndexOfDate returns the slot after an exact match. With timestamps [10,20,30] and
            // start 20 it gives 2, and the step back to 1 keeps the datum at 20.
            var dataStartIndex = IndexOfDate(datums, start);
            if (dataStartIndex > 0 && datums[dataStartIndex - 1].Timestamp == start)
            {
                dataStartIndex--;
            }
                
            // Clamp into the list; an index equal to Count means start is after every timestamp.
            if (dataStartIndex < 0)
            {
                dataStartIndex = 0;
            }
            else if(dataStartIndex >= datums.Count)
            {
                dataStartIndex = datums.Count - 1;
            }
                
            var datum = datums[dataStartIndex];
            // Example: [10,20,30] with start 40 clamps to index 2, and 30 < 40 moves to 3, so
            // datum is null and no path is built.
            if (datum.Timestamp < start)
            {
                dataStartIndex++;
                datum = dataStartIndex < datums.Count
                    ? datums[dataStartIndex]
                    : null;
            }

            if (datum != null && datum.Timestamp <= end)
            {
                var datumPosition = GetDatumPosition(datum);
                
                // The renderer is moved to the first point, which is stored as the local origin.
                // Later points are converted into its local space with InverseTransformPoint.
                var worldToLocal = renderer.transform;
                worldToLocal.position = datumPosition;
                    
                path.Positions.Add(Vector3.zero);
                
                // poolTimes stays index-aligned with path.Positions; SetKeyframes pairs them by
                // index.
                poolTimes.Add(datum.Timestamp);
                
                // Data must be in ascending Timestamp order for both the binary search and this
                // early break.
                for (int i = dataStartIndex + 1; i < datums.Count; i++)
                {
                    datum = datums[i];
                    
                    if (datum.Timestamp > end)
                    {
                        break;
                    }

                    datumPosition = GetDatumPosition(datum);
                    
                    datumPosition = worldToLocal.InverseTransformPoint(datumPosition);
                    
                    path.Positions.Add(datumPosition);
                    poolTimes.Add(datum.Timestamp);
                }
            }
        }
        // One point cannot form a line, so the renderer gets null to clear it, while the keyframes
        // still receive that single point.
        renderer.OnPathChanged(path.Positions.Count > 1 ? path : null);
        if (renderer.TryGetComponent(out StreamObjectPathKeyframes keyframes))
        {
            keyframes.SetRendererEnabled(Settings.PathsVisible.Value);
            keyframes.SetKeyframes(path.Positions, poolTimes, stream, renderer.Renderer.sharedMaterials);
        }
    }
        
    private Vector3 GetDatumPosition(Datum datum)
    {
        // Zero altitude is treated as missing and snapped to terrain; any other altitude is used
        // as recorded.
        if (datum.Altitude != 0.0)
        {
            return datum.PositionArcGis.ToVbPosition().ToWorldPosition();   
        }

        return GetTerrainPosition(datum.PositionArcGis.ToVbPosition());
    }

    /// <summary>
    /// Binary search returning the index after an exact match, else the first later timestamp. For
    /// [10,20,30]: date 20 gives 2, 25 gives 2, 5 gives 0 and 35 gives 3.
    /// </summary>
    public static int IndexOfDate(EventfulList<Datum> list, DateTime date)
    {
        var min = 0;
        var max = list.Count - 1;

        while (min <= max)
        {
            int mid = (min + max) / 2;
            DateTime value = list[mid].Timestamp;
                
            if (date == value)
            {
                return mid + 1;
            }
            else if (date < value)
            {
                max = mid - 1;
            }
            else
            {
                min = mid + 1;
            }
        }
            
        // Return the floor index - The next value greater than the value provided for which value returned was less that the target.
        return min;
    }

    /// <summary>
    /// Casts down from 100 units above the point; on a hit the point sits 1 unit above the surface,
    /// otherwise its own height is kept.
    /// </summary>
    private Vector3 GetTerrainPosition(VbPosition position)
    {
        var worldPosition = position.ToWorldPosition();
        var raycastStartPos = worldPosition;
        raycastStartPos.y += 100f;
        var ray = new Ray(raycastStartPos, Vector3.down);
        var hit = SceneRaycaster.RayCast(ray, LayerMask);
        
        if (hit.IsValid)
        {
            worldPosition.y = hit.Point.y + 1f;
        }

        return worldPosition;
    }

    private void HidePath(StreamObject stream)
    {
        // Objects without a path are ignored, so removing one twice does nothing.
        if (!ObjectToPath.TryGetValue(stream, out var view))
        {
            return;
        }

        stream.Item.Data.OnCollectionModified -= view.onDataChanged;
        
        ObjectToPath.Remove(stream);
        
        if (view.renderer != null)
        {
            // The path is cleared before the renderer goes back to the pool.
            view.renderer.OnPathChanged(null);
            Paths.Release(view.renderer);
        }
    }

    /// <summary>
    /// Centres a window on the current time (±30 min, ±12 h, ±3.5 d or ±15 d) or uses the playback
    /// bounds. Both ends are then clamped to the stream date range: Day at 06:00 with data from
    /// 00:00 gives start 00:00.
    /// </summary>
    private (DateTime start, DateTime end) GetPathRangeBounds()
    {
        var currentTime = StreamTimeline.CurrentDateTime.Value;
        var dateRange = StreamTimeline.StreamDateRange.Value;
        var (start, end) = Settings.PathRange.Value switch
        {
            InstrumentPathRange.TimelineBounds => (PlaybackControls.StreamPlaybackBounds.Value.StartDateTime, PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime),
            InstrumentPathRange.Hour => (currentTime.AddHours(-0.5), currentTime.AddHours(0.5)),
            InstrumentPathRange.Day => (currentTime.AddHours(-12), currentTime.AddHours(12)),
            InstrumentPathRange.Week => (currentTime.AddDays(-3.5), currentTime.AddDays(3.5)),
            InstrumentPathRange.Month => (currentTime.AddDays(-15), currentTime.AddDays(15)),
            _ => (PlaybackControls.StreamPlaybackBounds.Value.StartDateTime, PlaybackControls.StreamPlaybackBounds.Value.FinishDateTime)
        };

        start = ClampToRange(start, dateRange.StartDateTime, dateRange.FinishDateTime);
        end = ClampToRange(end, dateRange.StartDateTime, dateRange.FinishDateTime);
        
        return (start, end);
    }
        
    private DateTime ClampToRange(DateTime date, DateTime min, DateTime max)
    {
        if (date < min)
            return min;
        if (date > max)
            return max;
        return date;
    }
}
