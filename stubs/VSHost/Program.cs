// Visual Studio host stand-in. Visual Studio cannot run on this machine, so this small Windows
// Forms program plays it for the source control package (the plug-in): it loads the package the
// way Visual Studio does, answers the services the package asks for, makes its provider the
// active one, opens a solution, runs the steps it is given and prints what a user would see: the
// Output pane, message boxes and dialogs (answered as the run says), and after each step each
// item's source control glyph and tooltip.
//
//   VSHost.exe [--answer=BUTTON] [--comment=TEXT] [--check=TEXT] SOLUTION.sln [STEP [ITEM ...]] ...
//
// A step is a package command, by its handler's name (ExecCheckOut) or its id (260), run on the
// items named after it (the Solution Explorer selection: "solution", a project's name, or a
// file's path from the solution's folder); or an action of the editor: edit FILE, save FILE,
// add FILE, remove FILE, rename FILE NEWNAME, options [NAME=VALUE ...], close, window (print
// what the shown tool windows list), press TEXT [ROW ...] (press a tool window button on those
// rows). With no step on
// the command line, steps are read one per line from standard input. --answer queues the button
// for the next message box or dialog; --comment is typed into the dialogs' comment box; --check,
// --click and --select check, click and select things in the next dialog (see Dialogs.cs);
// --close-during=TEXT asks for the solution to close when the Output pane shows TEXT.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alrelia.SurroundSCM.VSIPAdapter;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VSHost
{
    public static class Program
    {
        /// <summary>
        /// The package's commands by their handlers' names (its command table).
        /// </summary>
        private static readonly Dictionary<string, int> Commands = new Dictionary<string, int>
        {
            { "ExecAdd", 256 }, { "ExecGet", 258 }, { "ExecGetLatestRecursive", 259 }, { "ExecCheckOut", 260 },
            { "ExecCheckIn", 261 }, { "ExecUndoCheckOut", 262 }, { "ExecLabel", 263 }, { "ExecViewHistory", 264 },
            { "ExecRefresh", 265 }, { "ExecDifferences", 266 }, { "ExecAnnotate", 267 }, { "ExecMerge", 268 },
            { "ExecAttachToTTPro", 269 }, { "ExecChangeState", 274 }, { "ExecProperties", 275 },
            { "ExecViewChangelists", 276 }, { "ExecShowInSurround", 277 }, { "ExecOpenFromSurround", 278 },
            { "ExecAddProjectFromSurround", 279 }, { "ExecBindUnbind", 280 }, { "ExecLaunchSurround", 281 },
            { "ShowPendingChangesToolWindow", 299 }, { "ExcludeFromSurround", 300 }, { "BindToSurround", 301 },
        };
        /// <summary>
        /// The second command of a handler that two commands share (Add Solution and Add Project,
        /// Attach To TestTrack and Attach To Issue).
        /// </summary>
        private static readonly Dictionary<int, int> Twins = new Dictionary<int, int> { { 256, 257 }, { 269, 270 } };
        private static readonly string[] Actions = { "edit", "save", "add", "remove", "rename", "options", "close", "window", "press" };
        private static readonly object _printLock = new object();

        private static SSCMVSIPProvider _package;
        private static HostServiceProvider _services;
        private static HostSolution _solution;
        private static HostMonitorSelection _selection;
        private static HostTrackProjectDocuments _documents;
        private static readonly Dictionary<string, string> _pendingEdits = new Dictionary<string, string>();
        private static string _closeDuring;

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> tokens = args.ToList();
            string solutionPath = tokens.FirstOrDefault(t => t.EndsWith(".sln", StringComparison.OrdinalIgnoreCase));
            if (solutionPath == null)
            {
                Console.Error.WriteLine("usage: VSHost.exe [--answer=BUTTON] [--comment=TEXT] [--check=TEXT] SOLUTION.sln [STEP [ITEM ...]] ...");
                return 2;
            }
            int at = tokens.IndexOf(solutionPath);
            List<string> steps = tokens.Take(at).Concat(tokens.Skip(at + 1)).ToList();
            if (!steps.Any(IsStep))
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    steps.AddRange(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }

            Form mainWindow = new Form();
            mainWindow.Text = "Visual Studio host";
            IntPtr handle = mainWindow.Handle;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            new System.Windows.Application();
            Dialogs.Start();

            Start(mainWindow);
            OpenSolution(solutionPath);
            Run(steps);
            if (_solution.IsOpen)
                CloseSolution();
            Dialogs.DisposeAll();
            return 0;
        }

        private static bool IsStep(string token)
        {
            int id;
            return Commands.ContainsKey(token) || Actions.Contains(token) || int.TryParse(token, out id);
        }

        /// <summary>
        /// Loads the package as Visual Studio does, and makes its provider the active one.
        /// </summary>
        private static void Start(Form mainWindow)
        {
            JoinableTaskContext context = new JoinableTaskContext();
            HostTaskSchedulerService scheduler = new HostTaskSchedulerService(context);
            _services = new HostServiceProvider(scheduler);
            _selection = new HostMonitorSelection();
            _documents = new HostTrackProjectDocuments();
            HostRegisterScciProvider register = new HostRegisterScciProvider();
            _services.Add(typeof(SVsActivityLog), new HostActivityLog().Proxy);
            _services.Add(typeof(SVsTaskSchedulerService), scheduler.Proxy);
            _services.Add(typeof(SAsyncServiceProvider), _services.Proxy);
            _services.Add(typeof(SProfferService), _services.Proxy);
            _services.Add(typeof(SVsAppCommandLine), new HostAppCommandLine().Proxy);
            _services.Add(typeof(IVsRegisterScciProvider), register.Proxy);
            _services.Add(typeof(SVsOutputWindow), new HostOutputWindow().Proxy);
            _services.Add(typeof(EnvDTE.DTE), new HostDTE(mainWindow).Proxy);
            _services.Add(typeof(SVsUIShell), new HostUIShell(mainWindow).Proxy);
            _services.Add(typeof(IVsUIShellOpenDocument), new HostOpenDocument().Proxy);
            _services.Add(typeof(SVsShellMonitorSelection), _selection.Proxy);
            _services.Add(typeof(SVsTrackProjectDocuments), _documents.Proxy);
            _services.Add(typeof(SVsProfileDataManager), new HostProfileLazyImportControl().Proxy);
            _solution = new HostSolution();
            _services.Add(typeof(SVsSolution), _solution.Proxy);

            IOleServiceProvider site = _services.As<IOleServiceProvider>();
            ServiceProvider.CreateFromSetSite(site);
            _package = new SSCMVSIPProvider();
            ((IVsPackage)_package).SetSite(site);
            ((IAsyncLoadablePackageInitialize)_package).Initialize(
                _services.As<Microsoft.VisualStudio.Shell.Interop.COMAsyncServiceProvider.IAsyncServiceProvider>(),
                _services.As<IProfferAsyncService>(), null).Wait();

            Print("[host] ", "package loaded; source control provider registered: " + (register.Registered != Guid.Empty));
            int result = Provider<IVsSccProvider>().SetActive();
            Print("[host] ", "provider " + ProviderType().Name + " active: " + (result == VSConstants.S_OK));
        }

        /// <summary>
        /// The active source control provider, as the interface asked for.
        /// </summary>
        private static T Provider<T>() where T : class
        {
            return _services.Get(ProviderType().GUID) as T;
        }

        /// <summary>
        /// The source control provider service the package declares.
        /// </summary>
        private static Type ProviderType()
        {
            return _package.GetType().GetCustomAttributes(typeof(ProvideServiceAttribute), true)
                .Cast<ProvideServiceAttribute>().Select(a => a.Service).First(t => typeof(IVsSccProvider).IsAssignableFrom(t));
        }

        private static IEnumerable<IVsSolutionEvents> SolutionEvents
        {
            get { return _solution.EventSinks.Where(s => s != null).ToList(); }
        }

        internal static void OpenSolution(string path)
        {
            _solution.Open(path);
            Print("[host] ", "opening " + Display(_solution.FilePath));
            IVsPersistSolutionProps package = (IVsPersistSolutionProps)_package;
            foreach (string key in _solution.PropertyKeys.ToList())
                Call("ReadSolutionProps", () => package.ReadSolutionProps(null, null, null, key, 1, (IPropertyBag)_solution.PropertyBag(key)));
            IVsSccManager2 manager = Provider<IVsSccManager2>();
            foreach (HostProject project in _solution.Projects)
            {
                if (!string.IsNullOrEmpty(project.SccProvider))
                    Call("RegisterSccProject", () => manager.RegisterSccProject(project.As<IVsSccProject2>(), project.SccProjectName, project.SccAuxPath, project.SccLocalPath, project.SccProvider));
                foreach (IVsSolutionEvents sink in SolutionEvents)
                    Call("OnAfterOpenProject", () => sink.OnAfterOpenProject(project.As<IVsHierarchy>(), 0));
            }
            foreach (IVsSolutionEvents sink in SolutionEvents)
                Call("OnAfterOpenSolution", () => sink.OnAfterOpenSolution(null, 0));
            Call("LoadUserOptions", () => ((IVsPersistSolutionOpts)_package).LoadUserOptions(_solution.As<IVsSolutionPersistence>(), 0));
            Settle();
            PrintGlyphs();
        }

        /// <summary>
        /// Closes the solution unless the package refuses; saves what the package keeps in it.
        /// </summary>
        internal static bool CloseSolution()
        {
            if (CloseRefused())
            {
                Print("[host] ", "the solution was not closed: the package refused");
                return false;
            }
            Call("SaveSolutionProps", SaveSolutionProperties);
            Call("SaveUserOptions", () => ((IVsPersistSolutionOpts)_package).SaveUserOptions(_solution.As<IVsSolutionPersistence>()));
            foreach (IVsSolutionEvents sink in SolutionEvents)
                Call("OnBeforeCloseSolution", () => sink.OnBeforeCloseSolution(null));
            foreach (HostProject project in _solution.Projects)
                foreach (IVsSolutionEvents sink in SolutionEvents)
                    Call("OnBeforeCloseProject", () => sink.OnBeforeCloseProject(project.As<IVsHierarchy>(), 0));
            foreach (IVsSolutionEvents sink in SolutionEvents)
                Call("OnAfterCloseSolution", () => sink.OnAfterCloseSolution(null));
            Settle();
            Print("[host] ", "closed " + Display(_solution.FilePath));
            _solution.Close();
            return true;
        }

        /// <summary>
        /// With --close-during=TEXT, the user asks for the solution to close when the Output pane
        /// shows TEXT, that is while the command that writes it runs.
        /// </summary>
        public static void OnOutput(string text)
        {
            if (_closeDuring == null || !text.Contains(_closeDuring))
                return;
            _closeDuring = null;
            Print("[host] ", "close asked for while the command runs: " + (CloseRefused() ? "refused" : "allowed"));
        }

        /// <summary>
        /// Asks the package whether the solution may close, as Visual Studio does before closing it.
        /// </summary>
        private static bool CloseRefused()
        {
            foreach (IVsSolutionEvents sink in SolutionEvents)
            {
                int cancel = 0;
                Call("OnQueryCloseSolution", () => sink.OnQueryCloseSolution(null, ref cancel));
                if (cancel != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls the package as Visual Studio does through COM: what it throws reaches Visual Studio
        /// as a failed HRESULT, and Visual Studio goes on.
        /// </summary>
        public static void Call(string what, Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Print("[host] ", what + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Asks the package whether its solution properties changed and writes them if so.
        /// </summary>
        public static void SaveSolutionProperties()
        {
            IVsPersistSolutionProps package = (IVsPersistSolutionProps)_package;
            VSQUERYSAVESLNPROPS[] state = new VSQUERYSAVESLNPROPS[1];
            package.QuerySaveSolutionProps(null, state);
            if (state[0] == VSQUERYSAVESLNPROPS.QSP_HasDirtyProps)
            {
                package.SaveSolutionProps(null, _solution.As<IVsSolutionPersistence>());
                _solution.WriteProperties();
            }
        }

        private static void Run(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count && _solution.IsOpen; )
            {
                string token = tokens[i++];
                if (token.StartsWith("--answer="))
                {
                    Dialogs.Answer(token.Substring(9));
                    continue;
                }
                if (token.StartsWith("--comment="))
                {
                    Dialogs.Comment = token.Substring(10);
                    continue;
                }
                if (token.StartsWith("--check="))
                {
                    Dialogs.Check(token.Substring(8));
                    continue;
                }
                if (token.StartsWith("--close-during="))
                {
                    _closeDuring = token.Substring(15);
                    continue;
                }
                if (token.StartsWith("--click="))
                {
                    Dialogs.Click(token.Substring(8));
                    continue;
                }
                if (token.StartsWith("--select="))
                {
                    Dialogs.Select(token.Substring(9));
                    continue;
                }
                List<string> items = new List<string>();
                while (i < tokens.Count && !IsStep(tokens[i]) && !tokens[i].StartsWith("--"))
                    items.Add(tokens[i++]);
                Print("[step] ", token + (items.Count > 0 ? " " + string.Join(" ", items) : ""));
                try
                {
                    if (Actions.Contains(token))
                        RunAction(token, items);
                    else
                        RunCommand(token, items);
                }
                catch (Exception e)
                {
                    Print("[host] ", "step failed: " + e);
                }
                Settle();
                if (_solution.IsOpen)
                    PrintGlyphs();
            }
        }

        private static void RunCommand(string name, List<string> items)
        {
            int id;
            _selection.Select(items.Select(Item).ToList());
            if (!int.TryParse(name, out id))
                id = Commands[name];
            // Of two commands with one handler, the package shows one at a time.
            int[] candidates = Twins.ContainsKey(id) ? new[] { id, Twins[id] } : new[] { id };
            int shown = candidates.FirstOrDefault(Available);
            if (shown == 0)
            {
                Print("[host] ", name + " is not available for this selection");
                return;
            }
            Guid set = CommandSet(shown);
            ((IOleCommandTarget)_package).Exec(ref set, (uint)shown, 0, IntPtr.Zero, IntPtr.Zero);
        }

        private static Guid CommandSet(int id)
        {
            return id == 300 || id == 301 || id >= 302 ? GuidList.guidSSCMVSIPAdapterContextCmdSet : GuidList.guidSSCMVSIPAdapterCmdSet;
        }

        /// <summary>
        /// Whether the package shows and enables the command: a user can click no other.
        /// </summary>
        private static bool Available(int id)
        {
            Guid set = CommandSet(id);
            OLECMD[] command = { new OLECMD { cmdID = (uint)id } };
            ((IOleCommandTarget)_package).QueryStatus(ref set, 1, command, IntPtr.Zero);
            return (command[0].cmdf & (uint)OLECMDF.OLECMDF_ENABLED) != 0 && (command[0].cmdf & (uint)OLECMDF.OLECMDF_INVISIBLE) == 0;
        }

        private static void RunAction(string action, List<string> items)
        {
            switch (action)
            {
                case "close":
                    CloseSolution();
                    return;
                case "options":
                    Options.Show(_package, items);
                    return;
                case "window":
                case "press":
                    ToolWindows(action, items);
                    return;
            }
            string path = FullPath(items[0]);
            HostProject project = _solution.Projects.FirstOrDefault(p => p.Items.Contains(path))
                ?? _solution.Projects.First(p => path.StartsWith(p.Dir + "/"));
            IVsQueryEditQuerySave2 queryEdit = Provider<IVsQueryEditQuerySave2>();
            string[] documents = { ToVs(path) };
            switch (action)
            {
                case "edit":
                    uint verdict, moreInfo;
                    queryEdit.QueryEditFiles(0, 1, documents, null, null, out verdict, out moreInfo);
                    bool editable = verdict == (uint)tagVSQueryEditResult.QER_EditOK;
                    Print("[editor] ", "edit " + items[0] + ": " + (editable ? "allowed" : "refused") + (moreInfo != 0 ? " (" + moreInfo + ")" : ""));
                    if (editable)
                        _pendingEdits[path] = (_pendingEdits.ContainsKey(path) ? _pendingEdits[path] : File.ReadAllText(path)) + "// edited\n";
                    break;
                case "save":
                    uint saveResult;
                    queryEdit.QuerySaveFile(documents[0], 0, null, out saveResult);
                    bool saved = saveResult == (uint)tagVSQuerySaveResult.QSR_SaveOK && _pendingEdits.ContainsKey(path);
                    if (saved)
                    {
                        try
                        {
                            File.WriteAllText(path, _pendingEdits[path]);
                            _pendingEdits.Remove(path);
                        }
                        catch (Exception e)
                        {
                            saved = false;
                            Print("[editor] ", e.Message);
                        }
                    }
                    Print("[editor] ", "save " + items[0] + ": " + (saved ? "saved" : "not saved") + " (" + (tagVSQuerySaveResult)saveResult + ")");
                    break;
                case "add":
                    if (!File.Exists(path))
                        File.WriteAllText(path, "// " + Path.GetFileName(path) + "\n");
                    project.SetItems(new[] { path }, new string[0]);
                    foreach (IVsTrackProjectDocumentsEvents2 sink in _documents.Sinks)
                        Call("OnAfterAddFilesEx", () => sink.OnAfterAddFilesEx(1, 1, new[] { project.As<IVsProject>() }, new[] { 0 }, documents, new[] { VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags }));
                    break;
                case "remove":
                    VSQUERYREMOVEFILERESULTS[] removeSummary = { VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK };
                    VSQUERYREMOVEFILERESULTS[] removeResults = { VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK };
                    foreach (IVsTrackProjectDocumentsEvents2 sink in _documents.Sinks)
                        Call("OnQueryRemoveFiles", () => sink.OnQueryRemoveFiles(project.As<IVsProject>(), 1, documents, new[] { VSQUERYREMOVEFILEFLAGS.VSQUERYREMOVEFILEFLAGS_NoFlags }, removeSummary, removeResults));
                    if (removeSummary[0] != VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK || removeResults[0] != VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK)
                    {
                        Print("[editor] ", "remove " + items[0] + ": refused");
                        break;
                    }
                    project.SetItems(new string[0], new[] { path });
                    foreach (IVsTrackProjectDocumentsEvents2 sink in _documents.Sinks)
                        Call("OnAfterRemoveFiles", () => sink.OnAfterRemoveFiles(1, 1, new[] { project.As<IVsProject>() }, new[] { 0 }, documents, new[] { VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags }));
                    Print("[editor] ", "removed " + items[0]);
                    break;
                case "rename":
                    string newPath = Path.Combine(Path.GetDirectoryName(path), items[1]);
                    string[] newDocuments = { ToVs(newPath) };
                    VSQUERYRENAMEFILERESULTS[] renameSummary = { VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK };
                    VSQUERYRENAMEFILERESULTS[] renameResults = { VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK };
                    foreach (IVsTrackProjectDocumentsEvents2 sink in _documents.Sinks)
                        Call("OnQueryRenameFiles", () => sink.OnQueryRenameFiles(project.As<IVsProject>(), 1, documents, newDocuments, new[] { VSQUERYRENAMEFILEFLAGS.VSQUERYRENAMEFILEFLAGS_NoFlags }, renameSummary, renameResults));
                    if (renameSummary[0] != VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK)
                    {
                        Print("[editor] ", "rename " + items[0] + ": refused");
                        break;
                    }
                    File.Move(path, newPath);
                    project.SetItems(new[] { newPath }, new[] { path });
                    foreach (IVsTrackProjectDocumentsEvents2 sink in _documents.Sinks)
                        Call("OnAfterRenameFiles", () => sink.OnAfterRenameFiles(1, 1, new[] { project.As<IVsProject>() }, new[] { 0 }, documents, newDocuments, new[] { VSRENAMEFILEFLAGS.VSRENAMEFILEFLAGS_NoFlags }));
                    Print("[editor] ", "renamed " + items[0] + " to " + items[1]);
                    break;
            }
        }

        /// <summary>
        /// "window" prints what the shown tool windows list; "press TEXT [ROW ...]" selects those
        /// rows (by name) in the shown tool windows and presses their button, menu item or right-click
        /// menu item TEXT.
        /// </summary>
        private static void ToolWindows(string action, List<string> items)
        {
            // The package fills its windows from a thread of its own.
            Settle(2000);
            foreach (Form form in HostWindowFrame.All.Where(f => f.Form != null && f.Form.Visible).Select(f => f.Form))
            {
                List<Control> controls = Dialogs.All(form).ToList();
                List<ListView> lists = controls.OfType<ListView>().Where(l => l.Visible).ToList();
                if (action == "window")
                {
                    Print("[window] ", form.Text + ":");
                    foreach (ListViewItem row in lists.SelectMany(l => l.Items.Cast<ListViewItem>()))
                        Print("[window]   ", Dialogs.Row(row));
                    continue;
                }
                foreach (ListViewItem row in lists.SelectMany(l => l.Items.Cast<ListViewItem>()))
                    row.Selected = items.Skip(1).Contains(row.Text.Trim().TrimStart('+', '-').Trim());
                TextBox comment = controls.OfType<TextBox>().FirstOrDefault(t => t.Name == "textBoxComments");
                if (comment != null && Dialogs.Comment != null)
                    comment.Text = Dialogs.Comment;
                // The buttons, then the right-click menu, which is opened first as a user does.
                ToolStripItem button = controls.OfType<ToolStrip>().SelectMany(t => Dialogs.Items(t.Items)).FirstOrDefault(i => i.Text == items[0]);
                Control owner = controls.FirstOrDefault(c => c.ContextMenuStrip != null && c.ContextMenuStrip.Items.Cast<ToolStripItem>().Any(i => i.Text == items[0]));
                if (button == null && owner != null)
                {
                    owner.ContextMenuStrip.Show(owner, System.Drawing.Point.Empty);
                    button = owner.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == items[0]);
                }
                if (button != null)
                {
                    Print("[window] ", (button.Enabled ? "pressed " : "not enabled: ") + items[0]);
                    button.PerformClick();
                }
            }
        }

        /// <summary>
        /// A Solution Explorer node: "solution", a project's name, or a file's path.
        /// </summary>
        private static VSITEMSELECTION Item(string name)
        {
            if (name == "solution" || name == Path.GetFileName(_solution.FilePath))
                return new VSITEMSELECTION { pHier = _solution.As<IVsHierarchy>(), itemid = HostSolution.ROOT };
            HostProject project = _solution.Projects.FirstOrDefault(p => p.Name == name);
            if (project != null)
                return new VSITEMSELECTION { pHier = project.As<IVsHierarchy>(), itemid = HostSolution.ROOT };
            string path = FullPath(name);
            project = _solution.Projects.First(p => p.ItemOf(path) != HostSolution.NIL);
            return new VSITEMSELECTION { pHier = project.As<IVsHierarchy>(), itemid = project.ItemOf(path) };
        }

        private static string FullPath(string item)
        {
            return Path.GetFullPath(Path.Combine(_solution.Dir, item.Replace('\\', '/')));
        }

        /// <summary>
        /// Lets the package's posted work (refreshes, window updates) run before the next step.
        /// </summary>
        private static void Settle(int milliseconds = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
                Pump();
        }

        private static void PrintGlyphs()
        {
            IVsSccManager2 manager = Provider<IVsSccManager2>();
            IVsSccManagerTooltip tooltips = Provider<IVsSccManagerTooltip>();
            List<Tuple<IVsHierarchy, uint, string>> nodes = new List<Tuple<IVsHierarchy, uint, string>>();
            nodes.Add(Tuple.Create(_solution.As<IVsHierarchy>(), HostSolution.ROOT, _solution.FilePath));
            foreach (HostProject project in _solution.Projects)
            {
                nodes.Add(Tuple.Create(project.As<IVsHierarchy>(), HostSolution.ROOT, project.FilePath));
                foreach (string item in project.Items)
                    nodes.Add(Tuple.Create(project.As<IVsHierarchy>(), project.ItemOf(item), item));
            }
            VsStateIcon[] glyphs = new VsStateIcon[nodes.Count];
            uint[] status = new uint[nodes.Count];
            manager.GetSccGlyph(nodes.Count, nodes.Select(n => ToVs(n.Item3)).ToArray(), glyphs, status);
            for (int i = 0; i < nodes.Count; i++)
            {
                string tip;
                tooltips.GetGlyphTipText(nodes[i].Item1, nodes[i].Item2, out tip);
                string glyph = glyphs[i] >= VsStateIcon.STATEICON_MAXINDEX ? "custom" + (glyphs[i] - VsStateIcon.STATEICON_MAXINDEX)
                    : glyphs[i].ToString().Replace("STATEICON_", "").ToLowerInvariant();
                Print("[glyph] ", Display(nodes[i].Item3) + ": " + glyph + (string.IsNullOrEmpty(tip) ? "" : " (" + tip + ")"));
            }
        }

        /// <summary>
        /// Lets the UI thread's messages and posted work run once.
        /// </summary>
        public static void Pump()
        {
            Application.DoEvents();
            Thread.Sleep(1);
        }

        public static void Print(string prefix, string text)
        {
            lock (_printLock)
            {
                foreach (string line in text.Replace("\r", "").TrimEnd('\n').Split('\n'))
                    Console.WriteLine(prefix + line);
            }
        }

        /// <summary>
        /// A path as Visual Studio gives it to the package: with backslashes.
        /// </summary>
        public static string ToVs(string path) { return path.Replace('/', '\\'); }

        public static string FromVs(string path) { return Path.GetFullPath(path.Replace('\\', '/')); }

        public static string Relative(string dir, string path)
        {
            return path.StartsWith(dir + "/") ? path.Substring(dir.Length + 1) : path;
        }

        /// <summary>
        /// A path as the user names it: from the solution's folder.
        /// </summary>
        public static string Display(string path)
        {
            return _solution.IsOpen ? Relative(_solution.Dir, path) : path;
        }
    }
}
