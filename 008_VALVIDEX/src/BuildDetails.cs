using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Where this build came from. Branch and commit are the assembly's "BranchName" and "CommitHash"
/// metadata stamped by the build (empty when it stamps none); the build date is when the assembly
/// was written.
/// </summary>
public static class BuildDetails
{
    public static string BranchName => Metadata(nameof(BranchName));
    public static string CommitHash => Metadata(nameof(CommitHash));
    public static DateTime BuildDate => File.GetLastWriteTime(typeof(BuildDetails).Assembly.Location);

    private static string Metadata(string key) =>
        typeof(BuildDetails).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == key)?.Value ?? "";
}
