/*
 * Carries one toast's content to the views; a null Action makes ToastViewItem hide the action
 * element.
 */
using System;

public class ToastData
{
    public string Message;
    public Action Action;
    public string ActionName;
    public Toast.ToastDuration Duration;
    public Toast.ToastType ToastType;

    public ToastData(string message, Action action, string actionName, Toast.ToastDuration duration, Toast.ToastType toastType)
    {
        Message = message;
        Action = action;
        ActionName = actionName;
        Duration = duration;
        ToastType = toastType;
    }
}
