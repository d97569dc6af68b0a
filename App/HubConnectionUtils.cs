/*
 * Sets a proxy on SignalR HTTP connection options from the UNITY_PROXYSERVER environment variable,
 * taking credentials from the URI's user info when present.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Http.Connections.Client;

public static class HubConnectionUtils
{
    /// <summary>
    /// Read once when the class initializes, so later changes to the variable are not seen.
    /// </summary>
    public static readonly string UnityProxyserver = Environment.GetEnvironmentVariable("UNITY_PROXYSERVER");

    public static void AddUnityProxy(this HttpConnectionOptions options)
    {
        IWebProxy webProxy = null;
        // An unset or empty variable leaves webProxy null, and a value that is not an absolute URI
        // makes the Uri constructor throw.
        if (!string.IsNullOrEmpty(UnityProxyserver))
        {
            Uri proxyServerUri = new Uri(UnityProxyserver);
            webProxy = new WebProxy(proxyServerUri);

            // if need authentication
            if (!string.IsNullOrEmpty(proxyServerUri.UserInfo) && proxyServerUri.UserInfo.Contains(':'))
            {
                string[] userPassPair = proxyServerUri.UserInfo.Split(':');
                // For user info "u:p" this gives user name "u" and password "p".
                NetworkCredential credential = new NetworkCredential(userPassPair[0], userPassPair[1]);
                webProxy.Credentials = credential;
            }
        }

        // With no proxy configured, any proxy already on the options is left as it was.
        if (webProxy != null)
        {
            options.Proxy = webProxy;
        }
    }
}
