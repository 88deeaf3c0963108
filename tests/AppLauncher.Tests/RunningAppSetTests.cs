/*
 * Saves sets of captured running apps under unique names and checks that they round-trip through
 * the saved store with colors, icons and app statuses intact, that lookups ignore case and
 * padding, and that renames, removals and name clashes behave. Every test wraps its work in
 * try/finally and deletes each name it may have created, since saved sets outlive the test run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace AppLauncher.Tests
{
    public class RunningAppSetTests
    {
        private static string NewName()
        {
            // The 32-hex-digit GUID makes each name unique, so a run never clashes with sets left
            // by other runs.
            return "Test " + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void ASetIsSavedListedFoundRenamedAndRemoved()
        {
            using (var chrome = new CopyOfSleep("chrome", "600"))
            {
                var set = new RunningAppSet
                {
                    Name = NewName(),
                    Description = "work",
                    CreatedDate = new DateTime(2026, 12, 15),
                    FontColor = Color.Red,
                    IconofSet = new Bitmap(3, 2),
                    AppsSet = new List<RunningApp> { RunningAppTests.Captured(chrome) }
                };
                string oldName = set.Name, newName = NewName();
                try
                {
                    set.SaveToReg();
                    // The saved app was running when captured, so listing saved sets reports it
                    // Running.
                    Assert.Equal(Status.Running, RunningAppSet.GetSavedApps().Single(s => s.Name == oldName).AppsSet.Single().Status);

                    // Padding and upper-casing the name shows that lookup ignores case and
                    // surrounding spaces.
                    RunningAppSet found = RunningAppSet.GetAppSetByName(" " + oldName.ToUpper() + " ");
                    Assert.Equal("work", found.Description);
                    Assert.Equal(set.CreatedDate, found.CreatedDate);
                    Assert.Equal(Color.Red, found.FontColor);
                    Assert.Equal(new Size(3, 2), found.IconofSet.Size);
                    RunningApp app = found.AppsSet.Single();
                    Assert.Equal(chrome.FullPath, app.FullPath);
                    Assert.Equal(Status.Running, app.Status);
                    // The program's argument is kept as its one document path.
                    Assert.Equal("600", app.DocumentPaths.Single().Path);
                    Assert.Equal(Status.Running, app.DocumentPaths.Single().Status);

                    RunningAppSet.RenameAppSet(found, newName);
                    Assert.False(RunningAppSet.Exist(oldName));
                    Assert.Equal(newName, RunningAppSet.GetAppSetByName(newName).Name);

                    RunningAppSet.RemoveAppSet(found);
                    Assert.False(RunningAppSet.Exist(newName));
                }
                finally
                {
                    // Removal goes by name alone, so a bare set carrying just the name is enough
                    // to clear whatever an interrupted test left behind.
                    RunningAppSet.RemoveAppSet(new RunningAppSet { Name = oldName });
                    RunningAppSet.RemoveAppSet(new RunningAppSet { Name = newName });
                }
            }
        }

        [Fact]
        public void ATakenNameIsRefusedUnlessTheSetIsOverwritten()
        {
            var first = new RunningAppSet { Name = NewName(), Description = "first", AppsSet = new List<RunningApp>() };
            var second = new RunningAppSet { Name = NewName(), AppsSet = new List<RunningApp>() };
            string taken = " " + first.Name.ToUpper() + " ";
            try
            {
                first.SaveToReg();
                second.SaveToReg();
                // A new set whose name equals an existing one, up to case and padding, is refused,
                // and renaming another set onto that name is refused the same way.
                Assert.Throws<Exception>(() => new RunningAppSet { Name = taken, AppsSet = new List<RunningApp>() }.SaveToReg());
                Assert.Throws<Exception>(() => RunningAppSet.RenameAppSet(second, taken));

                first.Description = "overwritten";
                // Passing false lets the save replace the existing set of that name instead of
                // throwing.
                first.SaveToReg(false);
                Assert.Equal("overwritten", RunningAppSet.GetAppSetByName(first.Name).Description);
            }
            finally
            {
                RunningAppSet.RemoveAppSet(first);
                RunningAppSet.RemoveAppSet(second);
            }
        }
    }
}
