/*
 * Shared base for token providers that holds the current TokenStore and the web request in flight,
 * while derived classes supply the events and the authorize URI. A provider counts as
 * authenticated while its token store is valid, and listeners added late are brought up to date at
 * once.
 */
using System;
using VALVIDEX.Utility;
using UnityEngine;
using UnityEngine.Networking;

public abstract class AuthenticationApi : IAuthenticationApi
{
    /// <summary>
    /// Derived classes refresh a token once this many seconds or fewer of its lifetime remain.
    /// </summary>
    protected const int RefreshBufferSeconds = 60;

    protected UnityWebRequest _currentWebRequest;
    protected TokenStore _tokenStore;

    protected abstract event Action OnAuthenticated;
    protected abstract event Action OnUserIdentified;
    protected abstract event Action OnRefreshing;
    protected abstract event Action OnRefreshed;
    protected abstract string _fullAuthorizeUri { get; }

    public abstract void Dispose();
    public abstract void Initialize();
    public abstract void Startup();
    public abstract string GetUserId();
    public abstract void GetProfilePicture(Action<Texture> onProfilePictureDownloaded);

    public virtual bool IsAuthenticated()
    {
        return _tokenStore != null && _tokenStore.Valid();
    }

    public virtual void BeginAuthentication()
    {
        LinkOpener.OpenURL(_fullAuthorizeUri);
    }

    public virtual string GetAccessToken()
    {
        return _tokenStore?.access_token;
    }

    public virtual void ClearToken()
    {
        _currentWebRequest?.Abort();
    }

    public virtual void Authenticate(UnityWebRequest unityWebRequest, string format = "Bearer {0}")
    {
        // Without a token the argument is null, so the default format yields the header Bearer
        // with nothing after it.
        var formatted = string.Format(format, _tokenStore?.access_token);
        unityWebRequest.SetRequestHeader("Authorization", formatted);
    }

    public virtual void AddListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed)
    {
        OnAuthenticated += authenticated;
        OnUserIdentified += userIdentified;
        OnRefreshing += refreshing;
        OnRefreshed += refreshed;
        
        // Replays the authenticated and identified states to a listener added after they occurred;
        // refreshing and refreshed are not replayed.
        if (IsAuthenticated() && authenticated != null)
            authenticated();
        if (!string.IsNullOrEmpty(GetUserId()) && userIdentified != null)
            userIdentified();
    }
    
    public virtual void RemoveListener(Action authenticated, Action userIdentified, Action refreshing, Action refreshed)
    {
        OnAuthenticated -= authenticated;
        OnUserIdentified -= userIdentified;
        OnRefreshing -= refreshing;
        OnRefreshed -= refreshed;
    }
}
