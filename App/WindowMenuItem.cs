/*
 * Menu entry holding its TMP_Text name label, which the editor fills in from the children when
 * unset.
 */
using TMPro;
using UnityEngine;

public class WindowMenuItem : MonoBehaviour
{
    [field: SerializeField]
    public TMP_Text Name { get; private set; }

    protected virtual void OnValidate()
    {
        if (Name == null)
        {
            Name = GetComponentInChildren<TMP_Text>();
        }
    }
}
