/*
 * Unity popup behind ICRSLookup. The controller gives it a query callback, the filtered systems
 * and a status text, and it shows them as a search field, a list of buttons and a results line.
 * The buttons are cloned from a hidden template and rebuilt on each SetItems call.
 */
using System;
using System.Collections.Generic;
using Deets;
using TMPro;
using UnityEngine;
using WinDocky;

/// <summary>
/// Popup of the CRS look-up: a search field whose text goes to the query callback, one button per
/// listed system ("EPSG:2193 NZGD2000 / New Zealand Transverse Mercator 2000") and a results line.
/// </summary>
public class CRSLookupView : MonoBehaviour, ICRSLookup
{
    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: Header("UI")]
    [field: SerializeField]
    public TMP_InputField SearchField { get; private set; }

    [field: SerializeField]
    public TMP_Text ResultsMessage { get; private set; }

    [field: SerializeField]
    public LabelledButton ItemTemplate { get; private set; }

    [field: SerializeField]
    public Transform ItemsRoot { get; private set; }

    private readonly List<LabelledButton> _items = new List<LabelledButton>();

    GameObject IPopup.gameObject => gameObject;

    protected virtual void Awake()
    {
        // The template only serves as the clone source, so it stays hidden; each clone is switched
        // on after its label is set.
        ItemTemplate.gameObject.SetActive(false);
    }

    public void InitiateView(Action<string> OnQueryChanged, string defaultQuery)
    {
        // Setting the default text without notifying keeps it from firing the query callback
        // during set-up.
        SearchField.SetTextWithoutNotify(defaultQuery ?? string.Empty);
        SearchField.onValueChanged.SetListener(query => OnQueryChanged(query));
    }

    public void SetItems(List<CRSItemData> items, Action<CRSItemData> onItemSelected)
    {
        // The old buttons are removed first, so each call replaces the list instead of adding to
        // it.
        ClearAllItems();
        foreach (var item in items)
        {
            var button = Instantiate(ItemTemplate, ItemsRoot, false);
            // Each button's callback captures its own loop item, so a click reports that system.
            button.Set($"{item.Code} {item.Name}", () => onItemSelected(item));
            button.gameObject.SetActive(true);
            _items.Add(button);
        }
    }

    public void SetResultsMessage(string message)
    {
        ResultsMessage.text = message;
    }

    public void ClearAllItems()
    {
        foreach (var item in _items)
        {
            // Unity destroys the objects at the end of the frame, and the list is emptied now so
            // that the same buttons are not destroyed twice.
            Destroy(item.gameObject);
        }
        _items.Clear();
    }
}
