using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The end of one test's run of the program, so the next test starts it afresh as a new process would: its scenes and
/// project context go, with the statics that outlive them in one process.
/// </summary>
static class ProgramTeardown
{
    public static void Close()
    {
        Injector.TryResolve<IAuthTokens>()?.ClearAllTokens();
        for (var i = UnityEngine.SceneManagement.SceneManager.sceneCount - 1; i >= 0; i--)
            foreach (var root in UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects()) Object.DestroyImmediate(root);
        foreach (var projectContext in Object.FindObjectsOfType<Zenject.ProjectContext>(true)) Object.DestroyImmediate(projectContext.gameObject);
        // The context's disposal stops at the OAuth listener (Thread.Abort is not supported on .NET) before it reaches
        // the permissions; and a refused token's user identification waits for hosts that the next start sets.
        CurrentProjectUserPermissions.Instance?.Dispose();
        typeof(LorsaniaCloud).GetField(nameof(LorsaniaCloud.OnHostsSet), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, (Action)(() => { }));
        LocalPrefs.Int.Get("TenantSettings.LastTenantId", int.MinValue).Value = int.MinValue;
        HeadlessPlayer.Frames(2);
    }
}
