/// <summary>
/// Reports whether clicking sets the location, toggles the location marker, and reacts to the
/// project data view being enabled or disabled.
/// </summary>
public interface IProjectLocationMapController
{
    bool ClickToSetLocation { get; }
    bool IsShowingLocationMarker { get; set; }

    void OnProjectDataViewEnabled(bool enabled);
}
