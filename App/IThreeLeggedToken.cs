/// <summary>
/// The BIM 360 (Forge three-legged) sign-in.
/// </summary>
public interface IThreeLeggedToken : IAuthenticationApi
{
}
