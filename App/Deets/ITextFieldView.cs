/*
 * String-valued field view configured by passing its text to Set.
 */
namespace Deets
{
    public interface ITextFieldView : IFieldView<string>
    {
        ITextFieldView Set(string text);
    }
}
