/// <summary>
/// The state of a conversion job as its host reports it; field names are the JSON keys.
/// </summary>
public class ConversionStatus
{
	/// <summary>
	/// Where the converted files were written.
	/// </summary>
	public class Output
	{
		public string status;
		public string bucketKey;
		public string glbKey;
		public string mappingKey;
		public string propertiesKey;
	}

	public class HttpManagement
	{
		public string statusQueryGetUri;
	}

	public string instanceId;
	public DurableStatus runtimeStatus;
	public Output output;
	public HttpManagement httpManagement;

	public bool IsSuccessful() => runtimeStatus == DurableStatus.Completed && output != null;

	public bool IsFailed() => runtimeStatus is DurableStatus.Failed or DurableStatus.Canceled or DurableStatus.Terminated;
}
