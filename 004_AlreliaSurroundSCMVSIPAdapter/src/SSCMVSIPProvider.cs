using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    // The registration attributes publish the provider service, the output and pending-changes
    // tool windows, the options page, menu resources and the solution-properties key. The key
    // string given to ProvideSSCMVSIPSolutionProps must stay equal to strSolutionPersistanceKey,
    // because ReadSolutionProps only handles properties stored under that exact key. The package
    // auto-loads, and the pending-changes window becomes visible, under the UI context whose GUID
    // is the package's own.
    [Microsoft.VisualStudio.Shell.ProvideService(typeof(SSCMVSIPProviderService), ServiceName = "Surround SCM Integration")]
    [Microsoft.VisualStudio.Shell.ProvideToolWindow(typeof(SSCMVSIPOutputToolWindow))]
    [Microsoft.VisualStudio.Shell.ProvideToolWindowVisibility(typeof(SSCMVSIPOutputToolWindow), "0e7f3902-aaef-4500-b20a-c922fe4e1e8e")]
    [System.Runtime.InteropServices.Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    [Microsoft.VisualStudio.Shell.ProvideLoadKey("Standard", // Minimum edition.
                            "2008", // Product version.
                            "Surround SCM", // Product name.
                            "Alrelia Software", // Company name.
                            113)] // Resource id of localized product name.
    [Microsoft.VisualStudio.Shell.ProvideMenuResourceAttribute(1000, 9)]
    [Microsoft.VisualStudio.Shell.ProvideToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), Style = VsDockStyle.MDI, Window = "34e76e81-ee4a-11d0-ae2e-00a0c90fffc3")]
    [Microsoft.VisualStudio.Shell.ProvideToolWindowVisibility(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), "965dac25-0ce4-471a-94e6-74a9859e7e64")]
    [ProvideSSCMVSIPToolsOptionsVisibility("Source Control", "Environment Settings", "965dac25-0ce4-471a-94e6-74a9859e7e64")]
    [Microsoft.VisualStudio.Shell.PackageRegistration(UseManagedResourcesOnly = true)]
    [Microsoft.VisualStudio.Shell.ProvideOptionPage(typeof(SSCMVSIPToolsOptions), "Source Control", "Environment Settings", 0, 0, false)]
    [ProvideSSCMVSIPProvider("Surround SCM Integration Provider", "ProviderTitle")]
    [ProvideSSCMVSIPSolutionProps("SurroundSCMIntegrationSolutionProperties")]
    [Microsoft.VisualStudio.Shell.InstalledProductRegistration(false, "#110", "#112", "2024.1.0.5", IconResourceID = 400)]
    [Microsoft.VisualStudio.Shell.ProvideAutoLoad("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public sealed class SSCMVSIPProvider : 
        Microsoft.VisualStudio.Shell.Package, 
        Microsoft.VisualStudio.Shell.Interop.IVsPersistSolutionProps,
        Microsoft.VisualStudio.Shell.Interop.IVsPersistSolutionOpts
    {
        #region Constants

        private const int bitmapResourceID = 300;

        // Exposed through ProviderName; the GUID between braces is the same one given to the
        // package in its Guid attribute, so the two must be changed together.
        private const string strProviderName = "Surround SCM Integration:{965dac25-0ce4-471a-94e6-74a9859e7e64}";

        // persistence keys and options

        private const string strSolutionPersistanceKey = "SurroundSCMIntegrationSolutionProperties";

        // Stream key passed to both SavePackageUserOpts and LoadPackageUserOpts; the shell hands
        // ReadUserOptions only the stream saved under this same key.
        private const string strSolutionUserOptionsKey = "SurroundSCMIntegration";

        // persistence slots

        public const string strSolutionControlledProperty = "SurroundSCMIntegrationSolutionIsControlled";

        // Holds the solution binding string; ReadSolutionProps reads it back only when the
        // controlled flag was written as the text True.
        private const string strSolutionBindingsProperty = "SurroundSCMIntegrationSolutionBindings";

        // Project entries are stored as this count followed by numbered slots: each slot name is
        // one of the prefixes below with a zero-based index appended, for example
        // SurroundSCMIntegrationProjectName0 and SurroundSCMIntegrationProjectPath0 for the first
        // controlled project.
        private const string strNumberOfProjects = "SurroundNumberOfProjects";

        private const string strProjectControlledProperty = "SurroundSCMIntegrationProjectIsControlled";

        // Prefix for the project display-name slot, filled from GetProjectName.
        private const string strProjectNameProperty = "SurroundSCMIntegrationProjectName";

        // Prefix for the slot that keeps the project file path relative to the solution;
        // ReadSolutionProps turns it back into a full path to find the project directory.
        private const string strProjectUniqueNameProperty = "SurroundSCMIntegrationProjectUniqueName";

        // Prefix for the slot that keeps the project binding string from the provider service; on
        // load it is passed as the repository path when project directories are created.
        private const string strProjectPathProperty = "SurroundSCMIntegrationProjectPath";

        // Count of excluded-file slots; written as text and parsed with int.Parse on load.
        private const string strNumberOfExcludedFiles = "SurroundNumberOfExcludedFiles";

        // Prefix for the numbered excluded-file slots, each holding a path relative to the
        // solution.
        private const string strSurroundExcludedFile = "SurroundExcludedFile";

        #endregion
        
        #region Member Variables
        
        // Created in Initialize only for interactive sessions; it stays null when the IDE is
        // started with a build, rebuild, clean or deploy switch, and the command and persistence
        // methods use it directly.
        private SSCMVSIPProviderService providerService;

        // Built in the constructor so OutputWindow has a value from the start; its pane is only
        // set up at the end of Initialize.
        private SSCMVSIPOutputToolWindow outputWindow;

        // Reported to the shell by QuerySaveSolutionProps and cleared after each
        // SaveSolutionProps; ReadSolutionProps sets it when the stored excluded-file entries
        // cannot be read, so the next save writes them.
        private bool solutionHasDirtyProps;

        // One-shot switch: when set, the next WriteSolutionProps writes nothing and turns it back
        // off.
        private bool _forceClearSolutionProps;

        // True only while ExecOpenFromSurround waits on the provider service; ReadSolutionProps
        // checks it to decide whether to create project directories and get the stored projects'
        // files.
        private bool _bOpeningProjectsFromSurround;

        // Created in Initialize with the menu command service; supplies the current Solution
        // Explorer selection to the command handlers and receives the shell's selection events.
        private SSCMVSIPSelectionManager _selectionManager;

        // Remembered visibility of the pending-changes window: loaded from the registry, set by
        // the menu handler, and refreshed from the frame's real visibility just before it is
        // saved.
        private bool showingPendingChangesWindow;

        // Project type GUID of solution folders; passed to the enumeration in
        // GetSolutionFoldersEnum and compared with a hierarchy's class id in
        // IsSolutionFolderProject.
        private Guid guidSolutionFolderProject = new Guid("{2150E333-8FDC-42a3-9474-1A3956D46DE8}");

        public Hashtable _contextMenuDefaults = new Hashtable();

        // Current-user registry key holding the ShowPendingChangesWindow value; both the load and
        // save methods create it on first access.
        private readonly string registryPath = "Software\\Microsoft\\VisualStudio\\8.0\\SourceControl\\SurroundOptions";

        // Activity Logging
        private IVsActivityLog _log;
        #endregion

        #region Overridden Implementation
        
        // Runs before the package is sited, so no services are queried here; only the output tool
        // window object is created.
        public SSCMVSIPProvider()
        {
            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));

            outputWindow = new SSCMVSIPOutputToolWindow(this);
        }

        // Same object as ProviderService; null until Initialize has created it.
        public SSCMVSIPProviderService Service
        {
            get
            {
                return providerService;
            }
        }

        // start methods to deal with threading issues
        public bool IsMainThread()
        {
            // The main thread is recognised by apartment state: a thread counts only if it is STA
            // and is not a thread-pool thread.
            bool bIsMainThread = ApartmentState.STA == System.Threading.Thread.CurrentThread.GetApartmentState();
            bool bIsThreadPoolThread = System.Threading.Thread.CurrentThread.IsThreadPoolThread;
            return (bIsMainThread && !bIsThreadPoolThread);
        }
        // end methods to deal with threading issues

        /// <summary>
        /// Finds the pending changes tool window, creating it if necessary.
        /// </summary>
        public ToolWindowPane FindPendingChangesToolWindow()
        {
            // Instance id 0 with create set to true asks the shell for the single pending-changes
            // window, creating it on the first call; every caller below treats a null pane or
            // frame as a failure.
            ToolWindowPane pendingChangesWindow = this.FindToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), 0, true);
            return pendingChangesWindow;
        }

        /// <summary>
        /// Hide the 'main' tool window.
        /// </summary>
        public void HidePendingChangesToolWindow()
        {
            // A pane or frame that cannot be obtained is reported as a COMException carrying the
            // localized could-not-create message rather than returned as null.
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();
            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame pendingChangesWindowFrame = (IVsWindowFrame)pendingChangesWindow.Frame;
            // ThrowOnFailure turns a failing HRESULT from Hide into an exception, so callers see
            // window errors as exceptions.
            ErrorHandler.ThrowOnFailure(pendingChangesWindowFrame.Hide());
        }

        /// <summary>
        /// Show the 'main' tool window.
        /// </summary>
        public void ShowPendingChangesToolWindow(bool noRefresh)
        {
            // Does nothing unless the window was recorded as showing, either by
            // LoadPendingChangesWindowSettings from the registry or by the menu handler; this lets
            // automatic calls restore the window without forcing it open.
            if (showingPendingChangesWindow == false)
            {
                return;
            }

            showingPendingChangesWindow = true;
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();
            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame pendingChangesWindowFrame = (IVsWindowFrame)pendingChangesWindow.Frame;

            // Initialize the window only if there are controllable projects loaded
            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
            // The grid control is wired up only once controllable projects are loaded; the
            // Initialized flag keeps Init and SetProvider from running a second time on this path.
            if (loadedProjects != null && loadedProjects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
                SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                    sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

                if (false == sscmToolWindowControl.Initialized)
                {
                    sscmToolWindowControl.Init(); // we need the events wired up for this

                    // tell the control what the provider is
                    sscmToolWindowControl.SetProvider(this);

                    sscmToolWindowControl.Initialized = true; // everything is a-ok now


                }
            }

            object oOldPos;
            // The frame mode tells docked windows apart from other modes; a null mode skips
            // showing entirely, but the refresh at the end still runs.
            pendingChangesWindowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, out oOldPos);

            if (oOldPos != null)
            {
                switch ((int)oOldPos)
                {
                    case (int)VSFRAMEMODE.VSFM_Dock:
                        // IsVisible returns S_OK (zero) for a visible frame and a positive code
                        // for a hidden one, so a hidden docked frame is shown without taking focus
                        // and a visible one is left alone.
                        if (pendingChangesWindowFrame.IsVisible() > 0)
                        {
                            ErrorHandler.ThrowOnFailure(pendingChangesWindowFrame.ShowNoActivate());
                        }
                        break;

                    // Every other frame mode is shown with Show, which also activates the window.
                    default:
                        ErrorHandler.ThrowOnFailure(pendingChangesWindowFrame.Show());
                        break;
                }
            }

            // noRefresh is passed on, so a caller can show the window and clear its grid without
            // starting a new status query.
            UpdatePendingChangesToolWindow(noRefresh);// be sure to do the refresh if we should have last time
        }

        /// <summary>
        /// Show the tool window.
        /// </summary>
        internal void ShowPendingChangesToolWindow(object sender, EventArgs e)
        {
            // Menu handler: it records the window as showing before anything else, so later
            // ShowPendingChangesToolWindow(bool) calls see it as wanted.
            showingPendingChangesWindow = true;
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();
            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame ToolWindowFrame = (IVsWindowFrame)pendingChangesWindow.Frame;

            // Initialize the window only if there are controllable projects loaded
            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
            // Same gate as the other show path: the control is wired only when at least one loaded
            // project implements IVsSccProject2.
            if (loadedProjects != null && loadedProjects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
                SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                    sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

                sscmToolWindowControl.Init(); // we need the events wired up for this
                // tell the control what the provider is
                sscmToolWindowControl.SetProvider(this);
                sscmToolWindowControl.Initialized = true; // everything is a-ok now
            }

            object pos;
            // Same frame-mode handling as ShowPendingChangesToolWindow(bool): a hidden docked
            // frame is shown without activation, other modes are shown and activated.
            ToolWindowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, out pos);

            if (pos != null)
            {
                switch ((int)pos)
                {
                    case (int)VSFRAMEMODE.VSFM_Dock:
                        if (ToolWindowFrame.IsVisible() > 0)
                        {
                            ErrorHandler.ThrowOnFailure(ToolWindowFrame.ShowNoActivate());
                        }
                        break;
                    default:
                        ErrorHandler.ThrowOnFailure(ToolWindowFrame.Show());
                        break;
                }
            }

            // A user-requested show always performs a full refresh.
            UpdatePendingChangesToolWindow(false);
        }
        
        /// <summary>
        /// Refreshes the contents of the pending changes tool window.
        /// </summary>
        public void UpdatePendingChangesToolWindow(bool noRefresh)
        {
            // Full refresh of the grid. Nothing happens when no loaded project implements
            // IVsSccProject2; otherwise the grid is cleared, and repopulated only when the cache
            // reports a valid connection and at least one controllable object.
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }
            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
            if (loadedProjects != null &&  loadedProjects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
                SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                    sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

                if (false == sscmToolWindowControl.Initialized)
                {
                    sscmToolWindowControl.Init(); // we need the events wired up for this
                  
                    // tell the control what the provider is
                    sscmToolWindowControl.SetProvider(this);

                    sscmToolWindowControl.Initialized = true; // everything is a-ok now
                }

                IVsSolution sol = GetSolution();

                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                    ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    sscmToolWindowControl.ResetControl();
                    // With noRefresh set the grid stays cleared after ResetControl, leaving
                    // repopulation to a later call.
                    if (!noRefresh)
                    {
                        sscmToolWindowControl.RefreshThread(sol, loadedProjects, providerService.SolutionCache);
                    }
                }
                else
                {
                    // Without a valid connection or any controllable object the grid is only
                    // cleared, so rows from an earlier connection do not remain.
                    sscmToolWindowControl.ResetControl();
                }

            }
        }
        
        // Partial refresh for a set of files. nodesToRefresh is passed by reference: a null list
        // is replaced with a new one and, when it starts empty, it is filled with the controlled
        // project nodes that contain each file, so the caller gets back the nodes that were used.
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
        {
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
            SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

            if (false == sscmToolWindowControl.Initialized)
            {
                sscmToolWindowControl.Init(); // we need the events wired up for this
                
                // tell the control what the provider is
                sscmToolWindowControl.SetProvider(this);

                sscmToolWindowControl.Initialized = true; // everything is a-ok now
            }

            IVsSolution sol = GetSolution();

            if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                    ProviderService.SolutionCache.DoesControllableObjectExist())
            {
                if (nodesToRefresh == null)
                {
                    nodesToRefresh = new List<VSITEMSELECTION>();
                }
                // Caller-supplied nodes take priority: files are mapped to project nodes only when
                // the list arrives empty.
                if (nodesToRefresh.Count < 1)
                {
                    foreach (string path in filesToRefresh)
                    {
                        // A path can belong to several controlled projects, so every matching node
                        // is added.
                        IList<VSITEMSELECTION> affectedNodes = providerService.GetControlledProjectsContainingFile(path);

                        foreach (VSITEMSELECTION node in affectedNodes)
                        {
                            nodesToRefresh.Add(node);
                        }
                    }
                }

                // loop through the affected nodes and screen out any of that match the same hierarchy

                Hashtable sortedNodes = new Hashtable(); // IVsHierarchy -> VSITEMSELECTION

                // Keeps the first node seen for each hierarchy. Nodes with a null hierarchy stand
                // for the solution and are keyed by the solution object with the string value
                // solution. For example, nodes (A, 5), (A, 9) and (null, root) give two entries: A
                // mapped to (A, 5) and the solution mapped to solution.
                foreach (VSITEMSELECTION vsItemSelection in nodesToRefresh)
                {
                    // add a reference to the solution listing to the project id and uivsHierarchy
                    if (null == vsItemSelection.pHier && !sortedNodes.ContainsKey(sol))
                    {
                        sortedNodes.Add(sol, "solution");
                    }
                    else if (null != vsItemSelection.pHier && !sortedNodes.ContainsKey(vsItemSelection.pHier))
                    {
                        sortedNodes.Add(vsItemSelection.pHier, vsItemSelection);
                    }
                }

                // The control receives one entry per hierarchy, however many files changed in it.
                sscmToolWindowControl.RefreshThreadPartial(sol, sortedNodes, providerService.SolutionCache);
            }
            else
            {
                sscmToolWindowControl.ResetControl();
            }
        }
        
        // Partial refresh for whole projects. Each entry is used as an IVsHierarchy here and,
        // through DetermineRelativeProjectRoot, as an IVsSccProject2.
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, IVsProject[] projects)
        {
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
            SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

            if (false == sscmToolWindowControl.Initialized)
            {
                sscmToolWindowControl.Init(); // we need the events wired up for this
                
                // tell the control what the provider is
                sscmToolWindowControl.SetProvider(this);

                sscmToolWindowControl.Initialized = true; // everything is a-ok now
            }

            IVsSolution sol = GetSolution();

            if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                    ProviderService.SolutionCache.DoesControllableObjectExist())
            {
                // loop through the affected nodes and screen out any of that match the same hierarchy

                Hashtable sortedNodes = new Hashtable(); // IVsProject -> VSITEMSELECTION

                // A null projects array is treated as empty, and the table is then handed on with
                // no entries.
                for (int i = 0; (projects != null) && (i < projects.Length); ++i)
                {
                    IVsHierarchy nextHier = projects[i] as IVsHierarchy; 
                    IList<uint> items = GetProjectItems(nextHier);
                    Object projNameObj = null;
                    // items[0] is the first node GetProjectItems lists, the project root when the
                    // root is a member item; projects whose name cannot be read are left out of
                    // the table.
                    if (VSConstants.S_OK == nextHier.GetProperty(items[0], (int)__VSHPROPID.VSHPROPID_Name, out projNameObj))
                    {
                        // The value for each project is a two-item list: its display name, then
                        // the directory its files share as computed by
                        // DetermineRelativeProjectRoot. These values differ from the
                        // VSITEMSELECTION values the other partial overload builds.
                        string sPath = DetermineRelativeProjectRoot(nextHier);
                        if (!sortedNodes.ContainsKey(nextHier))
                        {
                            List<string> objectData = new List<string>();
                            objectData.Add((string)projNameObj);
                            objectData.Add(sPath);
                            sortedNodes.Add(nextHier, objectData);
                        }
                    }
                }

                sscmToolWindowControl.RefreshThreadPartial(sol, sortedNodes, providerService.SolutionCache);
            }
            else
            {
                sscmToolWindowControl.ResetControl();
            }
        }
        
        /// <summary>
        /// Use this method to mark that we are updating the tool window
        /// </summary>
        public void MarkPendingChangesToolWindowAsUpdating()
        {
            // Switches the grid into its updating state. It is a no-op when no controllable
            // projects are loaded, the control was never initialized, or the cache lacks a valid
            // connection with a controllable object, so callers can pair it with
            // MarkPendingChangesToolWindowDoneUpdating without checking state first.
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }
            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
            if (loadedProjects != null && loadedProjects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
                SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                    sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

                //don't want this called until the tool window is initialized
                if (false == sscmToolWindowControl.Initialized)
                {
                   return;
                }

                IVsSolution sol = GetSolution();

                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                        ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    sscmToolWindowControl.DoMarkAsUpdating(true);
                }
            }
        }
        
        /// <summary>
        /// Use this method to mark that we are done updating the tool window
        /// </summary>
        public void MarkPendingChangesToolWindowDoneUpdating()
        {
            // Ends the updating state with DoMarkAsUpdating(false) under the same checks as
            // MarkPendingChangesToolWindowAsUpdating.
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }
            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
            if (loadedProjects != null && loadedProjects.Count > 0)
            {
                SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
                SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                    sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

                //don't want this called until the tool window is initialized
                if (false == sscmToolWindowControl.Initialized)
                {
                    return;
                }

                IVsSolution sol = GetSolution();

                if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection &&
                        ProviderService.SolutionCache.DoesControllableObjectExist())
                {
                    sscmToolWindowControl.DoMarkAsUpdating(false);
                }
            }
        }
        
        // clears all of the items from the grid
        public void ClearPendingChangesToolWindow()
        {
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();

            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            // Clears the grid without checking Initialized, loaded projects or the connection
            // state.
            SSCMVSIPPendingCheckinsAddsToolWindow sscmToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)pendingChangesWindow;
            SSCMVSIPPendingCheckinsAddsToolWindowControl sscmToolWindowControl =
                sscmToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;

            sscmToolWindowControl.ResetControl();            
        }

        private bool PendingChangesWindowIsVisible()
        {
            ToolWindowPane pendingChangesWindow = FindPendingChangesToolWindow();
            if ((null == pendingChangesWindow) || (null == pendingChangesWindow.Frame))
            {
                throw new COMException(VSPackage.CanNotCreateWindow);
            }

            IVsWindowFrame ToolWindowFrame = (IVsWindowFrame)pendingChangesWindow.Frame;

            // IsVisible returns S_OK, which is zero, for a visible frame, so this is true exactly
            // when the frame reports itself visible.
            return ToolWindowFrame.IsVisible() == 0;
        }

        /// <summary>
        /// Gets the hierarchy of the solution.
        /// </summary>
        public IVsHierarchy GetSolutionHierarchy()
        {
            // The solution service object is queried for IVsHierarchy; the as-cast in GetService
            // returns null if it does not implement that interface.
            return GetService<SVsSolution, IVsHierarchy>();
        }

        /// <summary>
        /// Gets the IVsSolution service.
        /// </summary>
        public IVsSolution GetSolution()
        {
            return GetService<SVsSolution, IVsSolution>();
        }

        /// <summary>
        /// Gets the output window service.
        /// </summary>
        public IVsOutputWindow GetOutputWindowInterface()
        {
            return GetService<SVsOutputWindow, IVsOutputWindow>();
        }

        /// <summary>
        /// Gets the open document service.
        /// </summary>
        public IVsUIShellOpenDocument GetUIShellOpenDocument()
        {
            // The interface type doubles as the service type for this lookup.
            return GetService<IVsUIShellOpenDocument, IVsUIShellOpenDocument>();
        }

        /// <summary>
        /// Gets the project documents tracking service.
        /// </summary>
        public IVsTrackProjectDocuments2 GetTrackProjectDocuments()
        {
            return GetService<SVsTrackProjectDocuments, IVsTrackProjectDocuments2>();
        }

        /// <summary>
        /// Service broker helper function.
        /// </summary>
        public I GetService<T, I>()
            where T : class
            where I : class
        {
            I iService = GetService(typeof(T)) as I;
            return iService;
        }

        // Runs once the package is sited. In an interactive session it creates and registers the
        // provider service, sets up commands and selection tracking, registers the package as a
        // source-control provider and prepares the output pane; with a build switch none of that
        // happens.
        protected override void Initialize()
        {
            try
            {
                Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
                // The base call must come first so the service provider is ready for the
                // GetService calls below.
                base.Initialize();

                IVsAppCommandLine appCommandLine = GetService<SVsAppCommandLine, IVsAppCommandLine>();
                // Starting at zero lets the first GetOption run; each later switch is checked only
                // if no earlier one was found, so pfPresent ends non-zero as soon as any of the
                // four switches is present.
                int pfPresent = 0;
                string option;

                if (0 == pfPresent)
                {
                    appCommandLine.GetOption("build", out pfPresent, out option);
                }
                if (0 == pfPresent)
                {
                    appCommandLine.GetOption("rebuild", out pfPresent, out option);
                }
                if (0 == pfPresent)
                {
                    appCommandLine.GetOption("clean", out pfPresent, out option);
                }
                if (0 == pfPresent)
                {
                    appCommandLine.GetOption("deploy", out pfPresent, out option);
                }

                // Only interactive sessions get the provider; with a build switch on the command
                // line, providerService and _selectionManager stay null and the output pane is not
                // prepared.
                if (0 == pfPresent)
                {
                    // create our provider service
                    providerService = new SSCMVSIPProviderService(this);
                    // Register our "scc" service
                    (this as IServiceContainer).AddService(typeof(SSCMVSIPProviderService), providerService, true);

                    // Enable/disable menu options
                    OleMenuCommandService mcs = GetService<IMenuCommandService, OleMenuCommandService>();
                    // The selection manager needs the menu command service to add the package's
                    // commands, so InitializeCommands runs right after it is built.
                    _selectionManager = new SSCMVSIPSelectionManager(this, mcs);
                    _selectionManager.InitializeCommands();

                    uint cookie;
                    IVsMonitorSelection monitorSelection = GetService<SVsShellMonitorSelection, IVsMonitorSelection>();
                    // From here on the selection manager receives the shell's selection-change
                    // events.
                    monitorSelection.AdviseSelectionEvents(_selectionManager, out cookie);

                    IVsRegisterScciProvider sccProviderService = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
                    // Registers the package GUID as a source-control provider; ReadSolutionProps
                    // repeats this when a solution carrying this package's properties is opened.
                    sccProviderService.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);

                    // The output pane is prepared last, after the provider and commands exist.
                    outputWindow.InitializePane();
                }
            }
            catch (Exception e)
            {
                // Failures are written to the activity log before being passed back to the shell.
                LogException(e);

                throw e;
            }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// This methods returns a string with the name of the provider
        /// </summary>
        public string ProviderName { get { return strProviderName; } }
                
        #endregion

        #region Internal Interface

        #region File commands
        // Adds the selected projects to source control. Selecting the solution widens the choice
        // to every loaded project that implements IVsSccProject2; projects that are already
        // controlled are dropped before the service is called.
        internal void ExecAdd(Object sender, EventArgs e)
        {
            // Command handlers start with this check and return silently when no solution file
            // name is available.
            if (!IsThereASolution())
                return;

            bool bSolution;
            IList<VSITEMSELECTION> selectedNodes = _selectionManager.GetSelectedNodes();
            // The table holds only hierarchies that implement IVsSccProject2; bSolution becomes
            // true when the solution itself, or a node without a hierarchy, is in the selection.
            Hashtable selectedHierarchyList = GetSelectedHierarchies(ref selectedNodes, out bSolution);

            Hashtable listToAdd = new Hashtable();

            if (bSolution)
            {
                selectedHierarchyList = GetLoadedControllableProjectsEnum();
            }
            foreach (IVsHierarchy hier in selectedHierarchyList.Keys)
            {
                // Only uncontrolled projects are queued; the value true just marks membership.
                if (!providerService.IsProjectControlled(hier))
                {
                    listToAdd[hier] = true;
                }
            }
            try
            {
                // The table goes by reference, so the service may change it; exceptions are shown
                // to the user in a message box.
                providerService.AddProjectsToSourceControl(ref listToAdd, bSolution);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }           
        }

        // Gets files chosen in a dialog. The selection is expanded into per-hierarchy node lists
        // for the dialog, and after OK the files the dialog returns are fetched and web project
        // folders refreshed.
        internal void ExecGet(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;

            // The wait cursor covers the selection walk and dialog setup and is reset just before
            // the dialog opens.
            Cursor.Current = Cursors.WaitCursor;

            bool bIsSolution;
            IList<VSITEMSELECTION> selectedNodes = null;
            Hashtable files = null;
            GetSelectedFilesInControlledProjects(out selectedNodes, out files, out bIsSolution);
            if (bIsSolution)
            {                
                // Bug #6173-If the solution is selected, we want to pass all of the VSITEMSELECTION objects that represent the controlled projects
                //  The file strings in the filenames hashtable are important to determine what the project name in which to store the selected files should be
                selectedNodes.Clear();
                Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
                foreach (IVsHierarchy hier in loadedProjects.Keys)
                {
                    VSITEMSELECTION vsItemSelection;
                    // 0xfffffffe is the root item id, so each added entry stands for a whole
                    // project.
                    vsItemSelection.itemid = 0xfffffffe;
                    vsItemSelection.pHier = hier;
                    selectedNodes.Add(vsItemSelection);
                }
            }
            // GetTableOfNodesFromNodes walks each node's subtree and groups the nodes that have
            // files under their hierarchy; this table is what the dialog is initialized with.
            Hashtable sortedNodes = GetTableOfNodesFromNodes(selectedNodes);

            try
            {
                IVsSolution sol = GetSolution();

                //BUG#10502-Use new selection mechanism and refresh decorations
                SSCMVSIPGetDialog dlgGet = new SSCMVSIPGetDialog();
                dlgGet.SetProvider(this);

                dlgGet.Initialize(providerService.SolutionCache, sol, sortedNodes, bIsSolution, false);

                Cursor.Current = Cursors.Default;
                dlgGet.ShowDialog();

                // On OK the selection is read again from the selection manager rather than reusing
                // the expanded list, and only the files in the dialog's FilesToGet are fetched.
                if (dlgGet.DialogResult.Equals(DialogResult.OK))
                {
                    //BUG#10502-Use new selection mechanism and refresh decorations
                    selectedNodes = _selectionManager.GetSelectedNodes();
                    List<string> filesToProcess = dlgGet.FilesToGet;
                    providerService.ExecGet(GetMainWindowPtr(), filesToProcess, true, ref selectedNodes);
                    // After the get, RefreshFolders sends a refresh-folder command to qualifying
                    // web projects.
                    RefreshFolders();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
      
        // Gets the latest version of everything under the selection without a dialog. Files are
        // gathered in up to three passes: all files of every controlled loaded project when the
        // solution is selected, all files of selected controlled project roots otherwise, and
        // finally the files of the current selection; uncontrolled and excluded files are skipped
        // in each pass.
        internal void ExecGetLatestRecursive(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;

            List<string> filesToProcess = new List<string>();

            bool bIsSolution;
            IList<VSITEMSELECTION> selectedNodes = _selectionManager.GetSelectedNodes();
            // Only the count and the solution flag of this table matter below; both branches
            // replace it with all loaded controllable projects.
            Hashtable files = GetSelectedHierarchies(ref selectedNodes, out bIsSolution);

            SSCMVSIPControlStatus fileStatus = SSCMVSIPControlStatus.scsUncontrolled;

            if (bIsSolution)
            {
                files = GetLoadedControllableProjectsEnum();
                foreach (IVsHierarchy hier in files.Keys)
                {
                    if (providerService.IsProjectControlled(hier))
                    {
                        IVsSccProject2 project = hier as IVsSccProject2;
                        if (project != null)
                        {
                            IList<string> projectFiles = GetProjectFiles(project);

                            foreach (string nextFile in projectFiles)
                            {
                                // Status comes from the provider service; every status other than
                                // uncontrolled or excluded, such as controlled or checked out,
                                // leads to a get.
                                fileStatus = providerService.GetFileStatus(nextFile);
                                switch (fileStatus)
                                {
                                    //skip files that are not under source control
                                    case SSCMVSIPControlStatus.scsUncontrolled:
                                    case SSCMVSIPControlStatus.scsExcluded:
                                        break;
                                    default:
                                        filesToProcess.Add(nextFile);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            else if (files.Count > 0)
            {
                // Used as a membership test: a selected node counts only if its hierarchy is a
                // loaded controllable project.
                files = GetLoadedControllableProjectsEnum();
                foreach (VSITEMSELECTION selectedNode in selectedNodes)
                {
                    // Only project root nodes are expanded here; a selected file or folder inside
                    // a project is covered by the selection-based pass that follows.
                    if (selectedNode.itemid == 0xfffffffe &&
                        files.ContainsKey(selectedNode.pHier) &&
                        providerService.IsProjectControlled(selectedNode.pHier))
                    {
                        IVsSccProject2 project = selectedNode.pHier as IVsSccProject2;
                        if (project != null)
                        {
                            IList<string> projectFiles = GetProjectFiles(project);

                            foreach (string nextFile in projectFiles)
                            {
                                fileStatus = providerService.GetFileStatus(nextFile);
                                switch (fileStatus)
                                {
                                    //skip files that are not under source control
                                    case SSCMVSIPControlStatus.scsUncontrolled:
                                    case SSCMVSIPControlStatus.scsExcluded:
                                        break;
                                    default:
                                        filesToProcess.Add(nextFile);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            IList<VSITEMSELECTION> selectedNodesForSpecials = null;
            // These nodes, taken from the current selection, are what the service receives; the
            // file list comes from all the passes together.
            IList<string> projectFilesFromSelected = GetSelectedFilesInControlledProjects(out selectedNodesForSpecials);
            foreach (string nextFile in projectFilesFromSelected)
            {
                fileStatus = providerService.GetFileStatus(nextFile);
                switch (fileStatus)
                {
                    //skip files that are not under source control
                    case SSCMVSIPControlStatus.scsUncontrolled:
                    case SSCMVSIPControlStatus.scsExcluded:
                        break;
                    default:
                        // The Contains check keeps files gathered by an earlier pass from being
                        // queued twice. For example, with the solution and file a.cs of controlled
                        // project A both selected, a.cs is queued by the solution pass and skipped
                        // here.
                        if (!filesToProcess.Contains(nextFile))
                        {
                            filesToProcess.Add(nextFile);
                        }
                        break;
                }
            }

            // An empty list ends the command with no message and no service call.
            if (filesToProcess.Count > 0)
            {
                try
                {
                    // The false flag differs from the dialog-driven get, which passes true.
                    providerService.ExecGet(GetMainWindowPtr(), filesToProcess, false, ref selectedNodesForSpecials);
                    RefreshFolders();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }   
            }
        }

        // Sends a refresh-folder command to the root of every web project that is either local or
        // under source control, so those projects run their own folder refresh after file
        // operations.
        internal void RefreshFolders()
        {
            // The first major node is the solution entry with a null hierarchy; the null check
            // below skips it.
            IList<VSITEMSELECTION> selectedNodes2 = GetAllMajorNodes();

            foreach (VSITEMSELECTION selectedNode2 in selectedNodes2)
            {
                IVsHierarchy hierarchy = selectedNode2.pHier;

                if (hierarchy != null)
                {
                    // handle the refresh of the folder
                    SSCMVSIPCachedProjectObject cachedobject = providerService.SolutionCache.ProjectObjects[selectedNode2.pHier] as SSCMVSIPCachedProjectObject;
                    if (cachedobject.IsLocalWebProject || (cachedobject.IsWebProject && ProviderService.IsProjectControlled(selectedNode2.pHier)))
                    {
                        IVsUIHierarchy uivsHierarchy = hierarchy as IVsUIHierarchy;

                        uint itemId = selectedNode2.itemid;
                        Guid pguidCmdGroup = typeof(VSConstants.VSStd2KCmdID).GUID;
                        const int RefreshFolder = 447;
                        // 447 is the RefreshFolder command id in the VSStd2K group; it goes to the
                        // root item id the major node carries.
                        uivsHierarchy.ExecCommand(itemId, ref pguidCmdGroup, RefreshFolder, (uint)0, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
        }

        // Checks out the selected files. Only files whose status is exactly controlled are
        // candidates; when no workspace is specified the files are only made writable locally,
        // otherwise an optional dialog confirms the list and comments before the service checks
        // them out.
        internal void ExecCheckOut(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;

            // Timestamps written to the trace listeners bracket setup and dialog initialization.
            System.Diagnostics.Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut start setup: " + DateTime.Now.ToLongTimeString());

            // do the Cursor.Current deal to indicate progress
            Cursor.Current = Cursors.WaitCursor;

            IList<VSITEMSELECTION> selectedNodes;
            List<string> filesToProcess = new List<string>();

            IList<string> projectFilesFromSelected = GetSelectedFilesInControlledProjects(out selectedNodes);
            foreach (string nextFile in projectFilesFromSelected)
            {
                SSCMVSIPControlStatus fileStatus = providerService.GetFileStatus(nextFile);
                // Files with any other status, including checked out, uncontrolled and excluded,
                // are left out of the candidate list.
                switch (fileStatus)
                {
                    //get only those files that are controlled and not checked out
                    case SSCMVSIPControlStatus.scsControlled:
                        filesToProcess.Add(nextFile);
                        break;
                    default:
                        // anything else should be safe to ignore
                        break;
                }
            }

            try
            {
                // Without a workspace there is nothing to check out, so the command falls back to
                // clearing file attributes and refreshing the files' status.
                if (SSCMVSIPConnectionStatus.wkspNotSpecified == providerService.SolutionCache.ConnectionStatus)
                {
                    // NOTE: what we are going to do in this case is remove the readonly bit from the file, refresh
                    // its attributes inside Visual Studio, and then mark it as still being controlled and not checked out.
                    foreach (string fileName in filesToProcess)
                    {
                        // FileAttributes.Normal clears every attribute, including read-only, which
                        // makes the file editable locally.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                    providerService.ExecRefresh(filesToProcess, ref selectedNodes);
                }
                else
                {
                    string comments = "";
                    bool bOkayToGo = true;
                    // When the dialog is suppressed, the filtered candidate list is used as it is,
                    // with empty comments.
                    if (userOptions.NoShowCheckOut == false)
                    {
                        bool bSolutionSelected;
                        Hashtable selectedHierarchies = null;
                        // The selection is re-read in per-hierarchy form; with the solution
                        // selected it is replaced with one root node per loaded controllable
                        // project, as in ExecGet.
                        GetSelectedFilesInControlledProjects(out selectedNodes, out selectedHierarchies, out bSolutionSelected);
                        if (bSolutionSelected)
                        {
                            selectedNodes.Clear();
                            Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
                            foreach (IVsHierarchy hier in loadedProjects.Keys)
                            {
                                VSITEMSELECTION vsItemSelection;
                                vsItemSelection.itemid = 0xfffffffe;
                                vsItemSelection.pHier = hier;
                                selectedNodes.Add(vsItemSelection);
                            }
                        }
                        Hashtable nodesToDisplay = GetTableOfNodesFromNodes(selectedNodes);

                        IVsSolution sol = GetSolution();
                        SSCMVSIPCheckOutDialog dlgCheckOut = new SSCMVSIPCheckOutDialog();
                        dlgCheckOut.SetProvider(this); 

                        Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut stop setup: " + DateTime.Now.ToLongTimeString());

                        Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut start init: " + DateTime.Now.ToLongTimeString());
                        dlgCheckOut.Initialize(providerService.SolutionCache, sol, nodesToDisplay, bSolutionSelected, false);
                        Trace.WriteLine("SSCMVSIPProvider::ExecCheckOut stop init: " + DateTime.Now.ToLongTimeString());

                        Cursor.Current = Cursors.Default;
                        dlgCheckOut.ShowDialog();

                        if (dlgCheckOut.DialogResult.Equals(DialogResult.OK))
                        {
                            comments = dlgCheckOut.Comments;
                            // Ticking the dialog's silent option stores it in the shared user
                            // options and writes them to the registry, so later check-outs skip
                            // the dialog.
                            if (dlgCheckOut.SilentOption)
                            {
                                userOptions.NoShowCheckOut = dlgCheckOut.SilentOption;
                                userOptions.WriteSettingsToRegistry();
                            }
                            // The dialog's own list replaces the status-filtered candidates.
                            filesToProcess = dlgCheckOut.FilesToCheckOut;
                        }
                        else
                        {
                            bOkayToGo = false;
                        }
                    }

                    // The service receives a fresh copy of the selection, not the expanded node
                    // table shown in the dialog.
                    if (bOkayToGo && filesToProcess.Count > 0)
                    {
                        selectedNodes = _selectionManager.GetSelectedNodes();
                        providerService.ExecCheckOut(GetMainWindowPtr(), filesToProcess, comments, ref selectedNodes);
                    }
                    else if (bOkayToGo)
                    {
                        // Reached only when the user confirmed, or no dialog was shown, and the
                        // resulting list is empty; a cancelled dialog ends quietly.
                        System.Windows.Forms.MessageBox.Show("No files selected for Check Out", "Check Out");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Public entry for committing prepared tables of checked-out and added files, keyed by
        // hierarchy. When bCallerToolWindow is true, strComments is used directly and no dialog is
        // shown; otherwise the check-in dialog, unless silenced, opens with strComments pre-filled
        // and its comments are the ones committed.
        public void ExecCommitChanges(IntPtr winPtr, 
            Hashtable filesCheckedOut, 
            Hashtable filesAdded, 
            bool bKeepAllCheckedOut, 
            string strComments, 
            bool bCallerToolWindow)
        {
            if (!IsThereASolution())
                return;

            try
            {
                string sCheckInComments = "";
                bool bOkayToGo = true;
                if (userOptions.NoShowCheckIn == false && !bCallerToolWindow)
                {
                    SSCMVSIPCheckInDialog dlgCheckIn = new SSCMVSIPCheckInDialog();
                    dlgCheckIn.SetProvider(this);
                    dlgCheckIn.Comments = strComments;
                    dlgCheckIn.ShowDialog(); 

                    if (dlgCheckIn.DialogResult.Equals(DialogResult.OK))
                    {
                        sCheckInComments = dlgCheckIn.Comments;
                    }
                    else
                    {
                        bOkayToGo = false;
                    }
                }

                if (bOkayToGo)
                {
                    if (bCallerToolWindow)
                    {
                        sCheckInComments = strComments;
                    }

                    // An empty node list is passed, since the caller supplies files rather than
                    // Solution Explorer nodes.
                    IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();

                    providerService.ExecCommitChanges(winPtr,filesCheckedOut,filesAdded,bKeepAllCheckedOut,sCheckInComments, ref selectedNodes);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        // Checks in the selected files. Each selected hierarchy's files are split by status into
        // checked-out files and uncontrolled files to add; the dialog, unless silenced, may
        // replace both tables and supplies the comments and the keep-checked-out choice.
        internal void ExecCheckIn(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;

            // do the Cursor.Current deal to indicate progress
            Cursor.Current = Cursors.WaitCursor;

            bool bSolutionSelected;
            IList<VSITEMSELECTION> selectedNodes;
            Hashtable selectedProjectFiles = null;
            GetSelectedFilesInControlledProjects(out selectedNodes, out selectedProjectFiles, out bSolutionSelected);
            Hashtable filesCheckedOut = new Hashtable();
            Hashtable filesAdded = new Hashtable();

            // Files that are controlled but not checked out, or excluded, go into neither list.
            // For example, x.cs checked out, y.cs uncontrolled and z.cs controlled give
            // filesCheckedOut[hier] = [x.cs] and filesAdded[hier] = [y.cs].
            foreach (IVsHierarchy hier in selectedProjectFiles.Keys)
            {
                List<string> filenames = selectedProjectFiles[hier] as List<string>;
                List<string> checkedOutFiles = new List<string>();
                List<string> addedFiles = new List<string>();

                foreach (string filename in filenames)
                {
                    SSCMVSIPControlStatus fileStatus = providerService.GetFileStatus(filename);
                    if (SSCMVSIPControlStatus.scsCheckedOut == fileStatus)
                    {
                        checkedOutFiles.Add(filename);
                    }
                    else if (SSCMVSIPControlStatus.scsUncontrolled == fileStatus)
                    {
                        addedFiles.Add(filename);
                    }
                }

                // Both tables get an entry for every hierarchy, even when its lists are empty.
                filesCheckedOut.Add(hier, checkedOutFiles);
                filesAdded.Add(hier, addedFiles);
            }

            //BUG#10502-Use new selection mechanism and refresh decorations
            if (bSolutionSelected)
            {
                // With the solution selected the dialog receives every loaded controllable
                // project, not only the controlled ones collected above.
                selectedNodes.Clear();
                Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
                foreach(IVsHierarchy hier in loadedProjects.Keys)
                {
                    VSITEMSELECTION vsItemSelection;
                    vsItemSelection.itemid = 0xfffffffe;
                    vsItemSelection.pHier = hier;
                    selectedNodes.Add(vsItemSelection);
                }
            }
            Hashtable sortedNodes = GetTableOfNodesFromNodes(selectedNodes);

            try
            {
                IVsSolution sol = null;
                string errorMessage = "";
                bool keepCheckedOut = false;
                bool proceed = true;

                // When the dialog is suppressed, the status-split tables are committed with empty
                // comments and keepCheckedOut false.
                if (userOptions.NoShowCheckIn == false)
                {
                    sol = GetSolution();
                    SSCMVSIPCheckInDialog dlgCheckIn = new SSCMVSIPCheckInDialog();
                    dlgCheckIn.SetProvider(this); 
                    dlgCheckIn.Initialize(providerService.SolutionCache, sol, sortedNodes, bSolutionSelected, false);
                    // Always false here, because this branch runs only when NoShowCheckIn is
                    // false.
                    dlgCheckIn.SilentOption = userOptions.NoShowCheckIn;
                    Cursor.Current = Cursors.Default;
                    dlgCheckIn.ShowDialog();
                    if (dlgCheckIn.DialogResult.Equals(DialogResult.OK))
                    {
                        keepCheckedOut = dlgCheckIn.KeepCheckedOut;
                        errorMessage = dlgCheckIn.Comments;
                        if (dlgCheckIn.SilentOption)
                        {
                            userOptions.NoShowCheckIn = dlgCheckIn.SilentOption;
                            userOptions.WriteSettingsToRegistry();
                        }

                        // The dialog's tables replace the ones built from file status.
                        filesCheckedOut = dlgCheckIn.FilesCheckedOut;
                        filesAdded = dlgCheckIn.FilesAdded;

                        //Get the filenames for user messages.
                        if (dlgCheckIn.MissingLocalFiles == true)
                        {
                            // When the dialog reports missing local files the message is always
                            // shown, but the commit is dropped only if both tables returned by the
                            // dialog have no entries.
                            if ((filesCheckedOut.Count == 0) && (filesAdded.Count == 0))
                                proceed = false;

                            MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.", "Surround SCM", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        proceed = false;
                    }
                }

                if (proceed == true)
                {
                    selectedNodes = _selectionManager.GetSelectedNodes();
                    providerService.ExecCommitChanges(GetMainWindowPtr(), filesCheckedOut, filesAdded, keepCheckedOut, errorMessage, ref selectedNodes);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Undoes check-outs of files chosen in a dialog, built from the same expanded selection as
        // ExecGet; after OK the dialog's FilesToUndoCheckOut list and a fresh selection go to the
        // service.
        internal void ExecUndoCheckOut(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;

            // do the Cursor.Current deal to indicate progress
            Cursor.Current = Cursors.WaitCursor;

            Hashtable files = null; 
            bool bSolutionSelected;
            IList<VSITEMSELECTION> selectedNodes = null;
            GetSelectedFilesInControlledProjects(out selectedNodes, out files, out bSolutionSelected);
            if (bSolutionSelected)
            {
                // BUG #6174 - If the solution is selected, we want to pass all of the VSITEMSELECTION objects that represent the controlled projects
                //  The file strings in the filenames hashtable are important to determine what the project name in which to store the selected files should be
                selectedNodes.Clear();
                Hashtable loadedProjects = GetLoadedControllableProjectsEnum();
                foreach (IVsHierarchy hier in loadedProjects.Keys)
                {
                    VSITEMSELECTION vsItemSelection;
                    vsItemSelection.itemid = 0xfffffffe;
                    vsItemSelection.pHier = hier;
                    selectedNodes.Add(vsItemSelection);
                }
            }
            Hashtable nodes = GetTableOfNodesFromNodes(selectedNodes);

            IVsSolution sol = GetSolution();

            try
            {
                SSCMVSIPUndoCheckOutDialog dlgUndoCheckOut = new SSCMVSIPUndoCheckOutDialog();
                dlgUndoCheckOut.SetProvider(this); 

                dlgUndoCheckOut.Initialize(providerService.SolutionCache, sol, nodes, bSolutionSelected, false);

                Cursor.Current = Cursors.Default;
                dlgUndoCheckOut.ShowDialog();

                if (dlgUndoCheckOut.DialogResult.Equals(DialogResult.OK))
                {
                    //BUG#10502-Use new selection mechanism and refresh decorations
                    selectedNodes = _selectionManager.GetSelectedNodes();
                    List<string> filesToProcess = dlgUndoCheckOut.FilesToUndoCheckOut;
                    providerService.ExecUndoCheckOut(GetMainWindowPtr(), filesToProcess, ref selectedNodes);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        // Dialog-free undo check-out for a given file list, with the caller's window as owner and
        // an empty node list.
        public void ExecUndoCheckOut(IntPtr winPtr, List<string> files)
        {
            if (!IsThereASolution())
                return;

            try
            {
                IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                providerService.ExecUndoCheckOut(winPtr, files, ref selectedNodes);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Labels the files of the selected controlled nodes; the service receives the main window
        // handle for any UI it shows.
        internal void ExecLabel(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);
            List<string> filesToLabel = new List<string>(files);

            // The command runs whenever anything is selected, even if no files were found for it.
            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecLabel(GetMainWindowPtr(),filesToLabel, ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Same flow as ExecLabel, but the selected files go to the service's ExecAttachToTTPro
        // operation.
        internal void ExecAttachToTTPro(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);
            List<string> filesToLabel = new List<string>(files);

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecAttachToTTPro(GetMainWindowPtr(),filesToLabel, ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }   
        // Passes the selected files to ExecChangeState with an empty state name; ExecChangeStateTo
        // is the variant that supplies a name.
        internal void ExecChangeState(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);
            List<string> filesToChange = new List<string>(files);

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    string stateName = "";
                    providerService.ExecChangeState(GetMainWindowPtr(), filesToChange, ref selectedNodes, stateName);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Takes a state name from the caller; otherwise the same as ExecChangeState.
        internal void ExecChangeStateTo(System.Object sender, System.EventArgs e, string stateName)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);
            List<string> filesToChange = new List<string>(files);

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExecChangeState(GetMainWindowPtr(), filesToChange, ref selectedNodes, stateName);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Merges a single file. The file lookup here also falls back to special files, so a
        // selected special-file node yields a file too.
        internal void ExecMerge(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            // Requires exactly one selected item and a first file that is not uncontrolled; only
            // files[0] is used, even when the node yields several files, such as a project root
            // listing all of its files.
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecMerge(GetMainWindowPtr(), files[0], ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Single-file annotate, gated like ExecMerge; the service call takes no node list.
        internal void ExecAnnotate(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecAnnotate(GetMainWindowPtr(), files[0]);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Single-file command gated like ExecMerge; the service call takes no window handle.
        internal void ExecShowInSurround(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecShowInSurround(files[0], ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Single-file history view, gated like ExecMerge.
        internal void ExecViewHistory(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecViewHistory(GetMainWindowPtr(), files[0],ref  selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Full refresh through the service; unlike the file commands it needs no selection.
        internal void ExecRefresh(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;
            try
            {
                providerService.ExecRefresh();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Single-file differences for the selection, gated like ExecMerge.
        internal void ExecDifferences(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes = null;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecDiff(GetMainWindowPtr(), files[0], ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Public variant that diffs a given path, with an empty node list, for callers working
        // outside the Solution Explorer selection.
        public void ExecDifferences(string file)
        {
            if (!IsThereASolution())
                return;

            try
            {
                IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                providerService.ExecDiff(GetMainWindowPtr(), file, ref selectedNodes);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Single-file properties, gated like ExecMerge.
        internal void ExecProperties(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            IList<VSITEMSELECTION> selectedNodes;
            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes, true);
            if (_selectionManager.SelectionCount == 1 && providerService.GetFileStatus(files[0]) != SSCMVSIPControlStatus.scsUncontrolled)
            {
                try
                {
                    providerService.ExecProperties(GetMainWindowPtr(), files[0], ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Shows changelists through the service; no selection is needed.
        internal void ExecViewChangelists(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            try
            {
                providerService.ExecViewChangelists(GetMainWindowPtr());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion

        #region Project commands
        // Opens a solution through the provider service. If ReadSolutionProps runs while that call
        // is in progress, the flag makes it create the stored projects' directories and get their
        // files; afterwards all glyphs are recomputed and a full refresh runs.
        internal void ExecOpenFromSurround(System.Object sender, System.EventArgs e)
        {
            // Starts as OK, so the glyph and status refresh below also runs when the service call
            // threw and the exception was reported.
            SSCMVSIPErrorCode rslt = SSCMVSIPErrorCode.cmdStat_OK;
            _bOpeningProjectsFromSurround = true;
            try
            {
                rslt = providerService.ExecOpenSolutionFromSurround(GetMainWindowPtr());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // The flag is cleared on both paths because the catch above does not rethrow.
            _bOpeningProjectsFromSurround = false;

            if (rslt.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                // Recomputes glyphs for the solution entry and every loaded controllable project
                // root.
                IList<VSITEMSELECTION> selectedNodes2 = GetAllMajorNodes();

                ForceRefreshNodesGlyphs(selectedNodes2);
                // OK so it is not normal to do this refresh here, but if you don't do it you get a situation where 
                // the solution is marked as controlled, but the projects are not controlled, and until you check out a file
                // nothing changes in the plug-in.

                providerService.ExecRefresh();
            }
        }

        // Adds a project through the provider service and then refreshes status; as in
        // ExecOpenFromSurround, rslt starts as OK.
        internal void ExecAddProjectFromSurround(System.Object sender, System.EventArgs e)
        {
            SSCMVSIPErrorCode rslt = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                rslt = providerService.ExecAddProjectFromSurround(GetMainWindowPtr());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            if (rslt.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                providerService.ExecRefresh();
            }
        }

        // Shows the bind/unbind dialog on binding information from the solution cache, refreshed
        // first when connected; confirmed choices are written back to the cache and followed by a
        // full refresh.
        internal void ExecBindUnbind(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;

            try
            {
                // be sure to refresh the binding information before you display the dialog
                if (providerService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
                {
                    // A failed refresh is reported, but the dialog still opens with the cached
                    // information.
                    providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // The binding info is filled from the cache by reference before the dialog gets it.
            SSCMVSIPBindingInfo bindingInfo = new SSCMVSIPBindingInfo();
            providerService.SolutionCache.PopulateBindingInfo(ref bindingInfo);
            SSCMVSIPBindUnbindDialog dlgBindUnbind = new SSCMVSIPBindUnbindDialog();
            dlgBindUnbind.BindingInfo = bindingInfo;
            dlgBindUnbind.Cache = providerService.SolutionCache;
            dlgBindUnbind.RefreshView();
            dlgBindUnbind.ShowDialog();

            if (dlgBindUnbind.DialogResult == DialogResult.OK)
            {
                // set the user's choices in the cache
                bindingInfo = dlgBindUnbind.BindingInfo;
                // SetBindingInfo receives the main window handle along with the user's choices.
                providerService.SolutionCache.SetBindingInfo(GetMainWindowPtr(), bindingInfo);

                providerService.ExecRefresh();
            }
        }

        // Binds one hierarchy through the service, with exceptions shown in a message box.
        public void ExecBind(IVsHierarchy pHier, IntPtr pWindow, string strStatus, string strBranch, string strRepository)
        {
            try
            {
                providerService.ExecBind(pHier, pWindow, out strStatus, out strBranch, out strRepository);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Unbinds one hierarchy; the main window handle is passed to the service.
        public void ExecUnbind(IVsHierarchy pHier)
        {
            try
            {
                providerService.ExecUnbind(pHier, GetMainWindowPtr());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Launches the client application through the service; no open solution is needed.
        internal void ExecLaunchSurround(System.Object sender, System.EventArgs e)
        {
            try
            {
                providerService.ExecRunSurroundClient();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        #endregion

        #region Provider commands

        // Connects through the service; bForcePrompt is handed on unchanged.
        public void ExecConnect(IntPtr pWindow, bool bForcePrompt)
        {
            if (!IsThereASolution())
                return;

            try
            {
                providerService.ExecConnect(pWindow, bForcePrompt);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Disconnects through the service when a solution is open.
        public void ExecDisconnect()
        {
            if (!IsThereASolution())
                return;

            try
            {
                providerService.ExecDisconnect();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Refreshes the cached binding information when a solution is open.
        private void ExecRefreshBindingInfo()
        {
            if (!IsThereASolution())
                return;

            try
            {
                providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        #endregion

        // Shows the advanced dialog for the given command type, parented to pWindow.
        public void ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
        {
            if (!IsThereASolution())
                return;

            try
            {
                providerService.ExecDisplayAdvancedDialog(pWindow, commandType);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        // Used by ReadSolutionProps for each stored project: the branch, repository path and local
        // directory go straight to the service, with failures shown in a message box.
        public void ExecCreateDirectoryForProject(string projectBranch, string projectRepo, string projectPath)
        {
            try
            {
                providerService.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        #region Parameters That need to be passed around

        public SSCMVSIPOutputToolWindow OutputWindow { get { return outputWindow; } }

        // Public so callers can mark the properties dirty; SaveSolutionProps clears it after each
        // save.
        public bool SolutionHasDirtyProps
        {
            get { return solutionHasDirtyProps; }
            set { solutionHasDirtyProps = value; }
        }

        public SSCMVSIPProviderService ProviderService { get { return providerService; } }

        // Static accessor for the shared user options, which hold the silent choices of the
        // check-in and check-out dialogs.
        public static SSCMVSIPOptions UserOptions { get { return userOptions; } }
        #endregion

        // Setting this makes the next WriteSolutionProps skip writing; the flag resets itself
        // there.
        public bool ForceClearSolutionProperties
        {
            get { return _forceClearSolutionProps; }
            set { _forceClearSolutionProps = value; }
        }

        #endregion // Internal Interface

        #region IVsPersistSolutionProps Members

        // Project load failures are accepted without action.
        public int OnProjectLoadFailure(
            [In] IVsHierarchy pStubHierarchy,
            [In] string pszProjectName,
            [In] string pszProjectMk,
            [In] string pszKey)
        {
            return VSConstants.S_OK;
        }

        // Tells the shell whether solution properties need saving: none when the solution is not
        // controlled (checked by passing null), dirty when SolutionHasDirtyProps is set, and clean
        // otherwise.
        public int QuerySaveSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [Out] VSQUERYSAVESLNPROPS[] pqsspSave)
        {
            if (!providerService.IsProjectControlled(null))
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoProps;
            }
            else if (SolutionHasDirtyProps)
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasDirtyProps;
            }
            else
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
            }
            return VSConstants.S_OK;
        }

        public int SaveSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [In] IVsSolutionPersistence pPersistence)
        {
            // Asks the shell to call WriteSolutionProps under strSolutionPersistanceKey; the
            // leading 1 is the pre-load flag.
            pPersistence.SavePackageSolutionProps(1, pHierarchy, this as IVsPersistSolutionProps, strSolutionPersistanceKey);

            //Make sure that any file operations will trigger a save of the properties.
            SolutionHasDirtyProps = false;

            return VSConstants.S_OK;
        }

        // Writes the controlled flag, the solution binding, numbered slots for each controlled
        // project, then numbered excluded-file slots. ReadSolutionProps reads the same names in
        // the same pattern, so any change here must be mirrored there.
        public int WriteSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [In] string pszKey,
            [In] IPropertyBag pPropBag)
        {
            // Verify that this is the solution
            IVsHierarchy solHier = GetSolutionHierarchy();
            // Only calls for the solution, or with no hierarchy, write anything.
            if (pHierarchy != solHier && null != pHierarchy)
            {
                return VSConstants.S_OK;
            }

            if (_forceClearSolutionProps)
            {
                _forceClearSolutionProps = false;
                // BUG# 9614 we should not save any props in this case
                return VSConstants.S_OK;
            }

            // We are ready to write properties now
            // Write the controlled property
            bool bIsSolutionControlled = true;
            // The flag is written as True unless the binding string is empty, in which case it is
            // False; ReadSolutionProps compares against the same text.
            string stateString = bIsSolutionControlled.ToString();
            string solutionBindings = providerService.GetSolutionBindingProperty();
            if (solutionBindings.Length == 0)
            {
                stateString = false.ToString();
            }

            Object valString = stateString;
            // Write takes the value by reference as an object, so each value is boxed into
            // valString first.
            pPropBag.Write(SSCMVSIPProvider.strSolutionControlledProperty, ref valString);

            // Write the binding information
            valString = solutionBindings;
            // The binding string is written even when empty.
            pPropBag.Write(SSCMVSIPProvider.strSolutionBindingsProperty, ref valString);

            // Write the controlled projects
            Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
            // Two passes over the same set with the same filter: the first counts controlled
            // projects, the second writes their slots, so indices 0 to count-1 line up. For
            // example, three loaded controllable projects of which two are controlled write a
            // count of 2 and slots 0 and 1.
            if (controlledProjects != null && controlledProjects.Count > 0)
            {
                // write the number of projects
                int i = 0;
                // BUG# 8880 Loading items under SC many times throws exceptions-check for null
                int iLength = 0;
                foreach (IVsHierarchy hier in controlledProjects.Keys)
                {
                    if (null != hier && providerService.IsProjectControlled(hier))
                        iLength++;
                }
                valString = iLength.ToString();
                pPropBag.Write(SSCMVSIPProvider.strNumberOfProjects, ref valString);

                foreach (IVsHierarchy hier in controlledProjects.Keys)
                {
                    if (null != hier && providerService.IsProjectControlled(hier))
                    {
                        // set up the slot names
                        string nameSlot = SSCMVSIPProvider.strProjectNameProperty + i;
                        string uniqueNameSlot = SSCMVSIPProvider.strProjectUniqueNameProperty + i;
                        string pathSlot = SSCMVSIPProvider.strProjectPathProperty + i;

                        // write the project name
                        string projName = GetProjectName(hier);
                        valString = projName;
                        pPropBag.Write(nameSlot, ref valString);

                        // write the project unique name
                        string projUniqueName = GetRelativeProjectFileNameToSolution(hier);
                        valString = projUniqueName;
                        pPropBag.Write(uniqueNameSlot, ref valString);

                        // write the project binding string
                        string projBinding = providerService.GetProjectBindingProperty(hier);
                        valString = projBinding;
                        pPropBag.Write(pathSlot, ref valString);
                        // The index only advances for projects that were written, keeping slot
                        // numbers contiguous.
                        i++;
                    }
                }
            }
            else
            {
                // write zero projects
                int length = 0;
                // With no loaded controllable projects a count of zero is still written, so
                // ReadSolutionProps has a value to parse.
                valString = length.ToString();
                pPropBag.Write(SSCMVSIPProvider.strNumberOfProjects, ref valString);
            }
            // write the excluded files
            List<string> excludedFiles = new List<string>();
            // The service fills the excluded list; each entry is stored relative to the solution
            // with GetFilePathRelativeToSolution.
            providerService.getExcludedFilesList(ref excludedFiles);
            int numberOfExcludedFiles = excludedFiles.Count;

            valString = numberOfExcludedFiles.ToString();
            pPropBag.Write(SSCMVSIPProvider.strNumberOfExcludedFiles, ref valString);
            string nonrelativeFilePath = "";
            string relativeFilePath = "";
            for (int i = 0; i < numberOfExcludedFiles; i++)
            {
                nonrelativeFilePath = excludedFiles[i];
                relativeFilePath = GetFilePathRelativeToSolution(nonrelativeFilePath);
                valString = relativeFilePath;
                string filepathSlot = SSCMVSIPProvider.strSurroundExcludedFile + i;
                pPropBag.Write(filepathSlot, ref valString);

            }

            return VSConstants.S_OK;
        }

        // Reads this package's solution properties into the provider service's loading lists;
        // other keys are ignored. When ExecOpenFromSurround is in progress it also creates a
        // directory for each stored project and gets the project files.
        public int ReadSolutionProps(
            [In] IVsHierarchy pHierarchy,
            [In] string pszProjectName,
            [In] string pszProjectMk,
            [In] string pszKey,
            [In] int fPreLoad,
            [In] IPropertyBag pPropBag)
        {
            if (SSCMVSIPProvider.strSolutionPersistanceKey.CompareTo(pszKey) == 0)
            {
                // Register the provider when we open the solution
                IVsRegisterScciProvider sccProviderService = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
                // Registration is repeated here, when a solution carrying these properties loads.
                sccProviderService.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);
                
                // The loading location and lists are reset first so values from an earlier read
                // are not appended to.
                providerService.LoadingControlledSolutionLocation = "";// need to wipe this out now
                providerService.LoadingControlledProjectNames.Clear();
                providerService.LoadingControlledProjectPaths.Clear();
                providerService.LoadingControlledProjectUniqueNames.Clear();
                Object val;
                object excludedFilesVar = new object();

                // read the controlled property
                pPropBag.Read(strSolutionControlledProperty, out val, null, 0, null);
                // Case-sensitive comparison with True, the text WriteSolutionProps writes for a
                // bound solution.
                if (0 == string.Compare(val.ToString(), true.ToString()))
                {
                    // read all the other properties
                    pPropBag.Read(strSolutionBindingsProperty, out val, null, 0, null);
                    // Only a controlled solution sets a loading location; otherwise it stays
                    // empty.
                    providerService.LoadingControlledSolutionLocation = val.ToString();
                }

                // read all the projects from the properties
                try
                {
                    int numberOfProjects = 0;
                    pPropBag.Read(SSCMVSIPProvider.strNumberOfProjects, out val, null, 0, null);
                    // A missing or non-numeric count throws here and, through the outer catch,
                    // skips the projects, the excluded files and the open step below.
                    numberOfProjects = int.Parse(val.ToString());
                    for (int i = 0; i < numberOfProjects; i++)
                    {
                        // Each project slot has its own try, so a failure is shown and the loop
                        // moves on to the next index.
                        try
                        {
                            string nameSlot = SSCMVSIPProvider.strProjectNameProperty + i;
                            string uniqueNameSlot = SSCMVSIPProvider.strProjectUniqueNameProperty + i;
                            string pathSlot = SSCMVSIPProvider.strProjectPathProperty + i;

                            // read and store the name of the project
                            pPropBag.Read(nameSlot, out val, null, 0, null);
                            providerService.LoadingControlledProjectNames.Add(val.ToString());

                            // read and store the unique name of the project
                            pPropBag.Read(uniqueNameSlot, out val, null, 0, null);
                            providerService.LoadingControlledProjectUniqueNames.Add(val.ToString());

                            // read and store the path
                            pPropBag.Read(pathSlot, out val, null, 0, null);
                            providerService.LoadingControlledProjectPaths.Add(val.ToString());
                            // This is a weird way to read them, but it bypasses a problem where
                            // if you don't have write access to the registry you have to give up
                            // on the whole process at that point, rather than just bypassing the 
                            // project, which I think might be happening in the cases where
                            // you have write access issues
                        }

                        catch (Exception ex)
                        {
                            HandleException(ex);
                        }
                    }

                    try
                    {
                        int numberOfExcludedFiles = 0;
                        pPropBag.Read(strNumberOfExcludedFiles, out val, null, 0, excludedFilesVar);
                        numberOfExcludedFiles = int.Parse(val.ToString());
                        string vtTemp = "";
                        string vtTemp2 = "";
                        for (int i = 0; i < numberOfExcludedFiles; i++)
                        {
                            string filepathSlot = SSCMVSIPProvider.strSurroundExcludedFile + i;

                            pPropBag.Read(filepathSlot, out val, null, 0, null);
                            vtTemp2 = val.ToString(); //relative path
                            // Stored relative paths are turned back into full paths against the
                            // solution directory before being added to the service's excluded
                            // list.
                            vtTemp = GetFullFilePathFromPathRelativeToSolution(vtTemp2);  	//full path
                            providerService.AddFileToExcludedList(vtTemp);

                        }

                    }
                    catch (System.ArgumentException)
                    {
                        // this happens if the propbag Object does not have the "excluded file" entry, set the dirty flag so it gets written next time.
                        solutionHasDirtyProps = true;
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }

                    // do not perform this operation unless we were told to during the open solution flow
                    if (_bOpeningProjectsFromSurround)
                    {
                        // BUG# 6791 
                        // This is backwards
                        // If we are opening from Surround, and we get here, it means that Visual Studio thought that the Solution was controlled by SS
                        // Now we need to open the solution from Surround. We have to go backwards becasue VS needs to keep SS at arms length and let us control
                        // the opening of the Solution and Project references.
                        // What we do here is reverse apply the stored properties to Surround which at this time is true,
                        // When we get this far we need to attempt to open the solution from Surround, so we do that here now.

                        // reopen the solution
                        string sSolutionFPath = GetSolutionFileName();
                        // The branch of the cached solution object is used for every project
                        // directory created below.
                        string branch = providerService.SolutionCache.SolutionObject.SolutionBranchName;

                        // open the solution
                        // do a slightly more sophisticated open. open only the known binary projects with a get of the project
                        // Similar behavior also exists for OpenFromSurround so we call a single helper function
                        List<string> filenamelist = new List<string>();

                        // Projects are matched by index: entry i of the unique names goes with
                        // entry i of the stored paths.
                        for (int i = 0; i < providerService.LoadingControlledProjectUniqueNames.Count; i++)
                        {
                            // BUG# 8880 Loading items under SC many times throws exceptions-
                            // Projects were failing to load back in when they potentially changed locations in Surround.
                            // The store of loading Variants was doubling the info given to it when bind occurred occasionally 
                            // due to multiple paths to initializing it. This is fine itself, but the problem was that 
                            // when the code went to go back and actually checkout the "loading" files, only the first projects
                            // were ever getting checked out--the others were using the name and path information of the 
                            // first project. This kept the missing files from being checked out, but nothing ever told the user.
                            string projEntry = GetFullProjectFileNameFromRelativeToSolution(providerService.LoadingControlledProjectUniqueNames[i]);
                            // Entries that resolve to an empty path, such as those stored for ftp
                            // projects, are skipped.
                            if(String.IsNullOrEmpty(projEntry) == false)
                            {
                                filenamelist.Add(projEntry);
                                // create a specific directory for a project on a force open
                                // Get the directory only so that we don't end up with a folder called source_safe.vssscc!!!!!! as 
                                // this was confusing for users. BUG# 9614
                                string dir;
                                // A path ending in a backslash is already a directory; otherwise
                                // the file name is cut off at the last backslash. For example,
                                // C:\src\App\App.csproj gives C:\src\App.
                                if (projEntry.EndsWith("\\"))
                                {
                                    dir = projEntry;
                                }
                                else
                                {
                                    dir = projEntry.Remove(projEntry.LastIndexOf("\\"));
                                }

                                if (dir.Length > 0)
                                {
                                    ExecCreateDirectoryForProject(branch, providerService.LoadingControlledProjectPaths[i], dir);
                                }
                            }
                        }
                        
                        IList<VSITEMSELECTION> selectedNodes3 = new List<VSITEMSELECTION>();
                        // Removed the autoSelect option, as CLR was sometimes getting back too early, crashing
                        // autoSelect, added a true here
                        providerService.ExecGet(GetMainWindowPtr(), filenamelist, true, ref selectedNodes3);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }

            return VSConstants.S_OK;
        }

        #endregion

        #region IVsPersistSolutionOpts Members

        // User options are saved only when the service reports at least one item under source
        // control; otherwise nothing is saved under strSolutionUserOptionsKey.
        public int SaveUserOptions([In] IVsSolutionPersistence pPersistence)
        {
            int itemsControlled;
            providerService.AnyItemsUnderSourceControl(out itemsControlled);
            if (itemsControlled > 0)
            {
                pPersistence.SavePackageUserOpts(this as IVsPersistSolutionOpts, strSolutionUserOptionsKey);
            }
            return VSConstants.S_OK;
        }

        // Serializes a table whose keys are the unique names of the controlled projects, and the
        // solution, that are currently offline; each value is true. ReadUserOptions reads it back.
        public int WriteUserOptions([In] IStream pOptionsStream, [In] string pszKey)
        {
            string projFile;

            // create an Object that will be serialized
            Hashtable serializableObject = new Hashtable();

            IVsSolution sol = GetSolution();

            // build a Hashtable of the projects that are offline right now
            Hashtable projects = GetLoadedControllableProjectsEnum();
            // BugzId:4217
            // Add the Solution Hier to the controllable ProjEnum
            IVsHierarchy solHier = GetSolutionHierarchy();
            // The solution hierarchy is added to the set so its own offline state is saved
            // alongside the projects.
            projects[solHier] = true;
            foreach (IVsHierarchy hier in projects.Keys)
            {
                // The solution is queried by passing null to the service, projects by their
                // hierarchy.
                if (hier == solHier)
                {
                    // Add Solution off-line Status to the serialize Object
                    if ((providerService.IsProjectControlled(null)) && providerService.IsProjectOffline(null) &&
                        (0 == sol.GetUniqueNameOfProject(hier, out projFile)))
                    {
                        serializableObject[projFile] = true;
                    }
                }
                else
                {
                    // A project is stored only when it is controlled, offline and has a unique
                    // name.
                    if (providerService.IsProjectControlled(hier) && providerService.IsProjectOffline(hier) &&
                        (0 == sol.GetUniqueNameOfProject(hier, out projFile)))
                    {
                        serializableObject[projFile] = true;
                    }
                }
            }

            // serialize the Object we created
            SSCMVSIPDataStreamReaderWriter serializableOptsStream = new SSCMVSIPDataStreamReaderWriter(pOptionsStream);

            BinaryFormatter serializer = new BinaryFormatter();
            // The table holds only strings and booleans, which is all
            // UserOptionsSerializationBinder admits when reading it back.
            serializer.Serialize(serializableOptsStream, serializableObject);

            return VSConstants.S_OK;
        }

        // Asks the shell to call ReadUserOptions with the stream saved under
        // strSolutionUserOptionsKey.
        public int LoadUserOptions([In] IVsSolutionPersistence pPersistence, [In] uint grfLoadOpts)
        {
            pPersistence.LoadPackageUserOpts(this as IVsPersistSolutionOpts, strSolutionUserOptionsKey);
            return VSConstants.S_OK;
        }

        // Reads the offline table and, for each unique name that maps to a project in the open
        // solution, toggles that project's offline status once; the stored boolean values
        // themselves are not consulted.
        public int ReadUserOptions([In] IStream pOptionsStream, [In] string pszKey)
        {
            // deserialize the Object
            SSCMVSIPDataStreamReaderWriter serializableOptsStream = new SSCMVSIPDataStreamReaderWriter(pOptionsStream);

            Hashtable serializableObject = new Hashtable();

            // An empty stream leaves the table empty, so no status is toggled.
            if (serializableOptsStream.Length > 0)
            {
                BinaryFormatter serializer = new BinaryFormatter();
                // The binder limits which types the formatter may create while deserializing.
                serializer.Binder = new UserOptionsSerializationBinder();
                serializableObject = serializer.Deserialize(serializableOptsStream) as Hashtable;
            }

            IVsSolution sol = GetSolution();

            // iterate over the projects in the Hashtable to mark the offline bits
            foreach (string key in serializableObject.Keys)
            {
                IVsHierarchy hier = null;
                // Names that no longer match a project in the solution are skipped.
                if (0 == sol.GetProjectOfUniqueName(key, out hier))
                {
                    if (hier != null)
                    {
                        providerService.ToggleOfflineStatus(hier);
                    }
                }
            }

            return VSConstants.S_OK;
        }

        // Only lets the user options deserialize the types a table of project names and flags is made of
        private sealed class UserOptionsSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// The comparer interface names appear because a serialized Hashtable refers to them;
            /// the rest are the key and value types WriteUserOptions stores.
            /// </summary>
            private static readonly string[] allowedTypeNames = new string[]
            {
                "System.Collections.Hashtable",
                "System.Collections.IComparer",
                "System.Collections.IHashCodeProvider",
                "System.Collections.IEqualityComparer",
                "System.String",
                "System.Boolean"
            };

            /// <summary>
            /// Matching is by exact full type name with the assembly name ignored; a match is
            /// resolved with Type.GetType, and anything else throws SerializationException, which
            /// ReadUserOptions passes on to its caller.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (Array.IndexOf(allowedTypeNames, typeName) >= 0)
                {
                    return Type.GetType(typeName);
                }
                throw new SerializationException("Unexpected type in user options: " + typeName);
            }
        }
        #endregion

        #region Utility public methods

        // GetLoadedControllableProjectsEnum returns a hash map of the loaded controllable projects
        public Hashtable GetLoadedControllableProjectsEnum()
        {
            // declare the resulting hash map
            Hashtable allControlledProjects = new Hashtable();
            
            // get the IVsSolution
            IVsSolution sol = GetSolution();
            
            // set up to enumerate the projects that are ready to go...
            Guid nullGuid = new Guid();
            // Builds a set of every loaded project that implements IVsSccProject2, controlled or
            // not; keys are the hierarchies and every value is true. Callers use it as a set and
            // test control status separately.
            IEnumHierarchies pEnumHier = null;
            // EPF_LOADEDINSOLUTION enumerates the loaded projects; a failing call throws.
            ErrorHandler.ThrowOnFailure(sol.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref nullGuid, out pEnumHier));

            // extract all loaded projects that are Source Code Control aware
            IVsHierarchy[] vsHierProject = new IVsHierarchy[1];
            uint fetched = 0;
            // Fetches one hierarchy at a time and stops on the first non-S_OK result or a fetch
            // count other than one.
            while (VSConstants.S_OK == pEnumHier.Next(1, vsHierProject, out fetched)) // loop until !S_OK
            {
                if (1 != fetched)
                {
                    // no more results
                    break;
                }
                else
                {
                    // SCC Status queried, if success, we're ready to control the project and have it show up in our Hashtable
                    IVsSccProject2 pscp2Project = vsHierProject[0] as IVsSccProject2; // implemented for people who get loaded into the solution
                    if (null != pscp2Project)
                    {
                        allControlledProjects[vsHierProject[0]] = true;
                    }
                }
            }

            // return the hash map
            return allControlledProjects;
        }

        // GetProjectItems returns a list of the uints of project items
        // NOTE: This function does not necessarily yield a list of just files, but rather 
        // just the nodes that aren't hidden.
        public IList<uint> GetProjectItems(IVsHierarchy pHier)
        {
            // Starts from the root item id, so the whole project tree is walked.
            return GetProjectItems(pHier, 0xfffffffe);
        }

        // Breadth-first walk that lists a node's id when it is dequeued, lists leaf children
        // directly, and queues container or expandable children for later. Non-member nodes that
        // reach the queue are skipped with everything beneath them. For example, root R with
        // folder F before file a.cs, where F holds b.cs, yields R, a.cs, F, b.cs.
        private IList<uint> GetProjectItems(IVsHierarchy pHier, uint startItemid)
        {
            List<uint> projectItems = new List<uint>(); // return variable item IDs
            Queue<uint> nodesToRecurseInto = new Queue<uint>(); // queue of node IDs
            nodesToRecurseInto.Enqueue(startItemid); // seed the Hashtable with the project

            while (nodesToRecurseInto.Count > 0)
            {
                // get the nodeitem
                uint nextNode = nodesToRecurseInto.Dequeue();


                // don't check VSHPROPID_NonSearchable because we 
                // really want to add everything, even nodes that we will 
                // hide in the users tree (VSHPROPID_IsHiddenItem == true)
                bool IsNonMember = this.GetNodeIsNonMember(pHier, nextNode);
                if (IsNonMember)
                {
                    continue;
                }

                // Containers are listed too, so callers get folder nodes as well as files;
                // GetNodeFiles returns their files, if any.
                projectItems.Add(nextNode);

                // check for children
                uint childId = UInt32.MaxValue;
                if (this.GetFirstChildNode(pHier, nextNode, out childId))
                {
                    // Is this a container
                    if (this.GetNodeIsContainer(pHier, childId) || this.GetNodeIsExpandable(pHier, childId))
                    {
                        nodesToRecurseInto.Enqueue(childId);
                    }
                    else
                    {
                        projectItems.Add(childId);
                    }

                    // look for siblings
                    while (this.GetNextSiblingNode(pHier, childId, out childId))
                    {
                        // Is this sibling a container
                        if (this.GetNodeIsContainer(pHier, childId) || this.GetNodeIsExpandable(pHier, childId))
                        {
                            nodesToRecurseInto.Enqueue(childId);
                        }
                        else
                        {
                            projectItems.Add(childId);
                        }
                    }
                }
            }

            return projectItems;
        }

        // GetProjectFiles returns a list of the names of the files in the project
        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project)
        {
            // Lists the source-control files of the whole project by starting at the root item id.
            return GetProjectFiles(pscp2Project, 0xfffffffe);
        }

        // Collects the files GetNodeFiles reports for startItemId and every item beneath it, in
        // the order GetProjectItems lists them; special files follow right after the file that
        // owns them.
        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project, uint startItemId)
        {
            IList<string> projectFiles = new List<string>();
            IVsHierarchy pHier = pscp2Project as IVsHierarchy;

            IList<uint> projectItems = GetProjectItems(pHier, startItemId);
            foreach (uint nextNode in projectItems)
            {
                IList<string> nodeFiles = GetNodeFiles(pscp2Project, nextNode);
                foreach (string file in nodeFiles)
                {
                    projectFiles.Add(file);
                }
            }

            return projectFiles;
        }

        // Maps file paths back to Solution Explorer nodes. Every item of each loaded controllable
        // project is checked, and an item is kept once if any of its files appears in filenames;
        // the solution file maps to the solution root. Matches are grouped by hierarchy without
        // further expansion.
        public Hashtable GetTableOfNodesFromStringList(List<string> filenames)
        {
            IList<VSITEMSELECTION> nodeList = new List<VSITEMSELECTION>();
            IList<VSITEMSELECTION> majorNodes = GetAllMajorNodes();
            foreach (VSITEMSELECTION currentNode in majorNodes)
            {
                // get the projects
                if (currentNode.pHier != null)
                {
                    IList<uint> projIDs = GetProjectItems(currentNode.pHier, 0xfffffffe);
                    foreach (uint projID in projIDs)
                    {
                        IList<string> items = GetNodeFiles(currentNode.pHier, projID);
                        // get the items that are selected
                        if (items.Count > 0)
                        {
                            foreach (string item in items)
                            {
                                // List.Contains uses ordinal, case-sensitive equality, so paths
                                // must match exactly.
                                if (filenames.Contains(item))
                                {
                                    VSITEMSELECTION vsItemSelection;
                                    vsItemSelection.itemid = projID;
                                    vsItemSelection.pHier = currentNode.pHier;
                                    nodeList.Add(vsItemSelection);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The major node without a hierarchy stands for the solution; it matches when
                    // the solution file path itself is in the list.
                    string strSolutionPath = GetSolutionFileName();
                    if (filenames.Contains(strSolutionPath))
                    {
                        IVsHierarchy solutionVsHierarchy= GetSolutionHierarchy();
                        VSITEMSELECTION vsItemSelection;
                        vsItemSelection.itemid = 0xfffffffe;
                        vsItemSelection.pHier = solutionVsHierarchy;
                        nodeList.Add(vsItemSelection);
                    }
                }
            }
            return GetTableOfNodesFromNodesNonRecursively(nodeList);
        }

        // GetTableOfNodesFromNodesNonRecursively() returns a list of the non-recursive VSITEMSELECTION structures that define the selected items which is designed for group Surround API calls on files with the same parent vsHierarchy
        // This function will not actually return a nested node.
        private Hashtable GetTableOfNodesFromNodesNonRecursively(IList<VSITEMSELECTION> nodes)
        {
            // Groups nodes by hierarchy into lists of VSITEMSELECTION, keeping each distinct node
            // once and adding no children. Exceptions are shown and whatever was grouped so far is
            // returned.
            Hashtable filesVsHierarchy = new Hashtable();
            // BUG# 8880 Loading items under SC many times throws exceptions-
            // we should have these exceptions caught
            try
            {
                foreach (VSITEMSELECTION currentNode in nodes)
                {
                    // Collect the list of control files
                    List<VSITEMSELECTION> filenames = null;

                    // If the list of VSITEMSELECTION structs do not have a master list for the current vsHierarchyNode and create one
                    if (filesVsHierarchy.ContainsKey(currentNode.pHier))
                    {
                        filenames = filesVsHierarchy[currentNode.pHier] as List<VSITEMSELECTION>;
                    }
                    else 
                    {
                        filenames = new List<VSITEMSELECTION>();
                        filesVsHierarchy.Add(currentNode.pHier, filenames);
                    }

                    // VSITEMSELECTION is a struct, so Contains compares item id and hierarchy
                    // field by field.
                    if (!filenames.Contains(currentNode)) 
                    {
                        filenames.Add(currentNode);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return filesVsHierarchy;
        }

        // Replaces itemIDs with the node's id followed by the ids BuildItemIDsListRecursively
        // collects from the node's first child; RefreshNodesGlyphs pairs these ids with file
        // paths.
        private void GetItemIDsForNode(VSITEMSELECTION currentNode, ref IList<uint> itemIDs)
        {
            // not sure what to do about this case where it is the solution
            // for now, we punt.
            if (null != currentNode.pHier)
            {
                // inits
                itemIDs.Clear(); // default it
                itemIDs.Add(currentNode.itemid);

                // set up queue
                uint test = UInt32.MaxValue;
                if (GetFirstChildNode(currentNode.pHier, currentNode.itemid, out test))
                {
                    BuildItemIDsListRecursively(ref itemIDs, currentNode.pHier, test);
                }
            }
        }

        // BuildItemIDsListRecursively is a recursive function that travels down the node list to build the *itemIDs* List
        private void BuildItemIDsListRecursively(ref IList<uint> itemIDs, IVsHierarchy pHier, uint currentID)
        {
            // UInt32.MaxValue is the id meaning no item, which ends the recursion.
            if (currentID == UInt32.MaxValue)
                return;

            // Pre-order: the current id is listed first, then its first child's subtree, then each
            // later sibling of that child with its own subtree.
            itemIDs.Add(currentID);

            uint test = UInt32.MaxValue;
            if (GetFirstChildNode(pHier, currentID, out test))
            {
                // now we get the first child's file
                BuildItemIDsListRecursively(ref itemIDs, pHier, test);

                // now we see if the first child exists
                uint lastLevel = test;
                uint nextLevel = UInt32.MaxValue;
                if (GetNextSiblingNode(pHier, lastLevel, out nextLevel))
                {
                    BuildItemIDsListRecursively(ref itemIDs, pHier, nextLevel);

                    while (GetNextSiblingNode(pHier, nextLevel, out nextLevel))
                    {
                        BuildItemIDsListRecursively(ref itemIDs, pHier, nextLevel);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// This function should return the path/filename combos for a selected node in the Solution Explorer List as path names
        /// </summary>
        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid)
        {
            // Regular source-control files only, with no special-file fallback.
            return GetNodeFiles(hier,itemid,false);
        }

        // Like the three-argument overload, but isSpecial reports whether the special-file
        // fallback was used. The hierarchy is cast directly to IVsSccProject2, so a hierarchy
        // without that interface throws InvalidCastException.
        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial, out bool isSpecial)
        {
            isSpecial = false;
            IVsSccProject2 ssccproj = (IVsSccProject2)hier;
            IList<string> normalFiles = GetNodeFiles(ssccproj, itemid);
            // The fallback only applies when the item has no regular files.
            if (normalFiles.Count == 0) 
            {
                if (checkForSpecial) 
                {
                    isSpecial = true;
                    return GetSpecialNodeFiles(ssccproj, itemid);
                }
            }
            return normalFiles;
        }

        // When checkForSpecial is set and the item has no regular files, it is looked up as a
        // special file of its parent instead.
        public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial)
        {
            IVsSccProject2 ssccproj = (IVsSccProject2)hier;
            IList<string> normalFiles = GetNodeFiles(ssccproj, itemid);
            if (normalFiles.Count == 0)
            {
                if (checkForSpecial)
                {
                    return GetSpecialNodeFiles(ssccproj, itemid);
                }
            }
            return normalFiles;
        }

        // Asks the project for the item's source-control files. GetSccFiles returns a counted
        // array of string pointers and a parallel array of flags; a non-zero flag at index i means
        // file i has special files, which GetSccSpecialFiles fetches and which are appended right
        // after it. Special-file strings and both arrays are released with FreeCoTaskMem when they
        // hold elements.
        private IList<string> GetNodeFiles(IVsSccProject2 pscp2, uint itemid)
        {
            IList<string> files = new List<string>();

            if (null != pscp2)
            {
                CALPOLESTR[] pathStringsArray = new CALPOLESTR[1];
                CADWORD[] cookieDwordsArray = new CADWORD[1];
                // Counts start at zero so that, if the call returns no files, the loop and the
                // final free are both skipped.
                pathStringsArray[0].cElems = 0;
                cookieDwordsArray[0].cElems = 0;
                if (VSConstants.S_OK == pscp2.GetSccFiles(itemid, pathStringsArray, cookieDwordsArray))
                {
                    for (int i = 0; i < pathStringsArray[0].cElems; ++i)
                    {
                        // The i-th string pointer sits i * IntPtr.Size bytes into the array, so
                        // the read is correct in both 32- and 64-bit processes.
                        IntPtr bstrPtr = Marshal.ReadIntPtr(pathStringsArray[0].pElems, (i * IntPtr.Size));
                        string path = Marshal.PtrToStringAuto(bstrPtr);
                        // Check for the items return empty strings... 
                        if (!path.Equals(""))
                        {
                            files.Add(path);
                            // Handle the special files capabilities 
                            if (cookieDwordsArray.Length > 0 && cookieDwordsArray[0].cElems > 0)
                            {
                                // Flags are 4-byte integers, so flag i is read at offset i * 4.
                                int hasSpecialFiles = Marshal.ReadInt32(cookieDwordsArray[0].pElems, i * Marshal.SizeOf(typeof(int)));
                                if (0 != hasSpecialFiles)
                                {
                                    // if we hit this code, the item has special files
                                    CALPOLESTR[] specialPathStringsArray = new CALPOLESTR[1];
                                    CADWORD[] specialCookieDwordsArray = new CADWORD[1];
                                    // For example, a project file whose flag is 1 and that owns
                                    // two special files yields three paths: the project file
                                    // first, then its two special files.
                                    pscp2.GetSccSpecialFiles(itemid, path, specialPathStringsArray, specialCookieDwordsArray);
                                    for (int j = 0; j < specialPathStringsArray[0].cElems; ++j)
                                    {
                                        IntPtr specialBstrPtr = Marshal.ReadIntPtr(specialPathStringsArray[0].pElems, (j * IntPtr.Size));
                                        string sspath = Marshal.PtrToStringAuto(specialBstrPtr);
                                        files.Add(sspath);
                                        Marshal.FreeCoTaskMem(specialBstrPtr);
                                    }
                                    if (specialPathStringsArray[0].cElems > 0)
                                        Marshal.FreeCoTaskMem(specialPathStringsArray[0].pElems); 
                                }
                            }
                            // BUG# 10514 - fix memory leak
                            if (File.Exists(path))
                            {
                                Marshal.FreeCoTaskMem(bstrPtr);
                            }
                        }
                    }
		            // Frees the array block itself once every element has been read.
		            if (pathStringsArray[0].cElems > 0)
                        Marshal.FreeCoTaskMem(pathStringsArray[0].pElems); 
                }
            }
            return files;
        }

        // this is directly from GetNodeFiles, but returns the special files of the parent item
        // that match the canonical name of the given item.
        internal IList<string> GetSpecialNodeFiles(IVsSccProject2 pscp2, uint itemid)
        {
            // Treats the item as a special file of its parent: the parent's first source-control
            // file is looked up, its special files are fetched, and only those whose path equals
            // the item's canonical name, ignoring case, are returned. Any exception is swallowed
            // and the list gathered so far is returned.
            IList<string> files = new List<string>();
            // BUG# 10514 - try/catch
            try
            {
                IVsHierarchy hier = pscp2 as IVsHierarchy;
                string sCanonName;
                hier.GetCanonicalName(itemid, out sCanonName);
                if (null != pscp2)
                {
                    CALPOLESTR[] pathStringsArray = new CALPOLESTR[1];
                    CADWORD[] cookieDwordsArray = new CADWORD[1];

                    uint realItemid = 0;
                    object o = null;
                    // The parent id may come back boxed as int or uint; any other result leaves 0.
                    hier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Parent, out o);
                    if (o is int)
                    {
                        realItemid = (uint)(int)o;
                    }
                    else if (o is uint)
                    {
                        realItemid = (uint)o;
                    }

                    // Now get the real 
                    if (VSConstants.S_OK == pscp2.GetSccFiles(realItemid, pathStringsArray, cookieDwordsArray))
                    {
                        // Only the parent's first file and its first flag are read.
                        IntPtr bstrPtr = Marshal.ReadIntPtr(pathStringsArray[0].pElems, 0);
                        string path = Marshal.PtrToStringAuto(bstrPtr);

                        // Handle the special files capabilities 
                        if (cookieDwordsArray.Length > 0 && cookieDwordsArray[0].cElems > 0)
                        {
                            int hasSpecialFiles = Marshal.ReadInt32(cookieDwordsArray[0].pElems, 0);
                            if (0 != hasSpecialFiles)
                            {
                                // if we hit this code, the item has special files
                                CALPOLESTR[] specialPathStringsArray = new CALPOLESTR[1];
                                CADWORD[] specialCookieDwordsArray = new CADWORD[1];
                                pscp2.GetSccSpecialFiles(realItemid, path, specialPathStringsArray, specialCookieDwordsArray);
                                for (int j = 0; j < specialPathStringsArray[0].cElems; ++j)
                                {
                                    IntPtr specialBstrPtr = Marshal.ReadIntPtr(specialPathStringsArray[0].pElems, (j * IntPtr.Size));
                                    string sspath = Marshal.PtrToStringAuto(specialBstrPtr);
                                    // For example, if the parent's special files are s1 and s2 and
                                    // the item's canonical name is s2 in other casing, only s2 is
                                    // returned.
                                    if (String.Compare(sspath, sCanonName, true) == 0)
                                    {
                                        files.Add(sspath);
                                    }
                                    Marshal.FreeCoTaskMem(specialBstrPtr);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return files;
        }

        // Pushes fresh glyphs for every item under each node whose hierarchy is an IVsSccProject2.
        // Files and item ids are collected as parallel lists, the provider service computes an
        // icon and status per file, and SccGlyphChanged applies them. Errors are logged rather
        // than shown.
        public void ForceRefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                foreach (VSITEMSELECTION vsItemSelection in selectedNodes)
                {
                    IVsSccProject2 project = vsItemSelection.pHier as IVsSccProject2;
                    IVsHierarchy hier = vsItemSelection.pHier;

                    if (null != project && null != hier)
                    {
                        List<uint> eyedItems = new List<uint>();
                        List<string> visibleFiles = new List<string>();

                        // get the items for this guy
                        IList<uint> items = GetProjectItems(hier, vsItemSelection.itemid);

                        // Each file adds its item id once, so an item with two files contributes
                        // its id twice and the two lists always have equal length.
                        foreach (uint Item in items)
                        {
                            IList<string> files = GetNodeFiles(hier, Item);

                            foreach (string file in files)
                            {
                                visibleFiles.Add(file);
                                eyedItems.Add(Item);
                            }
                        }

                        int c = visibleFiles.Count;

                        if (c > 0 && c == eyedItems.Count)
                        {
                            // set up the general data structs...
                            string[] rgwszMkDocument = new string[c];
                            for (int i = 0; i < c; i++)
                            {
                                rgwszMkDocument[i] = visibleFiles[i];
                            }

                            // Get the status of the files and then notify the environment of the status change
                            VsStateIcon[] rgsiGlyphs = new VsStateIcon[c];
                            uint[] rgdwSccStatus = new uint[c];
                            // GetSccGlyph fills the icon and status arrays in the same order as
                            // the file names.
                            providerService.GetSccGlyph(c, rgwszMkDocument, rgsiGlyphs, rgdwSccStatus);
                            
                            uint[] eyedItemsArray = new uint[c];
                            for (int i = 0; i < c; i++)
                            {
                                eyedItemsArray[i] = eyedItems[i];
                            }
                            // perform the refresh
                            project.SccGlyphChanged(c, eyedItemsArray, rgsiGlyphs, rgdwSccStatus);
                        }
                    } 
               }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        // Refreshes glyphs for selected nodes. A non-root node is updated directly when its id
        // list and file list have the same non-zero length; otherwise its project is queued for a
        // whole-project refresh. A root entry without an SCC project updates the solution glyph
        // and queues every controllable project. Queued projects are first asked to recompute
        // glyphs themselves and are walked item by item only if that call fails.
        public void RefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                List<IVsSccProject2> projectsToRefresh = new List<IVsSccProject2>();
                foreach (VSITEMSELECTION vsItemSelection in selectedNodes)
                {
                    IVsSccProject2 project = vsItemSelection.pHier as IVsSccProject2;
                    // A project already queued for a full refresh is not processed again for later
                    // nodes.
                    if (!projectsToRefresh.Contains(project))
                    {
                        if (0xfffffffe != vsItemSelection.itemid)
                        {
                            IList<uint> eyedItems = new List<uint>();
                            GetItemIDsForNode(vsItemSelection, ref eyedItems);

                            // we now have all of the items in the selected node, so we can do a general refresh
                            IList<string> files = GetNodeFiles(project, vsItemSelection.itemid);
                            int c = files.Count;

                            // For example, a leaf file node with one file gives one id and one
                            // path and is updated directly; a node with two files but no children
                            // gives one id and two paths, so its project is queued instead.
                            if (c > 0 && c == eyedItems.Count) // BUG# 8880 Loading items under SC many times throws exceptions-when a node didn't ha child items
                            {
                                // set up the general data structs...
                                string[] rgwszMkDocument = new string[c];
                                for (int i = 0; i < c; i++)
                                {
                                    rgwszMkDocument[i] = files[i];
                                }
                                VsStateIcon[] rgsiGlyphs2 = new VsStateIcon[c];
                                uint[] rgdwSccStatus2 = new uint[c];
                                uint[] eyedItemsArray = new uint[c];

                                // get those statuses...
                                providerService.GetSccGlyph(c, rgwszMkDocument, rgsiGlyphs2, rgdwSccStatus2);
                                
                                for (int i = 0; i < c; i++)
                                {
                                    eyedItemsArray[i] = eyedItems[i];
                                }
                                // perform the refresh
                                project.SccGlyphChanged(c, eyedItemsArray, rgsiGlyphs2, rgdwSccStatus2);
                            }
                            else
                            {
                                projectsToRefresh.Add(project);
                            }
                        }
                        else
                        {   // Is the Solution
                            if (null == project)
                            {
                                string[] rgwszMkDocument = new string[1];
                                rgwszMkDocument[0] = GetSolutionFileName();

                                VsStateIcon[] rgsiGlyphs = new VsStateIcon[1];
                                uint[] rgdwSccStatus = new uint[1];
                                providerService.GetSccGlyph(1, rgwszMkDocument, rgsiGlyphs, rgdwSccStatus);
                                IVsHierarchy solutionHierarchy = GetSolutionHierarchy();
                                // The solution's own glyph is set on its root through
                                // VSHPROPID_StateIconIndex.
                                solutionHierarchy.SetProperty(0xfffffffe, (int)__VSHPROPID.VSHPROPID_StateIconIndex, rgsiGlyphs[0]);
                                IList<VSITEMSELECTION> majorNodes = GetAllMajorNodes();
                                // refresh the files under this guy
                                foreach (VSITEMSELECTION vsItemSelection2 in majorNodes)
                                {
                                    IVsSccProject2 project2 = vsItemSelection2.pHier as IVsSccProject2;
                                    if (null != project2)
                                    {
                                        projectsToRefresh.Add(project2);
                                    }
                                }
                                // The loop stops here since every controllable project is already
                                // queued.
                                break;// we've explored every node allowing the selection of all child nodes anyway
                            }
                            else
                            {
                                projectsToRefresh.Add(project);
                            }
                        }// Done processing the Solution
                    }
                }

                // BUG# 8880 Loading items under SC many times throws exceptions-
                // Process in the "big bucket" projects. This bounces recursively through the ShowPending Checkbox refresh
                // code. It is known that this has performance implications.
                foreach (IVsSccProject2 project in projectsToRefresh)
                {
                    // Passing zero items and null arrays asks the project to recompute all of its
                    // glyphs itself; only a non-S_OK answer leads to the item-by-item walk below.
                    int retVal = project.SccGlyphChanged(0, null, null, null);
                    if (!retVal.Equals(VSConstants.S_OK))
                    {
                        IList<uint> eyedItems = new List<uint>();
                        List<string> visibleFiles = new List<string>();

                        // get the items for this guy
                        IVsHierarchy hier = (IVsHierarchy)project;

                        // BUG# 4113 - Solution Explorer Status Icon fails to change if CMD Key Configured on file.
                        IList<uint> items = GetProjectItems(hier, 0xfffffffe);

                        // Same parallel-list construction as ForceRefreshNodesGlyphs, over every
                        // item of the project.
                        for (int i = 0; i < items.Count; i++)
                        {
                            uint Item = items[i];
                            IList<string> files = GetNodeFiles(project, Item);

                            for (int j = 0; j < files.Count; j++)
                            {
                                visibleFiles.Add(files[j]);
                                eyedItems.Add(items[i]);
                            }
                        }

                        int c = visibleFiles.Count;

                        if (c > 0 && c == eyedItems.Count)
                        {
                            // set up the general data structs...
                            string[] rgwszMkDocument = new string[c];
                            for (int i = 0; i < c; i++)
                            {
                                rgwszMkDocument[i] = visibleFiles[i];
                            }

                            VsStateIcon[] rgsiGlyphs = new VsStateIcon[c];
                            uint[] rgdwSccStatus = new uint[c];

                            // get the file statuses for state changes...
                            providerService.GetSccGlyph(c, rgwszMkDocument, rgsiGlyphs, rgdwSccStatus);

                            uint[] eyedItemsArray = new uint[c];
                            for (int i = 0; i < c; i++)
                            {
                                eyedItemsArray[i] = eyedItems[i];
                            }
                            // perform the refresh
                            project.SccGlyphChanged(c, eyedItemsArray, rgsiGlyphs, rgdwSccStatus);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        // Returns the solution file path, the second value from GetSolutionInfo, or null when the
        // solution service is missing or the call fails; IsThereASolution relies on this null.
        public string GetSolutionFileName()
        {
            IVsSolution sol = null;

            sol = GetSolution();
            if (null == sol)
            {
                return null;
            }

            // BUG# This block is not Thread-safe, causes BugzId# 4112: Solution Name is shown blank in Pending Changes Panel... 
            string userOptsFile;
            string NameObj;
            string filenameObj;
            if (0 == sol.GetSolutionInfo(out NameObj, out filenameObj, out userOptsFile))
            {
                return filenameObj;
            }
            return null;
        }

        public string GetSolutionName(bool async = false)
        {
            IVsSolution sol = null;

            sol = GetSolution();
            if (null == sol)
            {
                return null;
            }

            string vsNameObj;
            string vsFilenameObj;
            string[] splitfiles;
            string rslt;
            string userOptsFile;
            if (0 == sol.GetSolutionInfo(out vsNameObj, out vsFilenameObj, out userOptsFile))
            {
                string name = "";
                GetDirectoryAndFileFromFilePathString(vsFilenameObj, out vsNameObj, out name);
                splitfiles = name.Split('.');
                name = "";
                // All parts except the last are joined back with dots.
                for (int i = 0; i < splitfiles.Length - 1; i++)
                {
                    if (i > 0)
                    {
                        name += '.';
                    }
                    name += splitfiles[i];
                }
                rslt = name;
                return rslt;
            }
            return null;
        }

        /// <summary>
        /// GetProjectFileName gets the file name of the project or null
        /// </summary>
        public string GetProjectFileName(IVsSccProject2 pscp2Project, bool async = false)
        {
            // Tries several sources in turn: the root's first source-control file, the root's
            // document name when it is not an http URL (for http URLs the canonical name), the
            // unique name when it starts with a drive letter, the solution information, and
            // finally the root's canonical name. The argument must implement IVsHierarchy and
            // IVsProject, since both casts are direct.
            IVsHierarchy pHier = (IVsHierarchy)pscp2Project;
            IVsProject project = (IVsProject)pscp2Project;
            // get the name of the project
            IList<string> nodeFiles = GetNodeFiles(pscp2Project, 0xfffffffe);

            // if there are node's files, then that's the file name for the project
            if (0 < nodeFiles.Count && nodeFiles[0] != null && nodeFiles[0].Length > 0)
            {
                return nodeFiles[0];
            }


            // try to get the document name if the nodeFiles are not available
            string filename = null;
            if (VSConstants.S_OK == project.GetMkDocument(0xfffffffe, out filename)
                && filename != null && filename.Length > 0)
            {
                if (!filename.StartsWith("http://"))
                {
                    return filename;
                }
                else
                {
                    // try using the canonical name for the filename instead
                    if (VSConstants.S_OK == pHier.GetCanonicalName(0xfffffffe, out filename))
                    {
                        return filename;
                    }
                }
            }

            // if we can get to the hierarchy, then we can get the 'unique name'
            IVsSolution sol = null;
            sol = GetSolution();

            string uniqueName;
            if (VSConstants.S_OK == sol.GetUniqueNameOfProject(pHier, out uniqueName)
                && uniqueName != null && uniqueName.Length > 0)
            {
                // A colon at index 1 marks a drive-letter path such as C:\..., which is returned
                // as it is.
                if (uniqueName.Length > 2 && uniqueName[1] == ':')
                {
                    return uniqueName;
                }
                else
                {
                    string solutionFile, solutionFile2, solutionFile3;
                    // try getting the directory from the solution
                    if (VSConstants.S_OK == sol.GetSolutionInfo(out solutionFile, out solutionFile2, out solutionFile3))
                    {
                        uniqueName = solutionFile2;
                        return uniqueName;
                    }
                }
            }

            // try the last known file on the pHier
            string canonicalName;
            if (VSConstants.S_OK == pHier.GetCanonicalName(0xfffffffe, out canonicalName))
            {
                return canonicalName;
            }

            return null;
        }

        // Reads VSHPROPID_Name from the root; an empty string is returned when the property cannot
        // be read.
        public string GetProjectName(IVsHierarchy projectHier)
        {
            string projectName = "";
            object o = null;
            if (VSConstants.S_OK == projectHier.GetProperty(0xfffffffe, (int)__VSHPROPID.VSHPROPID_Name, out o))
            {
                projectName = (string)o;
            }

            return projectName;
        }
        
        public bool IsSolutionFolderProject(IVsHierarchy pHier)
        {
            IPersistFileFormat pPersistFileFormat = pHier as IPersistFileFormat;
            Guid clsid;
            // A hierarchy is a solution folder when it exposes IPersistFileFormat and its class id
            // equals guidSolutionFolderProject.
            if (null != pPersistFileFormat &&
                VSConstants.S_OK == pPersistFileFormat.GetClassID(out clsid) &&
                0 == clsid.CompareTo(guidSolutionFolderProject))
            {
                return true;
            }
            return false;
        }

        public Hashtable GetSolutionFoldersEnum()
        {
            Hashtable allSolutionFolders = new Hashtable();

            IVsSolution sol = GetSolution();
            Guid SolutionFolderGuid = guidSolutionFolderProject;

            IEnumHierarchies pEnumHier = null;
            // Passes the solution-folder type GUID with EPF_LOADEDINSOLUTION and collects every
            // hierarchy the enumerator returns into a set keyed by hierarchy.
            ErrorHandler.ThrowOnFailure(sol.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref SolutionFolderGuid, out pEnumHier));

            // Assume 1 vsHierarchy is fetched at a time
            IVsHierarchy[] vsHierProject = new IVsHierarchy[1];
            uint fetched = 0;
            while (VSConstants.S_OK == pEnumHier.Next(1, vsHierProject, out fetched))
            {
                if (1 != fetched)
                {
                    // no more results
                    break;
                }
                allSolutionFolders[vsHierProject[0]] = true;
            }

            return allSolutionFolders;
        }

        /// <summary>
        /// Determines the directory the files of the project have in common.
        /// </summary>
        /// <param name="pHier">Solution Explorer project</param>
        /// <returns>Common directory of the project files</returns>
        public string DetermineRelativeProjectRoot(IVsHierarchy pHier)
        {
            // Folds GetNewBasePath over the project's files, starting with the directory of the
            // first. For example, C:\a\b\x.cs and C:\a\c\y.cs give C:\a. The hierarchy must
            // implement IVsSccProject2; a project without files gives an empty string.
            IVsSccProject2 pscp2Project = (IVsSccProject2)pHier;
            IList<string> files = GetProjectFiles(pscp2Project);
            string strBase = "";
            if (files.Count > 0)
            {
                string temp = GetDirectoryFromFilePathString(files[0]);
                strBase = temp;
                for (int i = 1; i < files.Count; i++)
                {
                    // foreach pair
                    strBase = GetNewBasePath(strBase, files[i]);
                }
            }
            // if there aren't any files, an empty string will be returned
            return strBase;
        }
        // Starts from the solution's directory and narrows it with the common directory of each
        // cached project, so the result is the deepest directory containing the solution and those
        // projects. Projects that are both web and local web projects are left out by the
        // condition below.
        public string DetermineSolutionRootDirectory()
        {
            // Get the Directory of the Solution 
            string sBasePath = GetDirectoryFromFilePathString(providerService.SolutionCache.SolutionObject.SolutionFilePath);
            foreach (IVsHierarchy projHier in providerService.SolutionCache.ProjectObjects.Keys)
            {
                SSCMVSIPCachedProjectObject projObject = providerService.SolutionCache.ProjectObjects[projHier] as SSCMVSIPCachedProjectObject;
                if(null == projObject || false == projObject.IsWebProject || false == projObject.IsLocalWebProject)
                {
                    IVsSccProject2 pscp2Project = (IVsSccProject2)projHier;
                    IList<string> projFiles = GetProjectFiles(pscp2Project);
                    if (projFiles.Count > 0)
                    {
                        string dir = GetDirectoryFromFilePathString(projFiles[0]);
                        string strBase = dir;
                        for (int i = 1; i < projFiles.Count; i++)
                        {
                            // foreach pair
                            strBase = GetNewBasePath(strBase, projFiles[i]);
                        }
                        // For example, a solution in C:\s with a project whose files share
                        // C:\other\p narrows the base to C:.
                        sBasePath = GetNewBasePath(sBasePath, strBase);
                    }
                    else
                    {
                        // BUG# 6479 - deal with case of the empty project
                        sBasePath = GetNewBasePath(sBasePath, projObject.ProjectFilePath);
                    }
                }
            }
            return sBasePath;
        }

        // Get Path Component of the files in our Solution
        public string GetNewBasePath(string basePath, string filePath)
        {
            // Returns the leading path components basePath and filePath share, compared
            // case-insensitively and joined with backslashes, keeping basePath's spelling. For
            // example, C:\a\b with C:\a\c\y.cs gives C:\a, C:\a with C:\a\x.cs gives C:\a, and
            // paths on different drives give an empty string.
            string[] basepathSplit = null;
            string[] filepathSplit = null;
            string newBasepath = "";
            char[] pathsep = new char[2];
            pathsep[0] = '\\';
            pathsep[1] = '\\';

            basepathSplit = basePath.Split(pathsep);
            filepathSplit = filePath.Split(pathsep);

            int count = 0;
            string temp1 = basepathSplit[count];
            string temp2 = filepathSplit[count++];

            bool okay = true;
            try
            {
                // count points one past the pair being compared; when the loop stops on a mismatch
                // okay stays true and count is stepped back below so it covers only the matching
                // part.
                while (temp1.Equals(temp2, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (count < basepathSplit.Length && count < filepathSplit.Length)
                    {
                        temp1 = basepathSplit[count];
                        temp2 = filepathSplit[count++];
                    }
                    else
                    {
                        // Running out of components means every component of the shorter path
                        // matched, so count already equals the number of shared components.
                        okay = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
            if (okay)
            {
                count--; // one too many
            }

            // reconstructitute this guy into a string
            for (int i = 0; i < count; i++)
            {
                newBasepath += basepathSplit[i];
                if (i != count - 1)
                {
                    newBasepath += "\\";
                }
            }

            return newBasepath;
        }

        // Drops the last backslash-separated component: C:\a\b.sln gives C:\a, C:\a\ gives C:\a,
        // and a string with no backslash gives an empty string.
        public string GetDirectoryFromFilePathString(string path)
        {
            string newStr = "";
            char[] pathsep = new char[2];
            pathsep[0] = '\\';
            pathsep[1] = '\\';
            string[] split = path.Split(pathsep);

            for (int i = 0; i < split.Length - 1; i++)
            {
                newStr += split[i];
                if (i != split.Length - 2)
                {
                    newStr += "\\";
                }
            }
            return newStr;
        }

        public void GetDirectoryAndFileFromFilePathString(string path, out string directoryPath, out string fileName)
        {
            string directory = "";
            fileName = "";
            if (path != null)
            {
                char[] pathsep = new char[2];
                pathsep[0] = '\\';
                pathsep[1] = '\\';
                string[] split = path.Split(pathsep);

                for (int i = 0; i < split.Length - 1; i++)
                {

                    directory += split[i];
                    if (i != split.Length - 2)
                    {
                        directory += "\\";
                    }
                }

                fileName = split[split.Length - 1];
            }
            directoryPath = directory;
        }

        // Get the project file name relative to the solution
        public string GetRelativeProjectFileNameToSolution(IVsHierarchy project)
        {
            // Builds the project path relative to the solution directory, the form stored in the
            // unique-name slot. http URLs keep one path segment, ftp URLs give an empty string,
            // and other paths skip the leading components shared with the solution, add one ..
            // step per remaining solution directory, then append the rest of the project path. In
            // the result each separator is written as two backslash characters.
            string projRelativeFilename = "";
            string solutionFilename = GetSolutionFileName();
            string projFilename = GetProjectFileName((IVsSccProject2)(project));

            // if the project is web project, the URL does not need to be made relative. Just place the URL in the ProjectName item
            if (null != projFilename && projFilename.StartsWith("http://"))
            {
                // Splitting on slashes puts the scheme at index 0, an empty part at 1 and the host
                // at 2, so index 3 is the first path segment after the host; the result is ./
                // followed by that segment.
                string[] urlSplit = projFilename.Split(new Char[] { '/' });

                if (urlSplit != null && urlSplit.Length > 3)
                {
                    projRelativeFilename = "./" + urlSplit[3];
                }
                return projRelativeFilename;
            }

            // if the project is ftp project, return empty string for project directory. BUG# 9614
            if (null != projFilename && projFilename.StartsWith("ftp://"))
            {
                return projRelativeFilename;
            }

            // Otherwise, try to marshal a relative filepath (if the solution and project are in different drives the result is not valid)
            if (solutionFilename != null && projFilename != null && !solutionFilename.Equals("") && !projFilename.Equals(""))
            {
                string[] solutionSplit = solutionFilename.Split(new Char[] { '\\' });
                string[] projectSplit = projFilename.Split(new Char[] { '\\' });

                // Get the length of the full path string
                // all but the terminal element
                int solutionLength = solutionSplit.Length - 1;
                // Both lengths exclude the file name at the end; a trailing backslash on the
                // project path leaves an empty last part, which is not counted either.
                int projectLength = projectSplit.Length - 1;

                if (projectSplit[projectLength].Length == 0)
                    projectLength--;

                int iStep;
                // Step over the common start path
                for (iStep = 0; iStep < solutionLength; iStep++)
                {
                    // The first component, the drive, is compared ignoring case; later components
                    // must match exactly.
                    if ((iStep > projectLength)
                        || (iStep != 0 && !solutionSplit[iStep].Equals(projectSplit[iStep]))
                        || (iStep == 0 && !solutionSplit[iStep].Equals(projectSplit[iStep], StringComparison.CurrentCultureIgnoreCase)))
                        break;
                }

                // For example, solution C:\s\sub\App.sln and project C:\s\p\P.csproj share C: and
                // s, leaving sub as one step up, so the result is .. then p then P.csproj, each
                // followed or separated by two backslash characters.
                int diffs = solutionLength - iStep;

                // add as many of these as necessary to descend out of the branch
		        // If there common path are no common start, we suggest going all the way to the root
		        if (diffs != 0) 
                {
			        diffs = diffs - diffs + diffs;
			        for (int i = 0; i < diffs; i++)
			        {
				        projRelativeFilename += "..\\\\";
			        }
		        }

		        // And then add the diddly bits from the temp project path
		        while (iStep <= projectSplit.Length - 1)
                {
                    // A project path with a trailing backslash, such as C:\s\w\ for solution
                    // C:\s\App.sln, ends as w followed by a doubled separator; the reader below
                    // turns that back into a path ending in a backslash.
                    projRelativeFilename += projectSplit[iStep];

                    if (iStep != projectLength)
                    {
                        projRelativeFilename += "\\\\";
                    }

                    iStep++;
                }
            }

            return projRelativeFilename;
        }

        // Turn an solution-relative-filepath into a full filepath ie: ../eh/whatever.hpp window_manager.cpp BECOMES C:\dev\gui...
        public string GetFullProjectFileNameFromRelativeToSolution(string sRelativeToSolution)
        {
            // Resolves a solution-relative path against the solution directory, the first value
            // from GetSolutionInfo, with trailing backslashes removed. Each .. drops the last
            // component, empty parts from doubled separators are skipped, and other parts are
            // appended after a backslash. Returns an empty string when GetSolutionInfo fails.
            string sFullpath = "";
            IVsSolution sol = GetSolution();
            string temp = "";
            string temp2 = "";
            string temp3 = "";

            if (VSConstants.S_OK == sol.GetSolutionInfo(out temp, out temp2, out temp3))
            {
                string[] add = sRelativeToSolution.Split(new Char[] { '\\' });
                sFullpath = temp;
                sFullpath = sFullpath.TrimEnd(new Char[] { '\\' });

                for (int i = 0; i < add.Length; i++)
                {
                    string tempstr = add[i];

                    // For example, the stored form of ..\p\P.csproj with doubled separators splits
                    // into .., empty, p, empty and P.csproj; with solution directory C:\s\sub it
                    // resolves to C:\s\p\P.csproj.
                    if (tempstr.Equals(".."))
                    {
                        int lastSlash = sFullpath.LastIndexOf('\\');
                        // When no backslash is left, the path becomes an empty string and the next
                        // part starts a new path.
                        if (lastSlash > 0)
                        {
                            sFullpath = sFullpath.Substring(0, sFullpath.LastIndexOf('\\'));
                        }
                        else
                        {
                            sFullpath = "";
                        }
                    }
                    else if (tempstr.Length > 0
                        || ((add.Length == i + 2) && add[i + 1].Length == 0)) // BUG# 9614 last entry is null char, but this has to be added to final string
                    {
                        // Reached for a non-empty part, or for an empty next-to-last part followed
                        // by an empty last part; that second case restores the trailing backslash
                        // written for directory paths, so w with a doubled separator becomes
                        // C:\s\w\.
                        if (sFullpath.Length > 0)
                        {
                            sFullpath += "\\";
                        }
                        sFullpath += tempstr;
                    }
                }
            }
            return sFullpath;
        }

        // Same algorithm as GetRelativeProjectFileNameToSolution, applied to an arbitrary file
        // path; used to store excluded files.
        public string GetFilePathRelativeToSolution(string sFullPath)
        {
            string projRelativeFilename = "";
            string solutionFilename = GetSolutionFileName();

            // As for projects, an http URL keeps only the segment at index 3 after splitting on
            // slashes, prefixed with ./.
            if (sFullPath.StartsWith("http://"))
            {
                string[] urlSplit = sFullPath.Split(new Char[] { '/' });
                projRelativeFilename = "./" + urlSplit[3];
                return projRelativeFilename;
            }
            // BUG# 9614 if the project is ftp project, return empty string for project directory
            if (sFullPath.StartsWith("ftp://"))
            {
                return projRelativeFilename;
            }

            // Otherwise, try to marshal a relative filepath (if the solution and project are in different drives the result is not valid
            if (solutionFilename != null && sFullPath != null && !solutionFilename.Equals("") && !sFullPath.Equals(""))
            {
                string[] solutionSplit = solutionFilename.Split(new Char[] { '\\' });
                string[] filenameSplit = sFullPath.Split(new Char[] { '\\' });

                // Get the length of the full path string
                int solutionLength = solutionSplit.Length - 1;
                int filenameLength = filenameSplit.Length - 1;

                // all but the terminal element
                if (filenameSplit[filenameLength].Length == 0)
                    filenameLength--;

                int iStep;
                // Step over the common start path
                for (iStep = 0; iStep < solutionLength; iStep++)
                {
                    if ((iStep > filenameLength)
                        || (iStep != 0 && !solutionSplit[iStep].Equals(filenameSplit[iStep]))
                        || (iStep == 0 && !solutionSplit[iStep].Equals(filenameSplit[iStep], StringComparison.CurrentCultureIgnoreCase)))
                        break;
                }

                int diffs = solutionLength - iStep;

                // add as many of these as necessary to descend out of the branch
                // If there is not a common path, we suggest going all the way to the root
                if (diffs != 0)
                {
                    diffs = diffs - diffs + diffs;
                    for (int i = 0; i < diffs; i++)
                    {
                        projRelativeFilename += "..\\\\";
                    }
                }

                // And then add the diddly bits from the temp project path
                while (iStep <= filenameSplit.Length - 1)
                {
                    projRelativeFilename += filenameSplit[iStep];

                    if (iStep != filenameLength)
                    {
                        projRelativeFilename += "\\\\";
                    }

                    iStep++;
                }
            }

            return projRelativeFilename;
        }

        // Turn an *solution-relative-filepath* into a full filepath ie: ../eh/whatever.hpp window_manager.cpp BECOMES C:\dev\gui...
        public string GetFullFilePathFromPathRelativeToSolution(string sRelative)
        {
            // Excluded files are resolved with the same routine as project paths.
            return GetFullProjectFileNameFromRelativeToSolution(sRelative);
        }

        // Collects the selected hierarchies that implement IVsSccProject2 as a set;
        // solutionSelected becomes true when any selected node has no hierarchy or its hierarchy
        // is an IVsSolution. The list is taken by reference but not changed.
        internal Hashtable GetSelectedHierarchies(ref IList<VSITEMSELECTION> sel, out bool solutionSelected)
        {
            solutionSelected = false;
            Hashtable files = new Hashtable();

            foreach (VSITEMSELECTION selectedNode in sel)
            {
                if ((selectedNode.pHier == null) || selectedNode.pHier is IVsSolution)
                {
                    solutionSelected = true;
                }

                if (selectedNode.pHier is IVsSccProject2)
                {
                    files[selectedNode.pHier] = true;
                }
            }
            return files;
        }

        // Returns one root entry for the solution, with a null hierarchy, followed by one root
        // entry per loaded project that implements IVsSccProject2.
        public IList<VSITEMSELECTION> GetAllMajorNodes()
        {
            IList<VSITEMSELECTION> majorNodes = new List<VSITEMSELECTION>();

            VSITEMSELECTION vsItemSelection;
            vsItemSelection.itemid = 0xfffffffe;
            vsItemSelection.pHier = null;
            majorNodes.Add(vsItemSelection);

            Hashtable controllableHierarchies = GetLoadedControllableProjectsEnum();
            foreach (IVsHierarchy hier in controllableHierarchies.Keys)
            {
                // The struct is copied into the list on each Add, so reusing the local does not
                // alter entries already added.
                vsItemSelection.pHier = hier;
                vsItemSelection.itemid = 0xfffffffe;
                majorNodes.Add(vsItemSelection);
            }

            return majorNodes;
        }

        #region Gets the selected files in controller projects called from a wide variety of places
        // Convenience overload without special-file fallback; the selected nodes are discarded.
        internal IList<string> GetSelectedFilesInControlledProjects()
        {
            bool badFromSpecial = true;

            IList<VSITEMSELECTION> selectedNodes = null;
            return GetSelectedFilesInControlledProjects(out selectedNodes, false, out badFromSpecial);
        }

        // Returns the files and the selected nodes, without special-file fallback.
        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes)
        {
            bool badFromSpecial = true;
            
            return GetSelectedFilesInControlledProjects(out selectedNodes, false, out badFromSpecial);
        }

        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial)
        {
            bool bad = true;
            return GetSelectedFilesInControlledProjects(out selectedNodes, true, out bad);
        }

        // Uses the special-file fallback and reports through isSpecial whether it was used.
        internal IList<string> GetSelectedFilesInControlledProjects(out bool isSpecial)
        {
            IList<VSITEMSELECTION> selectedNodes = null;
            return GetSelectedFilesInControlledProjects(out selectedNodes, true, out isSpecial);
        }

        // For now, will only return the first special file selected.
        // Getting the selected Node(s) using the _selectionManager.GetSelectedNodes()
        // yields only one item when right click a special node. 
        internal IList<string> GetSelectedSpecialFiles()
        {
            // Looks at the first selected node only: its parent's first source-control file is
            // queried for special files, and those matching the node's canonical name, ignoring
            // case, are returned. Exceptions are swallowed, leaving whatever was found.
            IList<string> files = new List<string>();
            // BUG# 10514 - try/catch
            try
            {
                IList<VSITEMSELECTION> selectedNodes = _selectionManager.GetSelectedNodes();
                if (selectedNodes.Count > 0)
                {
                    VSITEMSELECTION vsItemSelection = selectedNodes[0];
                    IVsSccProject2 proj = vsItemSelection.pHier as IVsSccProject2;

                    if (null != proj)
                    {
                        uint itemid = vsItemSelection.itemid;
                        string filename;
                        vsItemSelection.pHier.GetCanonicalName(itemid, out filename);
                        CALPOLESTR[] pathStringsArray = new CALPOLESTR[1];
                        CADWORD[] cookieDwordsArray = new CADWORD[1];
                        pathStringsArray[0].cElems = 0;
                        cookieDwordsArray[0].cElems = 0;

                        // Get the "real" parent Item 
                        uint realItemid = 0;
                        object o = null;
                        // The parent id may come back boxed as int or uint; any other result
                        // leaves 0.
                        selectedNodes[0].pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Parent, out o);
                        if (o is int)
                        {
                            realItemid = (uint)(int)o;
                        }
                        else if (o is uint)
                        {
                            realItemid = (uint)o;
                        }

                        // Now get the real 
                        if (VSConstants.S_OK == proj.GetSccFiles(realItemid, pathStringsArray, cookieDwordsArray))
                        {
                            IntPtr bstrPtr = Marshal.ReadIntPtr(pathStringsArray[0].pElems, 0);
                            string path = Marshal.PtrToStringAuto(bstrPtr);

                            // Handle the special files capabilities 
                            if (cookieDwordsArray.Length > 0 && cookieDwordsArray[0].cElems > 0)
                            {
                                int hasSpecialFiles = Marshal.ReadInt32(cookieDwordsArray[0].pElems, 0);
                                if (0 != hasSpecialFiles)
                                {
                                    // if we hit this code, the item has special files
                                    CALPOLESTR[] specialPathStringsArray = new CALPOLESTR[1];
                                    CADWORD[] specialCookieDwordsArray = new CADWORD[1];
                                    proj.GetSccSpecialFiles(realItemid, path, specialPathStringsArray, specialCookieDwordsArray);
                                    for (int j = 0; j < specialPathStringsArray[0].cElems; ++j)
                                    {
                                        IntPtr specialBstrPtr = Marshal.ReadIntPtr(specialPathStringsArray[0].pElems, (j * IntPtr.Size));
                                        string sspath = Marshal.PtrToStringAuto(specialBstrPtr);
                                        if (0 == String.Compare(sspath, filename, true)) // need to do a filename compare
                                        {
                                            files.Add(sspath);
                                        }
                                        Marshal.FreeCoTaskMem(specialBstrPtr);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return files;
        }
 
        // Main selection-to-files routine. A selection that includes the solution is replaced by
        // the solution root, when the solution is controlled, and the root of each controlled
        // loaded project; files are then collected per node, with the solution file path standing
        // for any node whose hierarchy is not an IVsSccProject2. If no files result and
        // checkIsSpecial is set, the special files of the first selected node are returned
        // instead.
        internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial, out bool isSpecial)
        {
            IList<string> files = new List<string>();

            selectedNodes = _selectionManager.GetSelectedNodes();

            bool checkSolutionFilesOnly;
            Hashtable selectedHierarchyList = GetSelectedHierarchies(ref selectedNodes, out checkSolutionFilesOnly);

            // For example, selecting the solution with project A controlled and B not gives nodes
            // for the solution root (if the solution is controlled) and A's root, and files for
            // the solution file plus all of A's files.
            if (checkSolutionFilesOnly)
            {
                selectedNodes = new List<VSITEMSELECTION>();

                if (providerService.IsProjectControlled(null))
                {
                    IVsHierarchy vsHierInstance = GetSolutionHierarchy();
                    VSITEMSELECTION vsItemSelection;
                    vsItemSelection.pHier = vsHierInstance;
                    vsItemSelection.itemid = 0xfffffffe;
                    selectedNodes.Add(vsItemSelection);
                }

                Hashtable loadedProjects = GetLoadedControllableProjectsEnum();

                foreach (IVsHierarchy hier in loadedProjects.Keys)
                {
                    if (providerService.IsProjectControlled(hier))
                    {
                        VSITEMSELECTION vsItemSelection;
                        vsItemSelection.pHier = hier;
                        vsItemSelection.itemid = 0xfffffffe;
                        selectedNodes.Add(vsItemSelection);
                    }
                }
            }
            
            // Populate Files()  
            if (checkSolutionFilesOnly || selectedHierarchyList.Count > 0)
            {
                // With no solution selected and no selected hierarchy that implements
                // IVsSccProject2, no files are collected here.
                foreach (VSITEMSELECTION selectedNode in selectedNodes)
                {
                    IVsSccProject2 p = selectedNode.pHier as IVsSccProject2;
                    if (null == p)
                    {
                        files.Add(GetSolutionFileName());
                    }
                    else
                    {
                        // Files come from the node and every member item beneath it, so selecting
                        // a folder selects its contents.
                        IList<string> filenames = GetProjectFiles(p, selectedNode.itemid);
                        foreach (string filename in filenames)
                        {
                            files.Add(filename);
                        }
                    }
                }
            }

            // isSpecial is true only when the fallback ran and found at least one file.
            if( (files.Count == 0) && (checkIsSpecial != false))
            {
                files = GetSelectedSpecialFiles();
                isSpecial = files.Count > 0;
            }
            else
            {
                isSpecial = false;
            }

            return files;
        }

        // Per-hierarchy form of the routine above, with the same solution expansion: the table
        // maps each node's hierarchy to a list of its files, and the solution flag is returned.
        // Every selected node is processed, even when none implements IVsSccProject2.
        private void GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, out Hashtable files, out bool bSolutionSelected)
        {
            files = new Hashtable();
            selectedNodes = _selectionManager.GetSelectedNodes();
            bool checkSolutionFilesOnly;
            GetSelectedHierarchies(ref selectedNodes, out checkSolutionFilesOnly);
            bSolutionSelected = checkSolutionFilesOnly;

            if (checkSolutionFilesOnly)
            {
                selectedNodes = new List<VSITEMSELECTION>();

                if (providerService.IsProjectControlled(null))
                {
                    IVsHierarchy vsHierInstance = GetSolutionHierarchy();
                    VSITEMSELECTION vsItemSelection;
                    vsItemSelection.pHier = vsHierInstance;
                    vsItemSelection.itemid = 0xfffffffe;
                    selectedNodes.Add(vsItemSelection);
                }

                Hashtable loadedProjects = GetLoadedControllableProjectsEnum();

                foreach (IVsHierarchy hier in loadedProjects.Keys)
                {
                    if (providerService.IsProjectControlled(hier))
                    {
                        VSITEMSELECTION vsItemSelection;
                        vsItemSelection.pHier = hier;
                        vsItemSelection.itemid = 0xfffffffe;
                        selectedNodes.Add(vsItemSelection);
                    }
                }
            }
            // A null hierarchy only occurs in selections that set the solution flag, and those
            // were replaced above, so no null key reaches the table.
            foreach (VSITEMSELECTION selectedNode in selectedNodes)
            {
                List<string> selectedFiles = null;
                if (files.Contains(selectedNode.pHier))
                {
                    selectedFiles = files[selectedNode.pHier] as List<string>;
                }
                else
                {
                    selectedFiles = new List<string>();
                    files.Add(selectedNode.pHier, selectedFiles);
                }

                IVsSccProject2 p = selectedNode.pHier as IVsSccProject2;
                if (p == null)
                {
                    selectedFiles.Add(GetSolutionFileName());
                }
                else
                {
                    IList<String> filenames = GetProjectFiles(p, selectedNode.itemid);
                    foreach (string filename in filenames)
                    {
                        selectedFiles.Add(filename);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        ///  This function returns a hashtable of the selected nodes and the nodes below them,
        ///  grouped by their hierarchy.
        /// </summary>
        public Hashtable GetTableOfNodesFromNodes(IList<VSITEMSELECTION> selectedNodes)
        {
            // Expands each selected node through ProcessNodeRecursively into a table from
            // hierarchy to the distinct nodes beneath it that carry files.
            Hashtable filesVsHierarchy = new Hashtable();

            foreach (VSITEMSELECTION currentNode in selectedNodes)
            {
                ProcessNodeRecursively(currentNode, filesVsHierarchy);
            }

            return filesVsHierarchy;
        }

        // Adds the node to its hierarchy's list when it is a root or has source-control files,
        // then visits its first child and each following sibling. Folders without files are left
        // out but their contents are still visited. For example, root R, folder F without files
        // and file a.cs inside F give R and a.cs.
        public void ProcessNodeRecursively(VSITEMSELECTION node, Hashtable nodes)
        {
            IVsHierarchy parentVsHierarchy = node.pHier;
            uint currentID = 0;

            if (0xfffffffe == node.itemid || 0 < GetNodeFiles(parentVsHierarchy, node.itemid).Count)
            {
                // we do not want to display folders since SCC API does not provide status for folders
                // we may want to check for nodes without files, but for now we filter those out to match the OPM API
                // implementation
                List<VSITEMSELECTION> vsItemWrappers = null;
                if (nodes.ContainsKey(parentVsHierarchy))
                {
                    vsItemWrappers = nodes[parentVsHierarchy] as List<VSITEMSELECTION>;
                }
                else
                {
                    vsItemWrappers = new List<VSITEMSELECTION>();
                    nodes.Add(parentVsHierarchy, vsItemWrappers);
                }
                // Nodes reached from more than one starting node are stored once.
                if (!vsItemWrappers.Contains(node))
                {
                    vsItemWrappers.Add(node);
                }
            }

            if (GetFirstChildNode(parentVsHierarchy, node.itemid, out currentID))
            {
                if (UInt32.MaxValue == currentID && GetNodeFiles(parentVsHierarchy, node.itemid).Count > 0)
                {
                    // Bug 3694, we need to trap a special case for individial File nodes within a 
                    // Website scaffolded project, which are one-level deep children of the Site Folder node, ugh.
                    List<VSITEMSELECTION> vsItemWrappers = null;
                    if (nodes.ContainsKey(parentVsHierarchy))
                    {
                        vsItemWrappers = nodes[parentVsHierarchy] as List<VSITEMSELECTION>;
                    }
                    else
                    {
                        vsItemWrappers = new List<VSITEMSELECTION>();
                        nodes.Add(parentVsHierarchy, vsItemWrappers);
                    }
                    if (!vsItemWrappers.Contains(node))
                    {
                        vsItemWrappers.Add(node);
                    }
                    return;
                }

                VSITEMSELECTION vsItemSelection;
                vsItemSelection.itemid = currentID;
                vsItemSelection.pHier = parentVsHierarchy;
                while (vsItemSelection.itemid != UInt32.MaxValue)
                {
                    ProcessNodeRecursively(vsItemSelection, nodes);

                    uint nextID = 0;
                    if (!GetNextSiblingNode(parentVsHierarchy, vsItemSelection.itemid, out nextID))
                    {
                        break;
                    }
                    vsItemSelection.itemid = nextID;
                }
            }
        }

        /// <summary>
        /// Returns true if a solution is open in the current environment
        /// </summary>
        internal bool IsThereASolution()
        {
            // True when GetSolutionFileName returns a path; command handlers return early
            // otherwise.
            return (GetSolutionFileName() != null);
        }

        //GetFileStatus iterates over the list of files in the files list to retrieve the liasey between file(path)/status
        private void GetFileStatus(List<string> files, List<SSCMVSIPFileStatus> fileStatus)
        {
            // Appends one status per file, in file order, from the solution cache.
            foreach (string file in files)
            {
                fileStatus.Add(providerService.SolutionCache.GetFileStatusForFile(file));
            }
        }

        // Returns the main IDE window handle from the DTE, or IntPtr.Zero when the DTE or its main
        // window is not available; dialogs and service calls use it as their owner.
        public System.IntPtr GetMainWindowPtr()
        {
            System.IntPtr winPtr = IntPtr.Zero;

            // BUG# This DTE exists to get around the problem of having to use the SVsShellDebugger interface in Checkin for which you need the Window Pointer, but 
            // using the SVsShellDebugger Menu interface results in a "bad activate" error every time a big bucket dialog has been activated.... ugh.
            // BUGS 4763, 4485: MainWindow pointer: Up-down watch control on ProjectProperties page causes a crash when used by itself in a Generic MakeFile Project
            DTE dte = GetService<DTE, DTE>();

            if (null != dte)
            {
                EnvDTE.Window mainwin = dte.MainWindow;
                if (null != mainwin)
                {
                    winPtr = new System.IntPtr(mainwin.HWnd);
                }
            }

            return winPtr;
        }

        // Shows the full exception text, including the stack trace, in a modal message box;
        // LogException is the non-interactive alternative.
        public void HandleException(System.Exception ex)
        {
            MessageBox.Show(ex.ToString());
        }

        // Lets callers ask the selection manager to re-evaluate which commands are enabled.
        public void UpdateCommandEnabling()
        {
            _selectionManager.UpdateCommandEnabling();
        }

        // GetFirstChildNode returns true if there is a child
        private bool GetFirstChildNode(IVsHierarchy pHier, uint itemid, out uint firstChild)
        {
            // Returns true and sets firstChild when the hierarchy reports a child. The property
            // may arrive boxed as int or uint; an int of -1 converts to UInt32.MaxValue, the
            // no-item id, so both encodings of no child give false. A null hierarchy also gives
            // false.
            object o = null;

            firstChild = UInt32.MaxValue;
            if (null != pHier)
            {
                if (VSConstants.S_OK == pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_FirstChild, out o))
                {
                    if (o is int)
                    {
                        firstChild = (uint)(int)o;
                    }
                    else if (o is uint)
                    {
                        firstChild = (uint)o;
                    }
                }
            }
            return (UInt32.MaxValue != firstChild);
        }

        //GetNextSiblingNode returns true if there is a sibling node (passed by reference)
        private bool GetNextSiblingNode(IVsHierarchy pHier, uint itemid, out uint nextSibling)
        {
            // Same int-or-uint handling as GetFirstChildNode, returning false when no sibling
            // follows.
            object o = null;

            nextSibling = UInt32.MaxValue;
            if (VSConstants.S_OK == pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_NextSibling, out o))
            {
                if (o is int)
                {
                    nextSibling = (uint)(int)o;
                }
                else if (o is uint)
                {
                    nextSibling = (uint)o;
                }
            }
            return (UInt32.MaxValue != nextSibling);
        }

        //GetNodeIsContainer returns true if the node is a container
        private bool GetNodeIsContainer(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)__VSHPROPID.VSHPROPID_Container);
        }

        //GetNodeIsExpandable returns true if the node is expandable
        private bool GetNodeIsExpandable(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)__VSHPROPID.VSHPROPID_Expandable);
        }

        //GetNodeIsNonMember returns true if the node is the non-member (grayed-out) kind
        private bool GetNodeIsNonMember(IVsHierarchy pHier, uint itemid)
        {
            return GetHierarchyProperty(pHier, itemid, (int)__VSHPROPID.VSHPROPID_IsNonMemberItem);
        }

        // GetHierarchyProperty is an abstraction over the management of the callee returning the appropriate boolean value
        private bool GetHierarchyProperty(IVsHierarchy pHierarchy, uint itemid, int property)
        {
            // Reads a property as a flag: a bool is used as it is, a non-zero int or uint counts
            // as true, and a failed call or any other type gives false.
            object o = null;
            bool result = false;
            if (VSConstants.S_OK == pHierarchy.GetProperty(itemid, property, out o))
            {
                if (o is bool)
                {
                    result = (bool)o;
                }
                else if (o is int)
                {
                    result = (int)o != 0;
                }
                else if (o is uint)
                {
                    result = (uint)o != 0;
                }
            }
            return result;
        }

        #endregion

        #region Menu Item Command Handlers

        /// <summary>
        /// Loads the pending changes settings from the registry
        /// </summary>
        public void LoadPendingChangesWindowSettings()
        {
            // Restores the remembered visibility of the pending-changes window. An inactive
            // provider forces it off; otherwise the registry value is read, defaulting to true
            // when none was saved. Exceptions are only traced.
            try
            {
                if (!providerService.Active)
                {
                    showingPendingChangesWindow = false;
                    return;
                }
                // opens the registry subkey, or creates it if it does not exist
                RegistryKey aKey = Registry.CurrentUser.CreateSubKey(registryPath);
                // The value is saved as 0 or 1, and Convert.ToBoolean turns any non-zero number
                // into true.
                showingPendingChangesWindow = Convert.ToBoolean(aKey.GetValue("ShowPendingChangesWindow", true));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception has been thrown in SSCMVSIPProvider::LoadPendingChangesWindowSettings() of type " + e.ToString());
            }
        }

        /// <summary>
        /// Saves the pending changes settings to the registry
        /// </summary>
        public void SavePendingChangesWindowSettings()
        {
            try
            {
                // Nothing is saved unless the provider is active and the solution cache has a
                // controllable object.
                if (!providerService.Active || !providerService.GetSolutionCache().DoesControllableObjectExist())
                {
                    // seems dumb to keep track of PendingChangesWindow if we
                    // don't have a controllable solution open...
                    return;
                }
                // The saved value reflects the frame's real visibility at this moment and also
                // updates the in-memory flag.
                showingPendingChangesWindow = PendingChangesWindowIsVisible();

                // opens the registry subkey, or creates it if it does not exist
                RegistryKey aKey = Registry.CurrentUser.CreateSubKey(registryPath);
                aKey.SetValue("ShowPendingChangesWindow", Convert.ToInt32(showingPendingChangesWindow));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception has been thrown in SSCMVSIPProvider::SavePendingChangesWindowSettings() of type " + e.ToString());
            }
        }

        /// <summary>
        /// This method will tell you if the Issue Management plug-in is currently active in Surround SCM.
        /// If not, typically you would need to use the Bugtraq plug-in, but the Issue Management plug-in will trump Bugtraq support once it is enabled.
        /// If this function returns true then you need to refrain from using Bugtraq inside Surround SCM, you need to use Issue Management.
        /// </summary>
        public bool IsIssuePlugInActive()
        {
            // Delegates to the provider service.
            return providerService.IsIssuePlugInActive();
        }

        /// <summary>
        /// Allow access to the TestTrack integration configuration 
        /// </summary>
        public bool IsTestTrackIntegrationEnabled()
        {
            return providerService.IsTestTrackIntegrationEnabled();
        }

        // Delegates to the provider service's excluded-file check.
        public bool isFileExcluded(string file)
        {
            return providerService.isFileExcluded(file);
        }

        // Excludes the selected files. The solution file is passed through QuerySaveFile first,
        // then the files of the selected controlled nodes go to the service together with the
        // nodes.
        internal void ExcludeFromSurround(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> selectedNodes;
            IVsSolution sol = GetSolution();

            // save the solution file if it is dirty so we don't lose all data.
            string filename = GetSolutionFileName();
            uint editable;
            if (filename != null)
            {
                providerService.QuerySaveFile(filename, 0, null, out editable);
            }

            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);

            List<string> filesToProcess = new List<string>(files);

            // As in the other list commands, the service runs whenever anything is selected.
            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.ExcludeFromSurround(filesToProcess, ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        // Same flow as ExcludeFromSurround, calling the service's BindToSurround instead.
        internal void BindToSurround(System.Object sender, System.EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> selectedNodes;
            IVsSolution sol = GetSolution();

            // save the solution file if it is dirty so we don't lose all data.
            string filename = GetSolutionFileName();
            uint editable;
            if (filename != null)
            {
                providerService.QuerySaveFile(filename, 0, null, out editable);
            }

            IList<string> files = GetSelectedFilesInControlledProjects(out selectedNodes);

            List<string> filesToProcess = new List<string>(files);

            if (_selectionManager.SelectionCount > 0)
            {
                try
                {
                    providerService.BindToSurround(filesToProcess, ref selectedNodes);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }
        #endregion

        #region Logging Methods

        // Fetched lazily from the global activity-log service; a null result, or one left by a
        // caught exception, keeps the field null so the lookup is tried again on the next access.
        public IVsActivityLog Logger
        {
            get
            {
                if (null == _log)
                {
                    try
                    {
                        _log = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
                    }
                    catch
                    {
                        // This should never fail, but if it does we don't want this to throw exceptions for the rest of the plugin lifetime...
                        _log = null;
                    }
                }

                return _log;
            }
        }

        public void LogMessage(string sMessage)
        {
            if (null != Logger)
            {
                // Entries carry this object's ToString as their source; nothing is written when no
                // log is available.
                Logger.LogEntry((uint)(__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION), this.ToString(), sMessage);
            }
        }

        public void LogError(string sError)
        {
            if (null != Logger)
            {
                Logger.LogEntry((uint)(__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR), this.ToString(), sError);
            }
        }

        public void LogException(System.Exception exception)
        {
            if (null != exception)
            {
                // The message text and stack trace are joined with a newline and logged as an
                // error; a null exception is ignored.
                string sMessage = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
                LogError(sMessage);
            }
        }
        #endregion


        #region Member Variables

        // Static, so every package instance shares the same options; the check-in and check-out
        // handlers update its silent flags and persist them with WriteSettingsToRegistry.
        private static SSCMVSIPOptions userOptions = new SSCMVSIPOptions();

        #endregion
    }
}
