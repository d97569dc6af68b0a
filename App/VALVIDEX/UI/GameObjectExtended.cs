/*
 * Activates or deactivates the attached GameObject from an inverted flag.
 */
using UnityEngine;

namespace VALVIDEX.UI {
    public class GameObjectExtended : MonoBehaviour {
        public void SetInactive(bool inactive) {
            gameObject.SetActive(!inactive);
        }
    }
}
