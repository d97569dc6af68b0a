/*
 * Binds a toggle to a list-or-grid preference stored per parent object name, defaulting to list
 * mode.
 */
using static LocalPrefs;
using UnityEngine;

public class MenuGridListMode : MonoBehaviour
{
    public ILocalPref<bool> IsListMode { get; set; }

    [field: SerializeField] public TBToggleBinary Toggle { get; private set; }

    public void InitializePrefs()
    {
        // The key joins the parent's name with "IsListMode", so menus under differently named
        // parents keep separate settings.
        IsListMode = Bool.Get(transform.parent.name + nameof(IsListMode), true);
        Toggle.Bind(IsListMode);
    }

    protected virtual void OnDestroy()
    {
        Toggle.UnBind(IsListMode);
    }
}
