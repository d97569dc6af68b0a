/*
 * Extends an authentication API with scope-keyed tokens that can be registered, checked, fetched,
 * unregistered and applied to requests, and adds sign-out.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public interface IMainToken : IAuthenticationApi
{
    event Action OnTokenReceived;
    void AuthenticateWithScopedToken(string scope, UnityWebRequest unityWebRequest, string format = "Bearer {0}");
    bool HasScopedToken(string scope);
    void RegisterScopedToken(string scope);
    void Signout();
    bool TryGetToken(string scope, out string token);
    void UnregisterScopedToken(string scope);
}
