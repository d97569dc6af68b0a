/*
 * Drives one filter chip: a toggle whose state sets its background colour and raises the selected
 * or unselected event, plus a remove button that raises the deleted event. Setting FilterTerm also
 * updates the label, while writing the filterTerm field leaves the label unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HistoryFilterItemView : MonoBehaviour
{
    public event Action<HistoryFilterItemView> OnFilterSelected = _ => { };
    public event Action<HistoryFilterItemView> OnFilterUnselected = _ => { };
    public event Action<HistoryFilterItemView> OnFilterDeleted = _ => { };

    Toggle _thisToggle;
    [SerializeField] Button _removeButton;

    public string filterTerm;
    public string FilterTerm { 
    
        get {
            return filterTerm;
        }
        set { 
            filterTerm = value;
            ToggleText.text = filterTerm;
        }
    }
    public TMPro.TMP_Text ToggleText;

    void OnEnable()
    {
        // The toggle is fetched here, so SetInitialState works only after the component has been
        // enabled.
        _thisToggle = GetComponent<Toggle>();
        _thisToggle.onValueChanged.AddListener(a => OnToggleChange(a));
        _removeButton.onClick.AddListener(() => OnFilterDeleted(this));
    }

    public void SetInitialState(bool isOn)
    {
        // Sets the colour of initial highlight
        if (isOn)
        {
            GetComponent<Image>().color = new Color32(109, 109, 109, 255);
            // Changes the toggle without firing onValueChanged, so neither the selected nor the
            // unselected event is raised.
            _thisToggle.SetIsOnWithoutNotify(isOn);
        }
        else
        {
            GetComponent<Image>().color = Color.white;
            _thisToggle.SetIsOnWithoutNotify(isOn);
        }
    }

    void OnToggleChange(bool isOn)
    {
        if (isOn)
        {
            GetComponent<Image>().color = new Color32(109, 109, 109, 255);
            OnFilterSelected(this);
        }
        else
        {
            GetComponent<Image>().color = Color.white;
            OnFilterUnselected(this);
        }
    }
}
