/*
 * Hooks the reload, main-menu and exit buttons to the matching methods of the injected exit
 * controller when the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ExitProjectView : MonoBehaviour
{
    [Inject]
        public readonly IExitProjectController ExitProjectController;

        [field: SerializeField]
        public Button ReloadProjectButton { get; private set; }
        [field: SerializeField]
        public Button BackToMainMenuButton { get; private set; }
        [field: SerializeField]
        public Button ExitButton { get; private set; }

        /// <summary>
        /// The controller must already be injected here, because each listener is a delegate bound
        /// to that instance.
        /// </summary>
        protected virtual void Awake()
        {
            this.ReloadProjectButton.onClick.AddListener(this.ExitProjectController.ReloadProject);
            this.BackToMainMenuButton.onClick.AddListener(this.ExitProjectController.BackToMainMenu);
            this.ExitButton.onClick.AddListener(this.ExitProjectController.Exit);
        }
}
