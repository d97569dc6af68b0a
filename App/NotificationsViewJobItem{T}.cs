/*
 * Abstract Unity list item that displays one notification. Assigning Notification stores it,
 * copies its text into the input field and its status into the indicator set. Pointer-enter
 * consumes the event unless an earlier handler already used it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class NotificationsViewJobItem<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    where T : IBaseNotification
{
    private T _notification;

    [field: SerializeField]
    public TMP_InputField Text { get; private set; }

    [field: SerializeField]
    public NotificationStatusObjectSet StatusIndicators { get; private set; }

    public virtual T Notification
    {
        get => _notification;
        set
        {
            _notification = value;
            Text.text = value.Text;

            StatusIndicators.Status = value.Status;
        }
    }

    public virtual void OnPointerEnter(PointerEventData pointer)
    {
        if (pointer.used) return;

        pointer.Use();
    }

    public virtual void OnPointerExit(PointerEventData pointer)
    {
        // The base exit handler only checks the used flag and otherwise does nothing.
        if (pointer.used) return;
    }
}
