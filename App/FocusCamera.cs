using Esri.HPFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using ScreenPoint = UnityEngine.Vector3;

/// <summary>
/// Frames the current selection on the F key or on request. Registered before-focus coroutines run
/// first, in the order they were added.
/// </summary>
public class FocusCamera : MonoBehaviour, IKeyInputHandler, IFocusCamera
{
    [field: SerializeField]
    public Camera Camera { get; private set; }

    [Inject]
    public readonly IKeyInputManager KeyInputManager;

    [Inject]
    public readonly ISelectionBounds SelectionBounds;

    public event Action<Bounds> OnFocus = delegate { };

    private const float _defaultCameraFrameSize = 0.7f;

    /// <summary>
    /// Each entry is called on every focus to get a fresh enumerator, so one entry can run any
    /// number of times.
    /// </summary>
    private readonly List<Func<IEnumerator>> BeforeFocus = new();

    public void AddBeforeFocus(Func<IEnumerator> getBeforeFocus)
    {
        BeforeFocus.Add(getBeforeFocus);
    }

    public void RemoveBeforeFocus(Func<IEnumerator> getBeforeFocus)
    {
        BeforeFocus.Remove(getBeforeFocus);
    }

    public void FocusSelectedObject()
    {
        StartCoroutine(FocusSelectedObjects(_defaultCameraFrameSize));
    }

    /// <param name="cameraFrameSize">
    /// Sets how much of the screen the target items fill. Default value is 0.7.
    /// Larger values bring the camera closer to the target items.
    /// </param>
    public void FocusSelectedObject(float cameraFrameSize)
    {
        StartCoroutine(FocusSelectedObjects(cameraFrameSize));
    }

    protected virtual void OnEnable()
    {
        KeyInputManager.AddHandler(this);
    }

    protected virtual void OnDisable()
    {
        KeyInputManager.RemoveHandler(this);
    }

    KeyInputPriority IKeyInputHandler.KeyPriority { get { return KeyInputPriority.Navigation; } }
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.F };
    void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
    {
        if (keyEvent.Key != KeyCode.F || keyEvent.Phase != KeyInputPhase.Started)
        {
            return;
        }

        // Consuming the key stops lower-priority handlers from also acting on the same F press.
        keyEvent.Use();
        StartCoroutine(FocusSelectedObjects(_defaultCameraFrameSize));
    }

    /// <summary>
    /// Before-focus coroutines run one after another and advance once per frame, so their changes
    /// are applied before the bounds are read. A null enumerator is skipped. When there are no
    /// bounds, the camera stays put and OnFocus is not raised.
    /// </summary>
    private IEnumerator FocusSelectedObjects(float cameraFrameSize)
    {
        for (int i = 0; i < BeforeFocus.Count; i++)
        {
            var getCoroutine = BeforeFocus[i];
            var coroutine = getCoroutine();
            if (coroutine != null)
            {
                while (coroutine.MoveNext())
                {
                    yield return null;
                }
            }
        }

        if (SelectionBounds.TryGetBounds(out var fullBounds))
        {
            Focus(fullBounds, cameraFrameSize);
        }
    }

    // Places the camera so that the objects are centered in the Camera's view and fill the given share of it.
    private void Focus(Bounds bounds, float cameraFrameSize)
    {
        // Rotation the camera will look at the bounds with.
        Quaternion cameraRotation = this.GetBoundsCameraQuaternion(ref bounds);

        // Creation of the worldspace coordinates from the camera aligned bounds
        Bounds cameraAlignedBounds = GetRelativeBounds(ref bounds, cameraRotation);
        ScreenPoint cameraAlignedExtents = cameraAlignedBounds.extents;

        // Distance to look from outside
        float framingDistance = GetCameraFramingDistance(cameraAlignedExtents, Camera, cameraFrameSize);

        // The camera is set back from the bounds center along its view direction. With framingDistance 20
        // it ends up 20 units behind the center.
        Camera.transform.position = bounds.center - (cameraRotation * Vector3.forward) * framingDistance;

        // Listeners such as the orbit camera move their pivot to the bounds center after the
        // camera has moved.
        OnFocus?.Invoke(bounds);
    }

    protected virtual Quaternion GetBoundsCameraQuaternion(ref Bounds bounds)
    {
        return Camera.transform.rotation;
    }

    public Bounds GetRelativeBounds(ref Bounds bounds, Quaternion boundsCamQuat)
    {
        // Starts as a zero-size box at the rotated center, so that only the encapsulated corner
        // points grow it.
        Bounds rotatedBounds = new Bounds(Quaternion.Inverse(boundsCamQuat) * bounds.center, Vector3.zero);

        // Calculate bounds in new rotation
        Vector3 vecCenter = bounds.center;
        Vector3 vecExtents = bounds.extents;

        // -1 and 1 being the bounds of the boxes extents
        for (int i = -1; i <= 1; i += 2)
        {
            for (int j = -1; j <= 1; j += 2)
            {
                for (int k = -1; k <= 1; k++)
                {
                    Vector3 worldPoint = vecCenter + new Vector3(i * vecExtents.x, j * vecExtents.y, k * vecExtents.z);
                    rotatedBounds.Encapsulate(Quaternion.Inverse(boundsCamQuat) * worldPoint);
                }
            }
        }

        return rotatedBounds;
    }

    /// <summary>
    /// Returns the distance at which the extents fill screenPercentage of the view height or width.
    /// For example, with a 60° fov, tan(30°) ≈ 0.577; an extent y of 5 at share 0.7 gives 5 / 0.7 /
    /// 0.577 ≈ 12.4. The z extent is added so that the near face, not the center, sits at that
    /// distance.
    /// </summary>
    private static float GetCameraFramingDistance(ScreenPoint camSpaceExtents, Camera camera, float screenPercentage)
    {
        // Get the horzon size at distance = 1
        float fov = camera.fieldOfView;
        float tanFov = Mathf.Tan(Mathf.Deg2Rad * (fov * 0.5f));

        // Objects Height
        float distHeight = camSpaceExtents.y / screenPercentage / tanFov;

        // Matches the Width
        float cHFov = Camera.VerticalToHorizontalFieldOfView(fov, camera.aspect);
        float tanHFov = Mathf.Tan(Mathf.Deg2Rad * (cHFov * 0.5f));
        float distWidth = camSpaceExtents.x / screenPercentage / tanHFov;

        // Take the bigger value, so that the whole object is always in view
        return Mathf.Max(distHeight, distWidth) + camSpaceExtents.z;
    }
}
