/*
 * Receives the OAuth redirect through Unity deep links and keeps the value of the first query
 * parameter until Poll collects it.
 */
using System;
using UnityEngine;

public class OAuthServerDeepLink : IOAuthServerBase
{
    private const string _name = "OAuthServerDeepLink";

    private string _result;
    
    public string RedirectUri => "unitydl://launch.LorsaniaMaps";
    /// <summary>
    /// Every local path maps to the same deep-link URI.
    /// </summary>
    public string RedirectPath(string localPath) => RedirectUri;

    public OAuthServerDeepLink()
    {
        Application.deepLinkActivated += OnDeepLinkActivated;
        Debug.Log(_name + " Started");
    }

    public void Dispose()
    {
        Application.deepLinkActivated -= OnDeepLinkActivated;
        Debug.Log(_name + " Stopped");
    }

    private void OnDeepLinkActivated(string url)
    {
        // For a URL ending in ?code=abc&state=x this keeps abc.
        var query = url.Split('?')[1];
        var codeParam = query.Split('&')[0];
        var codeKeyValue = codeParam.Split('=');
        _result = codeKeyValue[1];
        Debug.Log(_name + " Deep Link received");
    }

    /// <summary>
    /// Returns the value once and clears it; path is ignored.
    /// </summary>
    public string Poll(string path)
    {
        var result = _result;
        _result = null;
        return result;
    }
}
