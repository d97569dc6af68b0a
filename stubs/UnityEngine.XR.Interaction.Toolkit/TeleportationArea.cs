// Stand-in for Unity's XR Interaction Toolkit: an area the XR rig can teleport onto, made of the
// colliders it lists.
using System.Collections.Generic;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class TeleportationArea : MonoBehaviour
    {
        /// <summary>The interaction layers (a bit mask) whose interactors may use this area.</summary>
        public int interactionLayers = 1;

        public List<Collider> colliders { get; } = new List<Collider>();
    }
}
