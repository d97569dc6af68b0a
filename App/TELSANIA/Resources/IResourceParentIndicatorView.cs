/*
 * Shows or hides an indicator for a distributable object, exposing the one shown as Resource.
 */
namespace TELSANIA.Resources
{
    public interface IResourceParentIndicatorView
    {
        IDistributableObject Resource { get; }
        void Show(IDistributableObject resource);
        void Hide();
    }
}
