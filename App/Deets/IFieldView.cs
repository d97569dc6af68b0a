/*
 * Base contract for a form field view. It binds an EventfulField, holds an untyped Value, reports
 * errors and interactability, and is paired with a label view. CanHandleField tests whether a view
 * fits a given field.
 */
namespace Deets
{
    public interface IFieldView : IComponent, IHasTransform
    {
        LabelledFieldView Label { get; }
        EventfulField Field { get; }
        object Value { get; set; }
        bool HasError { get; }
        bool FieldIsInteractable { get; set; }
        bool StretchLabel { get; }
        void Clear();
        bool CanHandleField(EventfulField field);
        void SetLabel(LabelledFieldView label);
    }
}
