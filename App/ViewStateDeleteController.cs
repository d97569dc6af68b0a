/*
 * Deletes selected view states under the views feature by passing each one's guid to the view
 * state data controller, using the base filtering and dialog.
 */
using System.Collections.Generic;
using Zenject;

public class ViewStateDeleteController : DeleteHandler<ViewState>, IViewStateDeleteController
{
    private readonly IViewStateDataController _viewStateDataController;

    public override DeletePriority Priority => DeletePriority.ViewStates;
    public override Feature Feature => Features.Views;

    public ViewStateDeleteController(IDeleteManager deleteManager, IViewStateSelection viewStateSelection, IViewStateDataController viewStateDataController) : base(deleteManager, viewStateSelection)
    {
        _viewStateDataController = viewStateDataController;
    }

    protected override void OnDelete(IEnumerable<ViewState> viewStates)
    {
        // There is one DeleteViewState call per view state, in the order given.
        foreach (var viewState in viewStates)
        {
            _viewStateDataController.DeleteViewState(viewState.Guid);
        }
    }
}
