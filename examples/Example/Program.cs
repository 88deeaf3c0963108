/*
 * Lists the running apps with their document paths, saves them under the name in the first
 * argument, then reads back and prints every saved set with each app's and document's status.
 * Where a second argument is given, it prints whether the licence check accepts it as a key.
 */
using System;
using AppLauncher;
using KeyGenerator;

namespace Example
{
    /// <summary>
    /// Captures the running apps, saves them as a new set NAME, lists every saved set and, where KEY
    /// is given, says whether the licence check accepts it. Usage: mono Example.exe NAME [KEY]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The exit code is 2 when no NAME is given, 1 when saving throws, and 0 otherwise.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe NAME [KEY]");
                return 2;
            }

            var apps = RunningApp.GetRunningApps();
            foreach (var app in apps)
            {
                Console.WriteLine("{0} ({1}) {2}", app.Name, app.ApplicationType, app.FullPath);
                app.DocumentPaths.ForEach(d => Console.WriteLine("    " + d.Path));
            }

            try
            {
                new RunningAppSet { Name = args[0], Description = "Saved by the example", CreatedDate = DateTime.Today, AppsSet = apps }.SaveToReg();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Console.WriteLine();
            // This runs only after a successful save.
            foreach (var set in RunningAppSet.GetSavedApps())
            {
                Console.WriteLine("Set {0}: {1}, {2:d}", set.Name, set.Description, set.CreatedDate);
                foreach (var app in set.AppsSet)
                {
                    Console.WriteLine("  {0} {1}", app.Name, app.Status);
                    app.DocumentPaths.ForEach(d => Console.WriteLine("    {0} {1}", d.Path, d.Status));
                }
            }

            // The key's result is only printed and never changes the exit code.
            if (args.Length > 1)
            {
                Console.WriteLine("Key {0}: {1}", args[1], new LicenseGenerator().ValidateKey(args[1]) ? "accepted" : "refused");
            }
            return 0;
        }
    }
}
