/*
 * Signs a user in against the current tenant's OAuth endpoints with an authorization code plus
 * PKCE flow, then keeps the main token, per-scope tokens and a profile picture current.
 * BeginAuthentication opens the browser with a fresh code challenge. Update runs every frame
 * through the coroutine runner: it polls the redirect server for the code and exchanges it,
 * refreshes the main token near expiry, then requests or renews registered scopes with the main
 * refresh token. Main-token responses go through PostToken, which requires an email claim and
 * optionally a license check, then persists the token so OnRegionsSet can resume the session on
 * the same calendar day. Scoped and picture tokens skip that validation and are held only in
 * memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using VALVIDEX.Utility;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

public class AADToken : AuthenticationApi, IMainToken
{
    /// <summary>
    /// Persisted JSON of the main TokenStore, written after each accepted main token and deleted by
    /// ClearToken; OnRegionsSet reads it to resume a session.
    /// </summary>
    private static readonly LocalPrefs.String TokenStoreValue = "aadTokenStore";

    /// <summary>
    /// Update does nothing while either flag is set, so no second exchange or refresh starts and no
    /// scoped refresh is sent with a refresh token that is being replaced.
    /// </summary>
    private bool _postingGetToken;
    private bool _postingRefreshToken;

    private const string AuthorizeType = "code";
    private const string AuthorizeScope = "openid offline_access";
    private const string PictureAuthorizeScope = "https://graph.microsoft.com/.default";
    private const string RedirectPath = "/aad";
    
    private string _authorizeUri;
    private string _getTokenUri;
    /// <summary>
    /// Verifier whose SHA-256 challenge went out with the authorize request; the code exchange and
    /// every refresh form repeat it, and it is persisted so a resumed session can send it again.
    /// </summary>
    private string _codeVerifier;
    
    private Texture _profilePicture;

    public readonly IOAuthServerBase Server;
    public readonly ILoginPrefs LoginPrefs;
    public readonly IGlobalCoroutineRunner Coroutines;
    public readonly ILicensing License;
    public readonly IRegions Regions;
    public readonly IUserpilotAPI UserpilotAPI;

    public event Action OnTokenReceived
    {
        // A subscriber added while a valid token already exists is called at once, so it does not
        // wait for the next token.
        add
        {
            _onTokenReceived += value;
            if (IsAuthenticated())
                value();
        }
        remove
        {
            _onTokenReceived -= value;
        }
    }
    private event Action<Texture> OnProfilePictureDownloaded;
    
    private Action _onTokenReceived = () => { };
    protected override event Action OnAuthenticated = () => { };
    protected override event Action OnUserIdentified = () => { };
    protected override event Action OnRefreshing = () => { };
    protected override event Action OnRefreshed = () => { };
    
    /// <summary>
    /// Scopes with a request in flight; the success callback stores a result only if its scope is
    /// still here, so unregistering during a request discards the late response.
    /// </summary>
    private readonly HashSet<string> PendingScopes = new HashSet<string>();
    /// <summary>
    /// A null value means registered but not fetched yet or failed; a scope is absent from this map
    /// while its request is pending.
    /// </summary>
    private readonly Dictionary<string, TokenStore> ScopeToToken = new Dictionary<string, TokenStore>();

    /// <summary>
    /// The code_challenge parameter is appended by BeginAuthentication, because each sign-in
    /// generates a new verifier.
    /// </summary>
    protected override string _fullAuthorizeUri => _authorizeUri +
                                                   "?scope=" + UrlEncoding.UrlEncode(AuthorizeScope) +
                                                   "&response_type=code" +
                                                   "&redirect_uri=" + RedirectUri +
                                                   "&client_id=" + CurrentTenant.ClientId +
                                                   "&code_challenge_method=S256" +
                                                   "&prompt=select_account";

    private TenantDetails CurrentTenant => Tenants.Current;
    private string RedirectUri => Server.RedirectPath(RedirectPath);

    public AADToken(IOAuthServerBase server, 
        ILoginPrefs loginPrefs, 
        IGlobalCoroutineRunner coroutines,
        ILicensing license,
        IRegions regions,
        IUserpilotAPI userpilotAPI)
    {
        Server = server;
        LoginPrefs = loginPrefs;
        Coroutines = coroutines;
        License = license;
        Regions = regions;
        UserpilotAPI = userpilotAPI;
        // From here the runner drives Update every frame until Dispose removes it.
        Coroutines.AddUpdateAction(Update);
        Regions.OnRegionsSet += OnRegionsSet;
    }

    public override void Dispose()
    {
        Object.Destroy(_profilePicture);
        Coroutines.RemoveUpdateAction(Update);
        Regions.OnRegionsSet -= OnRegionsSet;
    }

    public override void Startup()
    {
    }

    public override void Initialize()
    {
        
    }

    public void OnRegionsSet()
    {
        // Without a persisted token or a selected tenant there is nothing to resume, so session
        // state is cleared.
        if (string.IsNullOrEmpty(TokenStoreValue) || !TryBuildAuthorizationURI())
        {
            ClearToken();
            return;
        }
        
        try
        {
            _tokenStore = JsonConvert.DeserializeObject<TokenStore>(TokenStoreValue);
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
            _tokenStore = null;
        }

        // A stored session is resumed only if complete and received on today's local date; a token
        // saved yesterday evening is cleared here and the user must sign in again.
        var allowRenew = _tokenStore != null && _tokenStore.Valid() && _tokenStore.CanRenew();
        if (!string.IsNullOrEmpty(_tokenStore?.code_verifier) && !string.IsNullOrEmpty(_tokenStore?.email) && allowRenew)
        {
            var refreshToken = _tokenStore.refresh_token;
            _codeVerifier = _tokenStore.code_verifier;
            // Dropping the stored token keeps IsAuthenticated false until the refresh succeeds,
            // and keeps Update from calling ExpiresWithin on a deserialized store whose stopwatch
            // was never started.
            _tokenStore = null;

            PostRefreshToken(refreshToken, () =>
            {
                OnAuthenticated();
                OnUserIdentified(); // TokenStore contains cached user Email
            });
            // Runs alongside the main refresh with the same stored refresh token; its result is
            // used only to download the picture.
            PostRefreshProfilePictureToken(refreshToken, tokenStore => Coroutines.StartCoroutine(DownloadProfilePicture(tokenStore)));
            return;
        }
        
        ClearToken();
    }

    /// <summary>
    /// Leaves the request without an Authorization header if the scope is unregistered, not yet
    /// fetched, or currently being refreshed.
    /// </summary>
    public void AuthenticateWithScopedToken(string scope, UnityWebRequest unityWebRequest, string format = "Bearer {0}")
    {
        if (ScopeToToken.TryGetValue(scope, out var tokenStore) && tokenStore != null)
        {
            var formatted = string.Format(format, tokenStore.access_token);
            unityWebRequest.SetRequestHeader("Authorization", formatted);
        }
    }

    public bool HasScopedToken(string scope)
    {
        return ScopeToToken.TryGetValue(scope, out var tokenStore) && tokenStore != null;
    }

    /// <summary>
    /// Registering only adds a null entry; RefreshScopedTokens requests the token on a later Update
    /// once a main token exists.
    /// </summary>
    public void RegisterScopedToken(string scope)
    {
        if (ScopeToToken.ContainsKey(scope))
            return;
        ScopeToToken.Add(scope, null);
    }
    
    /// <summary>
    /// Removing the scope from PendingScopes too makes any in-flight response for it be discarded.
    /// </summary>
    public void UnregisterScopedToken(string scope)
    {
        ScopeToToken.Remove(scope);
        PendingScopes.Remove(scope);
    }

    public bool TryGetToken(string scope, out string token)
    {
        if (ScopeToToken.TryGetValue(scope, out var tokenStore) && tokenStore != null)
        {
            token = tokenStore.access_token;
            return true;
        }

        token = null;
        return false;
    }

    protected virtual void Update()
    {
        if (_postingGetToken || _postingRefreshToken)
            return;

        // A non-empty value is the authorization code delivered to the redirect; the exchange
        // takes priority over refreshing in this frame.
        var authorization_code = Server.Poll(RedirectPath);
        if (!string.IsNullOrEmpty(authorization_code))
        {
            PostGetToken(authorization_code, () =>
            {
                OnAuthenticated();
                OnUserIdentified(); // TokenStore contains User Email
                // Uses the refresh token PostToken has just stored to get a token that can read
                // the profile picture.
                PostRefreshProfilePictureToken(_tokenStore.refresh_token, tokenStore => Coroutines.StartCoroutine(DownloadProfilePicture(tokenStore)));
            });
            return;
        }

        // With expires_in 3600 the refresh starts once the token is 3540 seconds old, since 60
        // seconds then remain; OnRefreshed fires only on success.
        if (_tokenStore != null && _tokenStore.ExpiresWithin(RefreshBufferSeconds))
        {
            OnRefreshing();
            PostRefreshToken(_tokenStore.refresh_token, () =>
            {
                OnRefreshed();
            });
        }
        
        // In a frame that just started a main refresh, RefreshScopedTokens returns at once because
        // _postingRefreshToken is already set.
        RefreshScopedTokens();
    }

    private void RefreshScopedTokens()
    {
        if (_tokenStore == null || _postingRefreshToken)
            return;
        
        // Keys are copied because the loop removes entries from the dictionary.
        var scopes = ScopeToToken.Keys.ToArray();
        for (var i = 0; i < scopes.Length; i++)
        {
            var scope = scopes[i];
            var token = ScopeToToken[scope];
            // The entry is removed and marked pending so later frames skip it; if the request
            // fails, the failure callback restores a null entry and a later Update retries it.
            if (null == token || token.ExpiresWithin(RefreshBufferSeconds))
            {
                ScopeToToken.Remove(scope);
                PendingScopes.Add(scope);
                PostRefreshScopedToken(_tokenStore.refresh_token, scope, refreshedToken =>
                {
                    // Stores the response only if the scope was not unregistered meanwhile;
                    // StartExpiry begins the age count that ExpiresWithin reads on later frames.
                    if (PendingScopes.Remove(scope))
                    {
                        refreshedToken.StartExpiry();
                        ScopeToToken[scope] = refreshedToken;
                    }
                });
            }
        }
    }

    public override void BeginAuthentication()
    {
        if (!TryBuildAuthorizationURI())
            return;
        
        // 32 random bytes give a 43-character verifier, kept for the code exchange while only its
        // challenge goes into the browser URL.
        CodeChallenge.Generate(32, out _codeVerifier, out var codeChallenge);
        LinkOpener.OpenURL(_fullAuthorizeUri + "&code_challenge=" + codeChallenge);
    }

    public void Signout()
    {
        if (!CurrentTenant.SupportsSignout)
            return;
        // Only opens the tenant's signout page; the local token is not cleared here.
        LinkOpener.OpenURL(CurrentTenant.BuildSignoutUri() + "&post_logout_redirect_uri=" + RedirectUri + "?operation=Signout");
    }

    private bool TryBuildAuthorizationURI()
    {
        var tenant = CurrentTenant;
        // An unset tenant equals default(TenantDetails); the previous URIs are then left
        // unchanged.
        if (tenant.Equals(default(TenantDetails)))
            return false;
        
        _authorizeUri = tenant.BuildAuthorizeUri();
        _getTokenUri = tenant.BuildTokenUri();
        return true;
    }

    private void PostGetToken(string authorization_code, Action onComplete = null)
    {
        _postingGetToken = true;
        var form = new WWWForm();
        form.AddField("grant_type", "authorization_code");
        // AuthorizeType supplies the field name code for the authorization code.
        form.AddField(AuthorizeType, authorization_code);
        form.AddField("redirect_uri", RedirectUri);
        form.AddField("client_id", CurrentTenant.ClientId);
        form.AddField("scope", CurrentTenant.BuildTokenScopes());
        form.AddField("code_verifier", _codeVerifier);
        
        // Both callbacks clear the flag, so a failed exchange lets Update poll again; onComplete
        // runs only after PostToken has accepted and stored the token.
        Coroutines.StartCoroutine(PostToken(
            nameof(PostGetToken),
            _getTokenUri, form, 
            () => { _postingGetToken = false; onComplete?.Invoke(); },
            () => { _postingGetToken = false; }));
    }

    private void PostRefreshToken(string refreshToken, Action onComplete)
    {
        // If this refresh fails the old _tokenStore is kept, so Update retries on a later frame
        // while it still expires within the buffer.
        _postingRefreshToken = true;
        var form = new WWWForm();
        form.AddField("grant_type", "refresh_token");
        form.AddField("refresh_token", refreshToken);
        form.AddField("redirect_uri", RedirectUri);
        form.AddField("client_id", CurrentTenant.ClientId);
        form.AddField("scope", CurrentTenant.BuildTokenScopes());
        form.AddField("code_verifier", _codeVerifier);
        
        Coroutines.StartCoroutine(PostToken(
            nameof(PostRefreshToken),
            _getTokenUri, form, 
            
            () => { _postingRefreshToken = false; onComplete?.Invoke(); },
            
            () => { _postingRefreshToken = false; }));
    }
    
    private void PostRefreshProfilePictureToken(string refreshToken, Action<TokenStore> onComplete)
    {
        // Tenants without picture support get no picture token, so DownloadProfilePicture never
        // runs for them.
        if (!CurrentTenant.SupportsProfilePicture)
            return;
        
        var form = new WWWForm();
        form.AddField("grant_type", "refresh_token");
        form.AddField("refresh_token", refreshToken);
        form.AddField("redirect_uri", RedirectUri);
        form.AddField("client_id", CurrentTenant.ClientId);
        // Requests the sign-in scopes plus the Microsoft Graph default scope that the picture
        // download uses.
        form.AddField("scope", AuthorizeScope + " " + PictureAuthorizeScope);
        form.AddField("code_verifier", _codeVerifier);
        
        // Uses the raw PostToken overload: the response is not validated, persisted or assigned to
        // _tokenStore, and a failure is only logged.
        Coroutines.StartCoroutine(PostToken(
            nameof(PostRefreshProfilePictureToken),
            _getTokenUri, form, onComplete, null));
    }
    
    private void PostRefreshScopedToken(string refreshToken, string scope, Action<TokenStore> onComplete)
    {
        var form = new WWWForm();
        form.AddField("grant_type", "refresh_token");
        form.AddField("refresh_token", refreshToken);
        form.AddField("redirect_uri", RedirectUri);
        form.AddField("client_id", CurrentTenant.ClientId);
        form.AddField("scope", scope);
        form.AddField("code_verifier", _codeVerifier);
        
        // Each scope gets its own log identifier.
        var id = nameof(PostRefreshScopedToken) + ":" + scope;
        Coroutines.StartCoroutine(PostToken(
            id,
            _getTokenUri, form, onComplete, () =>
            {
                // Restores the null entry only if the scope is still pending and was not re-added,
                // so an unregistered scope stays removed.
                if (PendingScopes.Remove(scope) && !ScopeToToken.ContainsKey(scope))
                    ScopeToToken.Add(scope, null);
            }));
    }

    /// <summary>
    /// This method will not be called from anywhere, but is necessary for Unity
    /// to compile valid code for iOS.
    /// </summary>
    [Preserve]
    private static void DontStrip()
    {
        new JwtHeader();
        new JwtPayload();
    }

    private IEnumerator PostToken(string id, string uri, WWWForm form, Action onComplete, Action onFailure)
    {
        return PostToken(id, uri, form, tokenStore =>
        {
            var accessToken = tokenStore.access_token;
            Action identifyUser = null;
            // One-shot handler: identifies the user with this access token the next time
            // LorsaniaCloud.OnHostsSet fires, then unsubscribes itself.
            identifyUser = () =>
            {
                UserpilotAPI.Identify(accessToken);
                LorsaniaCloud.OnHostsSet -= identifyUser;
            };
            LorsaniaCloud.OnHostsSet += identifyUser;
            
            // Fires before the email and license checks below.
            _onTokenReceived();
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(accessToken);

            // A token without an email claim is rejected; onFailure clears the caller's posting
            // flag and nothing is stored.
            if (!AuthUtils.TryFindEmail(jwt.Claims, out var userEmail))
            {
                onFailure();
                return;
            }
            
            // Only tenants that require a license run the check, and a failed check rejects the
            // token the same way.
            if (CurrentTenant.RequiresLicense && !License.Validate(id, userEmail, jwt))
            {
                onFailure();
                return;
            }

            _tokenStore = tokenStore;
            _tokenStore.email = userEmail;
            // Email and verifier are added so a persisted session can be resumed and identified
            // without a new sign-in.
            _tokenStore.code_verifier = _codeVerifier;

            // Role claims match case-insensitively; when there are none, roles keeps whatever the
            // response held.
            var roles = jwt.Claims
                .Where(claim => claim.Type.Equals("roles", StringComparison.OrdinalIgnoreCase))
                .Select(claim => claim.Value)
                .ToArray();
            if (!roles.IsNullOrEmpty())
                _tokenStore.roles = roles;
            
            // Local time, matching the local date comparison in CanRenew; StartExpiry restarts the
            // age count for ExpiresWithin.
            _tokenStore.date_received = DateTime.Now;
            _tokenStore.StartExpiry();
            TokenStoreValue.Value = JsonConvert.SerializeObject(_tokenStore);
            onComplete();
        }, onFailure);
    }
    
    private IEnumerator PostToken(string id, string uri, WWWForm form, Action<TokenStore> onComplete, Action onFailure)
    {
        using (var request = UnityWebRequest.Post(uri, form))
        {
            request.SendWebRequest();
            // Kept so ClearToken can abort the request.
            _currentWebRequest = request;
            while (!request.isDone)
                yield return null;

            _currentWebRequest = null;
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(string.Format("{0} - {1}: {2}: {3} {4}", id, request.result, request.responseCode, request.error,
                    request.downloadHandler?.text));
                // Network or HTTP errors are logged with id, result, status code and body before
                // onFailure, if given, is called.
                onFailure?.Invoke();
                yield break;
            }
            
            TokenStore tokenStore;
            try
            {
                tokenStore = JsonConvert.DeserializeObject<TokenStore>(request.downloadHandler.text);
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
                onFailure?.Invoke();
                yield break;
            }

            // Handle Premature TokenStore.access_token
            // "nbf" -> "not before" -> Give the token some time to become usable.
            var nbf = new JwtSecurityTokenHandler().ReadJwtToken(tokenStore.access_token).Claims
                .FirstOrDefault(claim => claim.Type.Equals("nbf", StringComparison.OrdinalIgnoreCase))?.Value;
            // If nbf is in the future the coroutine waits out the gap plus half a second; an nbf 3
            // seconds ahead gives a 3.5 second wait before onComplete.
            if (null != nbf && long.TryParse(nbf, out var tnbf))
            {
                var t = DateTimeOffset.FromUnixTimeSeconds(tnbf);
                if (t > DateTimeOffset.UtcNow)
                {
                    var s = (t - DateTimeOffset.UtcNow).TotalSeconds;
                    Debug.LogWarning(string.Format("{0} - Token not valid yet. NBF is {1} seconds in the future. Waiting...", id, s));
                    yield return new WaitForSeconds((float)s + 0.5f);
                }
            }

            // The request is disposed only after onComplete returns, since this runs inside the
            // using block.
            onComplete(tokenStore);
        }
    }

    /// <summary>
    /// Null until a token is accepted, and null again after ClearToken or while a stored session is
    /// being refreshed.
    /// </summary>
    public override string GetUserId() => _tokenStore?.email;

    public override void ClearToken()
    {
        base.ClearToken();
        // Deleting the persisted store stops the next OnRegionsSet from resuming this session.
        TokenStoreValue.DeleteStoredValue();
        _tokenStore = null;
    }

    public override void GetProfilePicture(Action<Texture> onProfilePictureDownloaded)
    {
        // Callbacks added before a download stay subscribed and are called again on every later
        // successful download.
        if (_profilePicture == null)
            OnProfilePictureDownloaded += onProfilePictureDownloaded;
        else
            onProfilePictureDownloaded(_profilePicture);
    }

    private IEnumerator DownloadProfilePicture(TokenStore tokenStore)
    {
        // While this download runs, GetProfilePicture queues callers instead of returning the old
        // picture.
        Object.Destroy(_profilePicture);
        _profilePicture = null;
        
        var uri = "https://graph.microsoft.com/v1.0/me/photo/$value";
        
        using var request = UnityWebRequestTexture.GetTexture(uri, false);
        request.SetRequestHeader("Authorization", "Bearer " + tokenStore.access_token);
        yield return request.SendWebRequest();
        
        if(request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("AADToken.DownloadProfilePicture Failed.\n" + request.error + ": " + request.downloadHandler.text);
            yield break;
        }

        _profilePicture = DownloadHandlerTexture.GetContent(request);
        OnProfilePictureDownloaded?.Invoke(_profilePicture);
    }
}
