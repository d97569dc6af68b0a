using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TMPro;
using Lorsania;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
    /// <summary>
    /// Shows an image field's sprite as a thumbnail, tinted with the theme's contrast colour while
    /// the placeholder sprite is shown, with an expand button that opens a media viewer for real
    /// images.
    /// </summary>
    public class ImageFieldView : FieldView<ImageFieldViewData>
    {
        [Inject] public ThemeController ThemeController;
        [field: SerializeField] public Image Thumbnail { get; private set; }
        [field: SerializeField] public Button ExpandButton { get; private set; }
        [field: SerializeField] public AspectRatioFitter Fitter { get; private set; }
        [field: SerializeField] public RectTransform ThumbnailContent { get; private set; }
        [field: SerializeField] public Sprite DefaultSprite { get; private set; }
        [field: SerializeField] public GameObject ExpandContent { get; private set; }
        private readonly Vector2 _defaultSize = new Vector2(64,64);
        private Vector2 _nativeSize;
        private float _aspectRatio;

        public override bool StretchLabel => true;

        /// <summary>
        /// ThemeController is resolved before base.Awake when injection left it null, because the
        /// SetColor subscription below needs it; OnDestroy removes both handlers added here.
        /// </summary>
        protected override void Awake()
        {
            if (ThemeController == null)
                ThemeController = Injector.TryResolve<ThemeController>();
            base.Awake();
            ThemeController.OnSheetChanged += SetColor;
            ExpandButton.onClick.AddListener(OpenViewer);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ThemeController.OnSheetChanged -= SetColor;
            ExpandButton.onClick.RemoveListener(OpenViewer);
        }

        protected override void OnValueChangedFrom(ImageFieldViewData from)
        {
            
        }

        protected override void OnValueChangedTo(ImageFieldViewData to)
        {
            var hasValidData = to != null && to.Sprite != null;
            // Missing data falls back to the 64x64 default size, so the aspect ratio is still
            // defined: a 200x100 texture gives 2, the default gives 1.
            _nativeSize = hasValidData ? new Vector2(to.Sprite.texture.width, to.Sprite.texture.height) : _defaultSize;
            _aspectRatio = _nativeSize.x / _nativeSize.y;
            // The expand control is hidden when there is no real sprite to open.
            ExpandContent.SetActive(hasValidData);
            if (hasValidData)
                SetSprite(to.Sprite);
            else
                SetSprite(DefaultSprite);
        }

        private void OpenViewer()
        {
            // The viewer is only opened for a real image, never for the placeholder sprite.
            if(Thumbnail.sprite != DefaultSprite)
                IPopupFactory<IMediaViewer>.Create().Set(Eventful.Value.ContentName, Thumbnail.sprite);
        }

        private void SetColor()
        {
            // This also runs whenever the theme sheet changes, so the placeholder follows the
            // current colour sheet while real images stay untinted white.
            if (Thumbnail.sprite == DefaultSprite)
                Thumbnail.color = ThemeController.CurrentColourSheet.GetColor(ElevationColors.ContrastColour);
            else
                Thumbnail.color = Color.white;
        }

        private void SetSprite(Sprite sprite)
        {
            Thumbnail.sprite = sprite;
            SetAspectRatioForFitter();
            SetColor();
        }

        /// <summary>
        /// Unity calls this when the rect is resized, so the fitter is recomputed against the new
        /// width.
        /// </summary>
        protected virtual void OnRectTransformDimensionsChange()
        {
            SetAspectRatioForFitter();
        }
    
        private void SetAspectRatioForFitter()
        {
            // The width is zero before layout has run; skipping then avoids a meaningless ratio.
            if (_nativeSize.y <= 0 || ThumbnailContent.rect.width <= 0)
                return;

            // For a 200x100 image in a 300-wide container, containerAspect is 3 and the image
            // aspect is 2, so the fitter gets 3.
            var containerAspect = ThumbnailContent.rect.width / _nativeSize.y;
            Fitter.aspectRatio = Mathf.Max(_aspectRatio, containerAspect);
        }
    }
}
