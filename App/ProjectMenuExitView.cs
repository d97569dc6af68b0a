/*
 * Awake wires two buttons to the injected exit controller: one returns to the login menu and the
 * other quits the application.
 */
using UnityEngine;

public class ProjectMenuExitView : MonoBehaviour
{
    [field: SerializeField] public UnityEngine.UI.Button BackToMainLoginButton { get; private set; }

    [field: SerializeField] public UnityEngine.UI.Button ExitButton { get; private set; }

    [Inject] public readonly IProjectMenuExitController ProjectMenuExitController;

    protected virtual void Awake()
    {
        BackToMainLoginButton.onClick.AddListener(ProjectMenuExitController.BackToLoginMenu);
        ExitButton.onClick.AddListener(ProjectMenuExitController.Exit);
    }
}
