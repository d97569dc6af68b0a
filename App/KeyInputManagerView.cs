using UnityEngine;

/// <summary>
/// Drives KeyInputManager.Instance once a frame, as PointerManagerView drives the pointer manager.
/// Made before the first scene loads and kept across scenes.
/// </summary>
public class KeyInputManagerView : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Create()
    {
        GameObject gameObject = new GameObject(nameof(KeyInputManagerView));
        DontDestroyOnLoad(gameObject);
        gameObject.AddComponent<KeyInputManagerView>();
    }

    private void Update()
    {
        KeyInputManager.Instance.OnUpdate();
    }
}
