// The backend stand-in (stubs/Backend) as the start runs it: a child process on 127.0.0.1 (a free port), which the
// program's settings point at: the config host (ConfigApi.Url) and the outside hosts that the code names (sign-in,
// Forge), so every request of the program reaches this machine.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public sealed class BackendServer : IDisposable
    {
        readonly Process m_Process;
        public readonly string Url;

        BackendServer(Process process, string url) { m_Process = process; Url = url; }

        /// <summary>Starts the stand-in (built beside the start) and waits until it listens.</summary>
        public static BackendServer Start(params string[] args)
        {
            var dll = typeof(BackendServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Backend").Value;
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var a in new[] { dll, "0" }.Concat(args)) info.ArgumentList.Add(a);
            var process = Process.Start(info);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Now listening on: ")) { }
            if (line == null) throw new InvalidOperationException("the backend stand-in did not start");
            return new BackendServer(process, line.Substring("Now listening on: ".Length).Trim());
        }

        /// <summary>Points the program at this server: the config files, the tenant's sign-in host, the Forge API, Brimeto Connect and
        /// the ArcGIS Online portals' sign-in and map services.</summary>
        public void Use()
        {
            ConfigApi.Url.Value = Url + "/config";
            StandInHosts.Set("b2clogin.com", Url);
            StandInHosts.Set("developer.api.autodesk.com", Url + "/forge");
            StandInHosts.Set("brimeto.com", Url + "/brimeto");
            StandInHosts.Set("arcgis.com", Url + "/arcgis");
            StandInHosts.Set("arcgisonline.com", Url + "/arcgis");
        }

        public void Dispose()
        {
            try { if (!m_Process.HasExited) m_Process.Kill(); } catch (InvalidOperationException) { }
            m_Process.Dispose();
        }
    }
}
