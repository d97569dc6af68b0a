/*
 * Row view for one tenant user, showing the name and an optional delete button that is subject to
 * the tenant feature rule.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class TenantUserViewItem : RecyclingListViewItem
{
    [field: Header("Label")]
    [field: SerializeField] public TBInputLabel Label { get; private set; }
    [field: Header("Delete Button")]
    [field: SerializeField] public Button DeleteButton { get; private set; }

    private Feature Feature => Features.Tenant;

    public void Init(string label, Action onDelete)
    {
        Label.text = label;
        // Listeners are cleared because Init runs again whenever the row is reused; without this,
        // delete actions from earlier rows would also fire.
        DeleteButton.onClick.RemoveAllListeners();
        // When there is no delete action, the button is hidden, as for the tenant creator.
        DeleteButton.gameObject.SetActive(onDelete != null);
        if (onDelete != null)
        {
            DeleteButton.onClick.AddListener(() => onDelete());
        }

        FeatureEnforcer.Enforce(Feature, DeleteButton);
    }
}
