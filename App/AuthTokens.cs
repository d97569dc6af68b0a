using System;

/// <summary>
/// Bim360 and Brimeto are optional injections, so each may be null, and every call on them is
/// null-guarded.
/// </summary>
public class AuthTokens : IAuthTokens
{
    public IAuthenticationApi MainToken { get; }
    public IAuthenticationApi Bim360 { get; }
    public IAuthenticationApi Brimeto { get; }
    
    public event Action OnStarted = () => { };
    
    public AuthTokens(
        IMainToken mainToken,
        [InjectOptional] IThreeLeggedToken threeLeggedToken,
        [InjectOptional] IBrimetoIdentityToken brimetoIdentityToken)
    {
        MainToken = mainToken;
        Bim360 = threeLeggedToken;
        Brimeto = brimetoIdentityToken;
    }

    public void ClearAllTokens()
    {
        MainToken.ClearToken();
        Bim360?.ClearToken();
        Brimeto?.ClearToken();
    }

    public void Startup()
    {
        MainToken.Startup();
        Bim360?.Startup();
        Brimeto?.Startup();
        // OnStarted is raised after every provider has had Startup called.
        OnStarted?.Invoke();
    }
}
