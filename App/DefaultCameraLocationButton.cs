/*
 * On click, runs either the go-to or the set action of the default camera location controller, as
 * chosen by the serialized Function. The set variant is tied to the views feature.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultCameraLocationButton : ButtonWrapper
{
    [Inject]
    public readonly IDefaultCameraLocationController Controller;

    [field: SerializeField]
    public DefaultCameraLocationFunction Function { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        // Setting the default location is limited to projects with the views feature.
        if (Function == DefaultCameraLocationFunction.Set)
        {
            FeatureEnforcer.Enforce(Features.Views, Button);
        }
    }

    protected override void OnClick()
    {
        switch (Function)
        {
            case DefaultCameraLocationFunction.GoTo:
                Controller.GoToDefaultLocation();
                return;
            case DefaultCameraLocationFunction.Set:
                Controller.SetDefaultLocation();
                return;
        }
    }

    /// <summary>
    /// Unity serializes enums as their integer values, so renumbering these members changes which
    /// action saved buttons perform.
    /// </summary>
    public enum DefaultCameraLocationFunction
    {
        GoTo = 0,
        Set = 1,
    }
}
