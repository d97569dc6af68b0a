using System;

/// <summary>
/// Local OAuth server implementation
/// </summary>
public interface IOAuthServerBase : IDisposable
{
    /// <summary>
    /// Localhost url to grant permission and redirected to token hash.
    /// </summary>
    string RedirectPath(string localPath);


    /// <summary>
    /// Polls the url until a token is received or the request fails.
    /// </summary>
    string Poll(string path);
}
