/*
 * Each test copies the demo solution into a Demo with its own server folder, runs the host with a
 * list of steps, and checks two things. One is the tagged lines the host prints, such as [glyph],
 * [host], [editor] and [message box]. The other is the files left behind: working copies, their
 * read-only attribute, and server records under each item's folder, which are numbered versions
 * plus checkout and log files. Demo.Added first runs ExecAdd on the solution, so later runs start
 * from a controlled solution. Steps given to one Run happen in order in one host process. Separate
 * Run calls are separate processes that share only the folders.
 */
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The source control jobs, each run through the host on the demo solution and a server
    /// folder of its own.
    /// </summary>
    public class ScmJobTests
    {
        [Fact]
        public void AddSolutionStoresVersionOneOfEveryFile()
        {
            Demo demo = new Demo();
            string output = demo.Run("ExecAdd", "solution");

            Assert.Contains("Connect - OK", output);
            Assert.Contains("[glyph] App/a.cs: checkedin", output);
            // The record for a version is the item's folder plus the version number, and version 1
            // holds exactly the working file's text.
            Assert.Equal(File.ReadAllText(demo.FilePath("App/a.cs")), File.ReadAllText(demo.Record("App/a.cs/1")));
            Assert.True(File.Exists(demo.Record("Demo.sln/1")));
            // After the add, the working file is read-only, as a checked-in file is.
            Assert.True(demo.IsReadOnly("App/a.cs"));
            // The add writes into the solution file itself that the solution is under source
            // control.
            Assert.Contains("SurroundSCMIntegrationSolutionIsControlled = True", File.ReadAllText(demo.FilePath("Demo.sln")));
        }

        [Fact]
        public void AddProjectStoresItsFiles()
        {
            Demo demo = new Demo();
            // ExecRefresh makes the glyphs print again after the project add, so b.cs shows its
            // checked-in state.
            string output = demo.Run("ExecAdd", "App", "ExecRefresh");

            Assert.Contains("Add project to Surround - OK", output);
            Assert.Contains("[glyph] App/b.cs: nostateicon (Checked in)", output);
            Assert.True(File.Exists(demo.Record("App/App.csproj/1")));
            // Only the project was added, so the solution file has no record on the server.
            Assert.False(File.Exists(demo.Record("Demo.sln/1")));
        }

        [Fact]
        public void WithoutServerTheSessionOffersToWorkDisconnected()
        {
            Demo demo = new Demo();
            // With the server folder gone, connecting at start fails. The package offers to work
            // disconnected, and files show no state glyph.
            Directory.Delete(demo.Server);
            string output = demo.Run("ExecAdd", "solution");

            Assert.Contains("[message box] Surround SCM - Work Disconnected: SSCMPackage: Error initializing", output);
            Assert.Contains("[glyph] App/a.cs: nostateicon", output);
        }

        [Fact]
        public void UnknownUserFailsToConnectAndTheHostClosesCleanly()
        {
            // The settings make the add run as bob. The users file written afterwards names only
            // alice, so every later run meets an unknown user at connect.
            Demo demo = Demo.Added("user=bob");
            File.WriteAllText(Path.Combine(demo.Server, "users"), "alice s3cret\n");
            // The package ends its session after the failed connect, and again at close; a
            // library that touched the ended session crashed some runs, not all.
            for (int run = 0; run < 3; run++)
            {
                string output = demo.Run();
                Assert.Contains("Connect - Error: Unknown user", output);
                // RunOnce appends standard error and the exit code when the exit code is not zero.
                // Ending on the close line therefore means the host printed nothing after closing
                // and exited with 0.
                Assert.EndsWith("[host] closed Demo.sln\n", output);
            }
        }

        [Fact]
        public void GetWritesTheNewestVersion()
        {
            Demo demo = Demo.Added();
            // The added file is read-only, so its attribute is cleared before the local change is
            // written. ExecGet must then replace that change with version 1 and make the file
            // read-only again.
            File.SetAttributes(demo.FilePath("App/a.cs"), FileAttributes.Normal);
            File.WriteAllText(demo.FilePath("App/a.cs"), "changed here");

            demo.Run("ExecGet", "App/a.cs");

            Assert.Equal(File.ReadAllText(demo.Record("App/a.cs/1")), File.ReadAllText(demo.FilePath("App/a.cs")));
            Assert.True(demo.IsReadOnly("App/a.cs"));
        }

        [Fact]
        public void GetLatestRecursiveGetsEveryFile()
        {
            Demo demo = Demo.Added();
            File.Delete(demo.FilePath("App/b.cs"));

            demo.Run("ExecGetLatestRecursive", "solution");

            Assert.Equal(File.ReadAllText(demo.Record("App/b.cs/1")), File.ReadAllText(demo.FilePath("App/b.cs")));
        }

        [Fact]
        public void CheckOutMakesTheFileWritable()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecCheckOut", "App/a.cs");

            Assert.Contains("[glyph] App/a.cs: checkedoutexclusive", output);
            Assert.False(demo.IsReadOnly("App/a.cs"));
            // The checkout record names the user who holds the file, root for these runs.
            Assert.Equal("root", File.ReadAllText(demo.Record("App/a.cs/checkout")).Trim());
        }

        [Fact]
        public void CheckInStoresTheNewVersionWithItsComment()
        {
            Demo demo = Demo.Added();
            // In one run the file is checked out, edited and saved. --comment then gives the
            // comment for the check-in that follows. Deleting the working file and getting it
            // again proves the server's newest version holds the edit.
            demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "--comment=fixed the class", "ExecCheckIn", "App/a.cs");
            string edited = File.ReadAllText(demo.FilePath("App/a.cs"));
            File.SetAttributes(demo.FilePath("App/a.cs"), FileAttributes.Normal);
            File.Delete(demo.FilePath("App/a.cs"));

            demo.Run("ExecGet", "App/a.cs");

            Assert.Equal(edited, File.ReadAllText(demo.FilePath("App/a.cs")));
            // Index 1 is the log's second line, the check-in's entry, where the comment follows a
            // tab.
            Assert.Contains("\tfixed the class", File.ReadAllLines(demo.Record("App/a.cs/log"))[1]);
            Assert.True(demo.IsReadOnly("App/a.cs"));
        }

        [Fact]
        public void CheckInListsACheckedOutFileMissingOnDiskAsNotAvailable()
        {
            Demo demo = Demo.Added();
            demo.Run("ExecCheckOut", "App/a.cs");
            File.Delete(demo.FilePath("App/a.cs"));

            // Cancel answers the check-in dialog, so nothing is checked in. Only the dialog's
            // listing of the missing file is checked.
            string output = demo.Run("--answer=Cancel", "ExecCheckIn", "App");

            Assert.Contains("a.cs  File not available", output);
        }

        [Fact]
        public void UndoCheckOutPutsBackTheNewestVersion()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "ExecUndoCheckOut", "App/a.cs");

            Assert.Contains("Undo checkout processing complete.", output);
            Assert.Equal(File.ReadAllText(demo.Record("App/a.cs/1")), File.ReadAllText(demo.FilePath("App/a.cs")));
            Assert.True(demo.IsReadOnly("App/a.cs"));
            Assert.False(File.Exists(demo.Record("App/a.cs/checkout")));
        }

        [Fact]
        public void RefreshShowsAnotherUsersCheckOut()
        {
            Demo demo = Demo.Added();
            // Writing bob into the checkout record plays another user's check-out, which the
            // refresh must read from the server.
            File.WriteAllText(demo.Record("App/b.cs/checkout"), "bob\n");

            string output = demo.Run("ExecRefresh");

            Assert.Contains("[glyph] App/b.cs: checkedoutexclusiveother", output);
        }

        [Fact]
        public void RenameAndRemoveReachTheServer()
        {
            Demo demo = Demo.Added();
            // The rename must move the records to the new name and drop the old folder. The remove
            // must drop b.cs's folder.
            demo.Run("rename", "App/a.cs", "c.cs", "remove", "App/b.cs");

            Assert.True(File.Exists(demo.Record("App/c.cs/1")));
            Assert.False(Directory.Exists(demo.Record("App/a.cs")));
            Assert.False(Directory.Exists(demo.Record("App/b.cs")));
        }

        [Fact]
        public void RemoveAnsweredNoKeepsTheFileAndTheNextRemoveAsksAgain()
        {
            Demo demo = Demo.Added();
            // Each --answer applies to the question that follows it. No keeps a.cs on the server,
            // and the later remove of b.cs is asked again rather than reusing that answer.
            string output = demo.Run("--answer=No", "remove", "App/a.cs", "--answer=Yes", "remove", "App/b.cs");

            Assert.Contains("[editor] remove App/a.cs: refused", output);
            Assert.Contains("[editor] removed App/b.cs", output);
            Assert.True(Directory.Exists(demo.Record("App/a.cs")));
            Assert.False(Directory.Exists(demo.Record("App/b.cs")));
        }

        [Fact]
        public void EditChecksOutAutomaticallyWhenTheOptionsSaySo()
        {
            Demo demo = Demo.Added();
            // The options step sets the package's option controls to these values before the edit.
            // With comboBoxOnEdit at 2, the edit is allowed and the file becomes writable.
            string output = demo.Run("options", "comboBoxOnEdit=2", "edit", "App/a.cs");

            Assert.Contains("[editor] edit App/a.cs: allowed", output);
            Assert.False(demo.IsReadOnly("App/a.cs"));
        }

        [Fact]
        public void SaveChecksOutAutomaticallyWhenTheOptionsSaySo()
        {
            Demo demo = Demo.Added();
            // These option values let the edit go ahead and have the save check the file out, so
            // the edited text reaches the disk.
            string output = demo.Run("options", "comboBoxOnEdit=3", "checkBoxAllowItemsToBeEdited=true", "comboBoxOnSave=1",
                "edit", "App/a.cs", "save", "App/a.cs");

            Assert.Contains("[editor] save App/a.cs: saved", output);
            Assert.Contains("// edited", File.ReadAllText(demo.FilePath("App/a.cs")));
        }

        // The rules the jobs rest on.

        [Fact]
        public void CheckOutOfAFileAnotherUserHoldsIsRefused()
        {
            Demo demo = Demo.Added();
            // bob already holds the file, so the check-out must leave his record, the read-only
            // attribute and the other-user glyph as they were.
            File.WriteAllText(demo.Record("App/a.cs/checkout"), "bob\n");

            string output = demo.Run("ExecCheckOut", "App/a.cs");

            Assert.Equal("bob", File.ReadAllText(demo.Record("App/a.cs/checkout")).Trim());
            Assert.True(demo.IsReadOnly("App/a.cs"));
            Assert.Contains("[glyph] App/a.cs: checkedoutexclusiveother", output);
        }

        [Fact]
        public void CheckInKeepsTheFileWritableOnlyWhenKeptCheckedOut()
        {
            Demo demo = Demo.Added();
            // --check ticks the box only in the next check-in dialog. a.cs stays checked out and
            // writable, while the later check-in of b.cs clears its checkout and makes it
            // read-only.
            demo.Run("ExecCheckOut", "App/a.cs", "App/b.cs", "--check=Keep all checked out", "ExecCheckIn", "App/a.cs", "ExecCheckIn", "App/b.cs");

            Assert.False(demo.IsReadOnly("App/a.cs"));
            Assert.True(File.Exists(demo.Record("App/a.cs/checkout")));
            Assert.True(demo.IsReadOnly("App/b.cs"));
            Assert.False(File.Exists(demo.Record("App/b.cs/checkout")));
        }

        [Fact]
        public void CommandsAreOfferedForTheStateOfTheSelection()
        {
            Demo demo = Demo.Added();
            // A check-in of a checked-in file and a second check-out of a checked-out file are
            // each stopped by the host before the package runs them.
            string output = demo.Run("ExecCheckIn", "App/a.cs", "ExecCheckOut", "App/a.cs", "ExecCheckOut", "App/a.cs");

            Assert.Contains("[host] ExecCheckIn is not available for this selection", output);
            Assert.Contains("[host] ExecCheckOut is not available for this selection", output);
        }

        [Fact]
        public void CommandsThePackageHidesDoNotRun()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecAdd", "solution", "ExcludeFromSurround", "App");

            Assert.Contains("[host] ExecAdd is not available for this selection", output);
            Assert.Contains("[host] ExcludeFromSurround is not available for this selection", output);
            // With no "already exists" in the output, the second add never reached the server.
            Assert.DoesNotContain("already exists", output);
        }
    }
}
