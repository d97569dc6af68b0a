/// <summary>
/// Popup factory that produces MediaViewer instances as IMediaViewer.
/// </summary>
public class MediaViewerFactory : PopupFactory<IMediaViewer, MediaViewer>
{

}
