// Stand-in for Unity's Input System: an input action, whose listeners hear when it is performed
// and when it is cancelled (no device performs it here).
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        /// <summary>What a listener is told about the action's change.</summary>
        public struct CallbackContext
        {
        }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;
    }
}
