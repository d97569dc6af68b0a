/*
 * Runs a three-legged OAuth authorisation-code flow against the Autodesk authentication service,
 * using the token endpoint from the cloud API settings. Startup registers Update with the
 * coroutine runner and, if a saved token response parses and is valid, refreshes it at once.
 * Update exchanges any code the redirect server has caught, or starts a single refresh once expiry
 * is within 60 seconds. Each post waits for the main login and is authorised by it. The reply is
 * stored in _tokenStore and in local prefs, and callbacks run only on success.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;


[assembly: InternalsVisibleTo("Lorsania.Common")]
// ReSharper disable once CheckNamespace
public class ThreeLeggedToken : AuthenticationApi, IThreeLeggedToken
{
	public const string ClientId = "YOUR_AUTODESK_CLIENT_ID";
	private const string AuthorizeType = "code";
	private const string AuthorizeScope = "bucket:read data:read data:write data:create";
	private const string RedirectPath = "/forge3legged";
	private const string AuthorizeUri = "https://developer.api.autodesk.com/authentication/v2/authorize";
	private static readonly LocalPrefs.String TokenStoreValue = "threeLeggedTokenStoreV2";

	public readonly IOAuthServerBase Server;
	public readonly ILoginPrefs LoginPrefs;
	public readonly IGlobalCoroutineRunner Coroutines;
	public readonly IAuthenticationApi MainToken;
	/// <summary>
	/// True from the start of a refresh until its callback runs or the post fails, so only one
	/// refresh runs at a time.
	/// </summary>
	bool _postingRefreshToken;
	string RedirectUri => Server.RedirectPath(RedirectPath);
	protected override string _fullAuthorizeUri => "https://developer.api.autodesk.com/authentication/v2/authorize?response_type=code&client_id=YOUR_AUTODESK_CLIENT_ID&scope=bucket:read data:read data:write data:create&redirect_uri=" + RedirectUri;
	ConsumptionAPI API => LorsaniaCloud.ConsumptionAPI;

	protected override event Action OnAuthenticated = () => { };

	protected override event Action OnUserIdentified = () => { };

	protected override event Action OnRefreshing = () => { };

	protected override event Action OnRefreshed = () => { };

	Action _onAuthenticated = () => { };

	public ThreeLeggedToken(
		IOAuthServerBase server,
		ILoginPrefs loginPrefs,
		IGlobalCoroutineRunner coroutines,
		IMainToken mainToken)
	{
		Server = server;
		LoginPrefs = loginPrefs;
		Coroutines = coroutines;
		MainToken = mainToken;
	}

	public override void Dispose()
	{
		Coroutines.RemoveUpdateAction(Update);
	}

	public override void Initialize()
	{
	}

	public override void Startup()
	{
		Coroutines.AddUpdateAction(Update);
		_onAuthenticated += () => OnAuthenticated(); //so that we always refer to its latest value

		// Nothing stored means the user must log in through the browser flow; Update still polls
		// for that.
		if (string.IsNullOrEmpty(TokenStoreValue)) return;

		TokenStore tokenStore;

		try { tokenStore = JsonConvert.DeserializeObject<TokenStore>(TokenStoreValue); }
		catch (Exception e)
		{
			Debug.LogException(e);
			return;
		}
		// A stored token failing Valid() is ignored, not deleted.
		if (!tokenStore.Valid()) return;
		PostRefreshToken(tokenStore.refresh_token, _onAuthenticated);
	}

	void Update()
	{
		var responseCode = Server.Poll(RedirectPath);
		if (responseCode != null)
		{
			PostGetToken(responseCode, () =>
			{
				_onAuthenticated(); //Instead of referring to it directly, in case it's changed since then
			});
			return;
		}

		// The check is skipped until a first token exists, and while a refresh is pending.
		if (!_postingRefreshToken && _tokenStore != null && _tokenStore.ExpiresWithin(60))
		{
			_postingRefreshToken = true;
			RefreshToken();
		}
	}

	void RefreshToken()
	{
		OnRefreshing();
		PostRefreshToken(_tokenStore.refresh_token, () =>
		{
			_postingRefreshToken = false;
			OnRefreshed();
		});
	}

	void PostGetToken(string code, Action onComplete = null)
	{
		var form = new WWWForm();
		form.AddField("grant_type", "authorization_code");
		// The field name comes from AuthorizeType, which is "code".
		form.AddField(AuthorizeType, code);
		form.AddField("redirect_uri", RedirectUri);
		Coroutines.StartCoroutine(PostToken(API.Bim360Token, form, onComplete));
	}

	void PostRefreshToken(string refreshToken, Action onComplete = null)
	{
		// Sent with only grant type and refresh token.
		var form = new WWWForm();
		form.AddField("grant_type", "refresh_token");
		form.AddField("refresh_token", refreshToken);
		Coroutines.StartCoroutine(PostToken(API.Bim360Token, form, onComplete));
	}

	IEnumerator PostToken(string uri, WWWForm form, Action onComplete = null)
	{
		while (!MainToken.IsAuthenticated()) yield return null;

		using var request = UnityWebRequest.Post(uri, form);
		// The main token's credentials are attached before sending.
		MainToken.Authenticate(request);
		request.SendWebRequest();
		_currentWebRequest = request;
		while (!request.isDone) yield return null;
		_currentWebRequest = null;

		if (request.result != UnityWebRequest.Result.Success)
		{
			Debug.LogError($"{uri}, {request.result}: {request.responseCode}: {request.error} {request.downloadHandler?.text}");
			// The flag is released here too; otherwise a failed refresh would block every later
			// attempt.
			_postingRefreshToken = false;
			yield break;
		}

		var rawData = request.downloadHandler.text;

		_tokenStore = JsonConvert.DeserializeObject<TokenStore>(rawData);
		// Expiry counts from receipt, which is what ExpiresWithin measures against.
		_tokenStore.StartExpiry();
		TokenStoreValue.Value = rawData;
		onComplete?.Invoke();
	}

	/// <summary>
	/// Profile pictures and user ids are not available from this token type.
	/// </summary>
	public override void GetProfilePicture(Action<Texture> onProfilePictureDownloaded) => throw new NotImplementedException();

	public override string GetUserId() => throw new NotImplementedException();
	
	public override void ClearToken()
	{
		// The persisted JSON is deleted too, so the next Startup does not restore the session.
		base.ClearToken();
		TokenStoreValue.DeleteStoredValue();
		_tokenStore = null;
	}
}
