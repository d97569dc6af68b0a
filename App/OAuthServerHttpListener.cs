using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

#nullable enable

public class OAuthServerHttpListener : IOAuthServerBase
{
	const string Name = $"{nameof(OAuthServerHttpListener)}";

	static readonly int[] Ports = new[]
	{
		4440, 4441, 4442, 4443, 4444,
		4445, 4446, 4447, 4448, 4449,
	};

	private const string RedirectURL = "https://login.example";
	private const string RefocusFunction = "refocus";
	readonly int Port;
	readonly System.Net.HttpListener Listener;
	readonly System.Threading.Thread ListenerThread;
	public string RedirectUri { get; }

	public string RedirectPath(string localPath) => RedirectUri + localPath;

	private readonly Dictionary<string, string> Results = new();

	public OAuthServerHttpListener()
	{
		for (var i = 0; i < Ports.Length; i++)
		{
			Port = Ports[i];
			RedirectUri = $"http://localhost:{Port}";

			// A listener that failed to start is closed, so each port gets a new one.
			Listener = new() { AuthenticationSchemes = System.Net.AuthenticationSchemes.Anonymous };
			Listener.Prefixes.Add(RedirectUri + "/");
			try { Listener.Start(); }
			catch
			{
				Debug.LogWarning($"Failed to start {Name} on port {Port}");
				continue;
			}
			ListenerThread = new(Listen) { IsBackground = true };
			ListenerThread.Start();
			Debug.Log($"Started {Name} on port {Port}");
			return;
		}
		Debug.LogError($"Failed to start {nameof(OAuthServerHttpListener)} on all _ports");
		Listener = null;
	}

	public void Dispose()
	{
		// .NET has no Thread.Abort: stopping the listener ends the pending wait and the listening loop (a background
		// thread, so a wait begun as it stops does not hold the process).
		Listener?.Stop();
		Debug.Log($"{nameof(OAuthServerHttpListener)} Server Stopped");
	}

	public string? Poll(string path)
	{
		lock (Results)
		{
			if (Results.TryGetValue(path, out var result)) //if one of the listeners has a result
			{
				Results.Remove(path); //remove it
				return result; //return that result
			}
		}
		return null; //return no result
	}

	void Listen()
	{
		try { while (Listener.IsListening) Listener.BeginGetContext(OnRequestReceived, Listener).AsyncWaitHandle.WaitOne(); } //While the listener is started, listen for requests
		catch (InvalidOperationException) { } //the listener stopped as the loop went round
	}

	void OnRequestReceived(IAsyncResult asyncResult)
	{
		System.Net.HttpListenerContext context;
		try { context = Listener.EndGetContext(asyncResult); } //Get the context of the listener's thread
		catch (ObjectDisposedException) { return; } //the listener stopped
		var request = context.Request;  //Get the request for when the browser tries to ping the listener
		var method = request.HttpMethod;
		var path = request.Url.LocalPath;
		var query = request.QueryString;
		if (path == "/" + RefocusFunction) { WindowFocusUtility.BringToFront(); return; }
		var responseError = query["error"];
		var responseErrorDescription = query["error_description"];
		var responseCode = query["code"];
		var responseOperation = query["operation"];
		if(string.IsNullOrEmpty(responseOperation))
			responseOperation = "Authentication";
		if (responseError.IsNullOrEmpty() && !responseCode.IsNullOrEmpty())
			lock (Results) Results[path] = responseCode;

		var status = responseError.IsNullOrEmpty() ? "success" : "failed";

		var response = context.Response;
		response.ContentType = "text/html";
		response.StatusCode = 302;
		response.RedirectLocation = $"{RedirectURL}?operation={responseOperation}&status={status}&refocusUrl=http://localhost:{Port}/{RefocusFunction}";
		response.ContentLength64 = 0;
		response.OutputStream.Close();
		response.Close();
	}
}

public static class WindowFocusUtility
{
	[DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
	[DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hWnd);
	[DllImport("user32.dll")] static extern void keybd_event(byte bVk, byte bScan, UInt32 dwFlags, Int32 dwExtraInfo);
	static IntPtr _unityWindow;

	[RuntimeInitializeOnLoadMethod]
	static void StoreWindowHandle() // called after the first scene has been loaded so Unity should show its main window at this point
	{
		_unityWindow = GetActiveWindow();
	}

	const int ALT = 0xA4;
	const int EXTENDEDKEY = 0x1;
	const int KEYUP = 0x2;

	public static void BringToFront()
	{
		keybd_event(ALT, 0x45, EXTENDEDKEY, 0);
		keybd_event(ALT, 0x45, EXTENDEDKEY | KEYUP, 0);
		SetForegroundWindow(_unityWindow);
	}
}
