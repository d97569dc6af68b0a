using System;
using UnityEngine.Networking;

/// <summary>
/// Loads a set of hosts at the start of a session.
/// </summary>
public interface IConfigApi
{
    event Action OnLoadRegionAuthsFailed;
    event Action OnLoadHostsFailed;

    void StartLoadRegionAuths();
    void StartLoadHosts();

    /// <summary>
    /// Returns false when the region index is not accepted.
    /// </summary>
    bool SetRegion(int regionIndex);
    string GetFileURL(string fileName);

    /// <summary>
    /// Decodes the body of an encrypted response into T.
    /// </summary>
    T DecryptResponse<T>(UnityWebRequest request);
}
