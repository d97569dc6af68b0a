using Unity.Collections;
using UnityEngine;

/// For out of scene global data that have to be accessed via a static class such as SceneManager.
public interface IApplicationEvents {
   /// <summary>
   /// Static hooks for app-wide lifecycle changes. The bool on OnApplicationPaused is true when the
   /// app pauses.
   /// </summary>
   event System.Action OnApplicationClosed;
   event System.Action<bool> OnApplicationPaused;
}
