using UnityEngine;

/// <summary>
/// Base class for representing an interactive object.
/// It provides methods to manipulate defined values.
/// </summary>
public abstract class Interactive : MonoBehaviour, IInteractive
{
    /// <summary>
    /// The prefab of the interactive.
    /// </summary>
    [field: SerializeField, Header("Prefab Elements")] 
    public GameObject Prefab { get; private set; }

    /// <summary>
    /// The virtual camera of the interactive.
    /// </summary>
    [field: SerializeField] 
    public GameObject VirtualCamera { get; private set; }

    /// <summary>
    /// The options of the interactive.
    /// </summary>
    [field: SerializeField, Header("Options")] 
    public string[] Options { get; private set; }

    /// <inheritdoc/>
    public bool IsMovementLocked => enabled;

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public abstract void InvertMouseY(bool isInverted);

    /// <summary>
    /// Locks the movement of the interactive.
    /// </summary>
    /// <param name="locked">If true movement will be locked; otherwise, it will be unlocked.</param>
    protected abstract void LockMovement(bool locked);

    ///<inheritdoc/>
    public void Show(VbTransform vbTransform)
    {
        // The root takes the drop pose first; the prefab is then reset to zero under it, so it
        // appears exactly at the drop point.
        vbTransform.Apply(transform, true);
        SetObjectsActive(true);
        ResetPositions();
    }

    ///<inheritdoc/>
    public void Hide()
    {
        SetObjectsActive(false);
    }

    /// <summary>
    /// Sets the active state of the interactive.
    /// </summary>
    /// <param name="isActive">Indicates whether the interactive should be active.</param>
    protected void SetObjectsActive(bool isActive)
    {
        Prefab.SetActive(isActive);
        VirtualCamera.SetActive(isActive);
    }

    /// <inheritdoc/>
    public void ResetPositions()
    {
        Prefab.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        // After a show or reset the interactive stays frozen until a key is pressed, so it does
        // not move at once.
        LockMovement(true);
        enabled = true;
    }

    /// <summary>
    /// Updates the interactive by unlocking its movement when any key is pressed.
    /// </summary>
    protected virtual void Update()
    {
        // Any key, including the mode hotkeys, unlocks movement and stops this check until the
        // next reset.
        if (Input.anyKey)
        {
            enabled = false;
            LockMovement(false);
        }
    }
}
