/*
 * Binds a UI toggle to the injected toast source's mute preference in Awake and unbinds it in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ToastMuteToggle : MonoBehaviour
{
    [field: SerializeField]
    public Toggle Toggle { get; private set; }

    [Inject]
    public readonly IToast Toast;

    protected virtual void Awake()
    {
        Toggle.Bind(Toast.IsMuted);
    }

    protected virtual void OnDestroy()
    {
        Toggle.UnBind(Toast.IsMuted);
    }
}
