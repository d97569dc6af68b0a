using System.Collections.Generic;
using Player;
using UnityEngine;
using Xunit;

/// <summary>
/// Sign-in against the backend stand-in, through the services as the global installer joins them: ConfigApi loads the
/// regions, AADToken opens the authorize page (OpenURL acts as the browser), the code comes back to
/// OAuthServerHttpListener and the token is fetched and read. The stand-in's tokens carry no licence claims.
/// </summary>
public class SignInTests
{
    // One listener for the test run, as the program has one (it keeps its port).
    static readonly OAuthServerHttpListener s_Listener = new OAuthServerHttpListener();

    class NoAnalytics : IUserpilotAPI { public void Identify(string accessToken) { } public void Track(string accessToken, string eventName, Dictionary<string, object> metadata) { } }

    /// <summary>Signs in with the email the backend's sign-in page gives; returns the email Licensing refused, if any.</summary>
    static (AADToken token, bool received, string refused) SignIn(string email)
    {
        HeadlessPlayer.Init();
        using var backend = BackendServer.Start("--SignInEmail=" + email);
        backend.Use();
        var coroutines = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
        try
        {
            var regions = new Regions();
            regions.RegionName.Value = "";
            var config = new ConfigApi(regions, coroutines);
            var licensing = new Licensing(new LicensesPC());
            string refused = null;
            licensing.OnUserLicenseError += e => refused = e;
            var token = new AADToken(s_Listener, new LoginPrefs(), coroutines, licensing, regions, new NoAnalytics());
            bool received = false;
            token.OnTokenReceived += () => received = true;

            config.StartLoadRegionAuths();
            Assert.True(HeadlessPlayer.RunUntil(() => regions.Auths != null, 500, 10));
            Assert.Equal("local", Tenants.Current.Name);
            token.BeginAuthentication();
            Assert.True(HeadlessPlayer.RunUntil(() => received, 500, 10));
            HeadlessPlayer.Frames(5);
            return (token, received, refused);
        }
        finally { Object.DestroyImmediate(coroutines.gameObject); }
    }

    [Fact]
    public void ATokenWithoutLicenceClaimsIsRefusedByLicensing()
    {
        var (token, _, refused) = SignIn("someone@example.com");

        Assert.Equal("someone@example.com", refused);
        Assert.False(token.IsAuthenticated());
    }

    [Fact]
    public void ATokenWithoutAnEmailFailsBeforeTheLicenceCheck()
    {
        var (token, _, refused) = SignIn("nobody");

        Assert.Null(refused);
        Assert.False(token.IsAuthenticated());
    }
}
