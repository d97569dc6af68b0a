/*
 * Watches the event-source connection and, when it drops, shows one popup offering to reconnect or
 * return to the project menu. The constructor starts a coroutine that polls every five seconds,
 * and Dispose stops it. A failed reconnect logs the exception and runs the disconnect handler
 * again, which reuses a popup that is still open. A successful reconnect hides the popup.
 */
using System;
using System.Collections;
using UnityEngine;

public class EventServiceMonitorController : IEventServiceMonitorController, IDisposable
{
    public const string TextBody = "The connection to the event-source API has been interrupted. This may be due to a network error or unstable internet connection. \r\n\r\nAny further changes will not be saved remotely. \r\n\r\nPlease <b>Reconnect</b> or return to the <b>Project Menu</b>.";

    public readonly IEventSourcingApiController EventSourcing;
    public readonly IProjectController ProjectController;
    public readonly ICoroutineRunner Coroutines;

    private Coroutine _routine;
    private IUserInputView _warning;

    public EventServiceMonitorController(IEventSourcingApiController eventSourcing, IProjectController projectController, ICoroutineRunner coroutines)
    {
        EventSourcing = eventSourcing;
        ProjectController = projectController;
        Coroutines = coroutines;

        // Polling begins as soon as the object is built, so Dispose is what ends it.
        _routine = Coroutines.StartCoroutine(PeriodicConnectionCheck());
    }

    public void Dispose()
    {
        Coroutines.StopCoroutine(_routine);
        _routine = null;
    }

    private IEnumerator PeriodicConnectionCheck()
    {
        while (true)
        {
            var svc = EventSourcing.CurrentOrTestAPI.EventService;
            // A null service counts as not disconnected. While the service stays disconnected,
            // each poll calls the handler again, but the handler builds nothing new while its
            // popup is still held.
            if (svc != null && !svc.IsConnected)
            {
                OnEventServiceDisconnected();
            }

            yield return new WaitForSeconds(5);
        }
    }

    public async void AttemptReturnToMenu()
    {
        await ProjectController.ReturnToProjectMenu();
    }

    public async void AttemptReconnect()
    {
        // Errors from Reconnect are caught here so the popup returns, instead of the error
        // escaping this async void method.
        try
        {
            await EventSourcing.CurrentApi.Reconnect();
            CloseWarning();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            OnEventServiceDisconnected();
        }
    }

    private void OnEventServiceDisconnected()
    {
        // A popup is built only when none is held or the held one reports null or destroyed, so
        // repeated polls do not stack popups.
        if (_warning.IsNullOrDestroyed())
        {
            _warning = IPopupFactory<IUserInputView>.Create();
            _warning.Title = "Connection Lost";
            _warning.AddMultiLineTextField(TextBody);
            _warning.AddButton("Reconnect", AttemptReconnect);
            _warning.AddButton("Project Menu", AttemptReturnToMenu);
        }
    }

    private void CloseWarning()
    {
        if (_warning != null)
        {
            _warning.Hide();
            // Clearing the field lets the next disconnect build a fresh popup.
            _warning = null;
        }
    }
}
