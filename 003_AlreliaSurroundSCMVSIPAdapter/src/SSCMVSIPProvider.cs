using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using Aga.Controls.Tree;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel.Design;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	///
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside Microsoft.VisualStudio.Shell
	/// which is a pre-defined implementation of the IVsPackage interface and some other common
	/// interfaces a package will need.
	/// </summary>
	[InstalledProductRegistration(false, "#110", "#112", "2024.1.0.5", IconResourceID = 400)]
	// This attribute is needed to let the shell know that this package exposes some menus.
	[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
	[ProvideLoadKey("Standard", "2008", "Surround SCM", "Alrelia Software", 113)]
	// This attribute is needed to register the information about the menus exposed by this package.
	[ProvideMenuResource(1000, 9)]
	// And these are needed to register the details about the tool windows that this package manages.
	[ProvideToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), Style = VsDockStyle.MDI, Window = "34e76e81-ee4a-11d0-ae2e-00a0c90fffc3")]
	[ProvideToolWindowVisibility(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), "965dac25-0ce4-471a-94e6-74a9859e7e64")]
	[ProvideToolWindow(typeof(SSCMVSIPOutputToolWindow))]
	[ProvideToolWindowVisibility(typeof(SSCMVSIPOutputToolWindow), "0e7f3902-aaef-4500-b20a-c922fe4e1e8e")]
	// This attribute registers our options page type for the Tools->Options dialog
	[ProvideOptionPage(typeof(SSCMVSIPToolsOptions), "Source Control", "Environment Settings", 0, 0, false)]
	// And register our new options page as a child of the package's options node in the options tree
	[ProvideSSCMVSIPToolsOptionsVisibility("Source Control", "Environment Settings", "965dac25-0ce4-471a-94e6-74a9859e7e64")]
	// This attribute registers our custom service so that other packages can connect to it
	[ProvideService(typeof(SSCMVSIPProviderService), ServiceName = "Surround SCM Integration", IsAsyncQueryable = true)]
	// This attribute identifies the provider type and the menuResourceID that we use for the provider type
	[ProvideSSCMVSIPProvider("Surround SCM Integration Provider", "ProviderTitle")]
	// This indicates the conditions under which to load this package
	[ProvideAutoLoad("965dac25-0ce4-471a-94e6-74a9859e7e64", Microsoft.VisualStudio.Shell.PackageAutoLoadFlags.BackgroundLoad)]
	[ProvideSSCMVSIPSolutionProps("SurroundSCMIntegrationSolutionProperties")]
	[Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
	public sealed class SSCMVSIPProvider : AsyncPackage, IVsPersistSolutionProps, IVsPersistSolutionOpts
	{
		// Define a constant to store the bitmap ID
		// must match the resource id of the bitmap id for the package menu
		private const int bitmapResourceID = 300;

		/// <summary>
		/// Provider identity string; the text after the colon is the same GUID as the package Guid
		/// attribute, so both must change together.
		/// </summary>
		private const string strProviderName = "Surround SCM Integration:{965dac25-0ce4-471a-94e6-74a9859e7e64}";
		/// <summary>
		/// Key under which solution properties are saved and read back; ReadSolutionProps acts only
		/// when the incoming key equals this one.
		/// </summary>
		private const string strSolutionPersistanceKey = "SurroundSCMIntegrationSolutionProperties";
		/// <summary>
		/// Key for the per-user options stream that holds the offline project list.
		/// </summary>
		private const string strSolutionUserOptionsKey = "SurroundSCMIntegration";
		
		public const string strSolutionControlledProperty = "SurroundSCMIntegrationSolutionIsControlled";
		private const string strSolutionBindingsProperty = "SurroundSCMIntegrationSolutionBindings";

		/// <summary>
		/// Count property written before the indexed per-project entries; readers loop from 0 to
		/// this count minus one.
		/// </summary>
		private const string strNumberOfProjects = "SurroundNumberOfProjects";
		/// <summary>
		/// Indexed project keys are formed by appending 0, 1, 2... to these prefixes, for example
		/// SurroundSCMIntegrationProjectName0.
		/// </summary>
		private const string strProjectControlledProperty = "SurroundSCMIntegrationProjectIsControlled";
		private const string strProjectNameProperty = "SurroundSCMIntegrationProjectName";
		private const string strProjectUniqueNameProperty = "SurroundSCMIntegrationProjectUniqueName";
		private const string strProjectPathProperty = "SurroundSCMIntegrationProjectPath";
			
		/// <summary>
		/// Count and indexed prefix for excluded files, numbered from 0 in the same way as
		/// projects.
		/// </summary>
		private const string strNumberOfExcludedFiles = "SurroundNumberOfExcludedFiles";
		private const string strSurroundExcludedFile = "SurroundExcludedFile";

		// hierarchy property id used to determine whether a node is a container
		private const int containerPropertyId = -2081;
		// command id sent to web project hierarchies to refresh their nodes
		private const uint refreshCommandId = 447;

		/// <summary>
		/// Created lazily by CreateVSIPProviderService when the service is first requested; it
		/// stays null when VS was started for a command-line build.
		/// </summary>
		private SSCMVSIPProviderService providerService = null;
		private SSCMVSIPOutputToolWindow outputWindow = null;

		private bool solutionHasDirtyProps = false;
		// sometimes VS can keep around old project properties (esp. after Save as/close+open), this is our way of forcing a clear
		private bool _forceClearSolutionProps = false;
		/// <summary>
		/// Static, so every package instance shares the same options object and its registry-backed
		/// silent-dialog flags.
		/// </summary>
		static SSCMVSIPOptions userOptions = new SSCMVSIPOptions();
		/// <summary>
		/// True only while ExecOpenFromSurround runs; ReadSolutionProps checks it to create project
		/// directories and get the project files.
		/// </summary>
		private bool _bOpeningProjectsFromSurround = false;

		// Solution Folder Project GUID
		private Guid guidSolutionFolderProject = new Guid("2150E333-8FDC-42a3-9474-1A3956D46DE8");

		// used to manage selection of files and projects
		private SSCMVSIPSelectionManager _selectionManager = null;

		// used to save the SCC default options
		public Hashtable _contextMenuDefaults = new Hashtable();

		// used for saving the state of the pending changes window
		bool showingPendingChangesWindow = false;
		// registry path to the pending changes window settings
		readonly string registryPath = @"Software\Microsoft\VisualStudio\8.0\SourceControl\SurroundOptions";

		//logger
		IVsActivityLog _log = null;
		
		/// <summary>
		/// Default constructor of the package.
		/// Inside this method you can place any initialization code that does not require
		/// any Visual Studio service because at this point the package object is created but
		/// not sited yet inside Visual Studio environment. The place to do all the other
		/// initialization is the Initialize method.
		/// </summary>
		public SSCMVSIPProvider()
		{
			// The output window object is built before the package is sited, but its pane is set
			// up only in InitializeAsync.
			outputWindow = new SSCMVSIPOutputToolWindow(this);
		}

		public SSCMVSIPProviderService Service
		{
			get 
			{ 
				return providerService; 
			}
		}

		public bool IsMainThread()
		{
			// The UI thread is treated as an STA thread that is not a pool thread; GetService uses
			// this test to pick synchronous or asynchronous lookup.
			var isMainThread = System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA;
			var isThreadPoolThread = System.Threading.Thread.CurrentThread.IsThreadPoolThread;
			return isMainThread && !isThreadPoolThread;
		}

		/// <summary>
		/// Finds the tool window that displays the Pending Checkins and Pending Adds tree views.
		/// </summary>
		public ToolWindowPane FindPendingChangesToolWindow()
		{
			// If we get a null back and create is set to true, FindToolWindow makes a call to CreateToolWindow
			ToolWindowPane windowPane = FindToolWindow(typeof(SSCMVSIPPendingCheckinsAddsToolWindow), 0, true);
			
			return windowPane;
		}
		
		/// <summary>
		/// Closes the Pending Changes window.
		/// </summary>
		public void HidePendingChangesToolWindow()
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();

			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			IVsWindowFrame windowFrame = (IVsWindowFrame)windowPane.Frame;
			// This will get called when the Pending Checkins tool window is closed (user clicks the 'x' on the tool window.)
			ErrorHandler.ThrowOnFailure(windowFrame.Hide());
		}

		/// <summary>
		/// Makes the Pending Changes window visible and calls UpdatePendingChangesToolWindow() to populate its data.
		/// </summary>
		public void ShowPendingChangesToolWindow(bool noRefresh)
		{
			// Returns at once unless the window was already marked as showing, so this overload
			// never opens a window the user has not shown.
			if (!showingPendingChangesWindow)
				return;

			showingPendingChangesWindow = true;

			ToolWindowPane windowPane = FindPendingChangesToolWindow();
	
			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			IVsWindowFrame windowFrame = (IVsWindowFrame)windowPane.Frame;

			// The control is initialised only when at least one loaded project implements
			// IVsSccProject2; with none the window frame is shown but not filled.
			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
				SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
				// Init and SetProvider run once per control; the Initialized flag stops a second
				// initialisation on later calls.
				if (!pcaWinPane.Initialized)
				{
					pcaWinPane.Init();
					pcaWinPane.SetProvider(this);
					pcaWinPane.Initialized = true;
				}
			}

			// This determines if the window is docked or floating.
			object docState;
			// The frame state decides how to show it: a docked frame is re-shown without taking
			// focus, a floating frame is shown normally.
			windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_WindowState, out docState);
			if (docState != null)
			{
				int docstate = (int)docState;
				switch (docstate)
				{
					// docked
					case (int)__WindowFrameState.WFS_Docked:
						// A positive result is not S_OK, so this branch runs only when IsVisible
						// reported something other than plain success.
						if (windowFrame.IsVisible() > 0)
							ErrorHandler.ThrowOnFailure(windowFrame.ShowNoActivate());

						break;

					// floating
					case (int)__WindowFrameState.WFS_Float:
					case (int)__WindowFrameState.WFS_FloatOwned:
					case (int)__WindowFrameState.WFS_FloatMinimized:
						ErrorHandler.ThrowOnFailure(windowFrame.Show());

						break;
				}
			}

			// The list is repopulated after the frame is shown, so the refresh draws into a
			// visible control.
			UpdatePendingChangesToolWindow(noRefresh);
		}

		/// <summary>
		/// Menu handler: marks the window as showing, then always re-runs Init and SetProvider,
		/// unlike the overload that takes noRefresh.
		/// </summary>
		internal void ShowPendingChangesToolWindow(object sender, System.EventArgs e)
		{
			// We can only have one toolpane.
			showingPendingChangesWindow = true;

			ToolWindowPane windowPane = FindPendingChangesToolWindow();
	
			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			IVsWindowFrame windowFrame = (IVsWindowFrame)windowPane.Frame;

			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
				SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
				pcaWinPane.Init();
				pcaWinPane.SetProvider(this);
				pcaWinPane.Initialized = true;
			}

			// This determines if the window is docked or floating.
			object docState;
			windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_WindowState, out docState);
			if (docState != null)
			{
				int docstate = (int)docState;
				switch (docstate)
				{
					// docked
					case (int)__WindowFrameState.WFS_Docked:
						if(windowFrame.IsVisible() > 0)
							ErrorHandler.ThrowOnFailure(windowFrame.ShowNoActivate());
						break;

					// floating
					case (int)__WindowFrameState.WFS_Float:
					case (int)__WindowFrameState.WFS_FloatOwned:
					case (int)__WindowFrameState.WFS_FloatMinimized:
						ErrorHandler.ThrowOnFailure(windowFrame.Show());
						break;
				}
			}

			// The full refresh is always requested when the user opens the window from the menu.
			UpdatePendingChangesToolWindow(false);
		}

		/// <summary>
		/// Updates the Pending Checkins and Pending Adds tree views.
		/// </summary>
		public void UpdatePendingChangesToolWindow(bool noRefresh)
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();
	
			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
				SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
				if (!pcaWinPane.Initialized)
				{
					pcaWinPane.Init();
					pcaWinPane.SetProvider(this);
					pcaWinPane.Initialized = true;
				}

				IVsSolution solution = GetSolution();

				// The tree is filled only with a valid connection and at least one controllable
				// object; otherwise it is cleared.
				if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && ProviderService.SolutionCache.DoesControllableObjectExist())
				{
					// Fix for 21376:  Calling plug-in CPI 'IsCheckedOut' and 'IsModified' methods during every UpdatePendingChangesToolWindow() call could cause 
					// infinite loop in VS if one of those checks  (e.g. bug tracker) causes VS to regain focus. Clearing the tool window first fixes that.
					pcaWinPane.ResetControl();

					// With noRefresh the control stays empty after the reset and no background
					// refresh starts.
					if (!noRefresh)
						pcaWinPane.RefreshThread(solution, controlledProjects, providerService.SolutionCache);
				}
				else
				{
					pcaWinPane.ResetControl();
				}
			}
		}

		/// <summary>
		/// Partial refresh: when the caller passes no nodes, they are found from the file paths,
		/// then grouped so each hierarchy is refreshed once.
		/// </summary>
		public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();
	
			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
			SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
			if (!pcaWinPane.Initialized)
			{
				pcaWinPane.Init();
				pcaWinPane.SetProvider(this);
				pcaWinPane.Initialized = true;
			}

			IVsSolution solution = GetSolution();

			if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && ProviderService.SolutionCache.DoesControllableObjectExist())
			{
				// A null list is replaced, and the ref parameter hands the filled list back to the
				// caller.
				if(nodesToRefresh == null)
					nodesToRefresh = new List<VSITEMSELECTION>();

				if (nodesToRefresh.Count < 1)
				{
					foreach (string filePath in filesToRefresh)
					{
						IList<VSITEMSELECTION> nodesToCheckForRefresh = providerService.GetControlledProjectsContainingFile(filePath);
						foreach (VSITEMSELECTION node in nodesToCheckForRefresh)
							nodesToRefresh.Add(node);
					}
				}
		
				Hashtable handledHierarchies = new Hashtable();
				foreach (VSITEMSELECTION vSel in nodesToRefresh)
				{
					// A null hierarchy stands for the solution; it is keyed by the IVsSolution
					// object so several solution nodes collapse to one entry.
					if (vSel.pHier == null && !handledHierarchies.ContainsKey(solution))
					{
						handledHierarchies.Add(solution, "solution");
					}
					else if (vSel.pHier != null && !handledHierarchies.ContainsKey(vSel.pHier))
					{
						handledHierarchies.Add(vSel.pHier, vSel);
					}
				}

				pcaWinPane.RefreshThreadPartial(solution, handledHierarchies, providerService.SolutionCache);
			}
			else
			{
				pcaWinPane.ResetControl();
			}
		}

		/// <summary>
		/// Refreshes only the given projects; each entry maps a hierarchy to a two-item list of its
		/// name and common file root.
		/// </summary>
		public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, IVsProject[] projects)
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();

			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
			SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
			if (!pcaWinPane.Initialized)
			{
				pcaWinPane.Init();
				pcaWinPane.SetProvider(this);
				pcaWinPane.Initialized = true;
			}

			IVsSolution solution = GetSolution();

			if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && ProviderService.SolutionCache.DoesControllableObjectExist())
			{
				Hashtable handledHierarchies = new Hashtable();

				for (int i = 0; projects != null && i < projects.Length; i++)
				{
					IVsHierarchy hier = projects[i] as IVsHierarchy;

					// items[0] is the root item returned first by the walk; a project whose root
					// is a non-member yields an empty list here.
					IList<uint> items = GetProjectItems(hier);
				
					object pvar = null;
					if (hier.GetProperty(items[0], (int)__VSHPROPID.VSHPROPID_Name, out pvar) == VSConstants.S_OK)
					{
						string projectRoot = DetermineRelativeProjectRoot(hier);
						// make sure that the same project is put on the refresh list only once.
						if (!handledHierarchies.ContainsKey(hier))
						{
							// 1st value is project name
							// 2nd value is project root
							List<string> projectProps = new List<string>();
							projectProps.Add((string)pvar);
							projectProps.Add(projectRoot);
							handledHierarchies.Add(hier, projectProps);
						}
					}
				}

				pcaWinPane.RefreshThreadPartial(solution, handledHierarchies, providerService.SolutionCache);
			}
			else
			{
				pcaWinPane.ResetControl();
			}
		}

		/// <summary>
		/// Does nothing if the control was never initialised, so marking cannot cause an early
		/// Init.
		/// </summary>
		public void MarkPendingChangesToolWindowAsUpdating()
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();

			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
				SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
				if (!pcaWinPane.Initialized)
				{
					return;
				}

				IVsSolution solution = GetSolution();

				if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && ProviderService.SolutionCache.DoesControllableObjectExist())
				{
					pcaWinPane.DoMarkAsUpdating(true);
				}
			}
		}

		/// <summary>
		/// Counterpart of MarkPendingChangesToolWindowAsUpdating; both apply the same connection
		/// and controllable-object checks.
		/// </summary>
		public void MarkPendingChangesToolWindowDoneUpdating()
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();

			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
				SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
				if (!pcaWinPane.Initialized)
				{
					return;
				}

				IVsSolution solution = GetSolution();

				if (ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && ProviderService.SolutionCache.DoesControllableObjectExist())
				{
					pcaWinPane.DoMarkAsUpdating(false);
				}
			}
		}

		/// <summary>
		/// Clears the Pending Checkins and Pending Adds tree views.
		/// </summary>
		public void ClearPendingChangesToolWindow()
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();
	
			if (windowPane == null || windowPane.Frame == null)
			{
				throw new COMException(VSPackage.CanNotCreateWindow);
			}

			SSCMVSIPPendingCheckinsAddsToolWindow pcaToolWindow = (SSCMVSIPPendingCheckinsAddsToolWindow)windowPane;
			SSCMVSIPPendingCheckinsAddsToolWindowControl pcaWinPane = pcaToolWindow.Window as SSCMVSIPPendingCheckinsAddsToolWindowControl;
			pcaWinPane.ResetControl();
		}

		/// <summary>
		/// Determines if the Pending Checkins Tool Window the the Pending Adds Tool Window are visible.
		/// </summary>
		/// <returns>true if either of the windows are visible, false otherwise.</returns>
		private bool PendingChangesWindowIsVisible()
		{
			ToolWindowPane windowPane = FindPendingChangesToolWindow();

			if (windowPane == null || windowPane.Frame == null)
			{
				throw new System.Runtime.InteropServices.COMException(VSPackage.CanNotCreateWindow);
			}

			IVsWindowFrame windowFrame = (IVsWindowFrame)windowPane.Frame;
			int status = windowFrame.IsVisible();

			// Only an exact S_OK from IsVisible counts as visible; any other code, positive or
			// negative, gives false.
			if (status == 0)	// VSConstants.S_OK
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Returns the IVsHierarchy for the current solution.
		/// Or null if there is no solution.
		/// </summary>
		/// <returns>the IVsHierarchy and out variable at position 0, or null if there isn't a solution open.</returns>
		public IVsHierarchy GetSolutionHierarchy()
		{
			// The solution service object also implements IVsHierarchy, so the same service cast
			// to that interface gives the solution hierarchy.
			return GetService<SVsSolution, IVsHierarchy>();
		}

		public IVsSolution GetSolution()
		{
		    return GetService<SVsSolution, IVsSolution>();
		}
		
		/// <summary>
		/// Blocks the calling thread on the async lookup through Result.
		/// </summary>
		public IVsSolution GetSolutionAsync()
		{
			IVsSolution solution = this.GetServiceAsync<SVsSolution, IVsSolution>().Result;
			return solution;
        }
		
		public IVsOutputWindow GetOutputWindowInterface()
		{
			return GetService<SVsOutputWindow, IVsOutputWindow>();
		}

		public IVsUIShellOpenDocument GetUIShellOpenDocument()
		{
			return GetService<IVsUIShellOpenDocument, IVsUIShellOpenDocument>();
		}

		public IVsTrackProjectDocuments2 GetTrackProjectDocuments()
		{
			return GetService<SVsTrackProjectDocuments, IVsTrackProjectDocuments2>();
		}

		public I GetService<T, I>() where T : class where I : class
		{
			// On the UI thread the service is fetched directly; on any other thread the caller
			// blocks on the asynchronous lookup.
			return (IsMainThread() ? this.GetService(typeof(T)) : this.GetServiceAsync<T, I>().Result) as I;
		}

		public async Task<I> GetServiceAsync<T, I>() where T : class where I : class
		{
			return (await base.GetServiceAsync(typeof(T))) as I;
		}
		/// <summary>
		/// async void: the caller does not wait for the switch to the main thread, and exceptions
		/// here cannot be caught by the caller.
		/// </summary>
		public async void CheckWorkerThread(CancellationToken cancellationToken)
		{
			await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
		}
		
		protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
		{
			try
			{
				await base.InitializeAsync(cancellationToken, progress);
				// The service, menu and selection setup below needs the UI thread.
				await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
				IVsAppCommandLine cmdLine = GetService<SVsAppCommandLine, IVsAppCommandLine>();
				// Each GetOption call sets the flag to nonzero when that switch is on the command
				// line; a later switch is checked only while none was found.
				int openingInstanceOfVS = 0;
				if (openingInstanceOfVS == 0) cmdLine.GetOption("build", out openingInstanceOfVS, out _);
				if (openingInstanceOfVS == 0) cmdLine.GetOption("rebuild", out openingInstanceOfVS, out _);
				if (openingInstanceOfVS == 0) cmdLine.GetOption("clean", out openingInstanceOfVS, out _);
				if (openingInstanceOfVS == 0) cmdLine.GetOption("deploy", out openingInstanceOfVS, out _);
				// Under /build, /rebuild, /clean or /deploy no provider service, commands,
				// selection events or provider registration are set up.
				if (openingInstanceOfVS == 0)
				{
					// Deferred creation: the factory runs on first request, and the last argument
					// promotes the service to the parent container.
					AddService(typeof(SSCMVSIPProviderService), CreateVSIPProviderService, true);
					OleMenuCommandService mcs = GetService<IMenuCommandService, OleMenuCommandService>();
					_selectionManager = new SSCMVSIPSelectionManager(this, mcs);
					_selectionManager.InitializeCommands();
					// Get notified when selection changes
					IVsMonitorSelection shellMonitor = GetService<SVsShellMonitorSelection, IVsMonitorSelection>();
					uint cookie;
					// The cookie is not kept, so the selection events are never unadvised by this
					// class.
					shellMonitor.AdviseSelectionEvents(_selectionManager, out cookie);
					// We need to register as a source control provider. To do that we
					// need the IVsRegisterScciProvider interface, which is a service provided by
					// the VS shell but also implemented by some other managed packages (like database package)
					IVsRegisterScciProvider rscp = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
					// Registration makes this package a source control provider; ReadSolutionProps
					// registers it again when a controlled solution loads.
					rscp.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);
					//Initialize Output Window Pane
					outputWindow.InitializePane();
				}
			}
			catch (Exception e)
			{
				LogException(e);
				// throw e resets the stack trace; the full trace is already written to the
				// activity log by LogException.
				throw e;
			}
		}

		private async Task<object> CreateVSIPProviderService(IAsyncServiceContainer container, CancellationToken cancellationToken, Type serviceType)
		{
            // Only a request made to this package creates the service; the instance is also kept
            // in providerService for direct use.
            if (serviceType != null && container == this)
            {
				providerService = new SSCMVSIPProviderService(this);
				return providerService;
			}

			// if we fall to this point, we don't recognize the service asked for.
			// this service should never get created.
			return null;
		}

		/// <summary>
		/// This property returns the name as the provider service.
		/// </summary>
		public string ProviderName
		{
			get
			{
				return strProviderName;
			}
		}
		#region commandhandbler support

		internal void ExecAdd(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			bool solutionSelected;

			IList<VSITEMSELECTION> verifiedNodes = _selectionManager.GetSelectedNodes();
			// Returns only projects implementing IVsSccProject2; solutionSelected is set when a
			// node has a null hierarchy or is the solution itself.
			Hashtable nodes = GetSelectedHierarchies(ref verifiedNodes, out solutionSelected);

			Hashtable projectsToBeAdded = new Hashtable();

			// Selecting the solution widens the request to every loaded controllable project.
			if (solutionSelected)
			{
				nodes = GetLoadedControllableProjectsEnum();
			}

			// Only uncontrolled projects are passed on; projects already controlled are left out.
			foreach (IVsHierarchy hier in nodes.Keys)
			{
				if (!providerService.IsProjectControlled(hier))
				{
					projectsToBeAdded[hier] = true;
				}
			}

			try
			{
				providerService.AddProjectsToSourceControl(ref projectsToBeAdded, solutionSelected);
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}

		}

		// This function was decided that would be left for simple uses. It would have one file get check if
		// clicked on a single node but then, it would do a batch get selection only if multiple nodes are selected
		// which will break the method execting to work on the whole selected solution. So, this method has been 
		// left to work on a single file, coded differently in the original UI-menu command handler help function
		// to act in this way to widen the use of other UI-less integrators.
		internal void ExecGet(object sender, System.EventArgs e)
		{
			
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			Cursor.Current = Cursors.WaitCursor;
			bool solutionSelected;
			IList<VSITEMSELECTION> selection = null;

			// New code to handle selection across projects.
			Hashtable files;
			// With the solution selected, the node list is replaced by the root of every loaded
			// controllable project.
			GetSelectedFilesInControlledProjects(out selection, out files, out solutionSelected);
			if (solutionSelected)
			{
				selection.Clear();
				Hashtable hier = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy key in hier.Keys)
				{
					VSITEMSELECTION vSel;
					vSel.itemid = (uint)VSConstants.VSITEMID.Root;
					vSel.pHier = key;
					selection.Add(vSel);
				}
			}

			// The dialog receives the nodes grouped by hierarchy, with child nodes expanded.
			Hashtable nodes = GetTableOfNodesFromNodes(selection);

			
			try
			{
				IVsSolution solution = GetSolution();
				SSCMVSIPGetDialog gd = new SSCMVSIPGetDialog();
				gd.SetProvider(this);
				gd.Initialize(providerService.SolutionCache, solution, nodes, solutionSelected, false);
				Cursor.Current = Cursors.Default;
				gd.ShowDialog();
				if (gd.DialogResult.Equals(DialogResult.OK))
				{
					// The selection is read again after the modal dialog, because the dialog may
					// change what is selected.
					selection = _selectionManager.GetSelectedNodes();
					List<string> filesToGet = gd.FilesToGet;
					providerService.ExecGet(GetMainWindowPtr(), filesToGet,true, ref selection);
					// Web project hierarchies must be told to refresh so they show files fetched
					// by the get.
					RefreshFolders();
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
			
			
		}
		/// <summary>
		/// Recursive get without a dialog: gathers files of selected or all controlled projects,
		/// then adds any selected files, skipping uncontrolled, excluded and duplicate paths.
		/// </summary>
		internal void ExecGetLatestRecursive(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

            List<string> files = new List<string>();
			bool solutionSelected = false;
			IList<VSITEMSELECTION> selection = _selectionManager.GetSelectedNodes();
            Hashtable selectedProjects = GetSelectedHierarchies(ref selection, out solutionSelected);

			SSCMVSIPControlStatus status = SSCMVSIPControlStatus.scsUncontrolled;
			
			if (solutionSelected)
			{
				selectedProjects = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy hier in selectedProjects.Keys)
				{
					if (providerService.IsProjectControlled(hier))
					{
						IVsSccProject2 scp2 = (IVsSccProject2)hier;
						if (scp2 != null)
						{
							IList<string> pfiles = GetProjectFiles(scp2);
							foreach (string strFile in pfiles)
							{
								status = providerService.GetFileStatus(strFile);
                                // Only files with a controlled state are fetched; uncontrolled and
                                // excluded files are dropped.
                                if (status != SSCMVSIPControlStatus.scsUncontrolled && status != SSCMVSIPControlStatus.scsExcluded)
									files.Add(strFile);
							}
						}
					}
				}
			}
			else if (selectedProjects.Count > 0)
			{
				// The table is rebuilt from all loaded projects and used only as a membership test
				// for the selected roots.
				selectedProjects = GetLoadedControllableProjectsEnum();
				foreach (VSITEMSELECTION selectedItem in selection)
				{
					if (selectedItem.itemid == (uint)VSConstants.VSITEMID.Root && 
						selectedProjects.ContainsKey(selectedItem.pHier) &&
						providerService.IsProjectControlled(selectedItem.pHier))
					{
						IVsSccProject2 scp2 = (IVsSccProject2)selectedItem.pHier;
						if (scp2 != null)
						{
							IList<string> pfiles = GetProjectFiles(scp2);
							foreach (string strFile in pfiles)
							{
								status = providerService.GetFileStatus(strFile);
								if (status != SSCMVSIPControlStatus.scsUncontrolled && status != SSCMVSIPControlStatus.scsExcluded)
									files.Add(strFile);
							}
						}
					}
				}
			}
			
			IList<VSITEMSELECTION> pselection = null;
			IList<string> files2 = GetSelectedFilesInControlledProjects(out pselection);
			foreach (string f in files2)
			{
				status = providerService.GetFileStatus(f);

				if (status != SSCMVSIPControlStatus.scsUncontrolled && status != SSCMVSIPControlStatus.scsExcluded && !files.Contains(f))
				{
					files.Add(f);
				}
			}

            // Nothing is requested from the server when no controlled file was found.
            if (files.Count > 0)
            {
                try
                {
                    providerService.ExecGet(GetMainWindowPtr(), files, false, ref pselection);
					RefreshFolders();
                }
                catch (Exception ex)
                {
                    this.HandleException(ex);
                    return;
                }
            }
			
		}
		

		/// <summary>
		/// For each node in the getall solution list, if it's a webproject call the refresh command 
		/// in the hierarchy so the node is refreshed with the new file.
		/// </summary>
		internal void RefreshFolders()
		{
			// The first major node is the solution with a null hierarchy, which the null test
			// below skips.
			IList<VSITEMSELECTION> selection = GetAllMajorNodes();
			foreach (VSITEMSELECTION s in selection)
			{
				IVsHierarchy pHier = s.pHier;
				if (pHier != null)
				{
					// Each project must already have a cache entry; the cast gives null for a
					// project missing from the cache.
					SSCMVSIPCachedProjectObject prj2 = providerService.SolutionCache.ProjectObjects[s.pHier] as SSCMVSIPCachedProjectObject;
					// && binds tighter than ||, so a local web project is refreshed whether
					// controlled or not, while a remote web project must be controlled.
					if (prj2.IsLocalWebProject || prj2.IsWebProject && ProviderService.IsProjectControlled(s.pHier))
					{
						IVsUIHierarchy pUIHier = pHier as IVsUIHierarchy;
						uint itemid = s.itemid;
						Guid guidCmdSet = typeof(VSConstants.VSStd2KCmdID).GUID;
						// Web hierarchies rebuild their node list when they receive this command.
						pUIHier.ExecCommand(itemid, ref guidCmdSet, refreshCommandId, (uint)0, IntPtr.Zero, IntPtr.Zero);
					}
				}
			}
		}
		
		internal void ExecCheckOut(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			Cursor.Current = Cursors.WaitCursor;
			IList<VSITEMSELECTION> selectedNodes = null;
			List<string> filesToCheckOut = new List<string>();
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			foreach (string strFile in selectedFiles)
			{
				SSCMVSIPControlStatus status = providerService.GetFileStatus(strFile);
				// Only files in the plain controlled state qualify; files already checked out or
				// uncontrolled are left out.
				if (status == SSCMVSIPControlStatus.scsControlled)
				{
					filesToCheckOut.Add(strFile);
				}
			}
			
			try
			{
				// Offline check-out only clears the read-only attribute locally and refreshes
				// status; nothing is sent to the server.
				if (providerService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
				{
					//if offline, remove read only attribute and don't do anything
					foreach (string strFile in filesToCheckOut)
					{
						File.SetAttributes(strFile, FileAttributes.Normal);
					}
					providerService.ExecRefresh(filesToCheckOut, ref selectedNodes);
				}
				else
				{
					string strComments = "";
					bool proceedWithOperation = true;
					// The dialog is skipped when the user chose earlier to silence it; the files
					// found above are then checked out with empty comments.
					if (!userOptions.NoShowCheckOut)
					{
						bool solutionSelected = false;
						Hashtable files = null;
						GetSelectedFilesInControlledProjects(out selectedNodes, out files, out solutionSelected);
						if (solutionSelected)
						{
							selectedNodes.Clear();
							Hashtable loadProject = GetLoadedControllableProjectsEnum();
							foreach (IVsHierarchy key in loadProject.Keys)
							{
								VSITEMSELECTION vSel;
								vSel.itemid = (uint)VSConstants.VSITEMID.Root;
								vSel.pHier = key;
								selectedNodes.Add(vSel);
							}
						}
						Hashtable coNodes = GetTableOfNodesFromNodes(selectedNodes);
						IVsSolution solution = GetSolution();
						SSCMVSIPCheckOutDialog co = new SSCMVSIPCheckOutDialog();
						co.SetProvider(this);
						co.Initialize(providerService.SolutionCache, solution, coNodes, solutionSelected, false);
						Cursor.Current = Cursors.Default;
						co.ShowDialog();
						if (co.DialogResult.Equals(DialogResult.OK))
						{
							strComments = co.Comments;
							if (co.SilentOption)
							{
								// The silent choice is stored in the registry, so the dialog stays
								// hidden on later check-outs until the option is changed.
								userOptions.NoShowCheckOut = co.SilentOption;
								userOptions.WriteSettingsToRegistry();
							}
							// The dialog's own file list replaces the one found above.
							filesToCheckOut = co.FilesToCheckOut;
						}
						else
						{
							proceedWithOperation = false;
						}
					}
					if (proceedWithOperation && filesToCheckOut.Count > 0)
					{
						selectedNodes = _selectionManager.GetSelectedNodes();
						providerService.ExecCheckOut(GetMainWindowPtr(), filesToCheckOut, strComments, ref selectedNodes);
					}
					else if (proceedWithOperation)
					{
						System.Windows.Forms.MessageBox.Show("No files selected for Check Out", "Check Out");
					}
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		/// <summary>
		/// Public entry for callers outside the menu; when bCallerToolWindow is true the dialog is
		/// skipped and strComments is used as given.
		/// </summary>
		public void ExecCommitChanges(IntPtr winPtr, Hashtable filesCheckedOut, Hashtable filesAdded, bool bKeepAllCheckedOut, string strComments, bool bCallerToolWindow)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			try
			{
				string strActualComments = "";
				bool proceedWithOperation = true;
				// The dialog appears only for non-tool-window callers that have not silenced it.
				if (!userOptions.NoShowCheckIn && !bCallerToolWindow)
				{
					SSCMVSIPCheckInDialog ci = new SSCMVSIPCheckInDialog();
					ci.SetProvider(this);
					ci.Comments = strComments;
					ci.ShowDialog();
					if (ci.DialogResult.Equals(DialogResult.OK))
					{
						strActualComments = ci.Comments;
					}
					else
					{
						proceedWithOperation = false;
					}
				}
				if (proceedWithOperation)
				{
					// The tool window has no main comment field, so its comments must arrive in
					// strComments and are used as they are.
					if (bCallerToolWindow)
					{
						// FIX for TR 21673. There was a pretty annoying bug here. With strComments you get what the user typed in the main text field of the
						// checkin dialog, but when checking in from the tool window, there is no such textarea (primary text area) so the comments typed in 
						// the available textarea need to be initialized outside of this function and passed here on the strComments because they can not be read
						// inside using more code in ExecCheckInTW method. Otherwise, the comments typed in the tool window were not being used for a tool window check-in
						strActualComments = strComments;
					}
					IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
					providerService.ExecCommitChanges(winPtr, filesCheckedOut, filesAdded, bKeepAllCheckedOut, strActualComments, ref selectedNodes);
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		internal void ExecCheckIn(object sender, System.EventArgs e)
		{
			
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			Cursor.Current = Cursors.WaitCursor;
			// new code to handle multiple projects.
			IList<VSITEMSELECTION> selection = null;			
			bool		solutionSelected = false;
			Hashtable	files = null;

			// files maps each selected hierarchy to its file list; the solution maps to a list
			// holding the solution file path.
			GetSelectedFilesInControlledProjects(out selection, out files, out solutionSelected);

			Hashtable checkedOutFiles = new Hashtable();
			Hashtable addedFiles = new Hashtable();

			List<string> pFiles;

			// loop through the files and partition into checked out or not

			foreach (IVsHierarchy hier in files.Keys)
			{
				pFiles = files[hier] as List<string>;
				List<string> addList = new List<string>();
				List<string> checkedOutList = new List<string>();
				foreach (string f in pFiles)
				{
					// Checked-out files go to check-in and uncontrolled files go to add; files in
					// any other state are dropped.
					SSCMVSIPControlStatus status = providerService.GetFileStatus(f);
					if (status == SSCMVSIPControlStatus.scsCheckedOut)
					{
						checkedOutList.Add(f);
					}
					else if (status == SSCMVSIPControlStatus.scsUncontrolled)
					{
						addList.Add(f);
					}
				}
				checkedOutFiles.Add(hier, checkedOutList);
				addedFiles.Add(hier, addList);
			}

			if (solutionSelected)
			{
				selection.Clear();
				Hashtable hier = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy key in hier.Keys)
				{
					VSITEMSELECTION vSel;
					vSel.itemid = (uint)VSConstants.VSITEMID.Root;
					vSel.pHier = key;
					selection.Add(vSel);
				}
			}

			Hashtable nodes = GetTableOfNodesFromNodes(selection);

			try
			{
				Hashtable hFilesCheckedOut = null;
				Hashtable hFilesAdded = null;
				string strComments = "";
				bool bKeepAllCheckedOut = false;
				bool proceedWithOperation = true;
					// The partition above is used only when the check-in dialog is silenced;
					// otherwise the dialog's own lists win.
					if (!userOptions.NoShowCheckIn)
					{
						IVsSolution solution = GetSolution();
						SSCMVSIPCheckInDialog ci = new SSCMVSIPCheckInDialog();
						ci.SetProvider(this);
						ci.Initialize(providerService.SolutionCache, solution, nodes, solutionSelected, false);
						ci.SilentOption = userOptions.NoShowCheckIn;
						Cursor.Current = Cursors.Default;
						ci.ShowDialog();
						if (ci.DialogResult.Equals(DialogResult.OK))
						{
							bKeepAllCheckedOut = ci.KeepCheckedOut;
							strComments = ci.Comments;
							if (ci.SilentOption)
							{
								userOptions.NoShowCheckIn = ci.SilentOption;
								userOptions.WriteSettingsToRegistry();
							}
							hFilesCheckedOut = ci.FilesCheckedOut;
							hFilesAdded = ci.FilesAdded;
							// When missing local files leave both lists empty, the operation is
							// cancelled, but the message is shown in either case.
							if (ci.MissingLocalFiles)
							{
								if (hFilesCheckedOut.Count == 0 && hFilesAdded.Count == 0)
									proceedWithOperation = false;
								System.Windows.Forms.MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.", "Surround SCM", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
							}
						}
						else
						{
							proceedWithOperation = false;
						}
					}
					else
					{
						hFilesCheckedOut = checkedOutFiles;
						hFilesAdded = addedFiles;
					}
					if (proceedWithOperation)
					{
						selection = _selectionManager.GetSelectedNodes();
						providerService.ExecCommitChanges(GetMainWindowPtr(), hFilesCheckedOut, hFilesAdded, bKeepAllCheckedOut, strComments, ref selection);
					}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}



		internal void ExecUndoCheckOut(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			Cursor.Current = Cursors.WaitCursor;
			bool solutionSelected = false;
			Hashtable files = null;
			IList<VSITEMSELECTION> selection = null;
			
			// new code to handle selection across projects.
			GetSelectedFilesInControlledProjects(out selection, out files, out solutionSelected);
			if (solutionSelected)
			{
				selection.Clear();
				Hashtable hier = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy key in hier.Keys)
				{
					VSITEMSELECTION vSel;
					vSel.itemid = (uint)VSConstants.VSITEMID.Root;
					vSel.pHier = key;
					selection.Add(vSel);
				}
			}

			Hashtable nodes = GetTableOfNodesFromNodes(selection);

			try
			{
				IVsSolution solution = GetSolution();
				SSCMVSIPUndoCheckOutDialog uco = new SSCMVSIPUndoCheckOutDialog();
				uco.SetProvider(this);
				uco.Initialize(providerService.SolutionCache, solution, nodes, solutionSelected, false);
				Cursor.Current = Cursors.Default;
				uco.ShowDialog();
				if (uco.DialogResult.Equals(DialogResult.OK))
				{
					selection = _selectionManager.GetSelectedNodes();
					List<string> filesToUndoCheckOut = uco.FilesToUndoCheckOut;
					providerService.ExecUndoCheckOut(GetMainWindowPtr(), filesToUndoCheckOut, ref selection);
				}
				
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
			
		}

		/// <summary>
		/// Public entry without a selection; an empty node list is passed as the ref argument.
		/// </summary>
		public void ExecUndoCheckOut(IntPtr winPtr, List<string> files)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			try
			{
				IList<VSITEMSELECTION> nodesToSkip = new List<VSITEMSELECTION>();
				providerService.ExecUndoCheckOut(winPtr, files, ref nodesToSkip);
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		
		internal void ExecLabel(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			
			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);

			// Runs only with a non-empty selection; the file list may still be empty when nothing
			// selected is in a controlled project.
			if (_selectionManager.SelectionCount != 0)
			{
				try
				{
					providerService.ExecLabel (GetMainWindowPtr(), files, ref selectedNodes);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}
		
		internal void ExecAttachToTTPro(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);

			if (_selectionManager.SelectionCount != 0)
			{
				try
				{	
					providerService.ExecAttachToTTPro(GetMainWindowPtr(), files, ref selectedNodes);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}
		
		internal void ExecChangeState(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			
			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);

			if (_selectionManager.SelectionCount != 0)
			{
				try
				{
                    // An empty state name is passed for the general change-state command;
                    // ExecChangeStateTo passes the chosen name instead.
                    string status = "";
					providerService.ExecChangeState(GetMainWindowPtr(), files, ref selectedNodes, status);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}
		internal void ExecChangeStateTo(object sender, System.EventArgs e, string stateName)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			
			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);
			if (_selectionManager.SelectionCount != 0)
			{
				try
				{
					providerService.ExecChangeState(GetMainWindowPtr(), files, ref selectedNodes, stateName);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}
		
		internal void ExecMerge(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			// The true argument lets special files stand in when the selected node owns no files.
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes, true);

			// Single-item command: selectedFiles[0] is read, so an empty file list with one
			// selected node throws here.
			if (_selectionManager.SelectionCount == 1 )
			{	
				if (providerService.GetFileStatus(selectedFiles[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{
					try
					{						
						providerService.ExecMerge(GetMainWindowPtr(), selectedFiles[0], ref selectedNodes);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}
			}
		}
		
		internal void ExecAnnotate(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes, true);

			if (_selectionManager.SelectionCount == 1 )
			{
				if (providerService.GetFileStatus(selectedFiles[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{
					try
					{						
						providerService.ExecAnnotate(GetMainWindowPtr(), selectedFiles[0]);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}
			}
		}
		
		internal void ExecShowInSurround(object sender, System.EventArgs e )
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes, true);

			if (_selectionManager.SelectionCount == 1 )
			{
				if (providerService.GetFileStatus(selectedFiles[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{
					try
					{
						providerService.ExecShowInSurround(selectedFiles[0], ref selectedNodes);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}
			}
		}
		
		internal void ExecViewHistory(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes, true);

			if (_selectionManager.SelectionCount == 1 )
			{	
				if (providerService.GetFileStatus(selectedFiles[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{
					try
					{					
						providerService.ExecViewHistory(GetMainWindowPtr(), selectedFiles[0], ref selectedNodes);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}
			}
		}
		
		internal void ExecRefresh(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				providerService.ExecRefresh();
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		
		internal void ExecDifferences(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes, true);

			if (_selectionManager.SelectionCount == 1)
			{
				if (providerService.GetFileStatus(selectedFiles[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{
					try
					{						
						providerService.ExecDiff(GetMainWindowPtr(), selectedFiles[0], ref selectedNodes);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}
			}
		}

		public void ExecDifferences(string file)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				IList<VSITEMSELECTION> ignoreNodes = new List<VSITEMSELECTION>();
				providerService.ExecDiff(GetMainWindowPtr(), file, ref ignoreNodes);
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		
		internal void ExecProperties(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// new code to handle selection across projects.
			IList<VSITEMSELECTION> selection = null;
			// Despite its name this list holds the selected file paths.
			IList<string> errorMessage = GetSelectedFilesInControlledProjects(out selection, true);

			if (_selectionManager.SelectionCount == 1)
			{
				if (providerService.GetFileStatus(errorMessage[0]) != SSCMVSIPControlStatus.scsUncontrolled)
				{		
					try
					{						
						providerService.ExecProperties(GetMainWindowPtr(), errorMessage[0], ref selection);
					}
					catch (Exception ex)
					{
						this.HandleException(ex);
						return;
					}
				}						
			}
		}
		
		internal void ExecViewChangelists(object sender, EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}
			
			try
			{
				providerService.ExecViewChangelists(GetMainWindowPtr());
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}
		
		internal void ExecOpenFromSurround(object sender, System.EventArgs e)
		{
			SSCMVSIPErrorCode status = SSCMVSIPErrorCode.cmdStat_OK;

			// The flag must stay set for the whole call, since ReadSolutionProps runs while the
			// solution opens and checks it.
			_bOpeningProjectsFromSurround = true;
			try
			{
				status = providerService.ExecOpenSolutionFromSurround(GetMainWindowPtr());
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
			// The flag is cleared even after a failure, because the exception was caught above.
			_bOpeningProjectsFromSurround = false;
			if (status.Equals(SSCMVSIPErrorCode.cmdStat_OK))
			{
				// Glyphs are forced for every project after opening, before the service-wide
				// refresh.
				ForceRefreshNodesGlyphs(GetAllMajorNodes());
				providerService.ExecRefresh();
			}
		}
		
		internal void ExecAddProjectFromSurround(object sender, System.EventArgs e)
		{
			SSCMVSIPErrorCode status = SSCMVSIPErrorCode.cmdStat_OK;
			try
			{
				status = providerService.ExecAddProjectFromSurround(GetMainWindowPtr());
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
			if (status.Equals(SSCMVSIPErrorCode.cmdStat_OK))
			{
				providerService.ExecRefresh();
			}
		}
		
		internal void ExecBindUnbind(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				// Binding info is refreshed from the server only when connected; otherwise the
				// dialog shows cached data.
				if (providerService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
				{
					// get new binding info from cache
					providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
				}

			}
			catch(Exception ex)
			{
				this.HandleException(ex);
			}

			// initialize an instance of the Bind/Unbind dialog populated with binding info
			SSCMVSIPBindingInfo info = new SSCMVSIPBindingInfo(); 
			providerService.SolutionCache.PopulateBindingInfo(ref info);

			SSCMVSIPBindUnbindDialog bindUnbind = new SSCMVSIPBindUnbindDialog();
			bindUnbind.BindingInfo = info;
			bindUnbind.Cache = providerService.SolutionCache;
			bindUnbind.RefreshView();
			bindUnbind.ShowDialog();

			if (bindUnbind.DialogResult == DialogResult.OK)
			{
				info = bindUnbind.BindingInfo;
				providerService.SolutionCache.SetBindingInfo(GetMainWindowPtr(), info);
				providerService.ExecRefresh();
			}
		}

		public void ExecBind(IVsHierarchy pHier, IntPtr pWindow, string strStatus, string strBranch, string strRepository)
		{
			try
			{
				// The string parameters are passed by value, so the out values set by the service
				// are not seen by the caller.
				providerService.ExecBind(pHier, pWindow, out strStatus, out strBranch, out strRepository);
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
			}
		}

		public void ExecUnbind(IVsHierarchy pHier)
		{
			try
			{
				providerService.ExecUnbind(pHier, GetMainWindowPtr());
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
			}
		}

		internal void ExecLaunchSurround(object sender, System.EventArgs e)
		{
			try
			{		
				providerService.ExecRunSurroundClient();
			}
			catch(Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}

		public void ExecConnect(IntPtr pWindow, bool bForcePrompt)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}


			try
			{
				// connect to repository
				providerService.ExecConnect(pWindow, bForcePrompt);
			}
			catch(Exception ex)
			{
				this.HandleException(ex);
				return;
			}

		}

		public void ExecDisconnect()
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				// disconnect from repository
				providerService.ExecDisconnect();
			}
			catch(Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}

		private void ExecRefreshBindingInfo()
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				providerService.ExecRefreshBindingInfo(GetMainWindowPtr());
			}
			catch(Exception ex)
			{
				this.HandleException(ex);
				return;
			}
		}

			
		#endregion

		public SSCMVSIPOutputToolWindow OutputWindow
		{
			get { return outputWindow; }
		}

		public bool SolutionHasDirtyProps
		{
			get
			{
				return solutionHasDirtyProps;
			}
			set
			{
				solutionHasDirtyProps = value;
			}
		}
		public SSCMVSIPProviderService ProviderService
		{
			get
			{
				return providerService;
			}
		}
		public static SSCMVSIPOptions UserOptions
		{
			get
			{
				return userOptions;
			}
		}

		public void ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			try
			{
				providerService.ExecDisplayAdvancedDialog(pWindow, commandType);
			}
			catch (Exception ex)
			{
				// failure possibly
				this.HandleException(ex);
				return;
			}
		}

		public void ExecCreateDirectoryForProject(string projectBranch, string projectRepo, System.String projectPath)
		{
			try
			{
				providerService.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
		}

		public bool ForceClearSolutionProperties
		{
			get
			{
				return _forceClearSolutionProps;
			}
			set
			{
				_forceClearSolutionProps = value;
			}
		}

		/// <summary>
		/// Part of the solution-properties interface; failed project loads are accepted without any
		/// action.
		/// </summary>
		public int OnProjectLoadFailure([In] IVsHierarchy pStubHierarchy, [In] string pszProjectName, [In] string pszProjectMk, [In] string pszKey)
		{
			return VSConstants.S_OK;
		}

		public int QuerySaveSolutionProps([In] IVsHierarchy pHierarchy, [Out] VSQUERYSAVESLNPROPS[] pqsspSave)
		{
			// A null hierarchy asks about the solution: an uncontrolled solution reports no
			// properties, so nothing is written to the .sln.
			if (!providerService.IsProjectControlled(null))
			{
				pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoProps;
			}
			else
			{
				if (SolutionHasDirtyProps)
				{
					pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasDirtyProps;
				}
				else
				{
					pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
				}
			}
			return VSConstants.S_OK;
		}
		
		public int SaveSolutionProps([In] IVsHierarchy pHierarchy, [In] IVsSolutionPersistence pPersistence)
		{
			// Asks VS to call WriteSolutionProps back under this key; the dirty flag is then
			// cleared.
			pPersistence.SavePackageSolutionProps(1, pHierarchy, this, strSolutionPersistanceKey);
			SolutionHasDirtyProps = false;
			return VSConstants.S_OK;
		}

		public int WriteSolutionProps([In] IVsHierarchy pHierarchy, [In] string pszKey, [In] Microsoft.VisualStudio.OLE.Interop.IPropertyBag pPropBag)
		{
			IVsHierarchy solutionHier = GetSolutionHierarchy();
			// Only the solution-level call writes; calls for individual projects are ignored.
			if (pHierarchy != solutionHier && pHierarchy != null)
				return VSConstants.S_OK;
			// A pending forced clear skips this one write and resets itself, so the next save
			// writes again.
			if (_forceClearSolutionProps)
			{
				_forceClearSolutionProps = false;
				return VSConstants.S_OK;
			}

			string var = true.ToString();
			string slnBinding= providerService.GetSolutionBindingProperty();
			
			// An empty solution binding writes the controlled flag as the text of false.
			if (Convert.ToInt32(slnBinding.Length) == 0)
				var = false.ToString();

			object val = var;

			pPropBag.Write(strSolutionControlledProperty, ref val);

			val = slnBinding;
			pPropBag.Write(strSolutionBindingsProperty, ref val);

			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();
			if (controlledProjects != null && controlledProjects.Count > 0)
			{
				int currentControlledProject = 0;

				int numControlledProjects = 0;
				// The count is made in a first pass with the same test as the writing pass, so the
				// stored count equals the number of indexed entries.
				foreach (IVsHierarchy hier in controlledProjects.Keys)
				{
					if (hier != null && providerService.IsProjectControlled(hier))
					{
						numControlledProjects++;
					}
				}

				val = numControlledProjects.ToString();
				pPropBag.Write(strNumberOfProjects, ref val);

				foreach (IVsHierarchy hier in controlledProjects.Keys)
				{
					if (hier != null && providerService.IsProjectControlled(hier))
					{
						string strPropName = strProjectNameProperty + currentControlledProject.ToString();
						string strPropUName = strProjectUniqueNameProperty + currentControlledProject.ToString();
						string strPropPath = strProjectPathProperty + currentControlledProject.ToString();


						string tmpPro = GetProjectName(hier);;
						val = tmpPro;
						pPropBag.Write(strPropName, ref val);

						// Stored relative to the solution with doubled separators, for example
						// ..\\P\\P.csproj.
						string uniqueProjName = GetRelativeProjectFileNameToSolution(hier);
						val = uniqueProjName;
						pPropBag.Write(strPropUName, ref val);

						string projBinding = providerService.GetProjectBindingProperty(hier);
						val = projBinding;
						pPropBag.Write(strPropPath, ref val);

						// The index grows only for controlled projects, so indices run 0 to count
						// minus 1 with no gaps.
						currentControlledProject++;
					}
				}
			}
			else
			{
				// With no loaded controllable projects the count is still written as 0, so readers
				// always find it.
				val = 0.ToString();
				pPropBag.Write(strNumberOfProjects, ref val);
			}

			// get excluded files list
			List<string> d = new List<string>();
			providerService.getExcludedFilesList(ref d);

			int size = (int)d.Count;

			val = size.ToString();
			pPropBag.Write(strNumberOfExcludedFiles, ref val);

			string fullPath = "";
			string relativePath = "";
			for (int item = 0; item < size; item++)
			{
				fullPath = d[item];
				// Excluded files are stored relative to the solution and turned back into full
				// paths on read.
				relativePath = GetFilePathRelativeToSolution(fullPath);

				val = relativePath;
				string strPropName = strSurroundExcludedFile + item.ToString();
				pPropBag.Write(strPropName, ref val);
			}

			return VSConstants.S_OK;
		}
		
		public int ReadSolutionProps([In] IVsHierarchy pHierarchy, [In] string pszProjectName, [In] string pszProjectMk, [In] string pszKey, [In] int fPreLoad, [In] Microsoft.VisualStudio.OLE.Interop.IPropertyBag pPropBag)
		{
			if (strSolutionPersistanceKey.CompareTo(pszKey) == 0)
			{
				// Re-registering on load of a controlled solution makes this package the active
				// provider.
				IVsRegisterScciProvider rscp = GetService<IVsRegisterScciProvider, IVsRegisterScciProvider>();
				rscp.RegisterSourceControlProvider(GuidList.guidSSCMVSIPAdapterPkg);

				// clear solution provider bindings
				providerService.LoadingControlledSolutionLocation = "";

				// clear out the providers
				providerService.LoadingControlledProjectNames.Clear();
				providerService.LoadingControlledProjectPaths.Clear();
				providerService.LoadingControlledProjectUniqueNames.Clear();
				
				object val;
				object pErrorLog = new object();

				pPropBag.Read(strSolutionControlledProperty, out val, null, 0, null);

				// The binding is read only when the controlled flag equals the text of true.
				if (val.ToString().CompareTo(true.ToString()) == 0)
				{
					pPropBag.Read(strSolutionBindingsProperty, out val, null, 0, null);
					providerService.LoadingControlledSolutionLocation = val.ToString();
				}
				
				try
				{
					// set projects
					int numProjects = 0;
					pPropBag.Read(strNumberOfProjects, out val, null, 0, null);
					// int.Parse throws on a missing or malformed count, and the outer catch then
					// skips the project and excluded-file reading.
					numProjects = int.Parse(val.ToString());

					for (int projectNumber = 0; projectNumber < numProjects; projectNumber++)
					{
						// A failure on one project is reported and the loop goes on, so the three
						// lists can end up with different lengths.
						try
						{
							string strPropName = strProjectNameProperty + projectNumber.ToString();
							string strPropUName = strProjectUniqueNameProperty + projectNumber.ToString();
							string strPropPath = strProjectPathProperty + projectNumber.ToString();
							
							pPropBag.Read(strPropName, out val, null, 0, null);
							providerService.LoadingControlledProjectNames.Add(val.ToString());
								
							pPropBag.Read(strPropUName, out val, null, 0, null);
							providerService.LoadingControlledProjectUniqueNames.Add(val.ToString());
								
							pPropBag.Read(strPropPath, out val, null, 0, null);
							providerService.LoadingControlledProjectPaths.Add(val.ToString());

						}
						catch (Exception ex)
						{
							HandleException(ex);
						}
					}
					
					try
					{
						// load excluded files
						int numberExcludedFiles = 0;
						pPropBag.Read(strNumberOfExcludedFiles, out val, null, 0, pErrorLog);
						numberExcludedFiles = int.Parse(val.ToString());
						
						string item = "";
						string itemRelative = "";
						string itemProp;
						for (int excludedFile = 0; excludedFile < numberExcludedFiles; excludedFile++)
						{
							itemProp = strSurroundExcludedFile + excludedFile.ToString();
							
							pPropBag.Read(itemProp, out val, null, 0, null);
							itemRelative = val.ToString();
							
							item = GetFullFilePathFromPathRelativeToSolution(itemRelative);
							providerService.AddFileToExcludedList(item);
							
						}
					}
					catch (System.ArgumentException)
					{
						solutionHasDirtyProps = true;
					}
					catch (Exception ex)
					{
						HandleException(ex);
					}
					// Only when opening from the server: each project folder is created and the
					// project files are fetched before VS loads them.
					if (_bOpeningProjectsFromSurround)
					{
						string pathAndSolutionFile = GetSolutionFileName();
						string branch = providerService.SolutionCache.SolutionObject.SolutionBranchName;
						List<string> fpfinfrs = new List<string>();
						List<string> projectRoots = new List<string>();
						for (int i = 0; i < providerService.LoadingControlledProjectUniqueNames.Count; i++)
						{
							string ffpn = GetFullProjectFileNameFromRelativeToSolution(providerService.LoadingControlledProjectUniqueNames[i]);
							// An empty result means the solution info was unavailable, and that
							// project is skipped.
							if (ffpn.Length > 0)
							{
								fpfinfrs.Add(ffpn);
								string projectDir;
								// C:\W\P\P.csproj gives C:\W\P; a path ending in a separator is
								// used as the folder itself.
								if (ffpn.EndsWith("\\"))
									projectDir = ffpn;
								else
									projectDir = ffpn.Remove(ffpn.LastIndexOf("\\"));
								if (projectDir.Length > 0)
									ExecCreateDirectoryForProject(branch, providerService.LoadingControlledProjectPaths[i], projectDir);
							}
						}
						IList<VSITEMSELECTION> notUsed = new List<VSITEMSELECTION>();
						providerService.ExecGet(GetMainWindowPtr(), fpfinfrs, true, ref notUsed);
					}
				}
				catch (Exception ex)
				{
					HandleException(ex);
				}
			}
			return VSConstants.S_OK;
		}

		public int SaveUserOptions([In] IVsSolutionPersistence pPersistence)
		{
			int hit = 0;
			// The user options stream is written only when something is under source control.
			providerService.AnyItemsUnderSourceControl(out hit);
			if (hit > 0)
			{
				pPersistence.SavePackageUserOpts(this, strSolutionUserOptionsKey);
			}
			return VSConstants.S_OK;
		}
		public int WriteUserOptions([In] Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, [In] string pszKey)
		{
			Hashtable projsToSave = new Hashtable();
			IVsSolution solution = GetSolution();
			Hashtable controlledProjects = GetLoadedControllableProjectsEnum();

			// IsProjectControlled walks the web project tree if it's a web project node with 
			// the local control option.  For speed improvments we will walk if it's limited control too.

			IVsHierarchy slnHier = GetSolutionHierarchy();
			// The solution hierarchy is added so its offline state is saved beside the projects'.
			controlledProjects[slnHier] = true; // add solution
			foreach (IVsHierarchy hier in controlledProjects.Keys)
			{
				if (hier == slnHier)
				{
					// For the solution, controlled and offline are asked with null, as the service
					// expects for the solution.
					if (providerService.IsProjectControlled(null) && providerService.IsProjectOffline(null))
					{
						string pName;
						if (solution.GetUniqueNameOfProject(hier, out pName) == VSConstants.S_OK)
						{
							projsToSave[pName] = true;
						}
					}
				}
				else if (providerService.IsProjectControlled(hier) && providerService.IsProjectOffline(hier))
				{
					string pName;
					if (solution.GetUniqueNameOfProject(hier, out pName) == VSConstants.S_OK)
					{
						projsToSave[pName] = true;
					}
				}
			}
			SSCMVSIPDataStreamReaderWriter s = new SSCMVSIPDataStreamReaderWriter(pOptionsStream);
			// Format: a 4-byte count followed by each unique name as a length-prefixed UTF-8
			// string; ReadUserOptions reads exactly this layout.
			using (BinaryWriter writer = new BinaryWriter(s, System.Text.Encoding.UTF8, true))
			{
				writer.Write(projsToSave.Count);
				foreach (string pName in projsToSave.Keys)
				{
					writer.Write(pName);
				}
				writer.Flush();
			}
			return VSConstants.S_OK;
		}

		public int LoadUserOptions([In] IVsSolutionPersistence pPersistence, [In] uint grfLoadOpts)
		{
			pPersistence.LoadPackageUserOpts(this, strSolutionUserOptionsKey);
			return VSConstants.S_OK;
		}
		public int ReadUserOptions([In] Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, [In] string pszKey)
		{
			SSCMVSIPDataStreamReaderWriter s = new SSCMVSIPDataStreamReaderWriter(pOptionsStream);
			Hashtable projsToToggle = new Hashtable();

			// An empty stream means nothing was saved, so no project is toggled.
			if (s.Length > 0)
			{
				try
				{
					using (BinaryReader reader = new BinaryReader(s, System.Text.Encoding.UTF8, true))
					{
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							// Duplicate names collapse into one key, so a project is toggled at
							// most once.
							projsToToggle[reader.ReadString()] = true;
						}
					}
				}
				catch (Exception)
				{
					// data written in an unknown format is ignored
					projsToToggle = new Hashtable();
				}
			}
			IVsSolution sol = GetSolution();
			foreach (string str in projsToToggle.Keys)
			{
				IVsHierarchy pHier = null;
				if (sol.GetProjectOfUniqueName(str, out pHier) == VSConstants.S_OK && pHier != null)
				{
					// The stored names are the projects that were offline, and toggling on load
					// puts them offline again.
					providerService.ToggleOfflineStatus(pHier);
				}
			}
			return VSConstants.S_OK;
		}

		#region Helpers
		public Hashtable GetLoadedControllableProjectsEnum()
		{
			Hashtable hashProjects = new Hashtable();
			IVsSolution solution = GetSolution();

			// get enum of all loaded projects in the environment.
			Guid emptyGuid;
			emptyGuid = new Guid();
			IEnumHierarchies enumHierarchies = null;
			// An empty GUID with EPF_LOADEDINSOLUTION enumerates every loaded project of any type.
			ErrorHandler.ThrowOnFailure(solution.GetProjectEnum(unchecked((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION), ref emptyGuid, out enumHierarchies));
			IVsHierarchy[] hier = new IVsHierarchy[1];
			uint fetched;

			while (enumHierarchies.Next(1, hier, out fetched) == VSConstants.S_OK && fetched == 1)
			{
				IVsSccProject2 sccProject = hier[0] as IVsSccProject2;
				// Only hierarchies implementing IVsSccProject2 are kept; the values are all true,
				// so callers use only the keys.
				if (sccProject != null) // only projs that are source control (all projects)
				{
					hashProjects[hier[0]] = true;
				}
			}

			return hashProjects;
		}

		public IList<uint> GetProjectItems(IVsHierarchy pHier)
		{
			return GetProjectItems(pHier, (uint)VSConstants.VSITEMID.Root);
		}
		/// <summary>
		/// Breadth-first walk from startItemid; non-member nodes and their subtrees are left out.
		/// </summary>
		private IList<uint> GetProjectItems(IVsHierarchy pHier, uint startItemid)
		{
			// Walk the tree.

			List<uint> items = new List<uint>();
			Queue<uint> q = new Queue<uint>();

			q.Enqueue(startItemid);

			while (q.Count > 0)
			{
				uint itemid = q.Dequeue();
				if (GetNodeIsNonMember(pHier, itemid))
				{
					continue;
				}

				items.Add(itemid);

				uint childID = uint.MaxValue;
				if (GetFirstChildNode(pHier, itemid, out childID))
				{
					// Containers and expandable children are queued for a later visit; leaf
					// children are added at once.
					if (GetNodeIsContainer(pHier, childID) || GetNodeIsExpandable(pHier, childID))
					{
						q.Enqueue(childID);
					}
					else
					{
						// Leaf children are added without the non-member test, which applies only
						// to dequeued nodes.
						items.Add(childID);
					}

					while (GetNextSiblingNode(pHier, childID, out childID))
					{
						if (GetNodeIsContainer(pHier, childID) || GetNodeIsExpandable(pHier, childID))
						{
							q.Enqueue(childID);
						}
						else
						{
							items.Add(childID);
						}
					}
				}
			}
			return items;
		}

		public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project)
		{
			return GetProjectFiles(pscp2Project, (uint)VSConstants.VSITEMID.Root);
		}
		public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project, uint startItemId)
		{
			IList<string> files = new List<string>();
			IVsHierarchy pHier = pscp2Project as IVsHierarchy;
			IList<uint> items = GetProjectItems(pHier, startItemId);

			foreach (uint itemid in items)
			{
				IList<string> nodeFiles = GetNodeFiles(pscp2Project, itemid);
				foreach (string strFile in nodeFiles)
				{
					files.Add(strFile);
				}
			}
			return files;
		}

		// Used by the AddContext and ChangeStateContext tracker methods to build a list with the selected items.
		// Provides a list of nodes '-in table format' <VSIPHier, List<IVSItems>> that were passed as an array by something like IVsUIHierarchy.UIHierarchyQueryStatusCommand
		public Hashtable GetTableOfNodesFromStringList(List<string> filenames)
		{
			IList<VSITEMSELECTION> selection = new List<VSITEMSELECTION>();

			// Retrieve all major nodes in solution (root, projects).
			IList<VSITEMSELECTION> allMajorNodes = GetAllMajorNodes();

			// Prefilter... which major node has the file it needs.
			foreach (VSITEMSELECTION majorNode in allMajorNodes)
			{
				if (majorNode.pHier != null)
				{
					IList<uint> items = GetProjectItems(majorNode.pHier, (uint)VSConstants.VSITEMID.Root);
					foreach (uint itemid in items)
					{
						IList<string> files = GetNodeFiles(majorNode.pHier, itemid);
						if (files.Count > 0)
						{
							foreach (string file in files)
							{
								if (filenames.Contains(file))
								{
									VSITEMSELECTION _selection;
									_selection.itemid = itemid;
									_selection.pHier = majorNode.pHier;
									selection.Add(_selection);
									break;
								}
							}
						}
					}
				}
				else
				{
					// solution
					string slnFile = GetSolutionFileName();
					// The solution is matched by its .sln path and added under the solution
					// hierarchy.
					if (filenames.Contains(slnFile))
					{
						IVsHierarchy slnHier = GetSolutionHierarchy();
						VSITEMSELECTION _selection;
						_selection.itemid = (uint)VSConstants.VSITEMID.Root;
						_selection.pHier = slnHier;
						selection.Add(_selection);
					}
				}
			}
			Hashtable nodeTable = GetTableOfNodesFromNodesNonRecursively(selection);
			return nodeTable;
		}
		/// <summary>
		/// Groups nodes by hierarchy without walking into children; each node is listed once.
		/// </summary>
		private Hashtable GetTableOfNodesFromNodesNonRecursively(IList<VSITEMSELECTION> nodes)
		{
			Hashtable treeView = new Hashtable();

			// Process the nodes (nested in each projects).

			try
			{
				foreach (VSITEMSELECTION node in nodes)
				{
					List<VSITEMSELECTION> projectNodesSelected = null;
					if (treeView.ContainsKey(node.pHier))
					{
						projectNodesSelected = treeView[node.pHier] as List<VSITEMSELECTION>;
					}
					else
					{
						projectNodesSelected = new List<VSITEMSELECTION>();
						treeView.Add(node.pHier, projectNodesSelected);
					}
					if (!projectNodesSelected.Contains(node))
					{
						projectNodesSelected.Add(node);
					}
				}
			}
			catch (Exception _e)
			{
				this.HandleException(_e);
			}
			return treeView;
		}

		/// <summary>
		/// The list is replaced by the node and all of its descendants, depth first.
		/// </summary>
		private void GetItemIDsForNode(VSITEMSELECTION currentNode, ref IList<uint> itemIDs)
		{
			if (currentNode.pHier != null)
			{
				itemIDs.Clear();
				itemIDs.Add(currentNode.itemid);
				uint currentID = uint.MaxValue;
				if (GetFirstChildNode(currentNode.pHier, currentNode.itemid, out currentID))
				{
					BuildItemIDsListRecursively(ref itemIDs, currentNode.pHier, currentID);
				}
			}
		}

		private void BuildItemIDsListRecursively(ref IList<uint> itemIDs, IVsHierarchy pHier, uint currentID)
		{
			// uint.MaxValue marks the end of a sibling chain and adds nothing.
			if (currentID != uint.MaxValue)
			{
				itemIDs.Add(currentID);

				uint firstChild = uint.MaxValue;
				if (GetFirstChildNode(pHier, currentID, out firstChild))
				{
					BuildItemIDsListRecursively(ref itemIDs, pHier, firstChild);
					uint currentSibling = firstChild;
					uint nextSibling = uint.MaxValue;
					while (GetNextSiblingNode(pHier, currentSibling, out nextSibling))
					{
						BuildItemIDsListRecursively(ref itemIDs, pHier, nextSibling);
						currentSibling = nextSibling;
					}
				}
			}
		}

		public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid)
		{
			return GetNodeFiles(hier, itemid, false);
		}

		public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial, out bool isSpecial)
		{
			isSpecial = false;
			IVsSccProject2 pscp2 = (IVsSccProject2)hier;
			IList<string> files = GetNodeFiles(pscp2, itemid);
			// Non-short-circuit &: special files are tried only when the node owns no files and
			// the caller asked for them.
			if (files.Count == 0 & checkForSpecial)
			{
				isSpecial = true;
				return GetSpecialNodeFiles(pscp2, itemid);
			}
			else
				return files;
		}
		public IList<string> GetNodeFiles(IVsHierarchy hier, uint itemid, bool checkForSpecial)
		{
			IVsSccProject2 pscp2 = (IVsSccProject2)hier;
			IList<string> files = GetNodeFiles(pscp2, itemid);
			if (files.Count == 0 & checkForSpecial)
				return GetSpecialNodeFiles(pscp2, itemid);
			else
				return files;
		}

		private IList<string> GetNodeFiles(IVsSccProject2 pscp2, uint itemid)
		{
			IList<string> files = new List<string>();

			// code logic for document files
			if (pscp2 != null)
			{
				CALPOLESTR[] pathStrings = new CALPOLESTR[1];
				CADWORD[] flags = new CADWORD[1];

				// GetSccFiles returns a COM array of path strings and a parallel flags array; each
				// string and the array block must be freed here.
				if (pscp2.GetSccFiles(itemid, pathStrings, flags) == VSConstants.S_OK)
				{
					for (int j = 0; j < (long)pathStrings[0].cElems; j++)
					{
						IntPtr pathStringPointer =
						   Marshal.ReadIntPtr(pathStrings[0].pElems,
						   j * IntPtr.Size);

						String str =
						   Marshal.PtrToStringAuto(pathStringPointer);

						// Empty paths are skipped, and their string pointers are not freed at this
						// point.
						if (str.Equals(""))
							continue;

						files.Add(str);
						if (flags.Length != 0 && flags[0].cElems != 0)
						{
							CADWORD _flag = flags[0];
							int fl = (int)
							   Marshal.ReadInt32(_flag.pElems,
							   j * Marshal.SizeOf(typeof(Int32)));

							// A nonzero flag means the file has special companion files, which are
							// listed after it.
							if (fl != 0)
							{
								CALPOLESTR[] spResultFiles = new CALPOLESTR[1];
								CADWORD[] specialFlags = new CADWORD[1];
								pscp2.GetSccSpecialFiles(itemid, str, spResultFiles, specialFlags);
								for (int k = 0; k < (long)spResultFiles[0].cElems; k++)
								{
									IntPtr _pathStringPointer =
									   Marshal.ReadIntPtr(spResultFiles[0].pElems,
									   k * IntPtr.Size);

									String _str =
									   Marshal.PtrToStringAuto(_pathStringPointer);
									files.Add(_str);

									Marshal.FreeCoTaskMem(_pathStringPointer);
								}
								if (spResultFiles[0].cElems != 0)
								{
									Marshal.FreeCoTaskMem(spResultFiles[0].pElems);
								}
							}
						}
						// Each path string is freed only when the file exists on disk.
						if (File.Exists(str))
							Marshal.FreeCoTaskMem(pathStringPointer);
					}
					if (pathStrings[0].cElems != 0)
					{
						Marshal.FreeCoTaskMem(pathStrings[0].pElems);
					}
				}
			}
			return files;
		}

		// This is meant to be used for solution exclusive getting of non-single files.
		// As in .sln, .suo, etc.
		internal IList<string> GetSpecialNodeFiles(IVsSccProject2 pscp2, uint itemid)
		{
			List<string> files = new List<string>();

			// code logic for document files
			try
			{
				IVsHierarchy ivsh = pscp2 as IVsHierarchy;
				string pzsCanonicalFile;
				ivsh.GetCanonicalName(itemid, out pzsCanonicalFile);
				if (pscp2 != null)
				{
					CALPOLESTR[] pathStrings = new CALPOLESTR[1];
					CADWORD[] flags = new CADWORD[1];
					uint _itemid = 0;
					object pvar = null;
					// The parent item id may come back as int or uint; anything else leaves 0.
					ivsh.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Parent, out pvar);
					if (pvar is int)
					{
						_itemid = (uint)(int)pvar;
					}
					else if (pvar is uint)
					{
						_itemid = (uint)pvar;
					}
					if (pscp2.GetSccFiles(_itemid, pathStrings, flags) == VSConstants.S_OK)
					{

						// Only the first file of the parent is used as the base for the
						// special-file query.
						IntPtr pathStringPointer =
						   Marshal.ReadIntPtr(pathStrings[0].pElems,
						   0);

						String origFile =
						   Marshal.PtrToStringAuto(pathStringPointer);

						if (flags.Length != 0 && flags[0].cElems != 0)
						{
							CADWORD _flag = flags[0];
							int fl = (int)
							   Marshal.ReadInt32(_flag.pElems,
							   0);

							if (fl != 0)
							{
								CALPOLESTR[] spResultFiles = new CALPOLESTR[1];
								CADWORD[] specialFlags = new CADWORD[1];
								pscp2.GetSccSpecialFiles(_itemid, origFile, spResultFiles, specialFlags);
								for (int k = 0; k < (long)spResultFiles[0].cElems; k++)
								{
									IntPtr _pathStringPointer =
									   Marshal.ReadIntPtr(spResultFiles[0].pElems,
									   k * IntPtr.Size);

									String _str =
									   Marshal.PtrToStringAuto(_pathStringPointer);

									if (string.Compare(_str, pzsCanonicalFile, true) == 0)
										files.Add(_str);
									Marshal.FreeCoTaskMem(_pathStringPointer);
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return files;
		}

		// Used after load to force items to their accurate glyphs.
		public void ForceRefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				foreach (VSITEMSELECTION selectedItem in selectedNodes)
				{
					IVsSccProject2 sccPro2 = selectedItem.pHier as IVsSccProject2;
					IVsHierarchy hier = selectedItem.pHier;

					if (sccPro2 != null && hier != null)
					{
						IList<uint> items = new List<uint>();
						IList<string> files = new List<string>();

						IList<uint> pitems = GetProjectItems(hier, selectedItem.itemid);
						foreach (uint itemid in pitems)
						{
							IList<string> pfiles = GetNodeFiles(hier, itemid);
							foreach (string file in pfiles)
							{
								files.Add(file);
								// One item id is stored per file, so a node with several files
								// appears several times, keeping both arrays the same length.
								items.Add(itemid);
							}
						}

						int count = files.Count;
						if (count > 0 && count == items.Count)
						{
							string[] filenames = new string[count];
							for (int index = 0; index < count; index++)
								filenames[index] = files[index];

							VsStateIcon[] icons = new VsStateIcon[count];
							uint[] iconStates = new uint[count];

							providerService.GetSccGlyph(count, filenames, icons, iconStates);

							uint[] ndxItems = new uint[count];
							for (int index = 0; index < count; index++)
								ndxItems[index] = items[index];

							sccPro2.SccGlyphChanged(count, ndxItems, icons, iconStates);
						}
					}
				}
			}
			catch (Exception e)
			{
				this.LogException(e);
			}
		}
		
		// Used after user-driven command to refresh glyphs in treeview.
		public void RefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				List<IVsSccProject2> handledHiers = new List<IVsSccProject2>();

				foreach (VSITEMSELECTION selectedItem in selectedNodes)
				{
					IVsSccProject2 sccPro2 = selectedItem.pHier as IVsSccProject2;
					// Each hierarchy is handled once; hierarchies added here get the full refresh
					// at the end.
					if (!handledHiers.Contains(sccPro2))
					{
						if (selectedItem.itemid == (uint)VSConstants.VSITEMID.Root)
						{
							// if single instance it will pass in the root element and not the project
							// if it's a solution
							if (sccPro2 == null)
							{
								string[] filenames = new string[1];
								filenames[0] = GetSolutionFileName();

								VsStateIcon[] icons = new VsStateIcon[1];
								uint[] iconStates = new uint[1];

								providerService.GetSccGlyph(1, filenames, icons, iconStates);

								IVsHierarchy pHier = GetSolutionHierarchy();
								// push a glyph to the solution
								pHier.SetProperty((uint)VSConstants.VSITEMID.Root,
									(int)__VSHPROPID.VSHPROPID_StateIconIndex,
									icons[0]);

								// now go through controlled projects and, do one by one
								IList<VSITEMSELECTION> allmajornodes = GetAllMajorNodes();
								foreach (VSITEMSELECTION majorSel in allmajornodes)
								{
									IVsSccProject2 majorSccProj2 = majorSel.pHier as IVsSccProject2;
									if (majorSccProj2 != null)
									{
										handledHiers.Add(majorSccProj2);
									}
								}
								break;
							}
							else
							{
								handledHiers.Add(sccPro2);
							}
						}
						else
						{
							IList<uint> items = new List<uint>();
							GetItemIDsForNode(selectedItem, ref items);
							IList<string> files = GetNodeFiles(sccPro2, selectedItem.itemid);
							int count = files.Count;
							// Both lists start with the node itself, so the glyphs are sent only
							// when the file count equals the item count; otherwise the whole
							// project is queued.
							if (count > 0 && count == items.Count)
							{
								string[] filenames = new string[count];
								for (int index = 0; index < count; index++)
									filenames[index] = files[index];

								VsStateIcon[] icons = new VsStateIcon[count];
								uint[] iconStates = new uint[count];

								providerService.GetSccGlyph(count, filenames, icons, iconStates);

								uint[] ndxItems = new uint[count];
								for (int index = 0; index < count; index++)
									ndxItems[index] = items[index];

								sccPro2.SccGlyphChanged(count, ndxItems, icons, iconStates);
							}
							else
							{
								handledHiers.Add(sccPro2);
							}
						}
					}
				}

				// Attempt to force all scc glyph refreshs (some that don't refresh on arbitrary command)
				foreach (IVsSccProject2 pSCP2 in handledHiers)
				{
						// A call with count 0 asks the project to refresh all its glyphs; only
						// when that fails are they pushed one by one.
						if (pSCP2.SccGlyphChanged(0, null, null, null).Equals(VSConstants.S_OK))
							continue;

						IList<uint> items = new List<uint>();
						IList<string> files = new List<string>();
						IVsHierarchy hier = (IVsHierarchy)pSCP2;

						IList<uint> pitems = GetProjectItems(hier);
						for (int i = 0; i < pitems.Count; i++)
						{
							uint itemid = pitems[i];
							IList<string> pfiles = GetNodeFiles(pSCP2, itemid);
							for (int j = 0; j < pfiles.Count; j++)
							{
								files.Add(pfiles[j]);
								items.Add(itemid);
							}
						}

						int count = files.Count;
						if (count > 0 && count == items.Count)
						{
							string[] filenames = new string[count];
							for (int index = 0; index < count; index++)
								filenames[index] = files[index];

							VsStateIcon[] icons = new VsStateIcon[count];
							uint[] iconStates = new uint[count];

							providerService.GetSccGlyph(count, filenames, icons, iconStates);

							uint[] ndxItems = new uint[count];
							for (int index = 0; index < count; index++)
								ndxItems[index] = items[index];

							pSCP2.SccGlyphChanged(count, ndxItems, icons, iconStates);
						}
				}
			}
			catch (Exception e)
			{
				this.LogException(e);
			}
		}
		
		public string GetSolutionFileName()
		{
			IVsSolution objSolution = null;
			// Off the UI thread the solution is fetched by blocking on the asynchronous lookup.
			if (IsMainThread())
			{
				objSolution = GetSolution();
			}
			else
            {
				objSolution = GetSolutionAsync();
            }

			if (objSolution == null)
			{
				// Null means no solution service or no solution info; IsThereASolution depends on
				// this.
				return null;
			}

			string pbstrSolutionDirectory;
			string pbstrSolutionFile;
			string pbstrUserFile;

			if (objSolution.GetSolutionInfo(out pbstrSolutionDirectory, out pbstrSolutionFile, out pbstrUserFile) == VSConstants.S_OK)
			{
				return pbstrSolutionFile;
			}
			else
			{
				return null;
			}
		}

		public string GetSolutionName(bool async = false)
		{
			IVsSolution objSolution = null;
			if (async)
			{
				objSolution = GetSolutionAsync();
			}
			else
            {
				objSolution = GetSolution();
			}

			if (objSolution == null)
			{
				return null;
			}

			string pbstrSolutionDirectory;
            string pbstrSolutionFile;
            string pbstrUserFile;
            if (objSolution.GetSolutionInfo(out pbstrSolutionDirectory, out pbstrSolutionFile, out pbstrUserFile) == VSConstants.S_OK)
            {
                // pbstrSolutionDirectory - Outputs the full path that satisfies the following conditions: if a solution is open, it gives the directory containing the solution, if no solution is open, but a project is open, then the directory of the project, if the solution was created with Save Solution As, and then closed, the directory containing the solution, if Save All Items As was used to create the solution and its projects, the project directory of the first project created.
                // pbstrSolutionFile - If a solution is open, this contains the full path to the .sln file.
                // pbstrUserFile - Optional .suo file path. Is NULL if no such file name exists.
				string personalName = "";
				GetDirectoryAndFileFromFilePathString(pbstrSolutionFile, out pbstrSolutionDirectory, out personalName);
				string[] testname = (string[])null;
				// The last dot-separated part is dropped: My.App.sln gives My.App; a name with no
				// dot gives an empty string.
				testname = personalName.Split(new Char[] { '.' });
				personalName = "";
				for (int i = 0; i < testname.Length - 1; i++)
				{
					if (i > 0)
						personalName += ".";
					personalName += testname[i];
				}
                return personalName;
            }
			else
				return null;
		}

		public string GetProjectFileName(IVsSccProject2 pscp2Project, bool async = false)
		{
			IVsHierarchy projectHier = (IVsHierarchy)pscp2Project;
			IVsProject pProject = (IVsProject)pscp2Project;

			// New code.  Fix for bug 21994: web projects in C#
			IList<string> files = GetNodeFiles(pscp2Project, (uint)VSConstants.VSITEMID.Root);
			if (files.Count > 0 && files[0] != null && files[0].Length > 0)
			{
				return files[0];
			}
			else
			{
				string strProjFile;
				if (pProject.GetMkDocument((uint)VSConstants.VSITEMID.Root, out strProjFile) == VSConstants.S_OK && strProjFile != null && strProjFile.Length > 0)
				{
					// An http project path is swapped for the canonical name of the root.
					if (!strProjFile.StartsWith("http://"))
						return strProjFile;
					else
					{
						if (projectHier.GetCanonicalName((uint)VSConstants.VSITEMID.Root, out strProjFile) == VSConstants.S_OK)
						{
							return strProjFile;
						}
					}
				}
			}

			// get unique name for project

			string uniqueProjName;
			IVsSolution objSolution = null;
			if (async)
			{
				objSolution = GetSolutionAsync();
			}
			else
			{
				objSolution = GetSolution();
			}
			   
			if (objSolution.GetUniqueNameOfProject(projectHier, out uniqueProjName) == VSConstants.S_OK && uniqueProjName != null && uniqueProjName.Length > 0)
			{
				// A drive letter in the second character means the unique name is already a full
				// path.
				if (uniqueProjName.Length > 2 && uniqueProjName[1] == ':') // a full path is given
				{
					// .csproj should be found
					return uniqueProjName;
				}

				string _personalslnDirName, _slnFileName, _slnUserFileName;
				if (objSolution.GetSolutionInfo(out _personalslnDirName, out _slnFileName, out _slnUserFileName) == VSConstants.S_OK)
				{
					// When the unique name is relative, the solution file path is returned in
					// place of the project file.
					uniqueProjName = _slnFileName;
					return uniqueProjName;
				}
			}

			string canonicalName;
			if (projectHier.GetCanonicalName((uint)VSConstants.VSITEMID.Root, out canonicalName) == VSConstants.S_OK)
			{
				// file not on local machine got path.
				return canonicalName;
			}
			else
				return null;
		}

		public string GetProjectName(IVsHierarchy projectHier)
		{
			string strProjName = "";
			object pvar = null;
			if (projectHier.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out pvar) == VSConstants.S_OK)
			{
				strProjName = (string)pvar;
			}

			return strProjName;
		}

		public bool IsSolutionFolderProject(IVsHierarchy pHier)
		{
			IPersistFileFormat persistFileFormat = pHier as IPersistFileFormat;

			if (persistFileFormat != null)
			{
				Guid clsId;

				if (persistFileFormat.GetClassID(out clsId) == VSConstants.S_OK)
				{
					// Solution folders are recognised by their class id rather than by project
					// type.
					if (clsId.CompareTo(guidSolutionFolderProject) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public Hashtable GetSolutionFoldersEnum()
		{
			Hashtable hashProjects = new Hashtable();
			IVsSolution solution = GetSolution();

			Guid solutionFolderGuid = guidSolutionFolderProject;

			// get enum of all loaded projects in the environment.
			IEnumHierarchies enumHierarchies = null;
			// Passing the solution folder GUID limits the enumeration to solution folders.
			ErrorHandler.ThrowOnFailure(solution.GetProjectEnum(unchecked((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION), ref solutionFolderGuid, out enumHierarchies));
			IVsHierarchy[] hier = new IVsHierarchy[1];
			uint fetched;

			while (enumHierarchies.Next(1, hier, out fetched) == VSConstants.S_OK && fetched == 1)
			{
				hashProjects[hier[0]] = true;
			}

			return hashProjects;
		}

		/// <summary>
		/// The common folder starts at the first file's directory and narrows with the files that
		/// follow; an empty project gives an empty string.
		/// </summary>
		public string DetermineRelativeProjectRoot(IVsHierarchy pHier)
		{
			IVsSccProject2 pscp2 = (IVsSccProject2)pHier;
			IList<string> files = GetProjectFiles(pscp2);
			string commonRoot = "";
			if (files.Count > 0)
			{
				// set base project root path to first file
				string firstFilePath = GetDirectoryFromFilePathString(files[0]);
				commonRoot = firstFilePath;

				// find base project root path
				for (int i = 1; i < files.Count; i++)
				{
					commonRoot = GetNewBasePath(commonRoot, files[i]);
				}
			}
			return commonRoot;
		}

		/// <summary>
		/// Narrows the solution folder by each project's root; local web projects are skipped.
		/// </summary>
		public string DetermineSolutionRootDirectory()
		{
			string commonRootPath = GetDirectoryFromFilePathString(providerService.SolutionCache.SolutionObject.SolutionFilePath);

			foreach (IVsHierarchy pHier in providerService.SolutionCache.ProjectObjects.Keys)
			{
				SSCMVSIPCachedProjectObject pObj = providerService.SolutionCache.ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;
				if (pObj != null && pObj.IsWebProject && pObj.IsLocalWebProject)
					continue;

				IVsSccProject2 pscp2 = (IVsSccProject2)pHier;

				IList<string> files = GetProjectFiles(pscp2);
				if (files.Count > 0)
				{
					// set base project root path to first file
					string firstFilePath = GetDirectoryFromFilePathString(files[0]);
					string projectPath = firstFilePath;

					// find base project root path
					for (int i = 1; i < files.Count; i++)
					{
						projectPath = GetNewBasePath(projectPath, files[i]);
					}

					commonRootPath = GetNewBasePath(commonRootPath, projectPath);
				}
				else
					commonRootPath = GetNewBasePath(commonRootPath, pObj.ProjectFilePath);
			}
			return commonRootPath;
		}

		/// <summary>
		/// Common leading folders, compared without case. Example: C:\A\B with C:\A\C\x.cs gives
		/// C:\A; C:\A with C:\A\x gives C:\A.
		/// </summary>
		public string GetNewBasePath(string basePath, string filePath)
		{
			string[] baseArr = null;
			string[] fileArr = null;

			// Both split characters are the backslash, so paths are split on backslash only.
			char[] splitChars = new char[2];
			splitChars[0] = '\\';
			splitChars[1] = '\\';

			baseArr = basePath.Split(splitChars);
			fileArr = filePath.Split(splitChars);

			int i = 0;
			string currentPathBase = baseArr[i];
			string currentPathFile = fileArr[i++];

			bool runLoop = true;

			try
			{
				while (currentPathBase.Equals(currentPathFile, StringComparison.CurrentCultureIgnoreCase))
				{
					if (i < baseArr.Length && i < fileArr.Length)
					{
						currentPathBase = baseArr[i];
						currentPathFile = fileArr[i++];
					}
					else
					{
						// one of the paths has run out of sub directories
						runLoop = false;
						break;
					}
				}
			}
			catch (Exception)
			{
			}

			// When a mismatch ended the loop, i has passed the first differing part, so it is
			// stepped back one.
			if (runLoop)
				i--;

			string basePathNew = "";
			for (int j = 0; j < i; j++)
			{
				basePathNew += baseArr[j];

				if (j != i - 1)
				{
					basePathNew += "\\";
				}
			}

			return basePathNew;
		}

		/// <summary>
		/// Everything before the last backslash: C:\A\b.cs gives C:\A; a path with no backslash
		/// gives an empty string.
		/// </summary>
		public string GetDirectoryFromFilePathString(string path)
		{
			string directoryPath = "";
			char[] splitChars = new char[2];
			splitChars[0] = '\\';
			splitChars[1] = '\\';

			string[] dirArray = path.Split(splitChars);

			for (int i = 0; i < (dirArray.Length - 1); i++)
			{
				directoryPath += dirArray[i];
				if (i != dirArray.Length - 2)
				{
					directoryPath += "\\";
				}
			}

			return directoryPath;
		}

		/// <summary>
		/// Splits at the last backslash: C:\A\b.sln gives C:\A and b.sln; a null path gives two
		/// empty strings.
		/// </summary>
		public void GetDirectoryAndFileFromFilePathString(string path, out string directoryPath, out string fileName)
		{
			string dirPath = "";
			fileName = "";
			if (path != null)
			{
				char[] splitChars = new char[2];
				splitChars[0] = '\\';
				splitChars[1] = '\\';

				string[] dirArray = path.Split(splitChars);

				for (int i = 0; i < (dirArray.Length - 1); i++)
				{
					dirPath += dirArray[i];
					if (i != dirArray.Length - 2)
					{
						dirPath += "\\";
					}
				}
				fileName = dirArray[dirArray.Length - 1];
			}
			directoryPath = dirPath;
		}

		/*	GetRelativeProjectFileNameToSolution(project)
	* 
	* Will go up by going "..\\" to get to a project that has a relative path to the sln file which reside in another directory location than that of the project.
	* 
	*/
		public string GetRelativeProjectFileNameToSolution(IVsHierarchy project)
		{
			string relativeName = "";
			string pathAndSolutionFile = GetSolutionFileName();
			string fullProjectName = GetProjectFileName((IVsSccProject2)project);
			if (fullProjectName.StartsWith("http://"))
			{
				string[] projNameParts = fullProjectName.Split(new Char[] { '/' });
				if (projNameParts != null && projNameParts.Length > 3)
					relativeName = "./" + projNameParts[3];
				return relativeName;
			}

			if (fullProjectName.StartsWith("ftp://"))
			{
				return relativeName;
			}

			// Example: solution C:\A\B\S.sln and project C:\A\P\P.csproj share C: and A, so one up
			// step is written and the result is ..\\P\\P.csproj with doubled separators.
			if (pathAndSolutionFile != null && fullProjectName != null && !pathAndSolutionFile.Equals("") && !fullProjectName.Equals(""))
			{
				string[] solutionPathList = pathAndSolutionFile.Split(new Char[] { '\\' });
				string[] projectPathList = fullProjectName.Split(new Char[] { '\\' });
				int indexComparisonSolution = solutionPathList.Length - 1;	// Solution Project Name
				int indexComparisonProj = projectPathList.Length - 1;		// Project Name
				// A trailing backslash leaves an empty last part, which is not counted as the
				// name.
				if (projectPathList[indexComparisonProj].Length == 0)
					indexComparisonProj--;
				int commonRootComparisonIndex = 0; // Common root path of the physical object to the solution
				for (; commonRootComparisonIndex < indexComparisonSolution; commonRootComparisonIndex++)
				{
					// The drive part is compared without case; later parts must match exactly.
					if (commonRootComparisonIndex > indexComparisonProj ||
						(commonRootComparisonIndex > 0 && !solutionPathList[commonRootComparisonIndex].Equals(projectPathList[commonRootComparisonIndex])) ||
						(commonRootComparisonIndex == 0 && !solutionPathList[commonRootComparisonIndex].Equals(projectPathList[commonRootComparisonIndex], StringComparison.CurrentCultureIgnoreCase)))
					{
						break;
					}
				}
				int dirBackCount = indexComparisonSolution - commonRootComparisonIndex;
				if (dirBackCount > 0)
				{
					dirBackCount *= 1;
					for (int i = 0; i < dirBackCount; i++)
						relativeName += "..\\\\";
				}
				for (; commonRootComparisonIndex <= projectPathList.Length - 1; commonRootComparisonIndex++)
				{
					relativeName += projectPathList[commonRootComparisonIndex];
					if (commonRootComparisonIndex != indexComparisonProj)
						relativeName += "\\\\";
				}
			}
			return relativeName;
		}

		// this works roughly like GetRelativeProjectFileNameToSolution in reverse but operates only on single strings
		// example sRelativeToSolution: ..\..\Project.csproj
		public string GetFullProjectFileNameFromRelativeToSolution(string sRelativeToSolution)
		{
			string absoluteName = "";
			IVsSolution solutionObj = GetSolution();
			string sSolutionDir, sSolutionName, sUserSolutionFilename;
		
			if (solutionObj.GetSolutionInfo(out sSolutionDir, out sSolutionName, out sUserSolutionFilename) == VSConstants.S_OK)
			{
				// one thing we have to be careful about - sRelativeToSolution should 
				// look basically like ..\..\Project.csproj

				string[] fnWalker = sRelativeToSolution.Split(new Char[]{'\\'});

				absoluteName = sSolutionDir; // the solution directory sets base for us
				absoluteName = absoluteName.TrimEnd(new Char[]{'\\'});
				for (int i = 0; i < fnWalker.Length; i++)
				{
					string sPortion = fnWalker[i];	// single slot of relative, will either
					// be ".." or the path/name of project
					if (sPortion.Equals(".."))
					{
						int lastSlashIndex = absoluteName.LastIndexOf('\\');
						// Climbing above the drive leaves an empty base, and the remaining parts
						// are then joined without a leading separator.
						if (lastSlashIndex > 0)
							absoluteName = absoluteName.Substring(0, lastSlashIndex);
						else
							absoluteName = "";
					}
					else if (sPortion.Length > 0 ||
								(fnWalker.Length == i + 2 && fnWalker[i + 1].Length == 0))
						
					{
						// build full path of project
						if (absoluteName.Length > 0)
							absoluteName += "\\";
						absoluteName += sPortion;
					}
				}
			}
			return absoluteName;
		}
		
		// works the same way as counterpart GetRelativeProjectFileNameToSolution above
		// but works only on a single string at a time.
		// returns relative form of path+filename 
		// example output: .\..\Junk\HelloWorld.cs
		public string GetFilePathRelativeToSolution(string sFullPath)
		{
			string sPathRelative = "";
			string pathAndSolutionFile = GetSolutionFileName();
			
			// Web paths are stored as ./ plus the fourth slash part; this throws when the path has
			// fewer than four parts.
			if (sFullPath.StartsWith("http://"))
			{
				string[] projNameParts = sFullPath.Split(new Char[]{'/'});
				sPathRelative = "./" + projNameParts[3];
				return sPathRelative;
			}

			if (sFullPath.StartsWith("ftp://")) 
			{
				return sPathRelative;
			}

			if (pathAndSolutionFile != null && sFullPath != null && 
				!pathAndSolutionFile.Equals("") && !sFullPath.Equals(""))
			{
				// fullProjectName is full path and filename WITHOUT solution path
				// so we need to get the sol path and cut that off

				string[] solutionPathList = pathAndSolutionFile.Split(new Char[]{'\\'});
				string[] projectPathList = sFullPath.Split(new Char[]{'\\'});

				// now we have 2 arrays, each being a list of sub-dirs in their
				// "path", a \ serves as the dir delimiter

				// we need the index of last slot of each path (minus 1 for the sol
				// since we always throw out .sln filename with splitter operation
				int indexComparisonSolution = solutionPathList.Length - 1;	// Solution Project Name
				int indexComparisonProj = projectPathList.Length - 1;		// Project Name
				if (projectPathList[indexComparisonProj].Length == 0)
					indexComparisonProj--;

				// now we'll iterate through the project and solution lists and
				// determine where the 2 paths first diverge
				int commonRootComparisonIndex = 0; // Common root path of the physical object to the solution
				for (; commonRootComparisonIndex < indexComparisonSolution; commonRootComparisonIndex++)
				{
					// what could possibly be happening to cause early exit of loop
					// cRCI > indexComparisonProj - we've reached end of project path
					// cRCI > 0 and current slots are not equal: These slots don't match so we're done
					// cRCI == 0 and current slots are not equal case-insens; 1st slot always ignores casing differences
					// 
					if ((commonRootComparisonIndex > indexComparisonProj ) ||
						(commonRootComparisonIndex > 0 && 
						!solutionPathList[commonRootComparisonIndex].Equals(projectPathList[commonRootComparisonIndex])) ||
						(commonRootComparisonIndex == 0 && 
						!solutionPathList[commonRootComparisonIndex].Equals(projectPathList[commonRootComparisonIndex], StringComparison.CurrentCultureIgnoreCase))
						)
					{
						break;
					}
				}

				// now that we know where our first path element divergence is, we know index
				// of first error; we should be able to determine difference in slot counts
				// to determine how many "..\" to put in front of project path.  Do it here
				int dirBackCount = indexComparisonSolution - commonRootComparisonIndex;
				if (dirBackCount > 0)
				{
					dirBackCount *= 1;
					for (int i = 0; i < dirBackCount; i++)
						sPathRelative += "..\\\\";
				}

				// with our starting index now known, add in project path
				for (; commonRootComparisonIndex <= projectPathList.Length - 1; commonRootComparisonIndex++)
				{
					sPathRelative += projectPathList[commonRootComparisonIndex];
					if (commonRootComparisonIndex != indexComparisonProj)
						sPathRelative += "\\\\";
				}
			}
			return sPathRelative;
		}
		
		// inverse function of counterpart, basically.
		public string GetFullFilePathFromPathRelativeToSolution(string sRelative)
		{
			return GetFullProjectFileNameFromRelativeToSolution(sRelative);
		}

		// used to determine if solution tree root or a project tree root is a verifiable selected node.
		// 1. If this is methods not called from the treeview event but directly from the integration, user selected 
		// a solution tree root to be used for a pending changes list.  The operation was get all which should all the 
		// nodes.(CHECK FOR uint itemid == (uint)VSConstants.VSITEMID.Root && pHier == null).
		// 2. When an integrator bugs and a user can't "close the solution" or get into any of the options of the scc menu. This 
		// causes the init and action provider NOT to fire (seems to engage to ~60 second delay). When you close and try to
		// look at the scc menu, you can't force the solution to timeout see a non-bound project and enable the menu. If you
		// selected a tree root, this is what will be used.
		internal Hashtable GetSelectedHierarchies(ref IList<VSITEMSELECTION> sel, out bool solutionSelected)
		{
			solutionSelected = false;
			// Get Selected Nodes
			Hashtable hashProjects = new Hashtable();
			foreach (VSITEMSELECTION vSel in sel)
			{
				// A null hierarchy or the solution object marks the solution as selected; the
				// returned table still holds only projects.
				if (vSel.pHier == null || vSel.pHier is IVsSolution)
				{
					solutionSelected = true;
				}
				IVsSccProject2 sccProject = vSel.pHier as IVsSccProject2;
				if (sccProject != null)
				{
					hashProjects[vSel.pHier] = true;
				}
			}
			return hashProjects;
		}

		// Used in combination with VS provider's ways to add all files, ie GetAll,
		// Check Out, Set States, Remove From, Bask Add To Project, and relates to 
		// a "directory" value in Surround SCM so all files and Go load all from 
		// whatever project would causes a request for the top-most node to whether 
		// it be the solution or project which this method uses.
		public IList<VSITEMSELECTION> GetAllMajorNodes()
		{
			IList<VSITEMSELECTION> treeNode = new List<VSITEMSELECTION>();
			VSITEMSELECTION vSel;

			// add solution
			vSel.itemid = (uint)VSConstants.VSITEMID.Root;
			vSel.pHier = null;
			treeNode.Add(vSel);

			// only loaded projects are used here
			Hashtable selProjects = GetLoadedControllableProjectsEnum();

			foreach (IVsHierarchy hier in selProjects.Keys)
			{
				vSel.pHier = hier;
				vSel.itemid = (uint)VSConstants.VSITEMID.Root;
				treeNode.Add(vSel);
			}

			return treeNode;
		}

		internal IList<string> GetSelectedFilesInControlledProjects()
		{
			bool gotNone = true;
			IList<VSITEMSELECTION> pselection = null;
			return GetSelectedFilesInControlledProjects(out pselection, false, out gotNone);
		}

		internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes)
		{
			bool gotNone = true;
			return GetSelectedFilesInControlledProjects(out selectedNodes, false, out gotNone);
		}

		/// <summary>
		/// The checkIsSpecial argument is not forwarded; true is always passed.
		/// </summary>
		internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial)
		{
			bool gotNone = true;
			return GetSelectedFilesInControlledProjects(out selectedNodes, true, out gotNone);
		}

		internal IList<string> GetSelectedFilesInControlledProjects(out bool isSpecial)
		{
			IList<VSITEMSELECTION> selectedNodes = null;
			return GetSelectedFilesInControlledProjects(out selectedNodes, true, out isSpecial);
		}

		/// <summary>
		/// Used when the selection has no files of its own: the first selected node's special file
		/// is found through its parent.
		/// </summary>
		internal IList<string> GetSelectedSpecialFiles()
		{
			IList<string> files = new List<string>();

			// code logic for document files
			try
			{
				IList<VSITEMSELECTION> selectedNodes = _selectionManager.GetSelectedNodes();

				if (selectedNodes.Count <= 0)
					return files;

				VSITEMSELECTION itemSel = selectedNodes[0];
				IVsSccProject2 pscp2 = itemSel.pHier as IVsSccProject2;
				if (pscp2 != null)
				{
					uint itemid = itemSel.itemid;
					string pzsCanonicalFile;
					itemSel.pHier.GetCanonicalName(itemid, out pzsCanonicalFile);
					CALPOLESTR[] pathStrings = new CALPOLESTR[1];
					CADWORD[] flags = new CADWORD[1];
					uint _itemid = 0;
					object pvar = null;
					selectedNodes[0].pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Parent, out pvar);
					if (pvar is int)
					{
						_itemid = (uint)(int)pvar;
					}
					else if (pvar is uint)
					{
						_itemid = (uint)pvar;
					}
					if (pscp2.GetSccFiles(_itemid, pathStrings, flags) == VSConstants.S_OK)
					{
						IntPtr pathStringPointer =
						   Marshal.ReadIntPtr(pathStrings[0].pElems,
						   0);

						String origFile =
						   Marshal.PtrToStringAuto(pathStringPointer);

						if (flags.Length != 0 && flags[0].cElems != 0)
						{
							CADWORD _flag = flags[0];
							int fl = (int)
							   Marshal.ReadInt32(_flag.pElems,
							   0);

							if (fl != 0)
							{
								CALPOLESTR[] spResultFiles = new CALPOLESTR[1];
								CADWORD[] specialFlags = new CADWORD[1];
								pscp2.GetSccSpecialFiles(_itemid, origFile, spResultFiles, specialFlags);
								for (int k = 0; k < (long)spResultFiles[0].cElems; k++)
								{
									IntPtr _pathStringPointer =
									   Marshal.ReadIntPtr(spResultFiles[0].pElems,
									   k * IntPtr.Size);

									String _str =
									   Marshal.PtrToStringAuto(_pathStringPointer);

									if (string.Compare(_str, pzsCanonicalFile, true) == 0)
										files.Add(_str);
									Marshal.FreeCoTaskMem(_pathStringPointer);
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return files;
		}
		
		// Provides all files for a list of selected nodes. Files are provided in big list.
		// Based on ProjectConfig.GetUncheckedOutFiles(). 
		// Can pass a byRef list of nodes which will updated the actual getter code selection to tell
		// it how to do a batch get. Also strips nesting repetition and files that are "Root" files.
		// Also checks if files are Documents or "SourceFiles" (.xcfg)
		internal IList<string> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, bool checkIsSpecial, out bool isSpecial)
		{
			IList<string> files = new List<string>();

			// new code to handle multiple projects.
			selectedNodes = _selectionManager.GetSelectedNodes();

			// Get Selected Nodes
			bool	solutionSelected = false;
			Hashtable hashProjects = GetSelectedHierarchies(ref selectedNodes, out solutionSelected);
			
			if (solutionSelected)
			{
				selectedNodes = new List<VSITEMSELECTION>();
				if (providerService.IsProjectControlled(null))
				{
					IVsHierarchy slnHier = GetSolutionHierarchy();

					VSITEMSELECTION vSel;
					vSel.pHier = slnHier;
					vSel.itemid = (uint)VSConstants.VSITEMID.Root;
					selectedNodes.Add(vSel);
				}
				Hashtable projects = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy hier in projects.Keys)
				{
					if (providerService.IsProjectControlled(hier))
					{
						VSITEMSELECTION vSel;
						vSel.pHier = hier;
						vSel.itemid = (uint)VSConstants.VSITEMID.Root;
						selectedNodes.Add(vSel);
					}
				}
			}

			if (solutionSelected || hashProjects.Count > 0)
			{
				foreach (VSITEMSELECTION vSel in selectedNodes)
				{
					IVsSccProject2 pscp2 = vSel.pHier as IVsSccProject2;
					if (pscp2 == null)
					{
						// A node with no IVsSccProject2 is the solution, which stands for its .sln
						// file.
						files.Add(GetSolutionFileName());
					}
					else
					{
						IList<string> pfiles = GetProjectFiles(pscp2, vSel.itemid);
						foreach (string pfile in pfiles)
						{
							files.Add(pfile);
						}
					}
				}
			}
			// Non-short-circuit &: special files are looked up only when nothing else was found
			// and the caller asked for them.
			if (files.Count == 0 & checkIsSpecial)
			{
				files = GetSelectedSpecialFiles();
				isSpecial = files.Count > 0;
			}
			else
				isSpecial = false;


			return files;
		}
		// Provides all files for a list of selected nodes. Files are provided in big list.
		// Based on ProjectConfig.GetUncheckedOutFiles(). Takes a bool out hashtable and populates a reference list of files
		// which can not be achieved with IVsSccProject2 implements.
		// Can pass a byRef list of nodes which will updated the actual getter code selection to tell
		// it how to do a batch get. Also strips nesting repetition and files that are "Root" files.
		// Also checks if files are Documents or "SourceFiles" (.xcfg)
		private void GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes, out Hashtable files, out bool bSolutionSelected)
		{
			files = new Hashtable();

			selectedNodes = _selectionManager.GetSelectedNodes();

			// Get Selected Nodes
			bool solutionSelected = false;
			Hashtable hashProjects = GetSelectedHierarchies(ref selectedNodes, out solutionSelected);
			bSolutionSelected = solutionSelected;
			if (solutionSelected)
			{
				selectedNodes = new List<VSITEMSELECTION>();
				if (providerService.IsProjectControlled(null))
				{
					IVsHierarchy slnHier = GetSolutionHierarchy();

					VSITEMSELECTION vSel;
					vSel.pHier = slnHier;
					vSel.itemid = (uint)VSConstants.VSITEMID.Root;
					selectedNodes.Add(vSel);
				}
				Hashtable projects = GetLoadedControllableProjectsEnum();
				foreach (IVsHierarchy hier in projects.Keys)
				{
					if (providerService.IsProjectControlled(hier))
					{
						VSITEMSELECTION vSel;
						vSel.pHier = hier;
						vSel.itemid = (uint)VSConstants.VSITEMID.Root;
						selectedNodes.Add(vSel);
					}
				}
			}

			foreach (VSITEMSELECTION vSel in selectedNodes)
			{
				List<string> filesList = null;
				if (files.Contains(vSel.pHier))
				{
					filesList = files[vSel.pHier] as List<string>;
				}
				else
				{
					filesList = new List<string>();
					files.Add(vSel.pHier, filesList);
				}

				IVsSccProject2 pscp2 = vSel.pHier as IVsSccProject2;
				if (pscp2 == null)
				{
					filesList.Add(GetSolutionFileName());
				}
				else
				{
					IList<string> pfiles = GetProjectFiles(pscp2, vSel.itemid);
					foreach (string pfile in pfiles)
					{
						filesList.Add(pfile);
					}
				}
			}
		}

		/// <summary>
		/// Groups the nodes by hierarchy and walks into every child.
		/// </summary>
		public Hashtable GetTableOfNodesFromNodes(IList<VSITEMSELECTION> selectedNodes)
		{
			Hashtable treeView = new Hashtable();

			// Process the nodes (nested in each projects).
			foreach (VSITEMSELECTION node in selectedNodes)
			{
				            // Code logic for documents   
				ProcessNodeRecursively(node, treeView);
			}

			return treeView;
		}

		// Adds nodes to a table providing back IVsHier keys and List of VSITEMSELECTION Values.
		public void ProcessNodeRecursively(VSITEMSELECTION node, Hashtable nodes)
		{
			IVsHierarchy pHier = node.pHier;
			uint firstChild = 0;

			// TR 18482/add condition: itemid == root
			// now what we do we traverse the list of the selected nodes
			// obtained from vmcommandshandler, if one of the selected nodes
			// has a number of files > 0.. move on and so on.
			// GetFirstChildNode(pHier, node.itemid, out firstChild) will be used in this case to
			// get the itemids of the projects directly, the projects do not have any files
			// under them..
			if ((VSConstants.VSITEMID)node.itemid == VSConstants.VSITEMID.Root ||
				GetNodeFiles(pHier, node.itemid).Count > 0)
			{
				List<VSITEMSELECTION> projectNodesSelected = null;
				if (nodes.ContainsKey(pHier))
				{
					projectNodesSelected = nodes[pHier] as List<VSITEMSELECTION>;
				}
				else
				{
					projectNodesSelected = new List<VSITEMSELECTION>();
					nodes.Add(pHier, projectNodesSelected);
				}
				if (!projectNodesSelected.Contains(node))
					projectNodesSelected.Add(node);
			}

			if (GetFirstChildNode(pHier, node.itemid, out firstChild))
			{
				// GetFirstChildNode returns true only when firstChild is not uint.MaxValue, so
				// this branch never runs and the loop below always does.
				if (firstChild == uint.MaxValue && GetNodeFiles(pHier, node.itemid).Count > 0)
				{
					List<VSITEMSELECTION> projectNodesSelected = null;
					if (nodes.ContainsKey(pHier))
					{
						projectNodesSelected = nodes[pHier] as List<VSITEMSELECTION>;
					}
					else
					{
						projectNodesSelected = new List<VSITEMSELECTION>();
						nodes.Add(pHier, projectNodesSelected);
					}
					if (!projectNodesSelected.Contains(node))
						projectNodesSelected.Add(node);
				}
				else
				{
					VSITEMSELECTION vSel;
					vSel.itemid = firstChild;
					vSel.pHier = pHier;
					while (vSel.itemid != uint.MaxValue)
					{
						ProcessNodeRecursively(vSel, nodes);
						uint nextSibling = 0;
						if (GetNextSiblingNode(pHier, vSel.itemid, out nextSibling))
						{
							vSel.itemid = nextSibling;
						}
						else
							break;
					}
				}
			}
		}

		/// <summary>
		/// A null solution file name means no open solution, or no solution service on this thread.
		/// </summary>
		internal bool IsThereASolution()
		{
			// Case-15351: Sometimes, the solution info is null due to background scc thread having get it because the sln was closed
			// we need the file name below which GetSolutionName() doesn't provide for us at present.
			if (GetSolutionFileName() != null)
				return true;
			else

				return false;
		}

		private void GetFileStatus(List<string> files, List<SSCMVSIPFileStatus> fileStatus)
		{
			foreach (string pfile in files)
			{
				fileStatus.Add(providerService.SolutionCache.GetFileStatusForFile(pfile));
			}
		}

		public IntPtr GetMainWindowPtr()
		{
			IntPtr val = IntPtr.Zero;
			// Does not wait for the switch to the main thread before DTE is used.
			this.CheckWorkerThread(new CancellationToken());
			EnvDTE.DTE dte = GetService<EnvDTE.DTE, EnvDTE.DTE>();
			if (dte != null)
			{
				EnvDTE.Window win = dte.MainWindow;
				if (win != null)
				{
					val = win.HWnd;
				}
			}
			return val;
		}
		public void HandleException(Exception ex)
		{
			MessageBox.Show(ex.ToString());
			
		}

		public void UpdateCommandEnabling()
		{
			this.CheckWorkerThread(new CancellationToken());
			_selectionManager.UpdateCommandEnabling();
		}

		private bool GetFirstChildNode(IVsHierarchy pHier, uint itemid, out uint firstChild)
		{
			object pvar = null;
			// uint.MaxValue is the no-child marker and is also returned when pHier is null.
			firstChild = uint.MaxValue;
			if (pHier != null && pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_FirstChild, out pvar) == VSConstants.S_OK)
			{
				if (pvar is int)
				{
					firstChild = (uint)(int)pvar;
				}
				else if (pvar is uint)
				{
					firstChild = (uint)pvar;
				}
			}
			// The item id may arrive boxed as int or uint; both are read, and anything else counts
			// as no child.
			return firstChild != uint.MaxValue;
		}
		private bool GetNextSiblingNode(IVsHierarchy pHier, uint itemid, out uint nextSibling)
		{
			object pvar = null;
			nextSibling = uint.MaxValue;
			// Unlike GetFirstChildNode, a null hierarchy is not tested here.
			if (pHier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_NextSibling, out pvar) == VSConstants.S_OK)
			{
				if (pvar is int)
				{
					nextSibling = (uint)(int)pvar;
				}
				else if (pvar is uint)
				{
					nextSibling = (uint)pvar;
				}
			}
			return nextSibling != uint.MaxValue;
		}
		private bool GetNodeIsContainer(IVsHierarchy pHier, uint itemid)
		{
			return GetHierarchyProperty(pHier, itemid, containerPropertyId);
		}
		private bool GetNodeIsExpandable(IVsHierarchy pHier, uint itemid)
		{
			return GetHierarchyProperty(pHier, itemid, (int)__VSHPROPID.VSHPROPID_Expandable);
		}
		private bool GetNodeIsNonMember(IVsHierarchy pHier, uint itemid)
		{
			return GetHierarchyProperty(pHier, itemid, (int)__VSHPROPID.VSHPROPID_IsNonMemberItem);
		}
		/// <summary>
		/// Reads a property as a flag; a bool, or an int or uint that is nonzero, gives true, and a
		/// failure or any other type gives false.
		/// </summary>
		private bool GetHierarchyProperty(IVsHierarchy pHierarchy, uint itemid, int property)
		{
			object pvar = null;
			bool ret = false;
			if (pHierarchy.GetProperty(itemid, property, out pvar) == VSConstants.S_OK)
			{
				if (pvar is bool)
				{
					ret = (bool)pvar;
				}
				else if (pvar is int)
				{
					ret = ((int)pvar != 0);
				}
				else if (pvar is uint)
				{
					ret = ((uint)pvar != 0);
				}
			}
			return ret;
		}

		public void LoadPendingChangesWindowSettings()
		{
			try
			{
				if (!providerService.Active)
				{
					showingPendingChangesWindow = false;
					return;
				}

				// CreateSubKey opens the key or creates it; the value defaults to shown when
				// missing.
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath);
				showingPendingChangesWindow = Convert.ToBoolean(key.GetValue("ShowPendingChangesWindow", true));	
			}
			catch (Exception)
			{
			}
		}

		public void SavePendingChangesWindowSettings()
		{
			try
			{
				// Nothing is saved while inactive or with nothing controllable, so the stored
				// value is kept.
				if (!providerService.Active || !providerService.GetSolutionCache().DoesControllableObjectExist())
					return;

				showingPendingChangesWindow = PendingChangesWindowIsVisible();

				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath);
				// Stored as 0 or 1; Convert.ToBoolean reads it back as false or true.
				key.SetValue("ShowPendingChangesWindow", Convert.ToInt32(showingPendingChangesWindow));
			}
			catch (Exception)
			{
			}
		}

		public bool IsIssuePlugInActive()
		{
			return providerService.IsIssuePlugInActive();
		}

		public bool IsTestTrackIntegrationEnabled()
		{
			return providerService.IsTestTrackIntegrationEnabled();
		}

		public bool isFileExcluded(string file)
		{
			return providerService.isFileExcluded(file);
		}

		internal void ExcludeFromSurround(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// Save solution first, so the bindings are stored properly
			// hangs if more than 1 sln is running on the machine.
			IVsSolution solution = GetSolution();
			string slnFile = GetSolutionFileName();
			if (slnFile != null)
			{
				uint ret;
				// The solution is saved first so the bindings on disk are current before
				// exclusion.
				providerService.QuerySaveFile(slnFile, 0, null, out ret);
			}

			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);

			if (_selectionManager.SelectionCount != 0)
			{
				try
				{
					providerService.ExcludeFromSurround(files, ref selectedNodes);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}

		internal void BindToSurround(object sender, System.EventArgs e)
		{
			if (!IsThereASolution())
			{
				// can't do anything since no solution is open.
				return;
			}

			// Save solution first, so the bindings are stored properly
			// hangs if more than 1 sln is running on the machine.
			IVsSolution solution = GetSolution();
			string slnFile = GetSolutionFileName();
			if (slnFile != null)
			{
				uint ret;
				// As in ExcludeFromSurround, the solution is saved first so the bindings on disk
				// are current.
				providerService.QuerySaveFile(slnFile, 0, null, out ret);
			}

			IList<VSITEMSELECTION> selectedNodes = null;
			IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
			List<string> files = new List<string>(selectedFiles);

			if (_selectionManager.SelectionCount != 0)
			{
				try
				{
					providerService.BindToSurround(files, ref selectedNodes);
				}
				catch (Exception ex)
				{
					this.HandleException(ex);
					return;
				}
			}
		}

		#endregion

		// Logging methods.
		public IVsActivityLog Logger
		{
			get
			{
				// Looked up once and cached; a failed lookup leaves null, so the next access tries
				// again.
				if (_log == null)
				{
					try
					{
						_log = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(
						  SVsActivityLog)) as IVsActivityLog;
					}
					catch
					{
						_log = null;
					}
				}

				return _log;
			}
		}

		public void LogMessage(string sMessage)
		{
			// Log a message to the Visual Studio log file.
			if (Logger != null)
			{
				Logger.LogEntry(
				  (uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION,
				  this.ToString(),
				  sMessage);
			}
		}
		public void LogError(string sError)
		{
			// Log an error to the Visual Studio log file.
			if (Logger != null)
			{
				Logger.LogEntry(
				  (uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR,
				  this.ToString(),
				  sError);
			}
		}
		public void LogException(Exception exception)
		{
			if (exception != null)
			{
				// Message and stack trace go to the activity log as a single error entry.
				string message = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
				LogError(message);
			}
		}
	}
}
