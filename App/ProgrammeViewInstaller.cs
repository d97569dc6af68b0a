/*
 * Enforces the Programme feature on this object when enabled, then binds this object's
 * IProgrammeView component and a new ProgrammeViewController.
 */
using UnityEngine;

public class ProgrammeViewInstaller : VBMonoInstaller
{
    void OnEnable()
    {
        FeatureEnforcer.Enforce(Features.Programme, gameObject, false);
    }

    public override void InstallBindings()
    {
        base.InstallBindings();
        BindFromComponent<IProgrammeView>();
        BindNewInstance<ProgrammeViewController>();
    }
}
