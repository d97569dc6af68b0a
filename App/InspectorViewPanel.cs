/*
 * Drives one collapsible inspector panel: it parents the supplied content under ContentRoot and
 * keeps the dropdown toggle in sync with a LocalPrefs bool in both directions.
 */
using TMPro;
using UnityEngine;

public class InspectorViewPanel : MonoBehaviour
{
    [field: SerializeField] public RectTransform ContentRoot { get; private set; }
    [field: SerializeField] public TBInputLabel Header { get; private set; }
    [field: SerializeField] public UnityEngine.UI.Toggle ToggleDropdown { get; private set; }
    [field: SerializeField] public UnityEngine.UI.Button ContextButton { get; private set; }

    public RectTransform Content { get; private set; }
    public string Name => Header.text;

    LocalPrefs.Bool _isExpanded;

    public void SetContent(RectTransform content)
    {
        Content = content;
        // Passing false keeps the content's local layout instead of its world position. The
        // anchored position is then reset to the root's origin.
        Content.SetParent(ContentRoot, false);
        Content.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Shows the panel under name; the dropdown follows isExpanded and writes its changes to it.
    /// </summary>
    public void Show(string name, LocalPrefs.Bool isExpanded)
    {
        // Unbinding the previous preference first stops it from driving this toggle once the panel
        // is reused for another preference.
        _isExpanded?.UnBindTo(SetExpanded);
        _isExpanded = isExpanded;
        Header.text = name;
        _isExpanded.BindTo(SetExpanded);
        // SetListener is used instead of adding a listener, so repeated Show calls do not pile up
        // writes to older preferences.
        ToggleDropdown.onValueChanged.SetListener(_isExpanded.SetValue);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void SetExpanded(bool isExpanded)
    {
        ToggleDropdown.isOn = isExpanded;
    }
}
