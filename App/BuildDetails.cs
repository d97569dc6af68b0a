using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Details of this build: branch and commit come from the app assembly's metadata
/// (AssemblyMetadata "BranchName"/"CommitHash", "unknown" when the build set none), the date from
/// the assembly file.
/// </summary>
public static class BuildDetails
{
	static readonly Assembly App = typeof(BuildDetails).Assembly;

	static string Metadata(string key) =>
		App.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value ?? "unknown";

	public static string BranchName => Metadata(nameof(BranchName));
	public static string CommitHash => Metadata(nameof(CommitHash));
	public static DateTime BuildDate => File.GetLastWriteTimeUtc(App.Location);
}
