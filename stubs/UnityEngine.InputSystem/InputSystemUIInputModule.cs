// Stand-in for Unity's Input System: the UI input module that feeds UI events from input actions.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
