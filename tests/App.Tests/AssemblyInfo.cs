// The app keeps shared state in statics (Features, Transformers.Instance, the current project
// user permissions), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each run of the suite keeps the program's files in a folder of its own, as a machine of its own would: runs on one
/// machine at the same time (and earlier runs) otherwise share the data folder (the resource manifests and downloads,
/// PlayerPrefs with the last tenant) and the temporary download files, whose numbering restarts at Temp0 in every process.
/// </summary>
static class OwnDataFolder
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Use()
    {
        var root = System.IO.Directory.CreateTempSubdirectory("app-tests-").FullName;
        System.Environment.SetEnvironmentVariable("TMPDIR", root);
        UnityEngine.Application.DataRoot = root;
        System.AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { System.IO.Directory.Delete(root, true); } catch (System.Exception) { } };
    }
}
