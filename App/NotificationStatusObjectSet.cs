using System;
using UnityEngine;

/// <summary>
/// The status indicators of a notification row: shows the objects of the current status only.
/// </summary>
public class NotificationStatusObjectSet : MonoBehaviour
{
    [Serializable]
    public struct Entry
    {
        public NotificationStatus Status;
        public GameObject Object;
    }

    [SerializeField] private Entry[] _entries = Array.Empty<Entry>();
    private NotificationStatus _status;

    public NotificationStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            foreach (var entry in _entries)
            {
                if (entry.Object != null)
                    entry.Object.SetActive(entry.Status == value);
            }
        }
    }
}
