using UnityEngine;

// A canvas overlay on the environment but is not the main canvas
public class SceneOverlayCanvas : MonoBehaviour, ISceneOverlayCanvas
{
}
