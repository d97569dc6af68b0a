/*
 * Binds the injected sectioning settings to the serialized item view on Awake, with this component
 * acting as its view manager.
 */
using Deets;
using UnityEngine;

public class SectioningSettingsView : MonoBehaviour, IItemViewManager
{
    [field: SerializeField]
    public ItemView ItemView { get; private set; }

    [field: SerializeField]
    public FieldViewList FieldViewList { get; private set; }

    [Inject]
    public readonly ISectioningSettings Settings;

    protected virtual void Awake()
    {
        ItemView.Set(this, Settings);
    }
}
