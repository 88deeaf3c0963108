/*
 * Exercises the capture of running programs: listing them by process with path, name, argument,
 * type and documents, refreshing saved apps' statuses against live processes, closing Explorer
 * windows, and removing duplicate entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace AppLauncher.Tests
{
    public class RunningAppTests
    {
        /// <summary>
        /// Single fails the test if the process was not captured or was captured twice.
        /// </summary>
        internal static RunningApp Captured(CopyOfSleep program)
        {
            return RunningApp.GetRunningApps().Single(a => a.ProccessID == program.Process.Id);
        }

        [Fact]
        public void GetRunningAppsListsAStartedProgramButNotItself()
        {
            using (var chrome = new CopyOfSleep("chrome", "600"))
            {
                RunningApp app = Captured(chrome);
                Assert.Equal(chrome.FullPath, app.FullPath);
                Assert.Equal("chrome", app.Name);
                Assert.Equal("600", app.Argument);
                Assert.Equal(AppType.Chrome, app.ApplicationType);
                Assert.Equal(new[] { "600" }, app.DocumentPaths.Select(d => d.Path));
                // The process running the tests must never appear in the list.
                Assert.DoesNotContain(RunningApp.GetRunningApps(), a => a.ProccessID == Process.GetCurrentProcess().Id);
            }
        }

        [Fact]
        public void RefreshAppsStatusMarksAppsAndDocumentsByRunningProcesses()
        {
            using (var chrome = new CopyOfSleep("chrome", "600"))
            {
                // Saved under a path that differs only in case and spaces: its documents are refreshed too.
                var running = new RunningApp
                {
                    FullPath = " " + chrome.FullPath.ToUpper(),
                    DocumentPaths = new List<DocumentPath>
                    {
                        new DocumentPath { Path = "600", Status = Status.NotRunning },
                        new DocumentPath { Path = "700", Status = Status.Running }
                    }
                };
                var stopped = new RunningApp { FullPath = "/no/such/program", DocumentPaths = new List<DocumentPath> { new DocumentPath { Path = "600", Status = Status.Running } } };

                // Refresh updates each app and its documents in place.
                RunningApp.RefreshAppsStatus(new List<RunningApp> { running, stopped });

                Assert.Equal(Status.Running, running.Status);
                // Document 600 matches the live program's argument and becomes Running; 700
                // matches nothing and drops to NotRunning despite its saved Running.
                Assert.Equal(new[] { Status.Running, Status.NotRunning }, running.DocumentPaths.Select(d => d.Status).ToArray());
                // A path no process runs from marks the app and every one of its documents
                // NotRunning.
                Assert.Equal(Status.NotRunning, stopped.Status);
                Assert.Equal(Status.NotRunning, stopped.DocumentPaths[0].Status);
            }
        }

        [Fact]
        public void CloseExplorerEndsTheExplorerWindowsThatWereCaptured()
        {
            using (var explorer = new CopyOfSleep("explorer.exe", "600"))
            {
                // An Explorer window's document is recorded as its folder's file URI.
                Assert.Contains(new Uri(explorer.Folder).AbsoluteUri, Captured(explorer).DocumentPaths.Select(d => d.Path));

                RunningApp.CloseExplorer(AppType.WindowsExplorer);

                // Exiting within five seconds shows the close reached the captured window's
                // process.
                Assert.True(explorer.Process.WaitForExit(5000));
            }
        }

        [Fact]
        public void DistinctAppsCollapsesSamePathWhoseDocumentsAreASubset()
        {
            Func<string, string[], RunningApp> app = (path, documents) => new RunningApp
            {
                FullPath = path,
                DocumentPaths = documents.Select(d => new DocumentPath { Path = d }).ToList()
            };
            RunningApp first = app("/x/app", new[] { "a" });
            RunningApp otherPath = app("/y/app", new[] { "a" });
            RunningApp otherDocument = app("/x/app", new[] { "b" });

            // The second entry equals first's path once case and spaces are ignored, and its
            // documents a and b cover first's a, so it is dropped; otherDocument shares the path
            // but b does not cover a, so it stays, and the kept entries keep their order.
            var apps = new List<RunningApp> { first, app(" /X/APP ", new[] { "a", "b" }), otherPath, otherDocument };

            Assert.Equal(new[] { first, otherPath, otherDocument }, apps.DistinctApps());
        }
    }
}
