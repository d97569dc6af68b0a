/*
 * Collects a download in memory and reports byte progress. Unity calls ReceiveContentLengthHeader
 * once the size is known, then ReceiveData for each chunk, then CompleteContent. GetData returns
 * everything received.
 */
using System.IO;
using UnityEngine.Networking;

public class LorsaniaDownloadHandlerBuffer : DownloadHandlerScript
{
    private ulong _expected;
    private ulong _received;
    private readonly MemoryStream MemoryStream;
    private readonly ApiProgressAction OnProgress;    

    /// <summary>
    /// Standard constructor.
    /// </summary>
    public LorsaniaDownloadHandlerBuffer(byte[] buffer, ApiProgressAction onProgress) : base(buffer)
    {
        OnProgress = onProgress;
        MemoryStream = new MemoryStream();
    }

    /// <inheritdoc/>
    protected override byte[] GetData()
    {
        return MemoryStream.ToArray();
    }

    protected override void ReceiveContentLengthHeader(ulong contentLength)
    {
        base.ReceiveContentLengthHeader(contentLength);
        _expected = contentLength;

        // Pre-allocate buffer size.
        MemoryStream.Capacity = (int)contentLength;
        OnProgress?.Invoke(_received, _expected);
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        // Returning false makes Unity abort the request; here that happens for null, empty or
        // inconsistent chunks.
        if (data == null || dataLength < 1 || data.Length < dataLength)
            return false;

        _received += (ulong)dataLength;
        OnProgress?.Invoke(_received, _expected);
        MemoryStream.Write(data, 0, dataLength);
        return true;
    }

    protected override float GetProgress()
    {
        // Before the length header arrives, expected is 0, so progress stays 0. Once it is known,
        // 256 of 1024 bytes gives 0.25.
        return _expected < 1 ? 0 : (float)_received / _expected;
    }

    protected override void CompleteContent()
    {
        base.CompleteContent();
        // The stream is closed, but ToArray still returns its contents.
        MemoryStream.Close();
    }

    public override void Dispose()
    {
        base.Dispose();
        MemoryStream.Close();
        MemoryStream.Dispose();
    }
}
