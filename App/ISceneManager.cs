/*
 * Declares scene operations: read the current scene name, create a scene, and load or unload one
 * by name asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public interface ISceneManager
{
    string GetCurrentSceneName();

    Scene CreateScene(string sceneName);

    AsyncOperation LoadScene(string name);

    AsyncOperation UnloadScene(string name);
}
