/*
 * Field view whose Set takes a float height and returns the view.
 */
namespace Deets
{
    public interface ISpaceFieldView : IFieldView
    {
        ISpaceFieldView Set(float height);
    }
}
