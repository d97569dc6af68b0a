/*
 * Lets item data expose an interactability flag; by default it has none.
 */
namespace Deets
{
    public interface IDeetsInteractableData
    {
        EventfulValue<bool> DataIsInteractable => null;
    }
}
