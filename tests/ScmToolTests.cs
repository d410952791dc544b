using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that show what the server knows (history, differences, properties, ...) or change
    /// it by other means than check-ins, each run through the host on a solution added to the
    /// demo's own server folder. Where the real library shows a window of its own, the server
    /// stand-in prints what it would show.
    /// </summary>
    public class ScmToolTests
    {
        /// <summary>
        /// Three states and two transitions, New to Review and Review to Done. A new file starts in
        /// New, as ATransitionTheWorkflowDoesNotAllowIsRefused shows, so Review is reachable in one
        /// step and Done is not.
        /// </summary>
        private const string Workflow = "state 1 New\nstate 2 Review\nstate 3 Done\ntransition 1 2\ntransition 2 3\n";

        /// <summary>
        /// One complete check-in of an edit as host steps: check out, edit, save, set the comment,
        /// check in. Run takes it as its whole step list, and on an added demo it makes version 2.
        /// </summary>
        private static string[] CheckInEdit(string item, string comment)
        {
            return new[] { "ExecCheckOut", item, "edit", item, "save", item, "--comment=" + comment, "ExecCheckIn", item };
        }

        [Fact]
        public void LabelMarksTheNewestVersion()
        {
            Demo demo = Demo.Added("label=Release 1");
            string output = demo.Run("ExecLabel", "App/a.cs");

            Assert.Contains("Labeling completed successfully.", output);
            // The labels record holds the label name, a tab and the version it marks.
            Assert.Equal("Release 1\t1", File.ReadAllText(demo.Record("App/a.cs/labels")).Trim());
        }

        [Fact]
        public void DifferencesShowTheEditedLines()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs", "ExecDifferences", "App/a.cs");

            // Differences compares the saved working file with the server's newest version, so the
            // added line shows with a plus sign.
            Assert.Contains("[server] + 7: // edited", output);
        }

        [Fact]
        public void AnnotateShowsTheVersionOfEachLine()
        {
            Demo demo = Demo.Added();
            demo.Run(CheckInEdit("App/a.cs", "second"));
            string output = demo.Run("ExecAnnotate", "App/a.cs");

            Assert.Contains("[server]   1: namespace App", output);
            // After CheckInEdit, each annotated line carries the version that brought it in: the
            // original lines carry 1, and the edited line carries 2.
            Assert.Contains("[server]   2: // edited", output);
        }

        /// <summary>
        /// An added demo whose a.cs is checked out and edited (a last line added) here, while another
        /// user checks in version 2, made from version 1 by the change.
        /// </summary>
        private static Demo EditedWhileAnotherChecksIn(Func<string, string> change)
        {
            Demo demo = Demo.Added();
            demo.Run("ExecCheckOut", "App/a.cs", "edit", "App/a.cs", "save", "App/a.cs");
            // Version 2 is written straight into the record and logged as bob's check-in. The
            // newest version on the server then differs from version 1, the base of this working
            // copy.
            File.WriteAllText(demo.Record("App/a.cs/2"), change(File.ReadAllText(demo.Record("App/a.cs/1"))));
            File.AppendAllText(demo.Record("App/a.cs/log"), "2\tbob\t2026-01-01 00:00:00\tchanged\n");
            return demo;
        }

        [Fact]
        public void MergeBringsInTheServersChanges()
        {
            // The other side changes the first line while the edit adds a last line, so the two
            // changes do not overlap and merge with no conflict.
            Demo demo = EditedWhileAnotherChecksIn(text => text.Replace("namespace App", "namespace App2"));
            string output = demo.Run("ExecMerge", "App/a.cs");

            Assert.Contains("[server] 0 conflict(s)", output);
            string merged = File.ReadAllText(demo.FilePath("App/a.cs"));
            Assert.Contains("namespace App2", merged);
            Assert.Contains("// edited", merged);
        }

        [Fact]
        public void MergeConflictKeepsTheWorkingLinesAndSaysSo()
        {
            // Both sides added a last line.
            Demo demo = EditedWhileAnotherChecksIn(text => text + "// theirs\n");
            string output = demo.Run("ExecMerge", "App/a.cs");

            Assert.Contains("Error merging file: Unresolved conflicts during merge", output);
            // Both sides added a last line, so the merge reports the conflict and the working copy
            // keeps its own line instead of the server's.
            Assert.DoesNotContain("// theirs", File.ReadAllText(demo.FilePath("App/a.cs")));
        }

        [Fact]
        public void AttachToIssueUsesTheIssueTrackerTheServerNames()
        {
            // With testtrack set, the command is offered at all (compare
            // AttachToIssueIsOfferedOnlyWithAnIssueTracker). issue answers which issue to attach
            // to.
            Demo demo = Demo.Added("testtrack=1", "issue=42");
            string output = demo.Run("ExecAttachToTTPro", "App/a.cs");

            Assert.Contains("attached", output);
            Assert.Contains("to issue 42", output);
        }

        [Fact]
        public void ChangeStateMovesAFileAlongTheWorkflow()
        {
            Demo demo = Demo.Added("change_state=Review");
            File.WriteAllText(Path.Combine(demo.Server, "workflow"), Workflow);

            // ExecProperties runs after the state change, so the state it prints is the one the
            // server stored.
            string output = demo.Run("ExecChangeState", "App/a.cs", "ExecProperties", "App/a.cs");

            Assert.Contains("Change state completed successfully.", output);
            Assert.Contains("[server]   state: Review", output);
        }

        [Fact]
        public void PropertiesShowTheServerRecord()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecCheckOut", "App/a.cs", "ExecProperties", "App/a.cs");

            Assert.Contains("[server]   repository: Mainline/Demo/App", output);
            Assert.Contains("[server]   version: 1", output);
            // Properties run after the check-out, so they show who holds the file.
            Assert.Contains("[server]   checked out by: root", output);
        }

        [Fact]
        public void ChangelistsListTheUsersPendingChanges()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecCheckOut", "App/b.cs", "ExecViewChangelists");

            Assert.Contains("[server] pending changes of root:", output);
            Assert.Contains("[server]   Mainline/Mainline/Demo/App/b.cs", output);
        }

        [Fact]
        public void ShowInClientAndLaunchClientNameWhatTheyWouldOpen()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecShowInSurround", "App/a.cs", "ExecLaunchSurround");

            Assert.Contains("[server] the client would show Mainline/Mainline/Demo/App/a.cs", output);
            Assert.Contains("[server] the client would start", output);
        }

        [Fact]
        public void OpenFromSourceControlGetsAndOpensTheSolution()
        {
            Demo demo = Demo.Added();
            // The copy folder lies beside the demo folder. The two settings answer which
            // repository to open and where to get it.
            string copy = demo.Dir + "-copy";
            demo.Setting("open_repository=Mainline/Demo");
            demo.Setting("open_folder=" + copy);

            string output = demo.Run("ExecOpenFromSurround");

            Assert.Contains("Open Solution from Surround - OK", output);
            Assert.Equal(File.ReadAllText(demo.Record("App/b.cs/1")), File.ReadAllText(Path.Combine(copy, "App/b.cs")));
        }

        [Fact]
        public void AddProjectFromSourceControlAddsItToTheSolution()
        {
            Demo demo = Demo.Added();
            demo.Setting("open_repository=Mainline/Demo/App");
            demo.Setting("open_folder=" + Path.Combine(demo.Dir, "Copy"));

            string output = demo.Run("ExecAddProjectFromSurround");

            Assert.Contains("[host] added project App", output);
            // The solution file records the new project under the Copy folder, with a backslash as
            // separator.
            Assert.Contains("Copy\\App.csproj", File.ReadAllText(demo.FilePath("Demo.sln")));
        }

        [Fact]
        public void BindUnbindDialogBindsAProjectElsewhere()
        {
            Demo demo = Demo.Added("browse_repository=Mainline/Other");
            // --select picks the project's row in the Bind / Unbind dialog, and --answer presses
            // Bind... and then OK. browse_repository answers the repository browser that Bind
            // opens.
            string output = demo.Run("--select=App.csproj", "--answer=Bind...,OK", "ExecBindUnbind");

            Assert.Contains("[dialog] Bind / Unbind:", output);
            Assert.Contains("\tMainline\tMainline/Other", File.ReadAllText(Path.Combine(demo.Server, "bindings")));
        }

        [Fact]
        public void UnboundSolutionOpensAgain()
        {
            Demo demo = Demo.Added();
            // The solution is unbound in one run. The next run only opens it, runs the window step
            // and closes it.
            demo.Run("--select=Demo", "--answer=Unbind,OK", "ExecBindUnbind");
            string output = demo.Run("window");

            Assert.Contains("[step] window", output);
            // As in UnknownUserFailsToConnectAndTheHostClosesCleanly, ending on the close line
            // means no error text and exit code 0.
            Assert.EndsWith("[host] closed Demo.sln\n", output);
        }

        [Fact]
        public void AdvancedOptionsComeFromTheServer()
        {
            Demo demo = Demo.Added("advanced_2=exclusive");
            // --click presses Advanced... in the check-out dialog, and the server prints the
            // options its advanced_2 setting holds.
            string output = demo.Run("--click=Advanced...", "ExecCheckOut", "App/a.cs");

            Assert.Contains("[server] advanced options for command 2: exclusive", output);
        }

        // The rules these jobs rest on.

        [Fact]
        public void HistoryListsVersionsNewestFirstWithTheirComments()
        {
            Demo demo = Demo.Added();
            demo.Run(CheckInEdit("App/a.cs", "second change"));
            string output = demo.Run("ExecViewHistory", "App/a.cs");

            int second = output.IndexOf("version 2  root");
            int first = output.IndexOf("version 1  root");
            // Newest first means version 2's line comes before version 1's line.
            Assert.True(second >= 0 && first > second);
            Assert.Contains("second change", output);
        }

        [Fact]
        public void ATransitionTheWorkflowDoesNotAllowIsRefused()
        {
            Demo demo = Demo.Added("change_state=Done");
            File.WriteAllText(Path.Combine(demo.Server, "workflow"), Workflow);

            string output = demo.Run("ExecChangeState", "App/a.cs", "ExecProperties", "App/a.cs");

            Assert.Contains("Error changing state", output);
            // The refused change leaves the file in its starting state, New.
            Assert.Contains("[server]   state: New", output);
        }

        [Fact]
        public void AttachToIssueIsOfferedOnlyWithAnIssueTracker()
        {
            Demo demo = Demo.Added();
            string output = demo.Run("ExecAttachToTTPro", "App/a.cs");

            // Without a testtrack setting, the host does not offer the command.
            Assert.Contains("[host] ExecAttachToTTPro is not available for this selection", output);
        }
    }
}
