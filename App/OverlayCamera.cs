/*
 * Each frame, matches the overlay camera's aspect to the scene view area and sets its canvas scale
 * to ScaleMultiplier times screen height over area height. For example, a 540-high area on a
 * 1080-high screen gives a factor of 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayCamera : BaseCamera, IOverlayCamera
{
    [field: SerializeField]
    public CanvasScaler OverlayCanvasScaler { get; private set; }
    [field: SerializeField]
    public float ScaleMultiplier { get; private set; } = 1;

    protected virtual void Update()
    {
        if (SceneViewArea.Instance == null)
        {
            return;
        }

        Rect viewRect = SceneViewArea.Instance.Transform.rect;

        Camera.aspect = viewRect.width / viewRect.height;
        OverlayCanvasScaler.scaleFactor = ScaleMultiplier * (Screen.height / viewRect.height);
    }
}
