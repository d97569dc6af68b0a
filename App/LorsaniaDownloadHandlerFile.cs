/*
 * Streams a download straight to a file and reports byte progress, using the same header, chunk
 * and completion calls as the in-memory handler. The file is created, or truncated if it exists,
 * when the handler is constructed. It is closed on completion or disposal.
 */
using System.IO;
using UnityEngine.Networking;

public class LorsaniaDownloadHandlerFile : DownloadHandlerScript
{
    private ulong _expected;
    private ulong _received;
    private readonly FileStream FileStream;
    private readonly ApiProgressAction OnProgress;

    public LorsaniaDownloadHandlerFile(byte[] buffer, string filepath, ApiProgressAction onProgress) : base(buffer)
    {
        OnProgress = onProgress;
        FileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
    }

    protected override byte[] GetData()
    {
        // The data goes to disk, so there is no in-memory copy to return.
        return null;
    }

    protected override void ReceiveContentLengthHeader(ulong contentLength)
    {
        base.ReceiveContentLengthHeader(contentLength);
        _expected = contentLength;

        OnProgress?.Invoke(_received, _expected);
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        // Rejecting a chunk aborts the request, leaving whatever was already written in the file.
        if (data == null || dataLength < 1 || data.Length < dataLength)
            return false;

        _received += (ulong)dataLength;
        OnProgress?.Invoke(_received, _expected);
        FileStream.Write(data, 0, dataLength);

        return true;
    }

    protected override float GetProgress()
    {
        return _expected < 1 ? 0 : (float)_received / _expected;
    }

    protected override void CompleteContent()
    {
        base.CompleteContent();

        FileStream.Close();
        FileStream.Dispose();
    }

    public override void Dispose()
    {
        base.Dispose();

        FileStream.Close();
        FileStream.Dispose();
    }

}
