/*
 * Popup that shows either an image or a streamed video under a formatted title. Each Set overload
 * activates one content root. For images, the starting fit is chosen by comparing the sprite's
 * texture size with the image root, and clicking the image switches between layout-sized and
 * native-size display.
 */
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class MediaViewer : MonoBehaviour, IMediaViewer, IPopup
{
    private const string HeaderFormat = "Media Viewer - {0}";

    private bool _zoomed;

    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: Header("Content Roots")]
    [field: SerializeField]
    public RectTransform ImageRoot { get; private set; }

    [field: SerializeField]
    public RectTransform VideoRoot { get; private set; }

    [field: Header("Image Content")]
    [field: SerializeField]
    public Image Image { get; private set; }

    [field: SerializeField]
    public VerticalLayoutGroup ImageLayoutGroup { get; private set; }

    [field: SerializeField]
    public Button ImageButton { get; private set; }

    [field: Header("Video Content")]
    [field: SerializeField]
    public VideoPlayerController VideoPlayer { get; private set; }


    protected virtual void Awake()
    {
        ImageButton.onClick.AddListener(ToggleZoom);
    }

    public void Set(string header, Sprite sprite)
    {
        ResetView(isImage: true);
        PopupContent.SetTitle(string.Format(HeaderFormat, header));

        Image.sprite = sprite;
        Image.preserveAspect = true;
        // Must run after the sprite is assigned, because it reads the sprite's texture.
        SetSpriteSizeFlags();
        AdjustImageLayout();
    }

    public void Set(string header, string streamVideoUrl)
    {
        ImageRoot.gameObject.SetActive(false);
        VideoRoot.gameObject.SetActive(true);
        PopupContent.SetTitle(string.Format(HeaderFormat, header));

        VideoPlayer.Prepare(streamVideoUrl);
    }

    private void ResetView(bool isImage)
    {
        ImageRoot.gameObject.SetActive(isImage);
        VideoRoot.gameObject.SetActive(!isImage);
    }

    private void ToggleZoom()
    {
        _zoomed = !_zoomed;

        AdjustImageLayout();
    }

    private void AdjustImageLayout()
    {
        // When zoomed, the layout group sizes the image to the root and preserveAspect keeps its
        // proportions. Otherwise the image is centred at its native pixel size.
        if (_zoomed)
        {
            ImageLayoutGroup.childControlWidth = true;
            ImageLayoutGroup.childControlHeight = true;
        }
        else
        {
            ImageLayoutGroup.childControlWidth = false;
            ImageLayoutGroup.childControlHeight = false;
            Image.rectTransform.SetCentered();
            Image.SetNativeSize();
        }
    }

    private void SetSpriteSizeFlags()
    {
        // Starts layout-sized when the texture exceeds the root in either dimension. A 4000x3000
        // texture in a 1200x800 root starts layout-sized, while an 800x600 texture there starts at
        // native size.
        _zoomed = Image.sprite.texture.width > ImageRoot.rect.width
                  || Image.sprite.texture.height > ImageRoot.rect.height;
    }

    /// <summary>
    /// Explicit IPopup member that returns this component's GameObject.
    /// </summary>
    GameObject IPopup.gameObject => gameObject;

}
