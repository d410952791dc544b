/*
 * Each test gets a Demo, usually from Demo.Added, and passes its Run call a flat list of step
 * words and options that the host carries out in order. The test then checks the printed output,
 * the working files found through FilePath and the server files found through Record. Several Run
 * calls on one Demo share its files, so a later run starts from what an earlier run left behind,
 * such as saved options, checkouts or added files.
 */
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The package's own windows and what it keeps between runs: the pending check-ins window,
    /// the Tools Options page, the solution open and close options, exclusion, and the solution
    /// and user options, each run through the host on a solution added to the demo's server.
    /// </summary>
    public class WindowAndOptionsTests
    {
        [Fact]
        public void PendingWindowListsCheckedOutAndAddedFilesOnly()
        {
            Demo demo = Demo.Added();
            // The second window step comes after Flat View is pressed, so the listing is printed
            // once in each view.
            string output = demo.Run("add", "App/d.cs", "ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "299", "window", "press", "Flat View", "window");

            Assert.Contains("a.cs  Content", output);
            Assert.Contains("d.cs  Newly added file", output);
            Assert.Contains("[window]   [x] a.cs  Content", output);
            // Only output after the first window step is searched, and b.cs was never checked out,
            // so it must not be listed there.
            Assert.DoesNotContain("b.cs  ", output.Substring(output.IndexOf("[step] window")));
        }

        [Fact]
        public void PendingWindowButtonsRunThroughThePackage()
        {
            Demo demo = Demo.Added();
            // Setup run: the next run starts with a.cs checked out and edited and d.cs pending
            // add.
            demo.Run("add", "App/d.cs", "ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs");

            // Each press names a button and then the file it acts on; the comment option comes
            // before the Check In press it applies to, and the last window step lists what is
            // still pending.
            string output = demo.Run("299", "press", "Differences", "a.cs", "press", "Open", "a.cs", "press", "Advanced...", "a.cs", "press", "Undo Check Out", "a.cs",
                "--comment=new file", "press", "Check In", "d.cs", "window");

            Assert.Contains("[server] + 7: // edited", output);
            Assert.Contains("[editor] opened App/a.cs", output);
            Assert.Contains("[server] advanced options for command 3", output);
            // After Undo Check Out the working copy equals server revision 1 and no checkout
            // record remains, so the edit was dropped.
            Assert.Equal(File.ReadAllText(demo.Record("App/a.cs/1")), File.ReadAllText(demo.FilePath("App/a.cs")));
            Assert.False(File.Exists(demo.Record("App/a.cs/checkout")));
            Assert.Contains("\tnew file", File.ReadAllText(demo.Record("App/d.cs/log")));
            Assert.DoesNotContain("d.cs  Newly added file", output);
        }

        [Fact]
        public void OptionsAreSavedAndReadBackAtTheNextStart()
        {
            Demo demo = Demo.Added();
            // The option is set in one run and only checked in the next, so it must have been
            // stored and read back at start.
            demo.Run("options", "checkBoxNoShowCheckIn=true");

            string output = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "ExecCheckIn", "App/a.cs");

            Assert.DoesNotContain("[dialog] Check In", output);
            // Revision 2 exists, so the check-in went through without the dialog.
            Assert.True(File.Exists(demo.Record("App/a.cs/2")));
        }

        [Fact]
        public void CheckInDialogIsShownUntilTheUserAsksNotToSeeIt()
        {
            Demo demo = Demo.Added();
            string first = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs",
                "--check=Do not show this dialog again", "ExecCheckIn", "App/a.cs");
            string second = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "ExecCheckIn", "App/a.cs");

            Assert.Contains("[dialog] Check In", first);
            Assert.DoesNotContain("[dialog] Check In", second);
            // Revision 3 after two check-ins of a.cs shows the second one ran without the dialog.
            Assert.True(File.Exists(demo.Record("App/a.cs/3")));
        }

        [Fact]
        public void SolutionOpenGetsEverythingAndCloseChecksInEverythingWhenTheOptionsSaySo()
        {
            Demo demo = Demo.Added();
            demo.Run("options", "checkBoxGetEverythingOnOpen=true", "checkBoxCheckInEverythingOnClose=true");
            // b.cs is made writable and changed on disk so the get on open has something to
            // overwrite.
            File.SetAttributes(demo.FilePath("App/b.cs"), FileAttributes.Normal);
            File.WriteAllText(demo.FilePath("App/b.cs"), "changed");

            string output = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs");

            Assert.Contains("Get processing complete.", output);
            Assert.Equal(File.ReadAllText(demo.Record("App/b.cs/1")), File.ReadAllText(demo.FilePath("App/b.cs")));
            // No check-in step was given, so revision 2 of a.cs can only come from checking in
            // everything on close.
            Assert.Equal(File.ReadAllText(demo.FilePath("App/a.cs")), File.ReadAllText(demo.Record("App/a.cs/2")));
        }

        [Fact]
        public void CloseIsRefusedWhileACommandRuns()
        {
            Demo demo = new Demo();
            string output = demo.Run("--close-during=Add - OK", "ExecAdd", "solution");

            Assert.Contains("[host] close asked for while the command runs: refused", output);
            Assert.Contains("The solution was not closed because a source control command was running. Close it again.", output);
            Assert.Contains("Add solution to Surround - OK", output);
        }

        [Fact]
        public void ExcludedFileIsKeptInTheSolutionUntilIncludedAgain()
        {
            Demo demo = Demo.Added();
            demo.Run("add", "App/e.cs", "ExcludeFromSurround", "App/e.cs");
            Assert.Contains("SurroundNumberOfExcludedFiles = 1", File.ReadAllText(demo.FilePath("Demo.sln")));

            string output = demo.Run("BindToSurround", "App/e.cs");

            Assert.Contains("[glyph] App/e.cs: excludedfromscc", output);
            // Only output after this step is searched, so the excluded glyph printed earlier in
            // the run does not satisfy it.
            Assert.Contains("[glyph] App/e.cs: custom0 (Pending add)", output.Substring(output.IndexOf("[step] BindToSurround")));
            Assert.Contains("SurroundNumberOfExcludedFiles = 0", File.ReadAllText(demo.FilePath("Demo.sln")));
        }

        [Fact]
        public void AddedSolutionIsStillBoundWhenOpenedAgain()
        {
            Demo demo = Demo.Added();
            string output = demo.Run();

            Assert.Contains("Connect - OK", output);
            Assert.Contains("[glyph] App/a.cs: checkedin (Checked in)", output);
            // The binding is kept in the user options file.
            Assert.Contains("SurroundSCMIntegration=", File.ReadAllText(demo.FilePath("Demo.suo")));
        }
    }
}
