/*
 * Forwards Unity's quit and pause callbacks as events; each event starts with an empty handler, so
 * Invoke never meets null.
 */
using UnityEngine;

public class ApplicationEvents : MonoBehaviour, IApplicationEvents
{
    public event System.Action OnApplicationClosed = () => { };
    public event System.Action<bool> OnApplicationPaused = (bool a) => { };

    public void OnApplicationQuit()
    {
        OnApplicationClosed.Invoke();
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        OnApplicationPaused.Invoke(pauseStatus);
    }
}
