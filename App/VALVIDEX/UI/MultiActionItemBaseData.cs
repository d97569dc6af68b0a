/*
 * Abstract base for the data that describes an extra button or toggle on a multi-action row.
 */
namespace VALVIDEX.UI
{
    public abstract class MultiActionItemBaseData
    {
        protected MultiActionItemBaseData() { }
    }
}
