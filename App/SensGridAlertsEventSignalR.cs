/*
 * Opens one hub connection per active project and forwards each alert the hub sends to
 * OnNewAlertReceived together with its project. Adding a project starts a connection, while
 * removing the project or a close of the connection disposes it. _hubConnections maps each project
 * to its current connection so that callbacks from stale connections can be told apart.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading.Tasks;
using UnityEngine;
using SensGrid;

/// <inheritdoc cref="ISensGridAlertsEventSignalR"/>
public class SensGridAlertsEventSignalR : ISensGridAlertsEventSignalR
{
    public readonly SensGridAPI API;
    public readonly ISensGridModels Models;

    /// <inheritdoc />
    public event Action<AlertDatum, LorsaniaSensGridProject> OnNewAlertReceived = delegate { };
    
    /// <summary> Eventful dictionary of hub connections for each project</summary>
    private readonly EventfulDictionary<LorsaniaSensGridProject, HubConnection> _hubConnections = new();

    public SensGridAlertsEventSignalR(SensGridAPI api, ISensGridModels models)
    {
        API = api;
        Models = models;
        Models.ActiveProjects.AddEvents(OnActiveProjectAdded, OnActiveProjectRemoved);
    }

    private void OnActiveProjectAdded(LorsaniaSensGridProject project)
    {
        InitializeSignalR(project);
    }
    private void OnActiveProjectRemoved(LorsaniaSensGridProject project)
    {
        DisposeConnection(project);
    }

    private async void InitializeSignalR(LorsaniaSensGridProject project)
    {
        // The route is the configured connection format filled with the project's tenant ID and
        // project ID.
        var connectionRoute = string.Format(SensGridAPI.ProjectSignalRAlertConnection, project.Project.TenantId, project.Project.PrjId);
        try
        {
            var builder = new HubConnectionBuilder()
                .WithUrl(connectionRoute, HttpTransportType.WebSockets, options =>
                {
                    // The token is requested each time the connection needs one; when none is
                    // available the provider yields null.
                    options.AccessTokenProvider = () => Task.FromResult(API.TryGetAPIToken(out var token) ? token : null);
                })
                .Build();
         
            // Handshake and server timeouts are set to twice the library defaults.
            builder.HandshakeTimeout = HubConnection.DefaultHandshakeTimeout + HubConnection.DefaultHandshakeTimeout;
            builder.ServerTimeout = HubConnection.DefaultServerTimeout + HubConnection.DefaultServerTimeout;

            builder.Closed += exception => Task.Run(() =>
            {
                // Acts only if this connection is still the stored one for the project, so a
                // closed connection that was already removed or replaced disposes nothing.
                if (_hubConnections.TryGetValue(project, out var current) && ReferenceEquals(current, builder))
                    HubConnectionClosed(exception, project);
            }); 

            builder.On("Alert Received", (AlertDatum alertDatum) => { OnNewAlertReceived.Invoke(alertDatum, project); });

            // The connection is stored before StartAsync, so removing the project while the start
            // is still running can find and dispose it.
            _hubConnections[project] = builder;
            await builder.StartAsync();
        }

        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
    
    private void HubConnectionClosed(Exception exception, LorsaniaSensGridProject project)
    {
        if (exception is not null)
            Log.Message($"Connection closed with error: {exception.Message} for project {project.Project.PrjId}");

        DisposeConnection(project);
    }

    private async void DisposeConnection(LorsaniaSensGridProject project)
    {
        if (_hubConnections.TryGetValue(project, out var connection))
        {
            // Removing the entry before awaiting disposal means a Closed callback raised by this
            // disposal finds no entry and does not dispose again.
            _hubConnections.Remove(project);
            await connection.DisposeAsync();
            
            Log.Message($"Hub connection disposed for project {project.Project.PrjId}.");
        }
    }
}
