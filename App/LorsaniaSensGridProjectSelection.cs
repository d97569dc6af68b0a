/*
 * Narrows the shared selection to projects. The nested Controller clears the project selection
 * whenever anything that is not a project is added to the base selection, so projects are never
 * selected together with other kinds of item. Dispose removes its handler.
 */
using System;

public class LorsaniaSensGridProjectSelection : TypedSelection<LorsaniaSensGridProject>, ILorsaniaSensGridProjectSelection
{
    public LorsaniaSensGridProjectSelection(ISelection selection) : base(selection)
    {
    }
    public class Controller : IDisposable
    {
        public readonly ILorsaniaSensGridProjectSelection Selection;

        public Controller(ILorsaniaSensGridProjectSelection selection)
        {
            Selection = selection;
            Selection.Base.OnItemAdded += OnSelectionAdded;
        }
        public void Dispose()
        {
            Selection.Base.OnItemAdded -= OnSelectionAdded;
        }
        private void OnSelectionAdded(ISelectable selection)
        {
            if (selection is not LorsaniaSensGridProject)
            {
                Selection.Clear();
            }
        }
    }
}
