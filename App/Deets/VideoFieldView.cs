/*
 * Plays a video field inline and sizes it to the video's aspect ratio. A new value forces the
 * pause toggle on and shows playback content only when a video is set; an empty value clears the
 * player, and a video has its URL prepared. When the player reports it is prepared, the view makes
 * a blank sprite of the video's pixel size for AspectRatioImage and records the native size. The
 * expand button opens a media viewer popup with the content name and URL. The default texture is
 * tinted from the current theme sheet and updated on theme changes, while any other texture is
 * shown white.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Deets
{
    /// <summary>
    /// Holds the name and URL of one video; interactability is left as the interface default, which
    /// is null.
    /// </summary>
    public class VideoFieldViewData : IDeetsInteractableData
    {
        public readonly string ContentName;
        public readonly string VideoUrl;
        
        public VideoFieldViewData(string contentName, string videoUrl)
        {
            ContentName = contentName;
            VideoUrl = videoUrl;
        }
    }
    
    public class VideoFieldView : FieldView<VideoFieldViewData>
    {
        /// <summary>
        /// Size used when there is no video, which gives an aspect ratio of 64/52, about 1.23.
        /// </summary>
        private readonly Vector2 _defaultSize = new Vector2(64, 52);
        private Vector2 _nativeSize;
        private float _aspectRatio;
        /// <summary>
        /// Owned by this view; ReleaseAspectSprite destroys it and its texture before each
        /// replacement and on destroy.
        /// </summary>
        private Sprite _aspectSprite;
    
        
        [field: SerializeField] public Image AspectRatioImage { get; private set; }
        [field: SerializeField] public AspectRatioFitter Fitter { get; private set; }
        [field: SerializeField] public RectTransform VideoContent { get; private set; }
        [field: SerializeField] public Texture2D DefaultTexture { get; private set; }
            
        [field: SerializeField] public GameObject PlaybackContent { get; private set; }
        [field: SerializeField] public Button ExpandButton { get; private set; }
            
        [field: SerializeField] public VideoPlayerController VideoPlayerController { get; private set; }
            
        /// <summary>
        /// Filled by injection, or resolved in Awake when injection left it empty.
        /// </summary>
        [Inject] public ThemeController ThemeController;

        #region Overrides

        protected override void Awake()
        {
            if (ThemeController == null)
                ThemeController = Injector.TryResolve<ThemeController>();

            base.Awake();
            
            ThemeController.OnSheetChanged += SetColor;
            VideoPlayerController.OnPrepared += OnVideoPrepared;
            ExpandButton.onClick.AddListener(OnOpenMediaPlayer);
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            
            ThemeController.OnSheetChanged -= SetColor;
            ReleaseAspectSprite();
        }

        protected override void OnValueChangedFrom(VideoFieldViewData from)
        {
        }
        
        protected override void OnValueChangedTo(VideoFieldViewData to)
        {
            // The pause toggle is forced on with notification whatever the new value is, then made
            // usable only when there is a video.
            VideoPlayerController.PauseToggle.SetIsOnForceNotify(true);
            VideoPlayerController.PauseToggle.SetInteractable(to != null);
            PlaybackContent.SetActive(to != null);
            
            if (to == null)
            {
                ClearPlayer();
                return;
            }
            
            // Sizing waits for OnVideoPrepared, when the player has the video's dimensions.
            VideoPlayerController.Prepare(to.VideoUrl);
        }

        private void OnOpenMediaPlayer()
        {
            IPopupFactory<IMediaViewer>.Create().Set(Eventful.Value.ContentName, Eventful.Value.VideoUrl);
            VideoPlayerController.PauseToggle.SetIsOnForceNotify(true);
        }

        private void OnVideoPrepared()
        {
            var width = (int) VideoPlayerController.VideoPlayer.width;
            var height = (int) VideoPlayerController.VideoPlayer.height;
            // The previous sprite and texture are destroyed first, so each preparation leaves only
            // one pair alive.
            ReleaseAspectSprite();
            _aspectSprite = CreateAspectSprite(width, height);
            AspectRatioImage.sprite = _aspectSprite;
            _nativeSize = new Vector2(width, height);
            // Example: 1920 by 1080 gives about 1.78.
            _aspectRatio = _nativeSize.x / _nativeSize.y;
            SetColor();
            SetAspectRatioForFitter();
        }
        
        /// <summary>
        /// The sprite has its pivot at the centre, and its texture is created here, so
        /// ReleaseAspectSprite has to destroy both.
        /// </summary>
        private Sprite CreateAspectSprite(int width, int height) =>
            Sprite.Create(new Texture2D(width, height), new Rect(0.0f, 0.0f, width, height), new Vector2(0.5f, 0.5f));

        private void ReleaseAspectSprite()
        {
            if (_aspectSprite == null)
                return;
            Destroy(_aspectSprite.texture);
            Destroy(_aspectSprite);
            _aspectSprite = null;
        }

        private void ClearPlayer()
        {
            VideoPlayerController.Stop();
            VideoPlayerController.VideoImage.texture = DefaultTexture;
            // Clearing falls back to the default size, so the fitter still has a ratio.
            _nativeSize = _defaultSize;
            _aspectRatio = _nativeSize.x / _nativeSize.y;
            SetColor();
            SetAspectRatioForFitter();
        }

        private void SetColor() =>
            VideoPlayerController.VideoImage.color = VideoPlayerController.VideoImage.texture == DefaultTexture
                ? ThemeController.CurrentColourSheet.GetColor(ElevationColors.ContrastColour)
                : Color.white;

        /// <summary>
        /// Unity calls this when the rect's size changes, so the fitter follows layout changes.
        /// </summary>
        protected virtual void OnRectTransformDimensionsChange() => SetAspectRatioForFitter();
        
        private void SetAspectRatioForFitter()
        {
            // Skipped before any size is known (height 0) or before layout gives the content a
            // width, which avoids dividing by zero and setting a zero ratio.
            if (_nativeSize.y <= 0 || VideoContent.rect.width <= 0)
                return;

            // The ratio never drops below the content width divided by the native width. Example:
            // a 1920 by 1080 video in content 400 wide keeps 1.78, since 400/1920 is about 0.21,
            // while the 64 by 52 default in content 200 wide gets 200/64 = 3.125.
            Fitter.aspectRatio = Mathf.Max(_aspectRatio, VideoContent.rect.width / _nativeSize.x);
        }

        #endregion
    }
}
