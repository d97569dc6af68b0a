using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Quanovia.Runtime.Common;

namespace Quanovia.Runtime.Features.Annotations
{
    /// <summary>
    /// Runs after default-order scripts so the board faces the camera only once the camera and
    /// parents have moved this frame.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class AnnotationObjectBase : MonoBehaviour
    {
        /// <summary>
        /// Base characters per line in SpliceText; the real limit grows with font size.
        /// </summary>
        private const int HorizontalCharacterLimit = 20;
        /// <summary>
        /// Anchor scale in world space, and the base vector multiplied by the distance factor in
        /// screen space.
        /// </summary>
        private static readonly Vector3 WorldSpaceAnchorSize = new Vector3(2.0f, 2.0f, 2.0f);
        private static readonly char[] SplitCharacters = { ' ', '\n' };

        private AnnotationData _annotation = null;
        private Camera _mainCamera = null;
        private bool _isScreenspace = false;
        private float _fontSize;
        private Transform _target;
        private bool _vrMode;

        [field: Header("Sprite Renderers")]
        [field: SerializeField] public SpriteRenderer BackgroundSpriteRenderer {get; private set;}
        [field: SerializeField] public SpriteRenderer CenterPanelSpriteRenderer {get; private set;}
        
        [field: Header("Transforms")]
        [field: SerializeField] public Transform PanelTransform {get; private set;}
        [field: SerializeField] public Transform AnchorTransform {get; private set;}
        
        [field: Header("Line Renderer")]
        [field: SerializeField] public LineRenderer PanelLineRenderer {get; private set;}

        [field: Header("Anchor Colour")]
        [field: SerializeField] public Renderer AnchorRenderer { get; private set; }
        [field: SerializeField] public Renderer PanelRenderer { get; private set; }
        
        [field: Header("Text Elements")]
        [field: SerializeField] public TextMeshPro Text {get; private set;}

        public virtual bool IsPlaceholderAnnotation => false;

        /// <summary>
        /// Set Annotation to display
        /// </summary>
        public AnnotationData Annotation
        {
            get => _annotation;
            set
            {
                // Null is stored but triggers no refresh, so the board keeps showing the previous
                // content until a non-null value is set.
                _annotation = value;
                if (_annotation != null)
                {
                    OnAnnotationChanged();
                }
            }
        }

        protected virtual void OnAnnotationChanged()
        {
            UpdateBoardContent();
            UpdatePosition();
        }

        public Feature Feature => global::Features.Annotations;

        protected virtual void OnEnable()
        {
            SetAnnotationPanelSize();
        }

        protected virtual void LateUpdate()
        {
            LookAtCamera();
        }

        public Vector3 GetPosition()
        {
            return AnchorTransform.position;
        }
        
        /// <summary>
        /// Command buffer rendering function for annotation text sprite renderer gameobject
        /// </summary>
        /// <param name="commandBuffer"></param>
        public void Render(CommandBuffer commandBuffer, Material material)
        {
            // Placeholder boards and boards with no panel renderer are left out of the command
            // buffer draw.
            if (!PanelRenderer || IsPlaceholderAnnotation)
            {
                return; 
            }
            commandBuffer.DrawRenderer(PanelRenderer, material);
        }

        public void SetCamera(Camera camera)
        {
            _mainCamera = camera;
        }

        private void LookAtCamera()
        {
            // Nothing is scaled or rotated until both SetCamera and SetLookAtTarget have supplied
            // a non-null value.
            if (_mainCamera == null 
                || _target == null
                || IsPlaceholderAnnotation
               )
            {
                return;
            }

            if (_isScreenspace)
            {
                // Panel scale divides by the parent's world scale, so distance alone sets its size
                // whatever the hierarchy scaling is.
                var parentScale = transform.parent.lossyScale.x;
                
                // 0.0002f represent the size normalization factor for screen space annotations
                // Boards only being affected by distance and not by zoom level
                // while the panel line width being affected by both distance and zoom level

                var panelScale = (_mainCamera.transform.position - PanelTransform.position).magnitude * 0.0002f * _mainCamera.fieldOfView;
                // A zero parent scale would give infinity or NaN, so the raw value is kept
                // instead.
                panelScale = parentScale == 0 ? panelScale : panelScale / parentScale;
                PanelTransform.localScale = Vector3.one * panelScale;

                // The anchor and the line divide by the parent's local scale, not its world scale
                // like the panel above.
                parentScale = transform.parent.localScale.x;

                // For example, a camera 100 units away with a 60 degree field of view gives 100 *
                // 0.0002 * 60 = 1.2.
                var anchorScale = (_mainCamera.transform.position - AnchorTransform.position).magnitude * 0.0002f * _mainCamera.fieldOfView;
                anchorScale = parentScale == 0 ? anchorScale : anchorScale / parentScale;
                AnchorTransform.localScale = WorldSpaceAnchorSize * anchorScale;

                //Panel line renderer width
                var linePos = Vector3.Lerp(AnchorTransform.position, PanelTransform.position, .5f);
                var lineWidth = Vector3.Distance(_mainCamera.transform.position, linePos) * 0.0002f * _mainCamera.fieldOfView;
                lineWidth = parentScale == 0 ? lineWidth : lineWidth / parentScale;

                PanelLineRenderer.widthMultiplier = lineWidth;
            }
            else
            {
                // In world space the board keeps a fixed size and does not react to camera
                // distance.
                PanelTransform.transform.localScale = Vector3.one;
                AnchorTransform.localScale = WorldSpaceAnchorSize;

                //Panel line renderer width
                PanelLineRenderer.widthMultiplier = transform.parent.lossyScale.x;
            }

            // In VR the panel turns away from the target's position; otherwise it shares the
            // target's forward direction.
            Vector3 lookAtPosition = _vrMode ? PanelTransform.position + (PanelTransform.position - _target.transform.position) : PanelTransform.position + _target.transform.forward;
            Vector3 up = _vrMode ? Vector3.up : _target.up;
            //Panel rotation
            PanelTransform.LookAt(lookAtPosition, up);

            //Line renderer size
            PanelLineRenderer.SetPosition(0, PanelTransform.localPosition);
            // Line points are in local space, running from the panel's local position to the
            // anchor at the origin.
            PanelLineRenderer.SetPosition(1, Vector3.zero);
        }
        
        /// <summary>
        /// Updates the visual annotation information alongside the size of the board
        /// </summary>
        public void UpdateBoardContent()
        {
            // The mode is cached here because LookAtCamera reads it every frame; Annotation must
            // be non-null.
            _isScreenspace = Annotation.isScreenspace;

            SetTextAndMaterialProperties(Annotation);
            SetAnnotationPanelSize();
        }

        public void SetPreviewContent(AnnotationData previewData)
        {
            // Shows data that is not assigned to Annotation, so UpdatePosition still uses the
            // previous annotation.
            _isScreenspace = previewData.isScreenspace;
            SetTextAndMaterialProperties(previewData);
            SetAnnotationPanelSize();
        }

        public void SetLookAtTarget(Transform target, bool isVR)
        {
            _target = target;
            _vrMode = isVR;
        }
        
        private void SetTextAndMaterialProperties(AnnotationData annotation)
        {
            // Stored before the text is built, because SpliceText reads _fontSize to set its line
            // limit.
            _fontSize = annotation.fontSize;
            Text.fontSize = annotation.fontSize;
            Text.text = FormatAnnotationText(annotation);
            SetAnnotationColor(annotation.color.ToColor32());
        }

        private string FormatAnnotationText(AnnotationData annotation)
        {
            return $"<b>{SpliceText(annotation.title)}</b>\n{SpliceText(annotation.description)}";
        }
        
        /// <summary>
        /// Splits the provided text into lines based on the characters that can contain the word breaks, while having a character limit
        /// </summary>
        /// <param name="text">source text</param>
        /// <returns>String with line braks as new line characters</returns>
        public string SpliceText(string text)
        {
            // Null or empty text gives an empty string, which leaves an empty line below the bold
            // title.
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder sb = ObjectPool.AcquireStringBuilder();
            // For example, font size 10 gives 20 + 5 = 25 characters per line.
            int limit = (int)(HorizontalCharacterLimit + _fontSize * 0.5f);
            //Expand based on font size alongside the fact that it is not monospace
            for (int i = 0; text.Length > i;)
            {
                if (i != 0)
                {
                    sb.AppendLine(); 
                }
                // On a full window, break at the last space or newline; the final shorter piece is
                // taken whole.
                var index = i + limit <= text.Length ? text.Substring(i, limit).LastIndexOfAny(SplitCharacters) : text.Length - i;
                // A window with no break character, or one only at index 0, is cut hard at the
                // limit so i always advances.
                index = index <= 0 ? limit : index;
                // Trim drops the break character that starts the next piece, along with any
                // leading spaces.
                sb.Append(text.Substring(i, index).Trim()); 
                i += index;
            }
            return ObjectPool.ReleaseToString(sb);
        }

        /// <summary>
        /// Apply color properties to the sceneobject
        /// </summary>
        private void SetAnnotationColor(Color color)
        {
            BackgroundSpriteRenderer.color = color;
            // Reading .material gives this renderer its own material instance, so each annotation
            // colours only itself.
            AnchorRenderer.material.color = color;
            // The line shares the anchor's material instance, so it takes the same colour.
            PanelLineRenderer.material = AnchorRenderer.material;
        }

        /// <summary>
        /// Sets the size of the annotation based on the text size with one pixel being 0.01 in local space
        /// </summary>
        protected virtual void SetAnnotationPanelSize()
        {
            //Not intrested in changing the local scale if the board is not existing yet
            if (PanelTransform == null)
            {
                return;
            }

            //Reset content
            Text.ForceMeshUpdate();
            // The mesh must be rebuilt first, or the rendered values reflect the old text.
            var renderedSize = Text.GetRenderedValues();
            
            Text.rectTransform.sizeDelta = renderedSize;
            // The centre panel adds 1 unit of margin and the background adds 2, so a border shows
            // around the centre panel.
            CenterPanelSpriteRenderer.transform.localScale = new Vector2(renderedSize.x + 1.0f, (renderedSize.y + 1.0f));
            BackgroundSpriteRenderer.transform.localScale = new Vector2(renderedSize.x + 2.0f, (renderedSize.y + 2.0f));
        }

        public void UpdatePosition()
        {
            // Set the anchor position, and place the board at the same position (adjusted by a small offset)
            new VbTransform(Annotation.anchorPos, VbRotation.Default).Apply(transform);
            AnchorTransform.localPosition = Vector3.zero;
            // The board offset is added in world space, so it is not rotated or scaled by the
            // parent.
            PanelTransform.position = AnchorTransform.position + Annotation.boardOffset.ToVector3();
        }
    }
}
