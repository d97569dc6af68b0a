using UnityEngine;

namespace VALVIDEX.Utility {
    /// <summary>
    /// It has no members of its own beyond MonoBehaviour's.
    /// </summary>
    public class UpdateHook : MonoBehaviour { }
}
