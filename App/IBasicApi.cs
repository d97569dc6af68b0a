using System.Threading.Tasks;
using VALVIDEX.Api;
using UnityEngine;

/// <summary>
/// Performs the most basic Api functions.
/// Own implementations are preferred to the direct API functions, e.g. PrivateDecryptBasicApi
/// </summary>
public interface IBasicApi
{
    /// <summary>
    /// Api Authenticated property
    /// </summary>
    bool Authenticated { get; }

    /// <summary>
    /// Sign in the user to enable Api calls
    /// </summary>
    void SignIn();


    /// <summary>
    /// Sign the user out - which disables Api calls
    /// </summary>
    void SignOut();


    /// <summary>
    /// Gets the thumbnail image, given the thumbnail link, downloads the encrypted file, then decrypts the encrypted file and returns it in the form of a texture2D
    /// </summary>
    /// <param name="thumbnailHref">The link to the thumbnail image</param>
    /// <returns>Texture2D</returns>
    Task<Texture2D> GetThumbnail(string thumbnailHref);
}
