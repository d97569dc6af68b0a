using UnityEngine;

/// <summary>
/// Keeps the game object alive between scenes.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
    /// <summary>
    /// Marks the game object to not be destroyed on scene load.
    /// </summary>
    private void Awake()
    {
        // Qualified with Object so this reads as the engine's static method, which shares this
        // class's name.
        Object.DontDestroyOnLoad(gameObject);
    }
}
