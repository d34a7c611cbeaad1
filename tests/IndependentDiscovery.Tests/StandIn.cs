using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// Starts a stand-in server from stubs/ with its start script and stops it by its pid.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();

        private readonly string pidFile;

        /// <summary>
        /// Runs "stubs/SCRIPT start PIDFILE ARGS..." and waits for it to return: the script starts the
        /// server in the background, writes its pid to PIDFILE and returns once it answers.
        /// </summary>
        public StandIn(string script, params string[] args)
        {
            pidFile = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".pid");
            Run(Path.Combine(RepoRoot, "stubs", script), "start " + pidFile + string.Concat(Array.ConvertAll(args, a => " \"" + a + "\"")));
        }

        public void Dispose()
        {
            if (File.Exists(pidFile))
            {
                try { Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill(); } catch (ArgumentException) { }
                File.Delete(pidFile);
                Thread.Sleep(200);
            }
        }

        private static void Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", file + " " + arguments) { UseShellExecute = false };
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(file + " failed with " + p.ExitCode);
            }
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")) || !Directory.Exists(Path.Combine(dir, "src")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }
}
