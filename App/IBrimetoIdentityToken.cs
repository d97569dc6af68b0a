/// <summary>
/// The Brimeto identity sign-in.
/// </summary>
public interface IBrimetoIdentityToken : IAuthenticationApi
{
}
