// Stand-in for Unity's StarterAssets: the third-person character controller; the stand-in keeps
// whether movement is enabled and whether the camera's vertical input is inverted.
using UnityEngine;

namespace StarterAssets
{
    public class ThirdPersonController : MonoBehaviour
    {
        public bool InvertCamera { get; set; }

        public bool IsMovementEnabled { get; set; } = true;
    }
}
