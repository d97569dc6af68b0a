/*
 * Concrete item for sub-notifications; all behaviour comes from the generic base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class NotificationsViewJobSubItem : NotificationsViewJobItem<ISubNotification>
{
}
