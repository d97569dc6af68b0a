/// <summary>
/// Adds bindings for the ISequencesView component and a SequenceEditor instance on top of the base
/// bindings.
/// </summary>
public class SequencesViewInstaller : VBMonoInstaller {
    public override void InstallBindings () {
        base.InstallBindings();
        
        BindFromComponent<ISequencesView>();
        
        BindNewInstance<SequencesController.SequenceEditor>();
    }
}
