/*
 * Default members for scene selectables: a selectable stands for itself unless redirected, reports
 * hits as visible, and blocks click-through.
 */
using VALVIDEX.Utility;

public interface ISceneSelectable : ISelectable
{
    public ISelectable Selectable => this;
    string ISelectable.SelectableName
    {
        get
        {
            var selectable = Selectable;
            // Using ToString for the self case keeps the name lookup from calling itself.
            return selectable == this ? ToString() : selectable.SelectableName;
        }
    }
    bool HasCustomHitTest => true;
    bool AllowClickThrough => false;
    bool IsHitVisible(ref VBRaycastHit hit) => true; // Should only be called when HasCustomHitTest is true
}
