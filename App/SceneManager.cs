/*
 * Wraps Unity's static scene API behind ISceneManager and forwards the static events to Unity's
 * own. LoadScene checks the injected callbacks, starts an additive async load and, without being
 * awaited, waits for the load to finish before making that scene active. UnloadScene unloads a
 * scene only when it finds one by that name, and otherwise returns null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Zenject;

using UnityEngine.Events;
using Scene = UnityEngine.SceneManagement.Scene;

using UnityAsyncOperation = UnityEngine.AsyncOperation;



public class SceneManager : ISceneManager
{
	[Inject]
	public readonly IEventCallbacks EventCallbacks;

	public static event UnityAction<Scene, LoadSceneMode> OnSceneLoaded
	{
		add
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += value;
		}
		remove
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= value;
		}
	}

	/// <summary>
	/// Unity's scene-unloaded event, for callers that name this class.
	/// </summary>
	public static event UnityAction<Scene> sceneUnloaded
	{
		// Each subscribe wraps value.Invoke in a new delegate. Removal still matches because
		// delegates with the same target and method compare equal.
		add => UnityEngine.SceneManagement.SceneManager.sceneUnloaded += value.Invoke;
		remove => UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= value.Invoke;
	}

	public string GetCurrentSceneName()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	public Scene CreateScene(string sceneName)
	{
		return UnityEngine.SceneManagement.SceneManager.CreateScene(sceneName);
	}

	public UnityAsyncOperation LoadScene(string name)
	{
		this.EventCallbacks.AssertNoCallbacks();
		// An additive load leaves the scenes already loaded in place.
		UnityAsyncOperation value = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		WaitAndSetSceneActive(value, name);
		return value;
	}

	/// <summary>
	/// Runs as async void, so LoadScene returns at once while this method continues over later
	/// frames.
	/// </summary>
	private async void WaitAndSetSceneActive(UnityAsyncOperation operation, string name)
	{
		while(!operation.isDone)
		{
			await new WaitForEndOfFrame();
		}
		
		Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(name);
		// Looks the scene up by name after the load; if it is not valid, the active scene stays
		// unchanged.
		if(scene.IsValid()) UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
	}

	public UnityAsyncOperation UnloadScene(string name)
	{
		int count = UnityEngine.SceneManagement.SceneManager.loadedSceneCount;
		
		for (int i = 0; i < count; i++)
		{
			if(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == name)
				return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(name);
		}
		return null;
	}
}
