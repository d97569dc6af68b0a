/*
 * Extends Toggle so each on/off change swaps paired GameObjects and the target graphic, and
 * recolours child StyledElements linked to this toggle that listen to toggle changes. SwapIcons
 * runs in Awake with the current state and then on every onValueChanged. SetIsOnWithoutNotify
 * calls it directly because no event fires there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBToggle : Toggle, ITBToggle
{
    #region Toggleable Objects
    [Header("Toggleable Objects")]
    [SerializeField] private GameObject _onGameObject;
    [SerializeField] private GameObject _offGameObject;
    #endregion

    #region Graphics
    [Header("Graphics")]
    [SerializeField] private Graphic _onGraphic;
    [SerializeField] private Graphic _offGraphic;
    #endregion

    #region Texts
    [Header("Labels")]
    [SerializeField] private TMPro.TMP_Text _labelText;
    #endregion

    protected override void Awake()
    {
        SwapIcons(isOn);
        onValueChanged.AddListener(SwapIcons);
    }

    private void SwapIcons(bool isOn)
    {
        if (_onGameObject != null)
        {
            _onGameObject.SetActive(isOn);
        }

        if (_offGameObject != null)
        {
            _offGameObject.SetActive(!isOn);
        }

        if (_onGraphic != null && _offGraphic != null)
        {
            // Swapped only when both graphics are set, so Selectable transitions act on the
            // graphic matching the state.
            targetGraphic = isOn ? _onGraphic : _offGraphic;
        }

        // The list is borrowed from ObjectPool and handed back after the loop.
        List<StyledElement> pooledStyledElements = ObjectPool.AcquireList<StyledElement>();
        GetComponentsInChildren(pooledStyledElements);
        
        foreach (StyledElement styledElement in pooledStyledElements)
        {
            if (styledElement.SelectableElement == this && styledElement.ListenToSelectableToggleChanges)
            {
                styledElement.UpdateColor();
            }
        }

        ObjectPool.Release(pooledStyledElements);
    }

    public void SetIsOnForceNotify(bool value)
    {
        // Sets the state silently, then raises onValueChanged itself, so listeners fire even when
        // the value did not change.
        base.SetIsOnWithoutNotify(value);
        onValueChanged.Invoke(value);
    }

    public void SetIsOnWithoutNotify(bool value)
    {
        base.SetIsOnWithoutNotify(value);
        SwapIcons(value);
    }

    public void SetLabel(string label)
    {
        if (_labelText != null)
        {
            _labelText.text = label;
        }
    }
}
