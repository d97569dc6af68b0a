// Stand-in for Unity's Input System: an asset that points at one input action.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action ??= new InputAction();
    }
}
