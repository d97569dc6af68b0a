/*
 * Deactivates twin projects rather than deleting them, under the verb "Deactivate". Only projects
 * whose Active value is true pass the filter. OnDelete then sets each one inactive through the
 * models.
 */
using System.Collections.Generic;

public class TwinProjectDeleteController : DeleteHandler<LorsaniaSensGridProject>, ITwinProjectDeleteController
{
    private readonly ISensGridModels _models;

    public override DeletePriority Priority => DeletePriority.LiveAsBuilt;
    public override Feature Feature => Features.LiveAsBuilt;
    protected override string DeleteVerb => "Deactivate";

    public TwinProjectDeleteController(IDeleteManager deleteManager, ILorsaniaSensGridProjectSelection twinProjectSelection, ISensGridModels models) : base(deleteManager, twinProjectSelection)
    {
        _models = models;
    }

    public override IEnumerable<LorsaniaSensGridProject> FilterDeletableItems(IEnumerable<LorsaniaSensGridProject> twinProjects)
    {
        foreach (var twinProject in twinProjects)
        {
            // Projects that are already inactive are left out, so a selection of only inactive
            // ones gets no dialog and the callback receives false.
            if (twinProject.Active.Value)
            {
                yield return twinProject;
            }
        }
    }

    protected override void OnDelete(IEnumerable<LorsaniaSensGridProject> twinProjects)
    {
        foreach (var twinProject in twinProjects)
        {
            _models.SetActive(twinProject, false);
        }
    }
}
