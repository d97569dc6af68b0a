/*
 * Drives the XR player rig. It merges the left and right teleport input actions into one
 * OnTeleportActivated event, which passes true when either action is performed and false when it
 * is cancelled. Show places the object at a given transform and activates it, and Hide deactivates
 * it and re-centres the rig.
 */
using System;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class XRPlayer : MonoBehaviour, IXRPlayer
{
    [field: SerializeField]
    public InputActionReference TeleportActivationRightRef { get; private set; }

    [field: SerializeField]
    public InputActionReference TeleportActivationLeftRef { get; private set; }

    [field: SerializeField]
    public GameObject Rig { get; private set; }

    public Transform RigTransform => Rig.transform;

    public event Action<bool> OnTeleportActivated;

    protected virtual void Awake()
    {
        TeleportActivationRightRef.action.performed += OnTeleportActivate;
        TeleportActivationRightRef.action.canceled += OnTeleportCancel;

        TeleportActivationLeftRef.action.performed += OnTeleportActivate;
        TeleportActivationLeftRef.action.canceled += OnTeleportCancel;
    }

    private void OnTeleportActivate(InputAction.CallbackContext context)
    {
        OnTeleportActivated?.Invoke(true);
    }

    private void OnTeleportCancel(InputAction.CallbackContext context)
    {
        OnTeleportActivated?.Invoke(false);
    }

    public void Show(VbTransform vbTransform)
    {
        // Positions the object before activating it, so it first appears at the requested
        // transform.
        vbTransform.Apply(transform, true);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // Resets the rig's local offset to zero, so the next Show starts with the rig at this
        // object's origin.
        Rig.transform.localPosition = Vector3.zero;
    }
}
