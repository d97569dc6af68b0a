/*
 * Holds the app's toast source as a static instance, so any code can raise a toast through the
 * static Add...Toast methods. Each call is dropped while the IsMuted preference is set. Otherwise
 * the call is packed into a ToastData and raised through OnNewToastCreated for views to display.
 */
using System;
using static LocalPrefs;

public class Toast : IToast, IDisposable
{
    /// <summary>
    /// Each constructor call sets this, so the most recently created Toast receives all static
    /// calls.
    /// </summary>
    static Toast _instance;
    public static IToast Instance => _instance;

    /// <summary>
    /// Starts with an empty handler so Invoke never meets a null delegate.
    /// </summary>
    public event Action<ToastData> OnNewToastCreated = a => { };

    /// <summary>
    /// Stored as the local preference "IsMuted" and defaults to unmuted.
    /// </summary>
    public ILocalPref<bool> IsMuted { get; } = Bool.Get("IsMuted", false);

    public Toast()
    {
        _instance = this;
    }

    public void Dispose()
    {
        // If this is the current instance, any static Add...Toast call fails after this, because
        // AddToast reads _instance without a null check.
        if (_instance == this)
            _instance = null;
    }


    public static void AddSuccessToast(string message, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Success);
    }

    public static void AddSuccessToast(string message, Action action, string actionName, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Success, action, actionName);
    }

    public static void AddErrorToast(string message, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Error);
    }

    public static void AddErrorToast(string message, Action action, string actionName, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Error, action, actionName);
    }

    public static void AddInfoToast(string message, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Info);
    }

    public static void AddInfoToast(string message, Action action, string actionName, ToastDuration duration = ToastDuration.Medium)
    {
        AddToast(message, duration, ToastType.Info, action, actionName);
    }

    static void AddToast(string message, ToastDuration duration, ToastType toastType, Action action = null, string actionName = null)
    {
        if (_instance.IsMuted.Value)
            return;

        var toastData = new ToastData(message, action, actionName, duration, toastType);
        _instance.OnNewToastCreated.Invoke(toastData);
    }

    /// <summary>
    /// ToastViewItem reads these underlying values as lifetimes in seconds; for example, Long is
    /// shown for 5 seconds of unpaused time.
    /// </summary>
    public enum ToastDuration
    {
        Short = 2,
        Medium = 3,
        Long = 5
    }

    public enum ToastType
    {
        Success,
        Info,
        Error
    }
}
