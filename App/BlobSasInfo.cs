/*
 * Holds immutable value objects for blob storage access: a container SAS token with its expiry and
 * base URL, and read and write results that pair a download or upload URL with the blob's
 * metadata. Every property is set once, in a constructor. BlobInfo compares by value, including
 * the bytes of its content hash.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// Nothing is checked at construction, so callers test IsValid and IsCurrent before using the
/// token.
/// </summary>
public class ContainerSasInfo
{
    public string SasToken { get; }
    public DateTimeOffset ExpiresOn { get; }
    public string BaseUrl { get; }

    public ContainerSasInfo(string sasToken, DateTimeOffset expiresOn, string baseUrl)
    {
        SasToken = sasToken;
        ExpiresOn = expiresOn;
        BaseUrl = baseUrl; // E.g., "https://account.blob.core.windows.net/container"
    }
    /// <summary>
    /// Checks only that the fields are present; expiry is checked by IsCurrent.
    /// </summary>
    public bool IsValid() =>
    !string.IsNullOrEmpty(SasToken) &&
    ExpiresOn != default &&
    !string.IsNullOrEmpty(BaseUrl);

    /// <summary>
    /// Current until bufferMinutes before expiry. With expiry at 12:00 and the default 5, it stops
    /// being current at 11:55 UTC.
    /// </summary>
    public bool IsCurrent(int bufferMinutes = 5) =>
        DateTimeOffset.UtcNow < ExpiresOn.AddMinutes(-bufferMinutes);
}

public class BlobWriteTokenInfo
{
    public string UploadUrl { get; }
    public BlobInfo BlobInfo { get; }

    public BlobWriteTokenInfo(string uploadUrl, BlobInfo blobInfo)
    {
        UploadUrl = uploadUrl;
        BlobInfo = blobInfo;
    }
}
public class BlobReadTokenInfo
{
    public string DownloadUrl { get; }
    public BlobInfo BlobInfo { get; }

    public BlobReadTokenInfo(string downloadUrl, BlobInfo blobInfo)
    {
        DownloadUrl = downloadUrl;
        BlobInfo = blobInfo;
    }
}

public class BlobInfo
{
    public long ContentLength { get; }
    public string ContentType { get; }
    public DateTimeOffset CreatedOn { get; }
    public DateTimeOffset LastModified { get; }
    /// <summary>
    /// The array is stored as passed, not copied, so changing its bytes later changes Equals and
    /// GetHashCode for this object.
    /// </summary>
    public byte[] ContentHash { get; }

    public BlobInfo(long contentLength, string contentType, DateTimeOffset createdOn,
                   DateTimeOffset lastModified, byte[] contentHash)
    {
        ContentLength = contentLength;
        ContentType = contentType;
        CreatedOn = createdOn;
        LastModified = lastModified;
        ContentHash = contentHash;
    }
    /// <summary>
    /// Equality compares all five properties, and GetHashCode combines the same five so that equal
    /// objects hash alike.
    /// </summary>
    public override bool Equals(object obj)
    {
        // A null or differently typed argument fails the pattern and returns false.
        if (obj is not BlobInfo other)
            return false;

        // Hashes match when they are the same reference, which covers both being null, or when
        // both exist and hold the same bytes. For example, {1,2,3} in two separate arrays is
        // equal, while null against an empty array is not.
        return ContentLength == other.ContentLength &&
               ContentType == other.ContentType &&
               CreatedOn.Equals(other.CreatedOn) &&
               LastModified.Equals(other.LastModified) &&
               (ContentHash == other.ContentHash ||
                (ContentHash != null && other.ContentHash != null &&
                 ContentHash.AsSpan().SequenceEqual(other.ContentHash)));
    }
    public override int GetHashCode()
    {
        // The array is reduced to a content hash so that two equal arrays with different
        // references hash alike. HashCode is seeded per process, so the value must not be stored
        // across runs.
        return HashCode.Combine(ContentLength, ContentType, CreatedOn, LastModified, HashBytes(ContentHash));
    }
    private static int HashBytes(byte[] bytes)
    {
        if (bytes == null)
            return 0;
        var hash = new HashCode();
        foreach (var b in bytes)
            hash.Add(b);
        return hash.ToHashCode();
    }
}
