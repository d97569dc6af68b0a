/*
 * Registers OAuth user logins with the ArcGIS Maps SDK for layer sources whose URL contains a
 * configured domain. The constructor installs a login prompt handler in the runtime's global
 * authentication manager, replacing any handler set before, and Dispose clears that slot and
 * disposes the handler. ConfigureForSource scans LorsaniaCloud.GisAuthConfigs and, on a domain
 * match, adds a PKCE-enabled configuration for the source's portal, unless the client ID is empty,
 * the portal already has a configuration, or no local redirect port can be bound; each of those
 * cases ends the scan.
 */
using System;
using System.Net;
using Esri.ArcGISMapsSDK.Authentication;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Authentication;
using Esri.GameEngine;
using Esri.GameEngine.Authentication;
using UnityEngine;

public class GisLayerAuth : IDisposable, IGisLayerAuth
{
    ArcGISOAuthUserLoginPromptHandler _authenticationChallengeHandler;

    public GisLayerAuth()
    {
        _authenticationChallengeHandler = new SampleOAuthUserLoginPromptHandler();
        ArcGISRuntimeEnvironment.AuthenticationManager.OAuthUserLoginPromptHandler = _authenticationChallengeHandler;
    }

    public void Dispose()
    {
        ArcGISRuntimeEnvironment.AuthenticationManager.OAuthUserLoginPromptHandler = null;
        _authenticationChallengeHandler?.Dispose();
    }

    /// <summary>
    /// Ports are tried in this order and the first one a listener can start on is used; for
    /// example, if 4450 is taken and 4451 is free, the redirect URI uses 4451.
    /// </summary>
    private static readonly int[] Ports = { 4450, 4451, 4452, 4453, 4454, 4455, 4456, 4457, 4458, 4459 };

    /// <summary>
    /// The probe only starts and stops a listener, so the port is known to be free at that moment
    /// only. On failure redirectUri still holds the last URI tried, but false is returned.
    /// </summary>
    private bool TryFindValidRedirectUriPort(out string redirectUri)
    {
        redirectUri = null;
        foreach(var port in Ports)
        {
            // A listener that failed to start is closed, so each port is tried with a new one.
            var httpListener = new HttpListener();
            redirectUri = string.Format("http://localhost:{0}/arcgis", port);
            httpListener.Prefixes.Clear();
            // HttpListener prefixes must end with a slash, so one is appended here; the redirect
            // URI handed back has none.
            httpListener.Prefixes.Add(redirectUri + "/");
            try
            {
                httpListener.Start();
                httpListener.Stop();
                return true;
            }
            catch
            {
                Debug.LogWarning(string.Format("Failed to start {0} on port {1}", nameof(GisLayerAuth), port));
            }
        }
        Debug.LogError("Failed to start GisLayerAuth on any port");
        return false;
    }

    public void ConfigureForSource(string layerSource)
    {
        // Whitespace-only sources become empty after trimming and are rejected below.
        layerSource = layerSource.Trim();
        if (string.IsNullOrEmpty(layerSource))
        {
            Debug.LogError("Layer source is empty or null.");
            return;
        }

        foreach (var _gisAuthConfig in LorsaniaCloud.GisAuthConfigs)
        {
            // A case-insensitive substring test on the whole source URL, so a domain also matches
            // where it appears in the path or query.
            if (layerSource.Contains(_gisAuthConfig.Domain, StringComparison.OrdinalIgnoreCase))
            {
                var portalURL = ArcGISMapComponent.GetPortalURLFromServiceURL(layerSource).Trim();
                var clientId = _gisAuthConfig.ClientID.Trim();

                if (string.IsNullOrEmpty(clientId))
                {
                    break;
                }

                // One configuration per portal: if the SDK already holds one for this portal URL,
                // it is kept and nothing new is added.
                if (ArcGISAuthenticationManager.OAuthUserConfigurations.TryFind(conf => conf.PortalURL == portalURL, out var _config))
                {
                    break;
                }

                if (!TryFindValidRedirectUriPort(out var redirectUri))
                {
                    break;
                }

                // Only the portal, client ID and redirect URI carry values; ports and timeout are
                // zero, the target override is empty and unattended login is disabled.
                var oAuthUserConfiguration = new ArcGISOAuthUserConfiguration
                (
                    portalURL: portalURL,
                    clientId: clientId,
                    redirectUri: redirectUri.Trim(),
                    serviceTargetOverride: "",
                    httpPort: 0,
                    webMessagePort: 0,
                    webMessageTimeout: 0,
                    enablePKCE: true,
                    uiStyle: ArcGISUserInterfaceStyle.Unspecified,
                    allowUnattended: false
                );
                ArcGISAuthenticationManager.OAuthUserConfigurations.Add(oAuthUserConfiguration);
            }
        }
    }
}
