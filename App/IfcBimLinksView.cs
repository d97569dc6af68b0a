/*
 * Exposes the IFC links select button as a visibility flag and a click event; Awake wires the
 * click to OnSelect, whose empty default lets it fire with no subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IfcBimLinksView : MonoBehaviour, IIfcBimLinksView
{
    [field: SerializeField] public Button SelectButton { get; private set; }

    public bool CanSelect
    {
        get => SelectButton.gameObject.activeSelf;
        set => SelectButton.gameObject.SetActive(value);
    }

    public event Action OnSelect = () => { };

    private void Awake()
    {
        SelectButton.onClick.AddListener(() => OnSelect());
    }
}
