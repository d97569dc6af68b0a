/*
 * Text field view whose Set takes any number of lines, including none, as a params array.
 */
namespace Deets
{
    public interface IMultiLineTextFieldView : ITextFieldView
    {
        IMultiLineTextFieldView Set(params string[] lines);
    }
}
