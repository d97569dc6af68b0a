/*
 * Handles deletion of AR views picked through the AR view selection. When the shared delete
 * handler base calls OnDelete, each view is removed from the project's AR view data.
 */
using System.Collections.Generic;

public class ARViewsDeleteController : DeleteHandler<ArView>, IARViewsDeleteController
{
    private readonly IProjectArViewDataController _arViewsDataController;
    public override DeletePriority Priority => DeletePriority.ArViews;
    public override Feature Feature => Features.ARViews;

    public ARViewsDeleteController(
        IDeleteManager deleteManager,
        IArViewSelection arViewSelection,
        IProjectArViewDataController arViewsDataController
    ) : base(deleteManager, arViewSelection)
    {
        _arViewsDataController = arViewsDataController;
    }

    protected override void OnDelete(IEnumerable<ArView> arViews)
    {
        foreach (var arView in arViews)
        {
            // Removal is keyed by the view's guid. This class adds no filter of its own, so every
            // view passed in is removed in order.
            _arViewsDataController.Remove(arView.guid);
        }
    }
}
