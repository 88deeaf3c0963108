// Stand-in for the Windows shell's window list (SHDocVw), a COM library for Windows only. A shell
// window here is a running process whose executable is named explorer or iexplore; its location is
// the process's working directory, and closing the window ends the process.
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace SHDocVw
{
    public class ShellWindows : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process"))
            {
                foreach (ManagementObject process in searcher.Get())
                {
                    var path = (string)process["ExecutablePath"];
                    string name = Path.GetFileNameWithoutExtension(path ?? "").ToLower();
                    if (name == "explorer" || name == "iexplore")
                    {
                        string folder = ManagementObjectSearcher.ReadLink("/proc/" + process["ProcessId"] + "/cwd");
                        yield return new InternetExplorer
                        {
                            ProcessId = (int)process["ProcessId"],
                            FullName = path,
                            LocationURL = folder == null ? null : new System.Uri(folder).AbsoluteUri
                        };
                    }
                }
            }
        }
    }

    public class InternetExplorer
    {
        internal int ProcessId { get; set; }
        public string FullName { get; internal set; }
        public string LocationURL { get; internal set; }

        public void Quit()
        {
            Process.GetProcessById(ProcessId).Kill();
        }
    }
}
