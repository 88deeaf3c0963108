/*
 * Builds a snapshot of the desktop applications that have visible windows, and then checks that
 * snapshot against live processes to mark each app and each of its documents as running or not.
 * GetRunningApps asks WMI for processes that have a main window, plus every explorer.exe, and
 * skips the launcher's own executable. For each app, PopuliateDocs chooses how to list its open
 * documents: COM automation for the office programs, ShellWindows for browser and folder windows,
 * and the command-line argument for anything else. RefreshAppsStatus takes a fresh snapshot and
 * matches stored apps by executable path, then matches their documents by exact path text.
 * CloseExplorer uses the same ShellWindows enumeration to quit windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;

namespace AppLauncher
{
    /// <summary>
    /// Marked serializable so that saved app lists can be stored and reloaded. Status is excluded
    /// from XML, so it has its default value after reloading until RefreshAppsStatus sets it.
    /// </summary>
    [Serializable]
    public class RunningApp
    {
        private string _name;

        /// <summary>
        /// This comes from the WMI ProcessId column, parsed with int.Parse.
        /// </summary>
        public int ProccessID { get; set; }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// Holds the second token of the process command line as ParseArguments splits it, with any
        /// quotes still attached. It is empty when there is only one token.
        /// </summary>
        public string Argument { get; set; }
        /// <summary>
        /// Trimmed executable path. RefreshAppsStatus uses it, compared case-insensitively, as the
        /// identity that links a stored app to a live process.
        /// </summary>
        public string FullPath { get; set; }
        public AppType ApplicationType { get; set; }

        public List<DocumentPath> DocumentPaths { get; set; }

        /// <summary>
        /// Name must be set before this is called, because ToLower on a null Name throws. The
        /// method sets both ApplicationType and DocumentPaths, and it replaces any earlier
        /// DocumentPaths list.
        /// </summary>
        public void PopuliateDocs()
        {
            List<string> paths;

            switch (Name.ToLower().Trim())
            {
                case "winword":
                    ApplicationType = AppType.MS_Office;

                    paths = GetWordDocuments();
                    break;
                case "msaccess":
                    ApplicationType = AppType.MS_Office;

                    paths = GetAccessDocuments();
                    break;
                case "powerpnt":
                    ApplicationType = AppType.MS_Office;

                    paths = GetPowerPointDocuments();
                    break;
                case "excel":
                    ApplicationType = AppType.MS_Office;

                    paths = GetExcelDocuments();
                    break;
                case "explorer":
                    ApplicationType = AppType.WindowsExplorer;

                    paths = GetExplorerUrls(ExplorerType.WindowsExplorer);
                    break;
                case "iexplorer":
                case "iexplore":
                    ApplicationType = AppType.InternetExplorer;

                    paths = GetExplorerUrls(ExplorerType.IExplorer);
                    break;
                // Any other program is treated as having at most one document: its command-line
                // argument, if that argument is not blank.
                default:
                    if (Name.Trim().ToLower() == "chrome")
                    {
                        ApplicationType = AppType.Chrome;
                    }
                    else
                    {
                        ApplicationType = AppType.Unknown;
                    }

                    if (!string.IsNullOrWhiteSpace(Argument))
                    {
                        paths = new List<string>()
                        {
                            Argument
                        };
                    }
                    else
                    {
                        paths = new List<string>();
                    }

                    break;
            }
            // Drops blank entries. These include unsaved windows or shell windows whose location
            // URL is empty.
            paths = paths.FindAll(p => !string.IsNullOrWhiteSpace(p));

            // Every document found here counts as running, because it was just read from a live
            // process.
            DocumentPaths = paths.ConvertAll(p => new DocumentPath { Path = p, Status = Status.Running });

        }

        /// <summary>
        /// The setter is private, so only GetRunningApps and RefreshAppsStatus change this value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Status Status { get; private set; }

        public RunningApp() { }

        /// <summary>
        /// Copies only the identity fields. ApplicationType, DocumentPaths and Status keep their
        /// defaults until PopuliateDocs runs.
        /// </summary>
        private RunningApp(RunningApp app)
        {
            ProccessID = app.ProccessID;
            Argument = app.Argument;
            FullPath = app.FullPath;
            Name = app.Name;
        }

        public static List<RunningApp> GetRunningApps()
        {
            List<RunningApp> runningApps = new List<RunningApp>();

            //process list
            System.Diagnostics.Process[] MyProcess;
            MyProcess = System.Diagnostics.Process.GetProcesses();

            //WMI queryString
            string queryPart = "";

            // Only processes with a non-blank main window title go into the WMI filter. Background
            // processes are therefore left out.
            foreach (System.Diagnostics.Process pro in MyProcess.Where(p=> !string.IsNullOrWhiteSpace(p.MainWindowTitle)))
            {
                queryPart += "ProcessId = " + pro.Id + " Or ";
            }
            // Removes the trailing " Or ". For example, "ProcessId = 12 Or ProcessId = 40 Or "
            // becomes "...Or" after Trim, then "...O" after TrimEnd('r'), then "...ProcessId = 40
            // " after TrimEnd('O').
            queryPart = queryPart.Trim().TrimEnd('r').TrimEnd('O');

            //WMI select
            string queryString = "SELECT Name,CommandLine,ProcessId,ExecutablePath FROM Win32_Process WHERE name='explorer.exe' or   " + queryPart;
            // When queryPart is empty, the query would end in "or". Trim plus TrimEnd('r') and
            // TrimEnd('o') removes it, so the query selects only explorer.exe. When queryPart ends
            // in a process id digit, these calls change nothing.
            queryString = queryString.Trim().TrimEnd('r').TrimEnd('o');


            //querying

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);

            using (searcher)
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Rows without an executable path are skipped. This usually happens when
                    // process details cannot be read.
                    if (queryObj["ExecutablePath"] != null)
                    {
                        string path = queryObj["ExecutablePath"].ToString().Trim();
                        // Leaves out this launcher's own executable, compared case-insensitively.
                        if (path.Trim().ToLower() != System.Windows.Forms.Application.ExecutablePath.Trim().ToLower())
                        {
                            // CommandLine can be null for processes whose details are not
                            // readable; ParseArguments turns null into an empty string.
                            string[] arguments = ParseArguments(queryObj["CommandLine"]?.ToString());

                            string argument = "";
                            // For example, "\"C:\\Apps\\x.exe\" \"C:\\My Docs\\a.txt\"" splits
                            // into two tokens, so the argument is "\"C:\\My Docs\\a.txt\"", with
                            // its quotes kept.
                            if (arguments.Length > 1)
                            {
                                argument = arguments[1].Trim();
                            }

                            string name = Path.GetFileNameWithoutExtension(path);

                            var runningApp = new RunningApp
                            {
                                ProccessID = int.Parse(queryObj["ProcessId"].ToString()),
                                Argument = argument,
                                FullPath = path,
                                Name = name
                            };
                            runningApp.Status = Status.Running;
                            // populuate open documents
                            runningApp.PopuliateDocs();

                            // An explorer.exe process with no open folder windows is only the
                            // shell. It is dropped so that it is not saved as an app.
                            if (runningApp.Name.ToLower().Trim() == "explorer")
                            {
                                if(runningApp.DocumentPaths.Count < 1)
                                {
                                    continue;
                                }
                            }

                            runningApps.Add(runningApp);
                        }
                    }
                }
            }

            // DistinctApps is applied before returning, so callers get the filtered sequence.
            runningApps = runningApps.DistinctApps().ToList();

            return runningApps;
        }

        public static void RefreshAppsStatus(List<RunningApp> ListApps)
        {
            List<RunningApp> runningApps = GetRunningApps();

            if (runningApps == null)
            {
                return;
            }

            //refresh process present or not
            ListApps.ForEach(app =>
            {
                // A stored app counts as running if any live process has the same trimmed
                // executable path, ignoring case. Process ids are not compared.
                app.Status = runningApps.Exists(s => s.FullPath.Trim().ToUpper() == app.FullPath.Trim().ToUpper()) ? 
                    Status.Running : Status.NotRunning;
            });

            foreach (var app in ListApps)
            {
                if (app.Status != Status.Running)
                {
                    // When the app is not running, all of its documents are marked not running as
                    // well.
                    app.DocumentPaths.ForEach(d => d.Status = Status.NotRunning);
                    continue;
                }

                //if its running get other live info
                var match = runningApps.Find(s => s.FullPath.Trim().ToUpper() == app.FullPath.Trim().ToUpper());

                if (match != null)
                {
                    var matchDocumentPaths = match.DocumentPaths;
                    // Document paths are compared exactly, including case. A document counts as
                    // running only if that same string appears in the live process's list.
                    app.DocumentPaths.ForEach(d => d.Status = matchDocumentPaths.Exists(s => s.Path == d.Path) ? Status.Running : Status.NotRunning);
                }


            }

        }

        /// <summary>
        /// Quits every shell window hosted by the chosen program. Errors are swallowed, so a
        /// failure to enumerate windows just leaves the windows open.
        /// </summary>
        public static void CloseExplorer(AppLauncher.AppType explorerType)
        {
            try
            {
                var windows = new SHDocVw.ShellWindows();
                List<SHDocVw.InternetExplorer> explorers = new List<SHDocVw.InternetExplorer>();
                string filename;

                // Windows are gathered first and closed afterwards, so that Quit is not called
                // while ShellWindows is still being enumerated.
                foreach (SHDocVw.InternetExplorer window in windows)
                {
                    filename = Path.GetFileNameWithoutExtension(window.FullName).ToLower();


                    if (filename.Trim() == "iexplore" && explorerType == AppType.InternetExplorer)
                    {
                        explorers.Add(window);
                    }

                    if (filename.Trim() == "explorer" && explorerType == AppType.WindowsExplorer)
                    {
                        explorers.Add(window);
                    }
                }

                foreach (var ie in explorers)
                {
                    try
                    {
                        // Each window is quit in its own try block, so one failure does not stop
                        // the remaining windows from closing.
                        ie.Quit();
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// ShellWindows lists both browser and folder windows. The host executable name from
        /// FullName decides which ones are kept. Because the list is not tied to a process id,
        /// every matching process gets the same URLs. Exceptions are not caught here.
        /// </summary>
        private static List<string> GetExplorerUrls(ExplorerType explorerType)
        {
            List<string> urls = new List<string>();

            var windows = new SHDocVw.ShellWindows();
            string filename;

            foreach (SHDocVw.InternetExplorer window in windows)
            {
                filename = Path.GetFileNameWithoutExtension(window.FullName).ToLower();


                if (filename.Trim() == "iexplore" && explorerType == ExplorerType.IExplorer)
                {
                    urls.Add(window.LocationURL);
                }

                if (filename.Trim() == "explorer" && explorerType == ExplorerType.WindowsExplorer)
                {
                    urls.Add(window.LocationURL);
                }

            }

            return urls;
        }

        /// <summary>
        /// The three office helpers below work the same way. GetActiveObject throws when no
        /// instance is registered, and the catch turns that into an empty list. An unsaved document
        /// has an empty Path, so Path.Combine returns just its name.
        /// </summary>
        private static List<string> GetPowerPointDocuments()
        {
            List<string> docsPaths = new List<string>();

            try
            {

                dynamic application = Marshal.GetActiveObject("PowerPoint.Application");
                foreach (dynamic document in application.Presentations)
                {
                    docsPaths.Add(Path.Combine(document.Path, document.Name));
                }

            }
            catch
            {

            }
            return docsPaths;
        }

        private static List<string> GetExcelDocuments()
        {
            List<string> docsPaths = new List<string>();

            try
            {
                dynamic application = Marshal.GetActiveObject("Excel.Application");
                foreach (dynamic document in application.Workbooks)
                {
                    docsPaths.Add(Path.Combine(document.Path, document.Name));
                }


            }
            catch
            {

            }

            return docsPaths;
        }

        private static List<string> GetWordDocuments()
        {
            List<string> docsPaths = new List<string>();

            try
            {

                dynamic application = Marshal.GetActiveObject("Word.Application");
                foreach (dynamic document in application.Documents)
                {
                    docsPaths.Add(Path.Combine(document.Path, document.Name));
                }

            }
            catch
            {

            }
            return docsPaths;
        }

        /// <summary>
        /// Reads the file path from the connection string. For example, "Provider=X;Data
        /// Source=C:\\db.accdb;Mode=Y" becomes "=C:\\db.accdb;Mode=Y" after the keyword, then
        /// "=C:\\db.accdb" up to the semicolon, then "C:\\db.accdb". If no semicolon follows,
        /// Substring throws and the list stays empty.
        /// </summary>
        private static List<string> GetAccessDocuments()
        {
            List<string> docsPaths = new List<string>();

            try
            {

                dynamic application = Marshal.GetActiveObject("Access.Application");

                string connection = application.ADOConnectString;

                var strIndex = connection.ToUpper().IndexOf("DATA SOURCE") + "DATA SOURCE".Length;
                connection = connection.Substring(strIndex);
                var strLastIndex = connection.ToUpper().IndexOf(";");
                connection = connection.Substring(0, strLastIndex);
                var path = connection.Replace("=", "").Trim();

                docsPaths.Add(path);


            }
            catch
            {

            }
            return docsPaths;
        }

        /// <summary>
        /// Name is also what gets displayed when the app is shown as text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Splits on spaces that are outside double quotes by replacing them with newlines, so a
        /// quoted path stays as one token. A null or blank command line returns a single empty
        /// token.
        /// </summary>
        private static string[] ParseArguments(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                commandLine = "";
            }

            char[] parmChars = commandLine.ToCharArray();
            bool inQuote = false;
            for (int index = 0; index < parmChars.Length; index++)
            {
                if (parmChars[index] == '"')
                    inQuote = !inQuote;
                if (!inQuote && parmChars[index] == ' ')
                    parmChars[index] = '\n';
            }
            return new string(parmChars).Split('\n');
        }

        /// <summary>
        /// Tells GetExplorerUrls and PopuliateDocs which host executable's windows to collect.
        /// </summary>
        private enum ExplorerType
        {
            WindowsExplorer = 0,
            IExplorer = 1,
            FirefoxExplorer = 2,
            OperaExplorer = 3
        }
    }

}
