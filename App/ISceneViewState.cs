/*
 * Holds the scene view's mode flags as observable values: all, scene filter, 4D, timeline filter
 * mode and filter sync.
 */
using Deets;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public interface ISceneViewState
{
    EventfulValue<bool> AllModeActive { get; }
    EventfulValue<bool> SceneFilterModeActive { get; }
    EventfulValue<bool> FourDeeModeActive { get; }
    EventfulValue<TimelineFilterMode> TimelineFilterMode { get; }
    EventfulValue<bool> SyncSceneFilter { get; }
}
