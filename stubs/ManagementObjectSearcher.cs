// Stand-in for WMI's process list (System.Management), which Mono does not implement. It answers
// "SELECT ... FROM Win32_Process [WHERE a = 'x' or b = y ...]" from this machine's /proc.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string[][] conditions;

        public ManagementObjectSearcher(string query)
        {
            Match where = Regex.Match(query, @"\swhere\s(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            conditions = Regex.Split(where.Groups[1].Value, @"\s+or\s+", RegexOptions.IgnoreCase)
                .Where(c => c.Contains("="))
                .Select(c => c.Split(new[] { '=' }, 2).Select(s => s.Trim().Trim('\'')).ToArray())
                .ToArray();
        }

        /// <summary>
        /// Gives each process that meets one of the conditions, or every process when there are none.
        /// Values are compared as text without regard to case, as WMI compares them.
        /// </summary>
        public IEnumerable<ManagementObject> Get()
        {
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                int id;
                if (int.TryParse(Path.GetFileName(folder), out id))
                {
                    ManagementObject process = ReadProcess(folder, id);
                    if (conditions.Length == 0
                        || conditions.Any(c => string.Equals(Convert.ToString(process[c[0]]), c[1], StringComparison.OrdinalIgnoreCase)))
                    {
                        yield return process;
                    }
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A process that Mono runs is shown as Windows shows it: the .exe that Mono runs is its
        /// executable, and its command line starts at that .exe.
        /// </summary>
        private static ManagementObject ReadProcess(string folder, int id)
        {
            string path = ReadLink(folder + "/exe");
            string[] arguments = null;
            try
            {
                string text = File.ReadAllText(folder + "/cmdline").TrimEnd('\0');
                arguments = text.Length == 0 ? null : text.Split('\0');
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (path != null && arguments != null && Path.GetFileName(path).StartsWith("mono"))
            {
                int start = Array.FindIndex(arguments, a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                if (start > 0)
                {
                    path = Path.GetFullPath(Path.Combine(ReadLink(folder + "/cwd") ?? "/", arguments[start]));
                    arguments = arguments.Skip(start).ToArray();
                }
            }

            var process = new ManagementObject();
            process.Properties["ProcessId"] = id;
            process.Properties["ExecutablePath"] = path;
            process.Properties["Name"] = path == null ? null : Path.GetFileName(path);
            process.Properties["CommandLine"] = arguments == null ? null
                : string.Join(" ", arguments.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            return process;
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The target of a symbolic link, or null where it can't be read.
        /// </summary>
        internal static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property's value, or null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                Properties.TryGetValue(propertyName, out value);
                return value;
            }
        }
    }
}
