/*
 * Holds a method marked Preserve whose constructor calls name SignalR client, connection, options
 * and logging types, so Unity's managed code stripping keeps those types in the build.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.Logging;
using UnityEngine.Scripting;


internal static class ScriptStripping
{
	/// <summary>
	/// Preserve keeps this method from being stripped, and with it every type it references.
	/// </summary>
	[Preserve]
	private static void DontStrip()
	{
		_ = new Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionFactory(default, default);
		_ = new Microsoft.Extensions.Options.OptionsManager<Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionOptions>(default);

		_ = new Microsoft.Extensions.Options.OptionsFactory<Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionOptions>( default, default);

		_ = new Microsoft.Extensions.Logging.LoggerFactory();
		_ = new Microsoft.Extensions.Options.OptionsMonitor<Microsoft.Extensions.Logging.LoggerFilterOptions>(default, default, default);


		_ = new HubConnection(null, null, null, null, null);
		_ = new JsonHubProtocol();
	}
}
