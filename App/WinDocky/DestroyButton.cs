/*
 * Destroys the configured target object when the button is clicked; in the editor the button is
 * taken from the same GameObject if left empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WinDocky
{
    public class DestroyButton : MonoBehaviour
    {
        [field: SerializeField] public Button Button { get; private set; }
        [field: SerializeField] public Object DestroyTarget { get; private set; }

		protected virtual void OnValidate()
        {
            if (Button == null)
            {
                Button = GetComponent<Button>();
            }
        }

        protected virtual void Awake()
        {
            // DestroyTarget is an Object, so it may be a component or a whole GameObject.
            Button.onClick.AddListener(() => Destroy(DestroyTarget));
        }
    }
}
