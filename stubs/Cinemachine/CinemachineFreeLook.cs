// Stand-in for Cinemachine: the free-look camera rig (orbits its target by its X and Y axes);
// the stand-in keeps the axes' settings.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : MonoBehaviour
    {
        /// <summary>The vertical orbit axis.</summary>
        public AxisState m_YAxis;
    }
}
