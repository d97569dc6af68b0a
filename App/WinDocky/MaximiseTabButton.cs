using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    /// <summary>
    /// The button of a tab that maximises it with the scene's TabMaximiser, or puts it back when
    /// it is maximised.
    /// </summary>
    public class MaximiseTabButton : MonoBehaviour
    {
        [field: SerializeField] public Button Button { get; private set; }
        [field: SerializeField] public Tab Tab { get; private set; }

        protected virtual void Awake()
        {
            Button.onClick.AddListener(() => TabMaximiser.Instance.Maximise(Tab));
        }
    }
}
