/*
 * String-valued label field configured through one Set taking its text.
 */
namespace Deets
{
    public interface IDetailsLabelFieldView : IFieldView<string>
    {
        IDetailsLabelFieldView Set(string text);
    }
}
