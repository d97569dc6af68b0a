/// <summary>
/// A scene object that is hit and selected on its own, standing for the selectable it shows.
/// </summary>
public interface ISelfSceneSelectableObject : ISceneSelectable
{
}
