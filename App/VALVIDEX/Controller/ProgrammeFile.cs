/*
 * Names a stored programme JSON object: its id is a GUID made from an MD5 hash of the file bytes,
 * the UTF-8 bucket key and the ApiVersion byte, so the same content in the same bucket and API
 * version always gives the same ObjectKey.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace VALVIDEX.Controller;

public class ProgrammeFile
{
    public const string Version = "v01";
    public const byte ApiVersion = 1;

    public string BucketKey { get; }
    public string ObjectKey => UniqueId + ".programme_" + Version + ".json";
    public string UniqueId { get;  }

    [JsonConstructor]
    private ProgrammeFile(string bucketKey, string uniqueId)
    {
        BucketKey = bucketKey;
        UniqueId = uniqueId;
    }

    public static ProgrammeFile WithUniqueIdFromBytes(string bucketKey, byte[] data)
    {
        // generate a programme file ID by MD5 hashing the file contents
        var bucketKeyBytes = Encoding.UTF8.GetBytes(bucketKey);
        // The layout is data, then bucket key, then one version byte; changing ApiVersion changes
        // every id.
        var keyedContents = new byte[data.Length + bucketKeyBytes.Length + 1];
        Array.Copy(data, 0, keyedContents, 0, data.Length);
        Array.Copy(bucketKeyBytes, 0, keyedContents, data.Length, bucketKeyBytes.Length);
        keyedContents[^1] = ApiVersion;

        using var md5 = MD5.Create();
        var hashBytes = md5.ComputeHash(keyedContents);
        // MD5's 16-byte digest exactly fills the 16 bytes the Guid constructor takes.
        var guid = new Guid(hashBytes);
 
        return new ProgrammeFile(bucketKey: bucketKey, uniqueId: guid.ToString());
    }
}
