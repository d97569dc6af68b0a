/*
 * Authentication provider that makes no requests and opens no browser: it reports not
 * authenticated, returns fixed token and user id strings, and leaves requests without an
 * Authorization header.
 */
using System;
using UnityEngine.Networking;

public class FakeAuthenticationApi : AuthenticationApi
{
    protected override event Action OnAuthenticated = () => { };
    protected override event Action OnUserIdentified = () => { };
    protected override event Action OnRefreshing = () => { };
    protected override event Action OnRefreshed = () => { };
    protected override string _fullAuthorizeUri => "FakeAuthenticationApi";

    public override void Dispose()
    {
    }

    public override void Startup()
    {
    }

    public override void Initialize()
    {
    }

    /// <summary>
    /// Listeners are dropped rather than stored, so no event reaches them and the base replay of
    /// current state does not happen.
    /// </summary>
    public override void AddListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed)
    {
    }

    public override void RemoveListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed)
    {
    }

    public override void Authenticate(UnityWebRequest unityWebRequest, string format)
    {
    }

    public override void BeginAuthentication()
    {
    }

    public override string GetAccessToken()
    {
        return "fake-token";
    }

    public override string GetUserId()
    {
        return "fake-user";
    }

    public override bool IsAuthenticated()
    {
        // Returns false even though GetUserId is non-empty, so callers checking only the user id
        // see a user.
        return false;
    }

    public override void ClearToken()
    {
    }

    public override void GetProfilePicture(Action<UnityEngine.Texture> onProfilePictureDownloaded)
    {
    }
}
