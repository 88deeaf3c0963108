using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace AppLauncher.Tests
{
    /// <summary>
    /// A copy of /bin/sleep under the given name, started in a new folder of its own. Dispose ends
    /// it by its own id and removes the folder.
    /// </summary>
    internal sealed class CopyOfSleep : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly string FullPath;
        public readonly Process Process;

        public CopyOfSleep(string name, string argument)
        {
            Directory.CreateDirectory(Folder);
            FullPath = Path.Combine(Folder, name);
            File.Copy("/bin/sleep", FullPath);
            Process = Process.Start(new ProcessStartInfo(FullPath, argument) { WorkingDirectory = Folder, UseShellExecute = false });
            // Process.Start returns before the copy is executed: wait until the process shows it.
            while (!File.ReadAllText("/proc/" + Process.Id + "/cmdline").StartsWith(FullPath))
            {
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
            }
            Process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
