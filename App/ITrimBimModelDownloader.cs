/// <summary>
/// Queues a model download described by a load payload.
/// </summary>
public interface ITrimBimModelDownloader
{
	void QueueDownload(LoadPayload payload);
}
