// Stand-in for Cinemachine: the state of one input axis of a camera rig.
namespace Cinemachine
{
    public struct AxisState
    {
        /// <summary>When true the axis input is negated.</summary>
        public bool m_InvertInput;
    }
}
