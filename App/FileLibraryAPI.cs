/// <summary>
/// Base Endpoint API for File Library Endpoints (Resources and Materials)
/// </summary>
public class FileLibraryAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// Appends the vb_get_file query straight onto the base URL. For example, relativePath a/b.png
	/// gives {Url}vb_get_file?code={Key}&amp;filePath=a/b.png.
	/// </summary>
	public string GetFileDownloadURL(string relativePath)
	{
		return Url + $"vb_get_file?code={Key}&filePath={relativePath}";
	}

	public FileLibraryAPI(string url, string key)
	{
		Url = url;
		Key = key;
	}
}

/// <summary>
/// A file library bound to the hosts' Materials entry, with static properties that build one for
/// each environment.
/// </summary>
public class MaterialsAPI : FileLibraryAPI
{
	public static MaterialsAPI Local => new MaterialsAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static MaterialsAPI Dev => new MaterialsAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static MaterialsAPI Uat => new MaterialsAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static MaterialsAPI Prod => new MaterialsAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public MaterialsAPI(LorsaniaHosts host) : base(host.Materials.Url, host.Materials.Key)
	{
	}
}

/// <summary>
/// A file library bound to the hosts' Resources entry. Unlike MaterialsAPI, it has no
/// per-environment shortcuts.
/// </summary>
public class ResourcesAPI : FileLibraryAPI
{
	public ResourcesAPI(LorsaniaHosts host) : base(host.Resources.Url, host.Resources.Key)
	{
	}
}
