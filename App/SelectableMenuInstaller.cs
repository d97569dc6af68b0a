/*
 * Binds the shared menu model, the view component and a new controller of type T.
 */
using UnityEngine.SceneManagement;

public abstract class SelectableMenuInstaller<T> : VBMonoInstaller where T : SelectableMenuController
{
    protected static ISelectableMenuData _model = null;

    protected abstract Feature Feature { get; }

    private void OnEnable()
    {
        Feature?.Enforce(gameObject, false);
    }

    public override void InstallBindings()
    {
        base.InstallBindings();

        // Each closed type SelectableMenuInstaller<T> has its own static model. It is created on
        // first install and cleared when any scene unloads.
        if (_model == null)
        {
            _model = new SelectableMenuData();
            SceneManager.sceneUnloaded += (_) => { _model = null; };
        }

        BindFromInstance<ISelectableMenuData>(_model);
        BindFromComponent<SelectableMenuDeets>();
        
        BindNewInstance<T>();
    }
}
