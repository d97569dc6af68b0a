// Stand-in for UnityEngine.UI.Extensions.UILineRenderer: a UI graphic that keeps the points of its
// line (two to begin with); drawing is the renderer's, so no line geometry is built headless.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = new Vector2[2];

        public Vector2[] Points
        {
            get => m_points;
            set
            {
                if (m_points == value) return;
                m_points = value;
                SetVerticesDirty();
            }
        }
    }
}
