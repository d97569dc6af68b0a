/// <summary>
/// Builds read-token and write-token request URLs for a blob under a tenant and project. The base
/// URL and key are copied from the hosts' CloudFiles entry, and the base URL is joined directly to
/// "tenants/".
/// </summary>
public readonly struct CloudFilesAPI
{
	private readonly string Url;
	private readonly string Key;

	public string BlobReadTokenUrl(int tenantId, string projectId, string blobPath)
	{
		return $"{Url}tenants/{tenantId}/projects/{projectId}/readtoken?code={Key}&blobPath={blobPath}";
	}

	public string BlobWriteTokenUrl(int tenantId, string projectId, string blobPath)
	{
		return $"{Url}tenants/{tenantId}/projects/{projectId}/writetoken?code={Key}&blobPath={blobPath}";
	}

	public CloudFilesAPI(LorsaniaHosts host)
	{
		Url = host.CloudFiles.Url;
		Key = host.CloudFiles.Key;
	}
}
