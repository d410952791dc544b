/*
 * Keeps an in-memory picture of the open solution, its projects and their files, with each item's
 * control status and file status, and sends source control commands through native calls that
 * share one connection context. Public Exec methods mostly call ValidateConnectionStatus first,
 * which can initialize the library and connect on demand. They then block solution close around
 * the native call, write results to the output window, restart the idle timer and re-query status
 * through ExecRefresh. Binding methods store branch and repository strings on the cached objects,
 * and ExecResetProjectMappings resends the controlled name and path lists once these change. A
 * timer marks the connection idle after a quiet period, so the next validation refreshes the
 * connection before any command runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using System.Text;
using Microsoft.VisualStudio;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Holds the cached solution object, a table of cached project objects keyed by IVsHierarchy,
	/// and the native connection context that the native calls below receive, so every status query
	/// here reads state that the bind, refresh and command methods keep up to date.
	/// </summary>
	[Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
	public class SSCMVSIPCache
	{
		/// <summary>
		/// Idle period in milliseconds: 1000*60*60 = 3,600,000. ConnectionTimerReset restarts the
		/// countdown after each successful server call, and expiry moves the connection to idle.
		/// </summary>
		private const int TIMEOUT_INTERVAL = (1000*60*60); // 1 hour
		/// <summary>
		/// Source of the provider, its output window, solution properties and solution-close
		/// blocking. The parameterless constructor leaves it null, so ClearCache, ExecInitialize
		/// and the Exec commands that reach through it need the constructor that takes a provider
		/// service.
		/// </summary>
		private SSCMVSIPProviderService _providerService = null;

		/// <summary>
		/// Cached solution state: file path, name, branch, repository path, control and file
		/// status, plus the excluded-file list that filterExcludedFiles and isFileExcluded consult.
		/// </summary>
		private SSCMVSIPCachedSolutionObject _solutionObject = null;
		/// <summary>
		/// Maps each project's IVsHierarchy to its SSCMVSIPCachedProjectObject. AddProjectToCache
		/// refuses a hierarchy that is already present, so a hierarchy has at most one entry.
		/// </summary>
		private SSCMVSIPLockableHashtable _projectObjects = null;

		/// <summary>
		/// Opaque handle that VsipInitialize receives by ref; the other native calls in this class
		/// receive it as it stands. It starts as null.
		/// </summary>
		private unsafe void* _connectionContext = null;
		/// <summary>
		/// Drives ValidateConnectionStatus. Invalid triggers initialize and connect, idle triggers
		/// a connection refresh, workingDisconnected makes commands decline, and valid lets them
		/// proceed. The timer handler can also write this field.
		/// </summary>
		private SSCMVSIPConnectionStatus _connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
		/// <summary>
		/// Filled from the buffer that VsipConnect writes on success and handed back to
		/// VsipDisconnect; ClearCache and a successful uninitialize reset it to empty.
		/// </summary>
		private string _connectionName = "";
		/// <summary>
		/// Server name captured together with _connectionName on connect; ExecDisconnect sends it
		/// but does not clear it.
		/// </summary>
		private string _connectionServer = "";
		/// <summary>
		/// Set only when VsipInitialize returns OK, and cleared by ExecUninitialize and ClearCache.
		/// ExecResetProjectMappings skips the native call while it is false, and ExecConnect then
		/// defers to ValidateConnectionStatus.
		/// </summary>
		private bool _dllIsInitialized = false;
		/// <summary>
		/// The buffer VsipShowAdvancedDlg writes its options into.
		/// GetAdvancedOptionsStringForCommandType hands these out once, to the next command of the
		/// matching type, and empties the buffer on every call.
		/// </summary>
		private StringBuilder _lastAdvancedOptions = new StringBuilder(256);
		/// <summary>
		/// Command type the buffered advanced options belong to; cmdInvalid means no options are
		/// pending.
		/// </summary>
		private SSCMVSIPCommandType _lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;

		/// <summary>
		/// Background refresh worker, created on first use by either ExecRefresh overload when the
		/// background option is on.
		/// </summary>
		private SSCMVSIPRefreshThread _threadRefresh = null;

		/// <summary>
		/// Count from the last ExecGetStates call; the second native call there overwrites the
		/// first count with its own return value.
		/// </summary>
		int _total_states = 0;

		/// <summary>
		/// Taken from the bConnectionChanged flag that VsipConnect sets, so it follows whether the
		/// last connect changed the connection.
		/// </summary>
		private bool _allowLazyLocking = false;

		/// <summary>
		/// Repeating System.Timers.Timer whose Elapsed handler moves _connectionStatus to idle.
		/// </summary>
		private System.Timers.Timer _connectionTimer = null;

		/// <summary>
		/// Per-file workflow state store, filled by QueryStateInfo and read by the state and
		/// transition methods near the end of the class.
		/// </summary>
		private SSCMVSIPStateCache _stateCache = null;
		/// <summary>
		/// Builds and sends batched add and check-in requests. ExecInitialize gives it the context
		/// and root path, and ExecCommitChanges and AddProjectsToSurround drive it.
		/// </summary>
		private SSCMVSIPBatchManager _batchManager = null;
		/// <summary>
		/// Holds the ignore patterns that SetIgnoredFileSettings loads from the library.
		/// </summary>
		private SSCMVSIPIgnoredFileManager _ignoredFileManager = null;

		/// <summary>
		/// Activity log, fetched lazily by the Logger property and retried while it stays null.
		/// </summary>
		private IVsActivityLog _log = null;

		/// <summary>
		/// Builds empty caches and starts the idle timer without a provider service. The batch
		/// manager receives null and _providerService stays null.
		/// </summary>
		public SSCMVSIPCache()
		{
			_solutionObject = new SSCMVSIPCachedSolutionObject();
			_projectObjects = new SSCMVSIPLockableHashtable();
			_stateCache = new SSCMVSIPStateCache(this);
			this._batchManager = new SSCMVSIPBatchManager(null);
			this._ignoredFileManager = new SSCMVSIPIgnoredFileManager();

			// The timer starts here, so the idle countdown begins at construction even before any
			// connection exists.
			InitializeConnectionTimer();
		}

		 /// <summary>
		 /// Same setup as the parameterless constructor, but the provider service is stored and
		 /// also given to the batch manager.
		 /// </summary>
		 public SSCMVSIPCache(SSCMVSIPProviderService providerService)
		{
		   this._providerService = providerService;

			_solutionObject = new SSCMVSIPCachedSolutionObject();
			_projectObjects = new SSCMVSIPLockableHashtable();
			_stateCache = new SSCMVSIPStateCache(this);
			this._batchManager = new SSCMVSIPBatchManager(providerService);
			this._ignoredFileManager = new SSCMVSIPIgnoredFileManager();
			
			InitializeConnectionTimer();
		}

		#region Cache and Binding Info Methods

		//uninitialize dll or forcibly destroy cache
		private void ClearCache()
		{
			// Both references are dropped before the forced collection below, so the old solution
			// and project objects are no longer reachable from this instance when GC.Collect runs.
			this._solutionObject = null;
			this._projectObjects = null;

			//try to force GC to collect previous objects
			//this works sometimes, faster than waiting for GC
			try
			{
				System.GC.Collect();
				// WaitForPendingFinalizers blocks the calling thread until the finalizers queued
				// by the collection have run; the empty catch lets the reset continue even if
				// either call throws.
				System.GC.WaitForPendingFinalizers();
			}
			catch{}

			//clear variables
			_connectionName = "";
			_connectionServer = "";
			// Marking the connection invalid and the library uninitialized means the next
			// ValidateConnectionStatus call runs ExecInitialize and ExecConnect again from
			// scratch.
			_connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
			_dllIsInitialized = false;
			// Setting Length to 0 empties the buffer in place, so advanced options chosen before
			// the reset can no longer reach a later command.
			_lastAdvancedOptions.Length = 0;
			_lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;

			//create new cache
			_solutionObject = new SSCMVSIPCachedSolutionObject();
			// The new solution object gets a hierarchy only when the provider returns one;
			// otherwise SolutionHierarchy keeps its default value.
			IVsHierarchy solutionHier = _providerService.Provider.GetSolutionHierarchy();
			if (solutionHier != null) 
				_solutionObject.SolutionHierarchy = solutionHier;

			// The table starts empty, and projects are only cached again when AddProjectToCache is
			// called for them.
			_projectObjects = new SSCMVSIPLockableHashtable();
		}

		/// <summary>
		/// Builds one SSCMVSIPProjectBinding per cached item, keyed by local path. The solution
		/// comes first, then each project whose hierarchy and value are both valid and whose file
		/// path differs from the solution's.
		/// </summary>
		public void PopulateBindingInfo(ref SSCMVSIPBindingInfo info)
		{
			if (info == null)
				return;

			// Clearing first ensures that entries from an earlier call do not survive for projects
			// that are no longer cached.
			info.Clear();

			SSCMVSIPProjectBinding binding = null;
			string sSolutionPath = null;

			// populate the solution binding
			if(this.SolutionObject != null) 
			{
				sSolutionPath = this.SolutionObject.SolutionFilePath;

				binding = new SSCMVSIPProjectBinding();
				binding.IsSolution = true;
				binding.LocalPath = this.SolutionObject.SolutionFilePath;
				binding.ShortName = this.SolutionObject.SolutionName;
				binding.Branch = this.SolutionObject.SolutionBranchName;
				binding.Repository = this.SolutionObject.SolutionRepoPath;
				// Bound and IsWorkingDirectory are both true exactly when a repository path is
				// known. For example, "" gives an unbound entry and "/Main/App" gives a bound one.
				// Repository must not be null for Length to be read.
				binding.Bound = (binding.Repository.Length > 0);
				binding.IsWorkingDirectory = (binding.Repository.Length > 0);

				// The entry is keyed by the solution file path, which is how SetBindingInfo later
				// looks the solution up again.
				info.SetProjectBinding(binding.LocalPath, binding);
			}

			// populate the projects
			SSCMVSIPCachedProjectObject projObj = null;
			IVsHierarchy hierarchy = null;

			IDictionaryEnumerator enumerator = ProjectObjects.GetEnumerator();
			while (enumerator.MoveNext()) 
			{
				projObj = enumerator.Value as SSCMVSIPCachedProjectObject;
				hierarchy = enumerator.Key as IVsHierarchy;

				if (projObj == null || hierarchy == null)
					continue;

				// A project whose file path equals the solution path is skipped, so that path
				// yields only the solution entry with IsSolution set.
				if (projObj.ProjectFilePath.Equals(sSolutionPath)) {
					continue;
				}

				binding = new SSCMVSIPProjectBinding();
				binding.IsSolution = false;
				binding.LocalPath = projObj.ProjectFilePath;
				// Path.GetFileName can throw ArgumentException for paths with invalid characters;
				// in that case the cached project name becomes the short name.
				try {
					binding.ShortName = Path.GetFileName(projObj.ProjectFilePath);
				}
				catch (Exception) {
					binding.ShortName = projObj.ProjectName;
				}
				binding.Branch = projObj.ProjectBranchName;
				binding.Repository = projObj.ProjectRepoPath;
				binding.Bound = (binding.Repository.Length > 0);
				binding.IsWorkingDirectory = (binding.Repository.Length > 0);
				
				info.SetProjectBinding(binding.LocalPath, binding);
			}
		}

		/// <summary>
		/// Applies the bindings a caller has edited in info. It binds or clears the solution, then
		/// binds or unbinds each cached project, and then republishes solution properties, mappings
		/// and node glyphs.
		/// </summary>
		public void SetBindingInfo(IntPtr pWindow, SSCMVSIPBindingInfo info)
		{
			SSCMVSIPProjectBinding binding = null;
			SSCMVSIPCachedProjectObject projObj = null;
			IVsHierarchy hierarchy = null;


			//get the solution binding and set the solution object
			binding = info.GetProjectBinding(SolutionObject.SolutionFilePath);

			// info must hold an entry under the solution file path, because Bound is read from it
			// without a null check. Projects are bound below only while this flag is true.
			bool isSolBound = false;
			if (binding.Bound) {
				isSolBound = true;
				SetWorkingDirectory(pWindow, binding);

				// RefreshSolutionBindingInfo writes branch and repository from the library, and
				// the two assignments after it then replace them with the values from info, so the
				// caller's choice is what ends up cached.
				this.RefreshSolutionBindingInfo();
				_solutionObject.SolutionBranchName = binding.Branch;
				_solutionObject.SolutionRepoPath = binding.Repository;
				
				//set status for new object
				SetStatusToCachedObject(_solutionObject ,SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);
			}
			else 
			{
				// When the solution is unbound it is cleared and marked uncontrolled, and
				// ClearBindingInfo blanks every project's branch and repository as well, so the
				// loop below unbinds each project.
				_solutionObject.SolutionBranchName = "";
				_solutionObject.SolutionRepoPath = "";
				_solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
				_solutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
				// Only the branch and repository strings are cleared here; each project's control
				// status is changed later by ExecUnbind.
				this.ClearBindingInfo();
			}

			IDictionaryEnumerator enumerator = ProjectObjects.GetEnumerator();
			while (enumerator.MoveNext()) 
			{
				projObj = enumerator.Value as SSCMVSIPCachedProjectObject;
				// Every cached project path must be present in info, and every value must be a
				// project object, because the entry and projObj are used without null checks.
				hierarchy = enumerator.Key as IVsHierarchy;

				// get a binding result object
				binding = info.GetProjectBinding(projObj.ProjectFilePath);

				//set the binding information for all bound projects in method signature
				if(isSolBound && binding.Bound) 
				{
					// A project is bound only when both it and the solution are bound; a bound
					// project under an unbound solution goes to ExecUnbind instead.
					SetWorkingDirectory(pWindow, binding);

					RefreshProjectBindingInfo(projObj);
					projObj.ProjectBranchName = binding.Branch;
					
					projObj.ProjectRepoPath = binding.Repository;

					//set status for new object
					SetStatusToCachedObject(projObj, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);

					// Register the project
					IVsSccProject2 iSccProject = hierarchy as IVsSccProject2;

					if (iSccProject != null) {
						// Registers the project with the provider name, then seeds the file cache
						// with every project file as not controlled. AddFileToProjectCache leaves
						// out the project file itself.
						iSccProject.SetSccLocation(projObj.ProjectName, "", "", _providerService.Provider.ProviderName);
						// Hierarchies that do not implement IVsSccProject2 still keep the binding
						// strings, but they are not registered and their files are not cached.
						IList<string> fileList = _providerService.Provider.GetProjectFiles(iSccProject);
						foreach (string fileName in fileList) {
							AddFileToProjectCache(hierarchy, fileName, 
								SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED,
								SSCMVSIPControlStatus.scsUncontrolled);
						}
					}
				}
				else 
				{
					// ExecUnbind validates the connection first, so an unbind here can trigger
					// initialize, connect or a prompt.
					ExecUnbind(hierarchy);
				}
			}

			// These run after the loop so that both the solution properties and the library's
			// mappings see every project's final control status.
			SetOrClearSolutionProperties();
			ExecResetProjectMappings();

			//need to update the nodes glyphs
			IList<VSITEMSELECTION> pvsSelection = new List<VSITEMSELECTION>();
			// The empty list goes straight to the provider, bypassing this class's
			// RefreshNodesGlyphs, which would substitute all major nodes.
			_providerService.Provider.RefreshNodesGlyphs(pvsSelection);
		}

		/// <summary>
		/// Flips uncontrolled to controlled; any other status, including checked out and excluded,
		/// becomes uncontrolled.
		/// </summary>
		public void ToggleSolutionControlStatus()
		{
			if (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
				_solutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
			else
				_solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
		}

		/// <summary>
		/// Every status except uncontrolled and excluded counts as controlled, so a checked-out
		/// solution is controlled.
		/// </summary>
		public bool IsSolutionControlled()
		{
			if (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled ||
				_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsExcluded)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Returns true as soon as the solution or any cached project counts as controlled under
		/// the same rule as IsSolutionControlled.
		/// </summary>
		public bool DoesControllableObjectExist()
		{
			if (IsSolutionControlled()) 
			{
				return true;
			}
			else 
			{
				foreach (IVsHierarchy controlHier in _projectObjects.Keys) 
				{
					if (IsProjectControlled(controlHier)) 
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// True when the solution or any cached project has a repository path, or when the provider
		/// service reports a controlled solution location or controlled project names being loaded.
		/// ValidateConnectionStatus uses this to decide whether to offer working disconnected after
		/// a cancelled connect.
		/// </summary>
		public bool DoesBoundObjectExist()
		{
			if (_solutionObject.SolutionRepoPath.Length > 0) {
				return true;
			}
			else 
			{
				foreach (SSCMVSIPCachedProjectObject tmp in _projectObjects.Values) 
				{
					if (tmp.ProjectRepoPath.Length > 0)
						return true;
				}	
				// Counts pending loads as bound, so a controlled solution that is still opening
				// can offer the disconnected mode before its own repository path is filled in.
				if (_providerService.LoadingControlledSolutionLocation.Length > 0 ||
					_providerService.LoadingControlledProjectUniqueNames.Count > 0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Only uncontrolled counts as offline; an excluded or checked-out solution is reported as
		/// online.
		/// </summary>
		public bool IsSolutionOffline()
		{
			return _solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled;
		}

		public string GetSolutionBindingProperty() 
		{
			return _solutionObject.SolutionRepoPath;
		}

		/// <summary>
		/// Returns E_FAIL for a hierarchy that is already cached, so the first registration's name,
		/// path and status stay. Otherwise it stores a new project object with the given statuses
		/// and derived web flags.
		/// </summary>
		public int AddProjectToCache(IVsHierarchy pHierarchy, string projectName, string projectPath,
			SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
		{
			if (_projectObjects.ContainsKey(pHierarchy)) 
				return VSConstants.E_FAIL;

			SSCMVSIPCachedProjectObject newProject = new SSCMVSIPCachedProjectObject();
			if (newProject != null) 
			{
				newProject.FileStatus = statusFile;
				newProject.ControlStatus = statusControl;
				newProject.ProjectName = projectName;
				newProject.ProjectFilePath = projectPath;
				if (projectPath.EndsWith("\\") || projectPath.StartsWith("http://")) {
					newProject.IsWebProject = true;
				}
				else {
					newProject.IsWebProject = false;
				}
				if(projectPath.StartsWith("http://localhost") || projectPath.StartsWith("http://127.0.0.1")
					|| projectPath.StartsWith("http://") == false) {
					newProject.IsLocalWebProject = newProject.IsWebProject;
				}
				else {
					newProject.IsLocalWebProject = false;
				}
				
				// Hashtable.Add would throw for a duplicate key, which the ContainsKey check above
				// rules out.
				_projectObjects.Add(pHierarchy, newProject);
				return VSConstants.S_OK;
			}
			else 
				return VSConstants.E_FAIL;
		}

		/// <summary>
		/// The Hashtable indexer returns null for an unknown hierarchy, so that case and a path
		/// equal to the project file both give E_FAIL. This keeps the project file out of its own
		/// file table.
		/// </summary>
		public int AddFileToProjectCache(IVsHierarchy pProject, string filePath,
			SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
		{
			SSCMVSIPCachedProjectObject project = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
			// Comparison is ordinal and case-sensitive, so a project path that differs from
			// filePath only in letter case is cached as a file.
			if (project != null && !project.ProjectFilePath.Equals(filePath)) 
			{
				project.AddFileToProject(filePath, statusFile, statusControl);
				return VSConstants.S_OK;
			}
			else 
				return VSConstants.E_FAIL;
		}

		/// <summary>
		/// Returns S_FALSE for a hierarchy that is not cached and S_OK after removing one; the
		/// project's file entries go with it.
		/// </summary>
		public int RemoveProjectFromSolution(IVsHierarchy pHierarchy)
		{
			if (!_projectObjects.ContainsKey(pHierarchy)) 
				return VSConstants.S_FALSE;

			_projectObjects.Remove(pHierarchy);
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Unknown hierarchies are ignored. For a cached project, uncontrolled becomes controlled
		/// and every other status becomes uncontrolled, as for the solution.
		/// </summary>
		public void ToggleProjectControlStatus(IVsHierarchy pHierarchy)
		{
			if (!_projectObjects.ContainsKey(pHierarchy))
				return;

			SSCMVSIPCachedProjectObject project = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
			if (project != null) 
			{
				if (project.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
					project.ControlStatus = SSCMVSIPControlStatus.scsControlled;
				else
					project.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
			}
		}

		/// <summary>
		/// Unknown hierarchies, and values that are not project objects, report uncontrolled rather
		/// than failing.
		/// </summary>
		public SSCMVSIPControlStatus GetProjectControlStatus(IVsHierarchy pHierarchy)
		{
			if (!_projectObjects.ContainsKey(pHierarchy))
				return SSCMVSIPControlStatus.scsUncontrolled;
			
			SSCMVSIPCachedProjectObject project = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
			if (project != null)
				return project.ControlStatus;
			else
				return SSCMVSIPControlStatus.scsUncontrolled;
		}

		public bool IsProjectControlled(IVsHierarchy pHierarchy)
		{
			SSCMVSIPControlStatus status = GetProjectControlStatus(pHierarchy);

			if (status == SSCMVSIPControlStatus.scsUncontrolled ||
				status == SSCMVSIPControlStatus.scsExcluded)
				return false;
			else
				return true;
		}

		/// <summary>
		/// An unknown hierarchy counts as a web project. BindProject uses this result both to
		/// choose the path it sends and as the web flag for VsipBind.
		/// </summary>
		public bool IsProjectWebProject(IVsHierarchy pHierarchy)
		{
			if (!_projectObjects.ContainsKey(pHierarchy))
				return true;

			SSCMVSIPCachedProjectObject project = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
			if (project != null)
				return project.IsWebProject;
			else
				return true;
		}

		/// <summary>
		/// Offline means exactly uncontrolled; an unknown hierarchy is therefore offline too.
		/// </summary>
		public bool IsProjectOffline(IVsHierarchy pHierarchy)
		{
			return GetProjectControlStatus(pHierarchy) == SSCMVSIPControlStatus.scsUncontrolled;
		}

		/// <summary>
		/// Checks the projects first and the solution last, so the result equals
		/// DoesControllableObjectExist with the order reversed.
		/// </summary>
		public bool AnyItemsUnderSourceControl()
		{
			foreach (IVsHierarchy proj in _projectObjects.Keys) 
			{
				if (IsProjectControlled(proj))
					return true;
			}
			return IsSolutionControlled();
		}

		/// <summary>
		/// Appends one VSITEMSELECTION per controlled project that reports the file through
		/// IsDocumentInProject. A file shared by two projects yields two entries, and nodes is not
		/// cleared first.
		/// </summary>
		public void GetControlledProjectsContainingFile(IList<VSITEMSELECTION> nodes, string file)
		{
		   foreach (IVsHierarchy project in this._projectObjects.Keys)
		   {
			  if (this.IsProjectControlled(project))
			  {
				 IVsProject2 iproj = project as IVsProject2;
				 int pFound;
				 uint itemid;
				 VSDOCUMENTPRIORITY[] dp = new VSDOCUMENTPRIORITY[1];
				 // A node is added only when the call returns S_OK and pFound is nonzero;
				 // hierarchies that are not IVsProject2 are passed over.
				 if (iproj != null && iproj.IsDocumentInProject(file, out pFound, dp, out itemid) == VSConstants.S_OK && pFound != 0)
				 {
					VSITEMSELECTION vsit;
					vsit.itemid = itemid;
					vsit.pHier = project;
					nodes.Add(vsit);
				 }
			  }
		   }
		}

		/// <summary>
		/// Finds the hierarchy by reference equality over the keys, then reads its repository path;
		/// an unknown hierarchy or a non-project value gives an empty string.
		/// </summary>
		public string GetProjectBindingProperty(IVsHierarchy pHier)
		{
			foreach (IVsHierarchy controlHier in ProjectObjects.Keys)
			{
				if (controlHier == pHier) 
				{
					SSCMVSIPCachedProjectObject proj = ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;
					if (proj != null)
						return proj.ProjectRepoPath;
					else
						return "";
				}
			}

			return "";
		}

		/// <summary>
		/// Lookup order: the .MySCMServerInfo suffix always gives excluded, then the solution path,
		/// then each project's own path, then each project's file table. The first file status
		/// other than uncontrolled wins, in Hashtable enumeration order.
		/// </summary>
		public SSCMVSIPControlStatus GetControlStatusForFile(string filename) 
		{
			if (filename.EndsWith(".MySCMServerInfo"))
				return SSCMVSIPControlStatus.scsExcluded;

			if (_solutionObject.SolutionFilePath != null && _solutionObject.SolutionFilePath.Equals(filename)) 
			{
				return _solutionObject.ControlStatus;
			}
			else 
			{
				// A project path match returns that project's status even when it is uncontrolled,
				// while a file match must be something other than uncontrolled to stop the scan.
				foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) 
				{
					if (proj.ProjectFilePath.Equals(filename)) 
					{
						return proj.ControlStatus;
					}
					else 
					{
						SSCMVSIPControlStatus tmpStatus = proj.GetControlStatusForFile(filename);
						if (tmpStatus != SSCMVSIPControlStatus.scsUncontrolled) 
							return tmpStatus;
					}
				}
			}
			return SSCMVSIPControlStatus.scsUncontrolled;
		}

		/// <summary>
		/// Same suffix rule as GetControlStatusForFile, but only the given project's file table is
		/// consulted; an unknown hierarchy gives uncontrolled.
		/// </summary>
		public SSCMVSIPControlStatus GetControlStatusForFileInProject(IVsHierarchy pHierarchy, string filename)
		{
			if (filename.EndsWith(".MySCMServerInfo"))
				return SSCMVSIPControlStatus.scsExcluded;

			if (!_projectObjects.ContainsKey(pHierarchy))
				return SSCMVSIPControlStatus.scsUncontrolled;
			
			SSCMVSIPCachedProjectObject project = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
			if (project != null)
				return project.GetControlStatusForFile(filename);
			else
				return SSCMVSIPControlStatus.scsUncontrolled;
		}

		public SSCMVSIPFileStatus GetFileStatusForFile(string filename) 
		{
			if (filename.EndsWith(".MySCMServerInfo"))
				return SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
			
			// Any connection state other than valid, including idle, yields INVALID here without
			// contacting the server.
			if (_connectionStatus != SSCMVSIPConnectionStatus.validConnection || filename.StartsWith("http://")
				|| filename.StartsWith("ftp://"))
				return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
			
			SSCMVSIPFileStatus status = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
			// For the solution path, for example, an empty SolutionRepoPath gives INVALID even if
			// the cached FileStatus says controlled.
			if (filename.Equals(_solutionObject.SolutionFilePath)) 
			{
				if (_solutionObject.SolutionRepoPath.Length > 0)
					status = _solutionObject.FileStatus;
				else
					status = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
			} 
			else 
			{
				foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) 
				{
					if (filename.Equals(proj.ProjectFilePath)) 
					{
						// A project's own status is trusted when either the project or the
						// solution has a repository path.
						if (proj.ProjectRepoPath.Length > 0 || _solutionObject.SolutionRepoPath.Length > 0)
							status = proj.FileStatus;
						else
							status = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
						break;
					}
					else 
					{
						// For other files, the scan stops at the first project whose table gives
						// something other than INVALID. If none does, status ends as the last
						// project's answer, and with no projects it stays NOTCONTROLLED.
						status = proj.GetFileStatusForFile(filename);
						if (status != SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
							break;
					}
				}
			}
			return status;
		}
		#endregion Cache and Binding Info Methods

		#region Error Ops Methods

		/// <summary>
		/// Starts the native library with the controlled item list. On OK it marks the library
		/// initialized, gives the batch manager the context and solution root, and loads ignore
		/// settings when a solution path is known; any exception gives cmdStat_UnknownErr.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecInitialize()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				List<string> projNames = new List<string>();
				List<string> projPaths = new List<string>();
				// Projects are listed only when the solution itself is not uncontrolled, giving
				// the solution first and then each controlled project. ExecResetProjectMappings
				// lists controlled projects even when the solution is uncontrolled.
				if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
					projNames.Add(_solutionObject.SolutionName);
					projPaths.Add(_solutionObject.SolutionFilePath);
					foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
						if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
							projNames.Add(proj.ProjectName);
							projPaths.Add(proj.ProjectFilePath);
						}
					}
				}
				// The context is passed by ref so the native call can write the handle that every
				// later command uses. The name and path arrays are parallel, and the count passed
				// is their shared length.
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipInitialize(ref _connectionContext, "SSCMVSPackage",
					projNames.Count, projNames.ToArray(), projPaths.ToArray());
				if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
				{
					_dllIsInitialized = true;
					_batchManager.Context = _connectionContext;
					// The batch manager's root path is fixed at initialization;
					// AddProjectsToSurround sets it again before adding files.
					_batchManager.RootPath = _providerService.Provider.DetermineSolutionRootDirectory();

					//Setup ignored file manager
					if (!_solutionObject.SolutionFilePath.Equals("")) {
						this.SetIgnoredFileSettings(_solutionObject.SolutionFilePath);
						this.SetupIgnoreFileSession(_solutionObject.SolutionFilePath);
					}
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Resends the controlled names and paths to the library after binding changes, then
		/// reloads ignore settings. It returns cmdStat_UnknownErr without any native call until
		/// ExecInitialize has succeeded.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecResetProjectMappings()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;
				if (_dllIsInitialized)
				{
					List<string> projNames = new List<string>();
					List<string> projPaths = new List<string>();
					// The solution is listed only when it is not uncontrolled, but the project
					// loop below runs either way. For example, an uncontrolled solution with one
					// controlled project sends a count of 1.
					if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
						projNames.Add(_solutionObject.SolutionName);
						projPaths.Add(_solutionObject.SolutionFilePath);
					}
					foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
						if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
							projNames.Add(proj.ProjectName);
							projPaths.Add(proj.ProjectFilePath);
						}
					}
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipResetProjectMappings(ref _connectionContext,
						projNames.Count, projNames.ToArray(), projPaths.ToArray());

					//Setup ignored file manager
					this.SetIgnoredFileSettings(_solutionObject.SolutionFilePath);
					this.SetupIgnoreFileSession(_solutionObject.SolutionFilePath);

				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Disconnects first, and only when that succeeds clears the connection fields and
		/// uninitializes the library and the batch manager. ClearCache runs either way, which also
		/// clears _dllIsInitialized and drops every cached project.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecUninitialize()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(_connectionContext,
					_connectionName, _connectionServer);
				// If the disconnect fails, its code is returned, but ClearCache below still marks
				// the library uninitialized and the connection invalid.
				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				{
					_connectionName = "";
					_connectionServer = "";
					_connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUninitialize(_connectionContext, "SSCMVSPackage");
					_dllIsInitialized = false;

					//Uninitialize batch manager as well
					_batchManager.Uninitialize();
				}
				// ClearCache needs _providerService for the solution hierarchy, so this path
				// requires the constructor that takes a provider service.
				ClearCache();
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Connects through the library and records the connection name, server and context-menu
		/// defaults. Before initialization it defers to ValidateConnectionStatus, which initializes
		/// the library and then calls back here.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecConnect(IntPtr pWindow, bool bForcePrompt) 
		{
			try
			{
				if (!_dllIsInitialized) 
					return ValidateConnectionStatus(pWindow, bForcePrompt);

				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				StringBuilder sbConnectionName = new StringBuilder(256);
				StringBuilder sbConnectedServer = new StringBuilder(256);

				bool bConnectionChanged = false;
				// The native side fills two 256-character buffers and writes bConnectionChanged
				// through the pointer to the local variable, which is why the method is unsafe.
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipConnect(_connectionContext, pWindow,
					sbConnectionName, sbConnectedServer, bForcePrompt, &bConnectionChanged);
				// Lazy locking follows whether this connect changed the connection, and it is
				// updated even when the connect fails.
				_allowLazyLocking = bConnectionChanged;

				//capture a reference to the output window
				SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
				if (returnVal == SSCMVSIPErrorCode.cmdStat_OK) 
				{
					ConnectionTimerReset();

					_connectionName = sbConnectionName.ToString();
					_connectionServer = sbConnectedServer.ToString();
					// Sets the status through the property, which writes the same field.
					ConnectionStatus = SSCMVSIPConnectionStatus.validConnection;

					outputWindow.AppendStatusMessage("Connect", "OK", "Connect to Surround SCM " + _connectionName);
					outputWindow.AppendNewLine();
				
					//get defaults from server for context menu
					int[] values = new int[25];
					int nowt = 0;
					nowt = SSCMVSIPImportedFunctions.VsipGetContextMenuDefaults(_connectionContext, 25, values);

					//convert the c-style array back into a generic list and add them into the contextmenudefaults
					_providerService.Provider._contextMenuDefaults.Clear();
					foreach (int option in values)
					{
						if (option.Equals(0))
						{
							break;
						}
						else if (!_providerService.Provider._contextMenuDefaults.ContainsKey(option))
							_providerService.Provider._contextMenuDefaults.Add(option, true);
					}
				}
				else 
				{
					// A failed connect leaves the status invalid, which ValidateConnectionStatus
					// checks right after calling this method.
					ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
					outputWindow.AppendStatusMessage("Connect", "Error", SCMGetDefaultErrorTextForCmdStatus(returnVal));
					outputWindow.AppendNewLine();
				}
				return returnVal;
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Disconnects and then switches to working disconnected, whatever VsipDisconnect returned.
		/// Commands then decline through ValidateConnectionStatus until the status is changed
		/// again, for example by the idle timer.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecDisconnect()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(_connectionContext, 
					_connectionName, _connectionServer);

				ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
				// Only the connection name is cleared; _connectionServer keeps its value, and the
				// library stays initialized.
				ConnectionName = "";

				IList<VSITEMSELECTION> pvsSelection = new List<VSITEMSELECTION>();
				_providerService.Provider.RefreshNodesGlyphs(pvsSelection);
				
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		//called from SccProvider for actual Check In
		public SSCMVSIPErrorCode ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles,
			bool bKeepCheckedOut, string strComments, ref IList<VSITEMSELECTION> selectedNodes, bool bIsAddProjects)
		{
			bool bChange = true;
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				List<string> refreshFilenamesList = new List<string>();
				// Commits through the batch manager between StartBatch and EndBatch. With
				// bIsAddProjects, each hierarchy's added files are committed separately. Otherwise
				// uncontrolled projects with new files are bound under the solution repository and
				// committed, and then each remaining project commits its checked-out and added
				// files together. returnVal ends as the last commit's result, and earlier errors
				// go only to the output window.
				if (this.ValidateConnectionStatus())
				{
					List<string> checkedInFilenames = new List<string>();
					List<string> revertedFilenames = new List<string>();
					
					this._batchManager.KeepCheckedOut = bKeepCheckedOut;
					this._batchManager.Comment        = strComments;
					// Reading the options consumes them, so advanced check-in options chosen in
					// the dialog apply to this commit only.
					this._batchManager.Options        = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
					
					//prepare for batch
					this._batchManager.StartBatch(pWindow);

					if (bIsAddProjects)
					{
						foreach (IVsHierarchy hierProject in newlyAddedFiles.Keys)
						{
							//need to make sure we have the right repo
							string repositoryPath = "";
							// A hierarchy missing from the project table is accepted only when it
							// is the solution hierarchy; AddSolutionToSurround keys the solution
							// file list by that hierarchy. Any other unknown hierarchy is skipped.
							SSCMVSIPCachedProjectObject project = _projectObjects[hierProject] as SSCMVSIPCachedProjectObject;
							if (project == null) {
								if (hierProject == this._solutionObject.SolutionHierarchy) {
									repositoryPath = this._solutionObject.SolutionRepoPath;
								}
								else 
								{
									continue;
								}
							}
							else
							{
								repositoryPath = project.ProjectRepoPath;
							}

							//Files may have been excluded, do a sanity check.
							List<string> lsFiles = newlyAddedFiles[hierProject] as List<string>;
							// filterExcludedFiles ignores a null list, so a hierarchy with no list
							// in newlyAddedFiles reaches the batch manager as null.
							filterExcludedFiles(ref lsFiles);
							_batchManager.FilesToAdd = lsFiles;

							// A failure is written to the output window and the loop moves on, so
							// one bad hierarchy does not stop the others.
							returnVal = this._batchManager.CommitChanges(pWindow);
							if(returnVal != SSCMVSIPErrorCode.cmdStat_OK)
							{
								//print error
								SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					
								outputWindow.AppendMessage("There was an error attempting batched file commit.\n");
								outputWindow.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(returnVal));
								outputWindow.AppendNewLine();
							}
						}
					}
					else
					{
						bool bectorr = false;

						//build list of files that are checkedout or added
						List<IVsHierarchy> filesToBeCommitted = new List<IVsHierarchy>();
						// Collects the distinct hierarchies with checked-out files; hierarchies
						// with only new files are added in the next loop once they are controlled.
						foreach (IVsHierarchy hierProject in checkedOutFiles.Keys) 
						{
							if (!filesToBeCommitted.Contains(hierProject))
							{
								filesToBeCommitted.Add(hierProject);
							}
						}
						//need to go through newlyAddedFiles and set ect globals
						foreach (IVsHierarchy hierProject in newlyAddedFiles.Keys) 
						{
							// An uncontrolled project with new files is bound here under the
							// solution's branch and repository before its files are committed.
							if (!IsProjectControlled(hierProject))
							{
								//set ect to true
								SSCMVSIPCachedProjectObject project = _projectObjects[hierProject] as SSCMVSIPCachedProjectObject;
								if (project != null)
								{
									IVsSccProject2 iProj = hierProject as IVsSccProject2;

									iProj.SetSccLocation( project.ProjectName, "", "",
										_providerService.Provider.ProviderName );

									bectorr |= bChange;

									// The repository path is the solution's plus "/" plus the
									// project name; for example "/Main/App" and "Web" give
									// "/Main/App/Web". A project that already has a non-empty
									// repository path keeps it.
									String sRepository = _solutionObject.SolutionRepoPath + "/" + project.ProjectName;
									project.ProjectBranchName = _solutionObject.SolutionBranchName;
									if (project.ProjectRepoPath == string.Empty)
										project.ProjectRepoPath = sRepository;

									// The status is set before SetOrClearSolutionProperties so
									// that this project is included in the list it publishes.
									project.ControlStatus = SSCMVSIPControlStatus.scsControlled; 
									SetOrClearSolutionProperties();

									// The file cache is seeded only when it is empty, so statuses
									// already cached for this project survive the bind.
									if (iProj != null && project.ProjectFileObjects.Count <= 0) 
									{ 
										IList<string> fileList = _providerService.Provider.GetProjectFiles(iProj); 
										foreach (string fileName in fileList) { 
											AddFileToProjectCache(hierProject, fileName,  
												SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, 
												SSCMVSIPControlStatus.scsUncontrolled); 
										} 
									} 

									List<string> lsFiles = newlyAddedFiles[hierProject] as List<string>;
									filterExcludedFiles(ref lsFiles);
									_batchManager.FilesToAdd = lsFiles;

									returnVal = this._batchManager.CommitChanges(pWindow);
									if(returnVal != SSCMVSIPErrorCode.cmdStat_OK)
									{
										//print error
										SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;

										outputWindow.AppendMessage("There was an error attempting batched file commit.\n");
										outputWindow.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(returnVal));
										outputWindow.AppendNewLine();
									}
									// Mappings are resent right after each project is bound, so
									// the library's list includes that project from here on.
									ExecResetProjectMappings();
								}
							}
							else
							{
								if (!filesToBeCommitted.Contains(hierProject))
								{
									filesToBeCommitted.Add(hierProject);
								}
							}
						}

						// Hashtable lookups give null for a hierarchy missing from either table,
						// and filterExcludedFiles leaves null alone, so each batch gets null for
						// the missing side.
						foreach (IVsHierarchy hierProject in filesToBeCommitted)
						{
							//Files may have been excluded, do a sanity check.
							List<string> lsAddedFiles = newlyAddedFiles[hierProject] as List<string>;
							List<string> lsCoFiles = checkedOutFiles[hierProject] as List<string>;
							filterExcludedFiles(ref lsCoFiles);
							filterExcludedFiles(ref lsAddedFiles);
							
							_batchManager.FilesToCheckIn = lsCoFiles;
							_batchManager.FilesToAdd = lsAddedFiles;									
							
							returnVal = this._batchManager.CommitChanges(pWindow);
							if(returnVal != SSCMVSIPErrorCode.cmdStat_OK)
							{
								//print error
								SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					
								outputWindow.AppendMessage("There was an error attempting batched file commit.\n");
								outputWindow.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(returnVal));
								outputWindow.AppendNewLine();
							}

							// Added files feed checkedInFilenames and checked-out files feed
							// revertedFilenames; both lists are used only to build the refresh
							// list below.
							if (lsAddedFiles != null)
							{
								checkedInFilenames.AddRange(lsAddedFiles);
							}
							if (lsCoFiles != null)
							{
								revertedFilenames.AddRange(lsCoFiles);
							}
						}
					}

					//end batch
					this._batchManager.EndBatch(pWindow);

					// Commit changes
					refreshFilenamesList.AddRange(checkedInFilenames);
					// Only files from the final pass are refreshed; the add-projects path leaves
					// both lists empty, so its refresh list is empty.
					refreshFilenamesList.AddRange(revertedFilenames);

					// selectedNodes may be null here, for example from AddSolutionToSurround,
					// which makes ExecRefresh treat the call as a solution-level refresh.
					this.ExecRefresh(refreshFilenamesList, ref selectedNodes);
				}

				return returnVal;
			}
			catch 
			{
				// Clears any solution-close blocking that is still active when an exception
				// escapes the commit.
				_providerService.ResetCloseBlocking();
					
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}
		
		/// <summary>
		/// Checks in the sorted, non-excluded files in one native call that fills a per-file status
		/// array. A nonzero slot replaces the overall result, so the last failing file decides what
		/// is returned.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecCheckIn(IntPtr pWindow, List<string> filenames, bool bKeepCheckedOut,
			string comments, ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);
					//Okay, everything's been excluded.
					if (filenames.Count <= 0) 
						return returnVal;

					// Sort the file names before sending to the server
					filenames.Sort();

					string options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
					// One status slot per file, in the same order as the sorted list that is sent,
					// so status[k] belongs to filenames[k].
					int[] status = new int[filenames.Count];

					// Block the close until the checkin has completed
		            _providerService.StartBlockingSolutionClose();

					// If VsipCheckIn throws, ReleaseSolutionCloseBlocking is skipped and the catch
					// calls ResetCloseBlocking instead.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckIn(_connectionContext,
						pWindow, filenames.Count, filenames.ToArray(), bKeepCheckedOut, comments, options, status);
		            
		            _providerService.ReleaseSolutionCloseBlocking();

		            //capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
					{
						ConnectionTimerReset();
						int i = 0;
						// Each slot is reported against its file. For example, statuses {0, 12}
						// for {a.cs, b.cs} report a.cs as OK and b.cs with the text for code 12,
						// and 12 is returned.
						foreach (int errStat in status)
						{
							if (!errStat.Equals(0))
							{
								returnVal = (SSCMVSIPErrorCode)errStat;
							}
							if (i < filenames.Count)
								updateOutput(outputWindow, "checkin", errStat, filenames[i++]);
						}
					}
					else 
					{
						// On a failed call no per-file lines are written, only the summary
						// message.
						outputWindow.AppendMessage("Checkin failed: " + SCMGetDefaultErrorTextForCmdStatus(returnVal) +
							"\tAll other checkins were aborted.");
					}
					// The refresh after this line runs whether or not the check-in succeeded, so
					// the cache shows whatever the server now reports.
					outputWindow.AppendNewLine();

					//need to recheck all versions of the files that we checked in
					ExecRefresh(filenames, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;			
			}
		}

		/// <summary>
		/// Checks out the non-excluded files in one native call and reports each file until the
		/// first code that is neither 0 nor 54. That code aborts reporting and shows a message box.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecCheckOut(IntPtr pWindow, List<string> filenames, string comments,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					// The list is passed on by ref, so only this method's local variable switches
					// to the duplicate-free copy. The caller's list keeps its duplicates, and the
					// sort below reorders the copy.
					RemoveDuplicateFilenamesFromStringList(ref filenames);
					
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);
					//Okay, everything's been excluded.
					if (filenames.Count <= 0) 
						return returnVal;

					// Sort the file names before sending to the server
					filenames.Sort();

					string options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckOut);
					// Sized after the duplicate removal and filtering, so the array length equals
					// the count sent to the library.
					int[] status = new int[filenames.Count];

					// Block the close until the checkout has completed
					_providerService.StartBlockingSolutionClose();
		            
					// If VsipCheckOut throws, the release below is skipped and the catch calls
					// ResetCloseBlocking.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckOut(_connectionContext, pWindow,
						filenames.Count, filenames.ToArray(), comments, options, status);
		            
					_providerService.ReleaseSolutionCloseBlocking();

					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
					{
						ConnectionTimerReset();
						int i = 0;
						for (int j=0; j<filenames.Count; j++)
						{
							// Slots are read by index j, so status[j] is the code for filenames[j]
							// in the sorted order.
							int errStat = status[j];
							// a file that is already checked out is not treated as an error
							if (!errStat.Equals(0) && !errStat.Equals(54))
							{
								//if it's a different error, abort processing.
								returnVal = (SSCMVSIPErrorCode)errStat;
								// This is the only place a per-file code becomes the overall
								// result; tolerated codes keep returnVal at OK.
								outputWindow.AppendMessage("Checkout failed: " + SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)errStat) +
									"\tAll other checkouts were aborted.");

								// The message box shows only the text after the last backslash;
								// for example "C:\\src\\a.cs" shows "a.cs".
								MessageBox.Show("Checkout failed for file " + filenames[j].Substring(filenames[j].LastIndexOf("\\")+1) +
									": " + SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)errStat), "Checkout Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								// Files after the failing one get no output line.
								break;
							}

							if (i < filenames.Count)
								updateOutput(outputWindow, "checkout", errStat, filenames[i++]);
						}
					}
					else 
					{
						outputWindow.AppendMessage("Checkout failed: " + SCMGetDefaultErrorTextForCmdStatus(returnVal) +
							"\tAll other checkouts were aborted.");
					}

					outputWindow.AppendNewLine();

					//need to recheck all versions of the files that we checked out
					ExecRefresh(filenames, ref selectedNodes);
				}
				return returnVal;
			}
			catch (Exception)
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}
		
		/// <summary>
		/// Undoes checkouts for the sorted, non-excluded files and writes one summary line instead
		/// of per-file lines. A nonzero slot makes the result an error even when the call itself
		/// succeeded.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, 
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);

					// Sort the file names before sending to the server
					filenames.Sort();
					
					//Okay, everything's been excluded.
					if (filenames.Count <= 0) 
						return returnVal;

					string options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdUndoCheckOut);
					int[] status = new int[filenames.Count];

					// Block the close until the undocheckout has completed
					_providerService.StartBlockingSolutionClose();
		            
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUndoCheckOut(_connectionContext, pWindow, 
						filenames.Count, filenames.ToArray(), options, status);
		            
					_providerService.ReleaseSolutionCloseBlocking();

					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					// If the call failed and left every slot at zero, returnVal keeps the call's
					// error; otherwise the last nonzero slot wins.
					foreach (int errStat in status) 
					{
						if (!errStat.Equals(0))
						{
							returnVal = (SSCMVSIPErrorCode)errStat;
						}
					}
					
					// The idle timer restarts only when both the call and every slot succeeded.
					if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();
						outputWindow.AppendMessage("Undo checkout processing complete.");
					}
					else 
					{
						outputWindow.AppendMessage("Undo checkout aborted due to errors: " + 
							SCMGetDefaultErrorTextForCmdStatus(returnVal));
					}
					outputWindow.AppendNewLine();

					// Files are refreshed even after errors, so files whose undo succeeded get
					// their new status.
					ExecRefresh(filenames, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;		
			}
		}

		/// <summary>
		/// Sends the sorted, non-excluded file list to the attach call in one request. There is no
		/// per-file status, and no refresh follows.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecAttachToTTPro(IntPtr pWindow, List<string> filenames,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);

					// Sort the file names before sending to the server
					filenames.Sort();

					//Okay, everything's been excluded.
					if (filenames.Count <= 0) 
						return returnVal;
					
					// Block the close until the attach has completed
					_providerService.StartBlockingSolutionClose();

					// The call may show its own window on pWindow, which is why solution close is
					// blocked around it.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAttachToTTPro(_connectionContext,
						pWindow, filenames.Count, filenames.ToArray());
					
					_providerService.ReleaseSolutionCloseBlocking();

					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					// Success writes a completion line and restarts the idle timer; failure writes
					// the error text for the returned code.
					if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
					{
						outputWindow.AppendMessage("Attach to Helix ALM processing complete.");
						ConnectionTimerReset();
					}
					else 
					{
						outputWindow.AppendMessage("Attach to Helix ALM aborted due to errors: " + 
							SCMGetDefaultErrorTextForCmdStatus(returnVal));
					}
					outputWindow.AppendNewLine();
				}
				return returnVal;
			}
			catch 
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Gets the sorted, non-excluded files in one call, writes the message text the library
		/// returns, and refreshes the files only when the call succeeded.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecGet(IntPtr pWindow, List<string> filenames,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);
					//Okay, everything's been excluded.
					if (filenames.Count <= 0) 
						return returnVal;

					// Sort the file names before sending to the server
					filenames.Sort();

					string options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdGet);
					int[] status = new int[filenames.Count];
					// The message buffer holds 256 characters per file; for example 3 files give a
					// capacity of 768.
					StringBuilder returnMessage = new StringBuilder(256 * filenames.Count);

					// Block the close until the get has completed
					_providerService.StartBlockingSolutionClose();

					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGet(_connectionContext, pWindow,
						filenames.Count, filenames.ToArray(), options, status, returnMessage);

					_providerService.ReleaseSolutionCloseBlocking();
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					
					// On failure only an error line is written and the cache is not refreshed, so
					// cached statuses stay as they were before the get.
					if (returnVal == SSCMVSIPErrorCode.cmdStat_OK) 
					{
						ConnectionTimerReset();
						// if we got merge conflicts, they're in this string
						outputWindow.AppendMessage(returnMessage.ToString());
						outputWindow.AppendMessage("Get processing complete.");
						outputWindow.AppendNewLine();

						// Finally, let's refresh the items in the pending changes
						ExecRefresh(filenames, ref selectedNodes);
					} 
					else 
					{
						outputWindow.AppendStatusMessage("Get", "Error", SCMGetDefaultErrorTextForCmdStatus(returnVal));
						outputWindow.AppendNewLine();
					}
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Opens history for one file. selectedNodes must hold at least one node, because element 0
		/// is read without a check; an empty list throws and the catch returns cmdStat_UnknownErr.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecViewHistory(IntPtr pWindow, string filename,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					bool bBranchHistory = false;
					IVsHierarchy pHierarchy = _providerService.Provider.GetSolutionHierarchy();
					VSITEMSELECTION vsitem = selectedNodes[0];
					bool bIsSingle = false;
					// Branch history is requested when the first node is the solution hierarchy,
					// or when GetNodeFiles finds at least one file under that node.
					if (pHierarchy != null && pHierarchy == vsitem.pHier) 
					{
						bBranchHistory = true;
					}
					else 
					{
						// GetNodeFiles also reports through bIsSingle whether the node is a single
						// file. For the solution node the flag stays false, so the last native
						// argument is true.
						IList<string> fileList = _providerService.Provider.GetNodeFiles(vsitem.pHier, vsitem.itemid, true, out bIsSingle);
						if (fileList.Count > 0) 
							bBranchHistory = true;
					}
					_providerService.StartBlockingSolutionClose();

					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipHistory(_connectionContext, pWindow, filename, bBranchHistory, !bIsSingle);
					_providerService.ReleaseSolutionCloseBlocking();
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
					
					// Only the file whose history was shown is refreshed, whatever the call
					// returned.
					List<string> filesToRefresh = new List<string>();
					filesToRefresh.Add(filename);
					ExecRefresh(filesToRefresh, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Labels the sorted, non-excluded files in one call. Unlike check-in there is no
		/// empty-list return, so a fully excluded selection reaches the library with a count of
		/// zero.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecLabel(IntPtr pWindow, List<string> filenames,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{	
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);
					// Sort the file names before sending to the server
					filenames.Sort();

					int[] status = new int[filenames.Count];
					_providerService.StartBlockingSolutionClose();

					// A single result code covers all files; the output gets one success or error
					// line.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipLabel(_connectionContext, pWindow,
						filenames.Count, filenames.ToArray());
					_providerService.ReleaseSolutionCloseBlocking();
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
					{
						ConnectionTimerReset();
						outputWindow.AppendMessage("Labeling completed successfully.");
					}
					else 
					{
						outputWindow.AppendMessage("Error labeling files: " + SCMGetDefaultErrorTextForCmdStatus(returnVal));
					}
					
					outputWindow.AppendNewLine();

					// The labeled files are refreshed whether or not labeling succeeded.
					ExecRefresh(filenames, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Merges one file. The output line is written outside the validation block, and no refresh
		/// follows.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecMerge(IntPtr pWindow, string filename, 
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					_providerService.StartBlockingSolutionClose();

					// Solution close stays blocked while the merge runs, as for the other commands
					// that take a window handle.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipMerge(_connectionContext, pWindow, filename);

					_providerService.ReleaseSolutionCloseBlocking();
				}
				
				//capture a reference to the output window
				SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				{
					ConnectionTimerReset();
					outputWindow.AppendMessage("Merge completed successfully.");
				}
				else 
				{
					outputWindow.AppendMessage("Error merging file: " + SCMGetDefaultErrorTextForCmdStatus(returnVal));
				}
				outputWindow.AppendNewLine();

				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Changes the workflow state of the sorted, non-excluded files to stateName in one call
		/// and then refreshes them.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecChangeState(IntPtr pWindow, List<string> filenames,
			ref IList<VSITEMSELECTION> selectedNodes, string stateName)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					//Files may have been excluded, do a sanity check.
					filterExcludedFiles(ref filenames);
					// Sort the file names before sending to the server
					filenames.Sort();

					_providerService.StartBlockingSolutionClose();

					// The state name is passed as given; ExecGetStates supplies the names a caller
					// can pick from.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangeState(_connectionContext, pWindow, 
						filenames.Count, filenames.ToArray(), stateName);

					_providerService.ReleaseSolutionCloseBlocking();
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
					{
						ConnectionTimerReset();
						outputWindow.AppendMessage("Change state completed successfully.");
					}
					else 
					{
						outputWindow.AppendMessage("Error changing state: " + SCMGetDefaultErrorTextForCmdStatus(returnVal));
					}
					outputWindow.AppendNewLine();
					
					ExecRefresh(filenames, ref selectedNodes);
				}

				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Writes the start line, flushes it and marks the pending changes window as updating.
		/// Exceptions are logged because the method returns nothing.
		/// </summary>
		public void ExecShowRefreshStartedMessage()
		{
			try
			{
				//capture a reference to the output window
				SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
	            
				//Output Messages
				outputWindow.AppendMessage("Refresh started.");
				// The flush pushes the line out at once rather than leaving it buffered until
				// after the refresh work that follows.
				outputWindow.ForceFlush();

				// Mark the Pending Changes window as "updating..."
				_providerService.Provider.MarkPendingChangesToolWindowAsUpdating();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		/// <summary>
		/// No try block here, so an exception from the output window reaches the caller.
		/// </summary>
		public void ExecShowRefreshCompleteMessage()
		{
			//capture a reference to the output window
			SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
	            
			//Output Messages
			outputWindow.AppendMessage("Refresh processing complete.");
			outputWindow.AppendNewLine();
		}

		/// <summary>
		/// Full refresh. With the background option, it creates the worker on first use and queues
		/// a full refresh; otherwise it queries file and state info for the whole cache and
		/// repaints every major node. Working disconnected only repaints glyphs, and command
		/// enabling is updated afterwards on any path that does not throw.
		/// </summary>
		public SSCMVSIPErrorCode ExecRefresh()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					// The option is read on each call, so switching it takes effect at the next
					// refresh.
					if (SSCMVSIPProvider.UserOptions.PerformBackground)
					{
						if (_threadRefresh == null) {
							CreateRefreshBackgroundThread();
						}
						//refresh in background - virtually queue up a full refresh
						_threadRefresh.QueueFullRefresh();
					}
					else 
					{
						//These are all blocking.
						QueryInfo(null);
						// A null list makes QueryInfo use every file of every non-uncontrolled
						// project, while QueryStateInfo uses only items whose own status is not
						// uncontrolled.
						QueryStateInfo(null);
						RefreshNodesGlyphs(null);
						
						// The pending changes window is rebuilt in full, since no file list limits
						// this refresh.
						UpdatePendingChangesToolWindow();
					}
				}
				else if (_connectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
				{
					//just refresh the image
					RefreshNodesGlyphs(null);
				}

				// Command enabling is updated even when validation failed, so menus reflect the
				// current connection state.
				_providerService.Provider.UpdateCommandEnabling();
								
				return returnVal;
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		//method is called by SccProvider *and* from context menu handlers!
		public SSCMVSIPErrorCode ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
		{
			// filesToRefresh must not be null and is sorted in place, so the caller's list is
			// reordered. An empty list makes the inline queries fall back to the whole cache.
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				// Sort the file names again so we can compare with selected nodes later
				filesToRefresh.Sort();

				if (this.ValidateConnectionStatus())
				{
					if (SSCMVSIPProvider.UserOptions.PerformBackground)
					{
						if (_threadRefresh == null) {
							CreateRefreshBackgroundThread();	
						}
						// A null selection, or a single item with no hierarchy and itemid
						// VSITEMID_ROOT, counts as the solution node. For example one
						// VSITEMSELECTION { pHier = null, itemid = VSITEMID_ROOT } sets the flag.
						bool bRefreshSolnNode = false;
						// If its the solution node, send and empty list
                        //				 so we can do a complete update.
						if (selectedNodes == null || 
                            (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && 
                                selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
							bRefreshSolnNode = true;

						//refresh in background - virtually queue up a partial refresh
						_threadRefresh.QueuePartialRefresh(filesToRefresh, ref selectedNodes, bRefreshSolnNode);
					}
					else 
					{
						//These are all blocking.
						QueryInfo(filesToRefresh);
						// Each query keeps its results in the cache, so the glyph and window
						// updates below read memory only.
						QueryStateInfo(filesToRefresh);
						// The same solution-node test as the background branch chooses between a
						// full repaint and one limited to the selection.
						if (selectedNodes == null || 
                            (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && 
                             selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
						{
							// A null argument makes this class's RefreshNodesGlyphs substitute all
							// major nodes.
							RefreshNodesGlyphs(null);
							UpdatePendingChangesToolWindow();
						}
						else 
						{
							// Only the selected nodes are repainted, and the pending changes
							// window is updated for the given files and nodes.
							RefreshNodesGlyphs(selectedNodes); //update everything, its all in memory now
							UpdatePendingChangesToolWindow(filesToRefresh, ref selectedNodes);
						}
					}
				}
				else if (_connectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
				{
					//just refresh the image
					if (selectedNodes == null || 
                         (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && 
                          selectedNodes[0].itemid == VSConstants.VSITEMID_ROOT))
						RefreshNodesGlyphs(null);
					else 
						RefreshNodesGlyphs(selectedNodes);
				}

				// Runs on every path that does not throw, including when validation fails and
				// nothing was queried.
				_providerService.Provider.UpdateCommandEnabling();
								
				return returnVal;
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Opens a diff for one file. Branch diff is requested when there is no selection, when the
		/// first node is the solution, or when that node maps to at least one file.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecDiff(IntPtr pWindow, string filename,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					//check to see if the selected item is a solution or project.
					bool bBranchDiff = false;
					// A null or empty selection skips the node checks and requests a branch diff.
					if (selectedNodes != null && selectedNodes.Count > 0) {
						IVsHierarchy pHierarchy = _providerService.Provider.GetSolutionHierarchy();
						VSITEMSELECTION vsitem = selectedNodes[0];
						if (pHierarchy != null && pHierarchy == vsitem.pHier) 
						{
							bBranchDiff = true;
						}
						else 
						{
							IList<string> fileList = _providerService.Provider.GetNodeFiles(vsitem.pHier, vsitem.itemid, true);
							if (fileList.Count > 0) 
								bBranchDiff = true;
						}
					}
					else {
						bBranchDiff = true;
					}
					_providerService.StartBlockingSolutionClose();

					// No refresh follows a diff, so cached statuses are unchanged.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDiff(_connectionContext, pWindow, filename, bBranchDiff);
					
					_providerService.ReleaseSolutionCloseBlocking();
					
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Shows annotations for one file in a window owned by pWindow; only the idle timer is
		/// touched on success.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecAnnotate(IntPtr pWindow, string filename)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					_providerService.StartBlockingSolutionClose();

					// The call runs between the close-block start and release; on an exception the
					// catch resets blocking.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAnnotate(_connectionContext,
						pWindow, filename);

					_providerService.ReleaseSolutionCloseBlocking();

					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Shows the file in the external client without a window handle and without solution-close
		/// blocking.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecShowInSurround(string filename,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					// selectedNodes is not used; only the file path is sent.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowInSurround(_connectionContext, filename);
					
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
				}
				return returnVal;
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Opens the properties dialog for one file. As with history, selectedNodes must hold at
		/// least one node, because element 0 is read without a check.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecProperties(IntPtr pWindow, string filename,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					bool bBranchProps = false;
					IVsHierarchy pHierarchy = _providerService.Provider.GetSolutionHierarchy();
					// The solution node, or a node that maps to at least one file, sets the branch
					// flag passed to VsipProperties.
					VSITEMSELECTION vsitem = selectedNodes[0];
					if (pHierarchy != null && pHierarchy == vsitem.pHier) 
					{
						bBranchProps = true;
					}
					else 
					{
						IList<string> fileList = _providerService.Provider.GetNodeFiles(vsitem.pHier, vsitem.itemid, true);
						if (fileList.Count > 0) 
							bBranchProps = true;
					}
					_providerService.StartBlockingSolutionClose();

					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipProperties(_connectionContext, 
						pWindow, filename, bBranchProps);
					
					_providerService.ReleaseSolutionCloseBlocking();

					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Removes files from the server for one cached project and drops each successfully removed
		/// file from that project's table. If pProject is not cached, no remove is sent, but
		/// mappings and the refresh still run.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecRemove(IntPtr pWindow, IVsHierarchy pProject, List<string> filenames,
			ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					SSCMVSIPCachedProjectObject project = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
					if (project != null) 
					{
						//Files may have been excluded, do a sanity check.
						filterExcludedFiles(ref filenames);
						// Sort the file names before sending to the server
						filenames.Sort();

						// Filtering and sorting finish before the array is sized and the list is
						// sent, so status[i] lines up with filenames[i].
						int[] status = new int[filenames.Count];
						_providerService.StartBlockingSolutionClose();

						returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRemove(_connectionContext,
							pWindow, filenames.Count, filenames.ToArray(), status);
						
						_providerService.ReleaseSolutionCloseBlocking();
						
						//capture a reference to the output window
						SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
						// The idle timer restarts for each successful slot, and the last nonzero
						// slot becomes the result.
						for (int i = 0; i < status.Length; i++)
						{
							int errStatus = status[i];
							if (errStatus.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
							{
								ConnectionTimerReset();
								// Hashtable.Remove ignores a name that is not a key, so a file the
								// cache never held causes no error.
								project.ProjectFileObjects.Remove(filenames[i]);
							}
							else 
							{
								returnVal = (SSCMVSIPErrorCode)errStatus;
							}
						}
						outputWindow.AppendMessage("Remove processing complete.");
						outputWindow.AppendNewLine();
					}
					// Mappings are resent after every remove attempt, successful or not.
					ExecResetProjectMappings();

					ExecRefresh(filenames, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Renames a file on the server and moves its cache entry to the new name, then refreshes
		/// the new path.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecRename(IntPtr pWindow, IVsHierarchy pProject,
			string oldFilename, string newFilename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (ValidateConnectionStatus())
				{
					SSCMVSIPCachedProjectObject project = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
					if (project != null) 
					{
						// The server rename runs when the old file is not uncontrolled or ends in
						// a backslash, and when the text from the last backslash on differs
						// between the two names. For example "C:\\p\\a.cs" to "C:\\p\\b.cs"
						// compares "\\a.cs" with "\\b.cs" and renames.
						if ((GetControlStatusForFileInProject(pProject, oldFilename) != SSCMVSIPControlStatus.scsUncontrolled
							|| oldFilename.EndsWith("\\")) && !oldFilename.Substring(oldFilename.LastIndexOf('\\')).Equals(
							newFilename.Substring(newFilename.LastIndexOf('\\')))) 
						{
							_providerService.StartBlockingSolutionClose();

							returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRename(_connectionContext, pWindow,
								oldFilename, newFilename);
							
							_providerService.ReleaseSolutionCloseBlocking();
						}
						//capture a reference to the output window
						SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
						// When the server call is skipped, returnVal is still OK, so the cache
						// entry moves to the new name all the same.
						if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						{
							ConnectionTimerReset();
							// If oldFilename had no entry, null is stored under the new name.
							// Hashtable.Add throws when newFilename is already a key, and the
							// catch turns that into cmdStat_UnknownErr.
							SSCMVSIPLockableCachedObject cachedProject = project.ProjectFileObjects[oldFilename] as SSCMVSIPLockableCachedObject;
							project.ProjectFileObjects.Remove(oldFilename);
							project.ProjectFileObjects.Add(newFilename, cachedProject);
						}
						// The output line names the move, for example "C:\\p\\a.cs to
						// C:\\p\\b.cs".
						updateOutput(outputWindow, "rename", (int)returnVal, oldFilename + " to " + newFilename);
						outputWindow.AppendNewLine();					
					}
					// Mappings are resent for any cached project, and the refresh covers only the
					// new name.
					ExecResetProjectMappings();
					List<string> filesToRefresh = new List<string>();
					filesToRefresh.Add(newFilename);
					ExecRefresh(filesToRefresh, ref selectedNodes);
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		#endregion Error Ops Methods

		/// <summary>
		/// Starts the external client without validating the connection or using the context; only
		/// a successful start resets the idle timer.
		/// </summary>
		public SSCMVSIPErrorCode ExecRunSurroundClient()
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
			try
			{
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRunScc();
				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
					ConnectionTimerReset();
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
			return returnVal;
		}

		/// <summary>
		/// Lets the user pick a controlled location, then closes the current solution and opens the
		/// controlled one found there. It then resets the mappings and re-reads binding info.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
		{
			try 
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					StringBuilder sbConnectionName = new StringBuilder(256);
					StringBuilder sbBranchName     = new StringBuilder(256);
					// VsipOpenFromSCC fills a location name and a branch name; an OK result with
					// an empty name counts as failure below.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext, 
						pWindow, sbConnectionName, sbBranchName);
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK) && sbConnectionName.Length != 0)
					{
						ConnectionTimerReset();

						// The branch is stored before the solution is opened, which replaces the
						// current solution.
						_solutionObject.SolutionBranchName = sbBranchName.ToString();

						// On failure this returns early and skips the mapping reset and the
						// binding refresh at the end.
						if(!OpenControlledSolutionInLocalDirectory(sbConnectionName.ToString(), pWindow))
						{
							outputWindow.AppendStatusMessage("Open Solution from Surround", "Error", "Unknown error.");
							outputWindow.AppendNewLine();

							//return that we couldn't open the Solution from SSCM
							return SSCMVSIPErrorCode.cmdStat_UnknownErr;
						}

						outputWindow.AppendStatusMessage("Open Solution from Surround", "OK", "Opened " +
							sbConnectionName.ToString() + " successfully.");
					}
					else
						outputWindow.AppendStatusMessage("Open Solution from Surround", "Error", 
							SCMGetDefaultErrorTextForCmdStatus(returnVal));

					outputWindow.AppendNewLine();
					// Mappings are reset after both success and a reported error, but not after
					// the early return.
					ExecResetProjectMappings();

					//update the binding info 
					this.ExecRefreshBindingInfo();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Opens projects, or a solution if one is found, from a location the user picks, then
		/// resets mappings and re-reads binding info.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
		{
			try 
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				if (this.ValidateConnectionStatus())
				{
					StringBuilder sbConnectionName = new StringBuilder(256);
					StringBuilder sbBranchName     = new StringBuilder(256);
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext,
						pWindow, sbConnectionName, sbBranchName);

					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;

					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK) && sbConnectionName.Length != 0)
					{
						ConnectionTimerReset();

						// The boolean result of opening the projects is not checked, so the OK
						// line below follows any non-empty location.
						this.OpenControlledProjectsInLocalDirectory(sbConnectionName.ToString(), pWindow);

						outputWindow.AppendStatusMessage("Open project from Surround", "OK", "Opened " +
							sbConnectionName.ToString() + " successfully.");
					}
					else
						outputWindow.AppendStatusMessage("Open project from Surround", "Error", 
							SCMGetDefaultErrorTextForCmdStatus(returnVal));

					outputWindow.AppendNewLine();

					// Mappings and binding info are refreshed whatever the dialog returned.
					ExecResetProjectMappings();

					//update the binding info
					this.ExecRefreshBindingInfo();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Binds the solution and the given projects and adds their files. Mappings are reset only
		/// on OK, and the result is reported to the output window.
		/// </summary>
		public SSCMVSIPErrorCode ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					// The keys of projectHierarchies are the project hierarchies to add; their
					// values are not read.
					returnVal = AddProjectsToSurround(projectHierarchies, pWindow);
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
					{
						ConnectionTimerReset();
						outputWindow.AppendStatusMessage("Add project to Surround", "OK", "");
						ExecResetProjectMappings();
					}
					else
					{
						outputWindow.AppendStatusMessage("Add project to Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(returnVal));
					}
					outputWindow.AppendNewLine();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Binds the solution if needed, adds the solution and project files, and on OK resets
		/// mappings and runs a full refresh.
		/// </summary>
		public SSCMVSIPErrorCode ExecAddSolutionToSurround(IntPtr pWindow)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					returnVal = AddSolutionToSurround(pWindow);
					
					//capture a reference to the output window
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
					{
						ConnectionTimerReset();
						outputWindow.AppendStatusMessage("Add solution to Surround", "OK", "");

						// The mapping reset runs before the refresh so the refresh queries with
						// the new controlled list.
						ExecResetProjectMappings();
						ExecRefresh();
					}
					else
						outputWindow.AppendStatusMessage("Add solution to Surround", "Error", SCMGetDefaultErrorTextForCmdStatus(returnVal));
					outputWindow.AppendNewLine();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Shows the changelist dialog and refreshes when asked to. Solution close stays blocked
		/// across both the new entry point and its fallback.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecViewChangelists(IntPtr pWindow)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					bool bRefreshNeeded = false;
					_providerService.StartBlockingSolutionClose();

					try{
						// VsipChangelist2 writes through a pointer whether a refresh is needed.
						returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist2(_connectionContext, pWindow, &bRefreshNeeded);
					}
					catch(EntryPointNotFoundException epnfe)
					{	//it's possible that an old dll is attempting to call these, try the old one
						LogException(epnfe);
						//assume we perform a refresh for unknown function.  This will keep the integration act in a protected
						//mode until they refresh their dll or reinstall.
						returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist(_connectionContext, pWindow);
						// A library without VsipChangelist2 raises EntryPointNotFoundException,
						// and the older call is used instead with a refresh always forced.
						bRefreshNeeded = true;
					}
					
					_providerService.ReleaseSolutionCloseBlocking();
					
					// The full refresh runs after the release, so close is no longer blocked
					// during it.
					if (bRefreshNeeded) 
						ExecRefresh();
				}
				return returnVal;
			}
			catch
			{
				_providerService.ResetCloseBlocking();

				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Binds the solution or one cached project and reports the outcome through three strings.
		/// They keep "Disconnected" and empty values unless the bind returns OK.
		/// </summary>
		public SSCMVSIPErrorCode ExecBind(IVsHierarchy pHier, IntPtr pWindow, out string strStatus, out string strBranch,
			out string strRepository)
		{
			// The out values are set before any work, so callers always receive defined strings,
			// even after an exception.
			strStatus = "Disconnected";
			strBranch = strRepository = "";

			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				if (this.ValidateConnectionStatus())
				{
					IVsHierarchy tmpSolutionHier = _providerService.Provider.GetSolutionHierarchy();

					// pHier must be non-null because Equals is called on it. The solution is
					// recognised by comparison with the provider's solution hierarchy.
					if (pHier.Equals(tmpSolutionHier))
					{
						returnVal = BindSolution(pWindow, false);
						if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
						{
							ConnectionTimerReset();

							strStatus = "Connected";
							strBranch = _solutionObject.SolutionBranchName;
							strRepository = _solutionObject.SolutionRepoPath;
							this.SetOrClearSolutionProperties();
						}
					}
					else 
					{
						// An uncached project leaves returnVal at OK but the strings at
						// "Disconnected" and empty, since no bind is attempted.
						SSCMVSIPCachedProjectObject project = _projectObjects[pHier] as SSCMVSIPCachedProjectObject;
						if (project != null)
						{			
							returnVal = BindProject(pHier, pWindow);
							if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
							{
								ConnectionTimerReset();
											
								strStatus = "Connected";
								strBranch = project.ProjectBranchName;
								strRepository = project.ProjectRepoPath;
								this.SetOrClearSolutionProperties();
							}
						}
					}
					// Mappings are reset after any attempt, whether or not the bind succeeded.
					this.ExecResetProjectMappings();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}
		
		/// <summary>
		/// Unbinds the solution or one project and then resends mappings. pHier must be non-null,
		/// because Equals is called on it.
		/// </summary>
		public SSCMVSIPErrorCode ExecUnbind(IVsHierarchy pHier)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				if (this.ValidateConnectionStatus())
				{
					IVsHierarchy tmpSolutionHier = _providerService.Provider.GetSolutionHierarchy();

					// Unbinding the solution does not unbind the projects; each project is handled
					// by its own call.
					if (pHier.Equals(tmpSolutionHier))
					{
						returnVal = UnbindSolution();
						if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
						{
							ConnectionTimerReset();
							this.SetOrClearSolutionProperties();
						}
					}
					else 
					{
						returnVal = UnbindProject(pHier);
						if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
						{
							ConnectionTimerReset();
							this.SetOrClearSolutionProperties();
						}
					}
					// The mapping reset runs even when the unbind failed.
					this.ExecResetProjectMappings();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}
	
		/// <summary>
		/// Re-reads branch and repository for the solution and every cached project from the
		/// library. This also runs while working disconnected.
		/// </summary>
		public SSCMVSIPErrorCode ExecRefreshBindingInfo()
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				// Validation runs first and may itself prompt. When it fails but leaves the status
				// working disconnected, the refresh still goes ahead.
				if (this.ValidateConnectionStatus() || _connectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
				{
					RefreshSolutionBindingInfo();
					
					foreach (SSCMVSIPCachedProjectObject project in _projectObjects.Values) 
					{
						RefreshProjectBindingInfo(project);
					}
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Shows the advanced options dialog for a command type, using the first controlled
		/// project's file path in enumeration order, or else the solution path. On OK the type is
		/// remembered so the next command of that type picks up the buffered options.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus())
				{
					string filePathToUse = "";
					foreach (IVsHierarchy hier in _projectObjects.Keys) 
					{
						if (IsProjectControlled(hier)) 
						{
							SSCMVSIPCachedProjectObject project = _projectObjects[hier] as SSCMVSIPCachedProjectObject;
							if (project != null) 
							{
								filePathToUse = project.ProjectFilePath;
								break;
							}
						}
					}
					
					// With no controlled project, the solution file path is used, whatever its own
					// status.
					if (filePathToUse.Equals(""))
						filePathToUse = _solutionObject.SolutionFilePath;

					// _lastAdvancedOptions is passed as the buffer the dialog writes the chosen
					// options into.
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowAdvancedDlg(_connectionContext, pWindow,
						(int)commandType, filePathToUse, _lastAdvancedOptions);
						
					if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
					{
						ConnectionTimerReset();

						// The type is recorded only on OK, so a cancelled dialog leaves no options
						// for any command.
						_lastAdvancedType = commandType;
					}
				}
				return returnVal;
			}
			catch
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Asks the library to create the local directory for a project's branch and repository
		/// path; the connection must validate first.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecCreateDirectoryForProject(string projectBranch,
			string projectRepo, string projectPath) 
		{
			try 
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				if (this.ValidateConnectionStatus()) 
				{
					returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCreateDirectoryForProject(
						_connectionContext, projectBranch, projectRepo, projectPath);
					
					if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
						ConnectionTimerReset();
				}
				return returnVal;
			}
			catch 
			{
				return SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
		}

		/// <summary>
		/// Calls the native refresh without validation, because ValidateConnectionStatus calls this
		/// from its idle case.
		/// </summary>
		public unsafe SSCMVSIPErrorCode ExecRefreshConnection() 
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
			try 
			{
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshConnection(_connectionContext);
			}
			catch 
			{
				returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;
			}
			return returnVal;
		}

		/// <summary>
		/// Returns the workflow state names in two steps: a count, then a filled array. It returns
		/// a one-element array {"Error"} when not connected or on any exception.
		/// </summary>
		public unsafe string[] ExecGetStates()
		{
			string[] dummy = new string[1];
			dummy[0] = "Error";

			try 
			{
				if (this.ValidateConnectionStatus()) 
				{
					// The count sets the array length, and the later call's return value replaces
					// _total_states without resizing the array.
					_total_states = SSCMVSIPImportedFunctions.VsipGetStateCount(_connectionContext);

					// Each slot gets a placeholder string before the native call fills it.
					string[] states = new string[_total_states];
					for (int x = 0; x < _total_states; x++)
						states[x] = "TEMPORARY HOLDER FOR THE STATE NAME";

					_total_states = SSCMVSIPImportedFunctions.VsipGetStates(_connectionContext, states);

					return states;
				}
				else 
				{
					return dummy;
				}
			}
			catch
			{
				return dummy;
			}
		}

		/// <summary>
		/// Lets the user browse for a branch and repository for one binding. On success it also
		/// sets IsWorkingDirectory, but leaves Bound as it was.
		/// </summary>
		public void SetBranchRepositoryForBinding(IntPtr pWindow, ref SSCMVSIPProjectBinding info)
		{
			if (info != null)
			{
				string branch     = info.Branch;
				string repository = info.Repository;

				// If browsing fails the call does not change the values of Branch and Repository
				if (BrowseForBranchRepository(pWindow, info.LocalPath, ref branch, ref repository))
				{
					info.Branch = branch;
					info.Repository = repository;
					// IsWorkingDirectory is set only on success; a cancelled browse leaves all
					// three values untouched.
					info.IsWorkingDirectory = true;
				}
			}
		}

		/// <summary>
		/// Returns true and writes the chosen branch and repository only when the native dialog
		/// returns OK. Buffers are 256 characters, and any exception gives false.
		/// </summary>
		private unsafe bool BrowseForBranchRepository(IntPtr pWindow, string sLocalPath, ref string sBranch, ref string sRepository)
		{
			bool bResult = false;

			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OperationCancelled;

			try 
			{
				StringBuilder pbuffBranch     = new StringBuilder(256);
				StringBuilder pbuffRepository = new StringBuilder(256);

				// The last argument is always true for this caller.
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipSelectBranchRepository(_connectionContext, 
					pWindow, sLocalPath, pbuffBranch, pbuffRepository, true);

				if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
				{
					ConnectionTimerReset();

					sBranch     = pbuffBranch.ToString();
					sRepository = pbuffRepository.ToString();
					
					bResult = true;
				}
			}
			catch 
			{
				bResult = false;
			}

			return bResult;
		}

		/// <summary>
		/// Unpacks a binding into its local path, branch and repository for the native call.
		/// </summary>
		public void SetWorkingDirectory(IntPtr pWindow, SSCMVSIPProjectBinding binding)
		{
			SetWorkingDirectory(pWindow, binding.LocalPath, binding.Branch, binding.Repository);
		}

		/// <summary>
		/// Any error code or exception is swallowed; the only visible effect of success is the idle
		/// timer restart.
		/// </summary>
		private unsafe void SetWorkingDirectory(IntPtr pWindow, string sLocalPath, string sBranch, string sRepository)
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OperationCancelled;

			try 
			{
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipSetWorkingDirectory(_connectionContext, pWindow,
					sLocalPath, sBranch, sRepository);

				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
					ConnectionTimerReset();
			}
			catch 
			{ }
		}



		#region Ignored File Manager Methods

		/// <summary>
		/// Exposes the manager that holds the patterns loaded by SetIgnoredFileSettings.
		/// </summary>
		public SSCMVSIPIgnoredFileManager IgnoredFileManager
		{
			get { return this._ignoredFileManager; }
		}

		/// <summary>
		/// Reads the file and folder ignore patterns for a path into two 256-character buffers. The
		/// manager receives them only on OK; otherwise it keeps its previous settings.
		/// </summary>
		private unsafe void SetIgnoredFileSettings(string sProjectPath)
		{
			try
			{
				StringBuilder sbFilePattern  = new StringBuilder(256);
				StringBuilder sbFolderPattern = new StringBuilder(256);
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetIgnoreLists(this._connectionContext,
					sProjectPath, sbFilePattern, sbFolderPattern);

				if (returnVal == SSCMVSIPErrorCode.cmdStat_OK)
				{
					//transmit to manager
					this.IgnoredFileManager.SetIgnoredFileSettings(sbFilePattern.ToString(), sbFolderPattern.ToString());
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Refreshes the library's ignore session for a path. The result code and any exception are
		/// discarded.
		/// </summary>
		public unsafe void SetupIgnoreFileSession(string sProjectPath)
		{
			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshIgnoreFileSession(this._connectionContext,
					sProjectPath);

			}
			catch
			{

			}
		}

		/// <summary>
		/// Asks the library whether a path is ignored. The answer is written through a pointer to
		/// the local variable, so any failure leaves the default of false.
		/// </summary>
		public unsafe bool ShouldIgnorePath(string sPath)
		{
			//defaults to not ignoring file, and assumes execution error
			bool bIgnore = false;

			try
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShouldIgnorePath(this._connectionContext,
					sPath, &bIgnore);

			}
			catch
			{

			}

			return bIgnore;
		}

		#endregion

		#region Internal Ops Methods
		/// <summary>
		/// Uses the main window as owner and never forces a prompt; true only when the full
		/// validation returns cmdStat_OK.
		/// </summary>
		private bool ValidateConnectionStatus()
		{
			return ValidateConnectionStatus(_providerService.Provider.GetMainWindowPtr(), false).Equals(SSCMVSIPErrorCode.cmdStat_OK);
		}

		/// <summary>
		/// Turns the current connection status into a go or no-go code, initializing, connecting or
		/// refreshing as needed, and may ask the user about working disconnected.
		/// </summary>
		private SSCMVSIPErrorCode ValidateConnectionStatus(IntPtr pWindow, bool bForcePrompt)
		{
			switch (_connectionStatus)
			{
				case SSCMVSIPConnectionStatus.validConnection:
					return SSCMVSIPErrorCode.cmdStat_OK;
				// Working disconnected fails at once without contacting the server.
				case SSCMVSIPConnectionStatus.workingDisconnected:
					return SSCMVSIPErrorCode.cmdStat_UnknownErr;
				case SSCMVSIPConnectionStatus.invalidConnection:
					// Initialize & Connect
					if (!_dllIsInitialized) 
					{
						// If initialization leaves the library uninitialized, the user chooses:
						// Yes switches to working disconnected, and No or Cancel keeps the status
						// invalid.
						SSCMVSIPErrorCode returnVal = this.ExecInitialize();
						if (!_dllIsInitialized)
						{
							if (MessageBox.Show(VSPackage.Error_InitializingDLL, VSPackage.Title_WorkDisconnected, 
								MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
								_connectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
							else 
								_connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
							// The initialization code is returned when it is an error; an OK code
							// with the flag still false is turned into cmdStat_UnknownErr.
							if (!returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
								return returnVal;
							else 
								return SSCMVSIPErrorCode.cmdStat_UnknownErr;
						}
					}

					if (_dllIsInitialized)
					{
						// ExecConnect sets the status itself, so a status that is still invalid
						// afterwards means the connect failed.
						SSCMVSIPErrorCode returnVal = this.ExecConnect(pWindow, bForcePrompt);
						if (_connectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
						{
							// A cancelled connect while bound objects exist offers working
							// disconnected; any other failure uninitializes, so the next attempt
							// starts from scratch.
							if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OperationCancelled) &&
								this.DoesBoundObjectExist())
							{
								if (MessageBox.Show(VSPackage.Error_Connecting, VSPackage.Title_WorkDisconnected, 
									MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
									_connectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
								else 
									_connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
							}
							else
							{
								// ExecUninitialize also runs ClearCache, which drops the cached
								// solution and projects.
								this.ExecUninitialize();
							}
							
							// A failing path never returns OK: an OK code paired with an invalid
							// status becomes cmdStat_UnknownErr.
							if (!returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
								return returnVal;
							else 
								return SSCMVSIPErrorCode.cmdStat_UnknownErr;
						}
					}

					return SSCMVSIPErrorCode.cmdStat_OK;
				// Idle: the connection is refreshed. Success makes it valid, failure keeps it
				// idle, and the timer restarts in both cases.
				case SSCMVSIPConnectionStatus.idleConnection:
					//refresh connection
					SSCMVSIPErrorCode myreturnval = this.ExecRefreshConnection();
					
					// The refresh's code is what the command sees, so a failed refresh stops the
					// command, and the next command tries again.
					_connectionStatus = (myreturnval == SSCMVSIPErrorCode.cmdStat_OK) ? 
						SSCMVSIPConnectionStatus.validConnection : SSCMVSIPConnectionStatus.idleConnection;

					ConnectionTimerReset();
					
					return myreturnval;
				default:
					return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
		}

		/// <summary>
		/// Lists the solution path when the solution is not uncontrolled, then, for each project
		/// that is not uncontrolled, its path and every cached file, whatever each file's own
		/// status.
		/// </summary>
		private void BuildFilenameList(ref List<string> filenames)
		{
			if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
				filenames.Add(_solutionObject.SolutionFilePath);
			}

			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
				if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
					filenames.Add(proj.ProjectFilePath);
					// The file keys are taken as they stand, so if the solution path is also a
					// project path, that path appears twice in the list.
					foreach (string key in proj.ProjectFileObjects.Keys) {
						filenames.Add(key);
					}
				}
			}
			
		}

		/// <summary>
		/// Like BuildFilenameList, but it skips a project path equal to the solution path and any
		/// file whose own status is uncontrolled.
		/// </summary>
		private void BuildControlledFilenameList(ref List<string> filenames)
		{
			if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
				filenames.Add(_solutionObject.SolutionFilePath);
			}

			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
				if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) {
					if (_solutionObject.SolutionFilePath != proj.ProjectFilePath)
						filenames.Add(proj.ProjectFilePath);
					foreach (string key in proj.ProjectFileObjects.Keys) {
						SSCMVSIPLockableCachedObject obj = (SSCMVSIPLockableCachedObject)proj.ProjectFileObjects[key];
						// Each file value is cast directly, so the table must hold only
						// SSCMVSIPLockableCachedObject values.
						if (obj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
							filenames.Add(key);
					}
				}
			}
		}


		//Called for "Refresh"
		public unsafe void QueryInfo(List<string> filesToRefresh)
		{
			// Null or empty lists are replaced by every file of every non-uncontrolled item. A
			// given list is sorted in place, so the caller sees the new order.
			if (filesToRefresh == null || filesToRefresh.Count < 1) 
			{
				filesToRefresh = new List<string>();
				BuildFilenameList(ref filesToRefresh);
			}

			// An empty cache leaves nothing to query, so no native call is made.
			if (filesToRefresh.Count > 0) 
			{
				// Sort the file names before sending to server
				filesToRefresh.Sort();

				int[] status = new int[filesToRefresh.Count];
				IntPtr pWindow = _providerService.Provider.GetMainWindowPtr();

				SSCMVSIPErrorCode retVal = SSCMVSIPErrorCode.cmdStat_OK;

				// One call fills one status code per file, in the same sorted order as the names
				// sent.
				retVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, 
					filesToRefresh.Count, filesToRefresh.ToArray(), status);

				// An error is reported only while the connection is not invalid. With an invalid
				// connection a failed query falls into the else branch, and the status array is
				// applied to the cache as it stands.
				if (retVal != SSCMVSIPErrorCode.cmdStat_OK && _connectionStatus != SSCMVSIPConnectionStatus.invalidConnection) 
				{
					SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;					
					outputWindow.AppendMessage("Refresh files failed: " + 
						SCMGetDefaultErrorTextForCmdStatus(retVal));
				}
				else 
				{
					List<SSCMVSIPFileStatus> newStatus = new List<SSCMVSIPFileStatus>();
					foreach (int stat in status) 
					{
						// A code with the 64 bit set also gets the 1 bit set: 64 becomes 65 and 66
						// becomes 67, while 2 stays 2.
						if ((stat & 64) != 0)
							newStatus.Add((SSCMVSIPFileStatus)(stat | 1));
						else
							newStatus.Add((SSCMVSIPFileStatus)stat);
					}
					// The names and converted codes have the same length and order, which
					// PopulateFileStatusAfterRefresh requires.
					PopulateFileStatusAfterRefresh(filesToRefresh, newStatus);
					ConnectionTimerReset();
				}

			}
		}
		
		//Called for "Refresh"
		public unsafe void QueryStateInfo(List<string> filesToRefresh)
		{
			// Falls back to only the items whose own status is not uncontrolled when no list is
			// given, and sorts a given list in place.
			if (filesToRefresh == null || filesToRefresh.Count < 1)
			{
				filesToRefresh = new List<string>();
				BuildControlledFilenameList(ref filesToRefresh);
			}

			if (filesToRefresh.Count > 0)
			{
				filesToRefresh.Sort();

				uint[] statusCodes = new uint[filesToRefresh.Count];
				uint[] workflowIDs = new uint[filesToRefresh.Count];
				bool[] hasState = new bool[filesToRefresh.Count];

				// Slots start at uint.MaxValue and false, so any slot the library leaves untouched
				// reaches the state cache with those values.
				for (int i = 0; i < filesToRefresh.Count; i++)
				{
					statusCodes[i] = uint.MaxValue;
					workflowIDs[i] = uint.MaxValue;
					hasState[i] = false;
				}

				SSCMVSIPErrorCode retVal =  SSCMVSIPErrorCode.cmdStat_UnknownErr;

				// One call fills three parallel arrays, indexed like the sorted file list.
				retVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryStateInfo(_connectionContext, (uint)filesToRefresh.Count,
					filesToRefresh.ToArray(), statusCodes, workflowIDs, hasState);

				if (retVal == SSCMVSIPErrorCode.cmdStat_OK)
				{
					for (int i = 0; i < filesToRefresh.Count; i++)
					{
						// Each file's state, workflow ID and has-state flag are stored only when
						// the whole call returned OK.
						StateCache.SetStateForFile(filesToRefresh[i], statusCodes[i], workflowIDs[i], hasState[i]);
					}

					ConnectionTimerReset();
				}
			}
		}


		/// <summary>
		/// Fills two tables keyed by state ID: state names, and lists of transition IDs. It returns
		/// false only when the state count or state info call fails, while a state whose transition
		/// query fails is left out of both tables.
		/// </summary>
		public unsafe bool GetWorkflowInfo(uint workflowID, Hashtable hashStateNames, Hashtable hashStateTransitions)
		{
			hashStateNames.Clear();
			hashStateTransitions.Clear();

			//how many states are in this workflow
			uint numInWorkflow = 0;
			SSCMVSIPErrorCode retVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;
			// The count is written through a ref and sizes every array below; a count of zero
			// yields empty tables and true.
			retVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateCount(_connectionContext, workflowID, ref(numInWorkflow));

			if (retVal != SSCMVSIPErrorCode.cmdStat_OK) {
				return false;
			}

			//create arrays for GetWorkflowStateInfos and GetWorkflowStateTransitions
			uint[] stateIDs = new uint[numInWorkflow];
			string[] stateNames = new string[numInWorkflow];
			uint[] maxTransitionsReturnedByStates = new uint[numInWorkflow]; //this is the amount for all states

			for (int i = 0; i < numInWorkflow; i++)
			{
				stateIDs[i] = uint.MaxValue;
				// Each name slot is preset to 40 NUL characters before the native call fills it.
				stateNames[i] = new string(Convert.ToChar(0), 40);
				maxTransitionsReturnedByStates[i] = 0;
			}

			//get each states name, stateID and max number of transitions
			retVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateInfos(_connectionContext, workflowID, numInWorkflow, stateIDs, stateNames, maxTransitionsReturnedByStates);

			if (retVal != SSCMVSIPErrorCode.cmdStat_OK) {
				return false;
			}

			uint maxTransitions = 0;
			//for each state get the new transitions
			for (uint state = 0; state < numInWorkflow; state++)
			{
				// Each state's transition array takes the maximum that the state info call
				// reported for it.
				maxTransitions = maxTransitionsReturnedByStates[state];
				uint[] transitionIDs = new uint[maxTransitions];
			
				retVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateTransitions(_connectionContext, workflowID, stateIDs[state],
					maxTransitions, transitionIDs);

				if (retVal == SSCMVSIPErrorCode.cmdStat_OK)
				{
					List<uint> transitions = new List<uint>();
					// The list keeps all maxTransitions slots, so any slot the call left untouched
					// appears as 0.
					foreach (uint t in transitionIDs) {
						transitions.Add(t);
					}

					hashStateNames.Add(stateIDs[state], stateNames[state]);
					hashStateTransitions.Add(stateIDs[state], transitions);
				}
			}

			// Hashtable.Add throws on a repeated state ID, and there is no catch here, so a
			// duplicate reaches the caller as an exception.
			return true;
		}

		//Called only by ExecRefresh
		private void PopulateFileStatusAfterRefresh(List<string> filenames, List<SSCMVSIPFileStatus> statusCodes)
		{
			// Applies refreshed codes by position. Lists of different lengths are ignored, leaving
			// every cached status unchanged.
			if (filenames.Count != statusCodes.Count)
				return;

			bool filenameFound = false;
			for (int i = 0; i < filenames.Count; i++)
			{
				string tmpFilename = filenames[i];
				SSCMVSIPFileStatus tmpStatus = statusCodes[i];

				// A name equal to the solution path updates only the solution object, even when a
				// project shares that path.
				if (!filenameFound && tmpFilename.Equals(_solutionObject.SolutionFilePath))
				{
					// Set the status of the Solution
					SetStatusToCachedObject(_solutionObject, tmpStatus, tmpFilename);									
				}
				else
				{
					foreach (
						SSCMVSIPCachedProjectObject proj in _projectObjects.Values)
					{
						// A non-web project whose path matches takes the status and ends the scan.
						// Otherwise the project's file entry, if present, is updated and the scan
						// goes on, so a file shared by two projects is updated in both.
						if (!proj.IsWebProject && tmpFilename.Equals(proj.ProjectFilePath))
						{
							// Set the status of the Project
							SetStatusToCachedObject(proj, tmpStatus, tmpFilename);
							break;
						}
						else
						{
							// Set the status of the File
							SSCMVSIPLockableCachedObject obj = proj.ProjectFileObjects[tmpFilename] as
								SSCMVSIPLockableCachedObject;

							if (obj != null)
							{
								SetStatusToCachedObject(obj, tmpStatus, tmpFilename);
							}
						}
					}
				}
			}
			// Command enabling is updated once, after all names have been applied.
			this._providerService.Provider.UpdateCommandEnabling();
		}
		#endregion Internal Ops Methods

		/// <summary>
		/// Sets the file status, then derives the control status. Exclusion wins and adds the
		/// EXCLUDED flag; NOTCONTROLLED or INVALID give uncontrolled; otherwise the CHECKEDOUT or
		/// ADDED flag gives checked out. For example CONTROLLED|CHECKEDOUT gives scsCheckedOut, and
		/// plain CONTROLLED gives scsControlled.
		/// </summary>
		private void SetStatusToCachedObject(SSCMVSIPLockableCachedObject objToSet,
			SSCMVSIPFileStatus statusCode, string filepath)
		{
			objToSet.FileStatus = statusCode;
			// Exclusion is judged by filepath against the solution's excluded list, so the same
			// object gets different results when a different path is passed.
			if (isFileExcluded(filepath)) 
			{
				objToSet.ControlStatus = SSCMVSIPControlStatus.scsExcluded;
				objToSet.FileStatus = statusCode | SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED; 
			}
			else if (statusCode == SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED ||
				statusCode == SSCMVSIPFileStatus.VSIP_STATUS_INVALID) 
			{
				objToSet.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
			} 
			else 
			{
				// Each flag is tested by masking, so other bits set in the code do not stop a
				// checked-out or added file from being marked checked out.
				if ((statusCode & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT)
					== SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT ||
					(statusCode & SSCMVSIPFileStatus.VSIP_STATUS_ADDED)
					== SSCMVSIPFileStatus.VSIP_STATUS_ADDED) 
				{
					objToSet.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
				}
				else 
				{
					objToSet.ControlStatus = SSCMVSIPControlStatus.scsControlled;
				}
			}
		}

		/// <summary>
		/// A null or empty list is replaced by the provider's major nodes, so "no selection" means
		/// repaint everything.
		/// </summary>
		public void RefreshNodesGlyphs(IList<VSITEMSELECTION> nodes)
		{
			if (nodes == null || nodes.Count < 1) 
			{
				nodes = _providerService.Provider.GetAllMajorNodes();
			}

			_providerService.Provider.RefreshNodesGlyphs(nodes);
		}

		/// <summary>
		/// Rebuilds the pending changes window in full and logs any exception instead of passing it
		/// on.
		/// </summary>
		public void UpdatePendingChangesToolWindow()
		{
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(false);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
		}

		/// <summary>
		/// Updates the pending changes window for the given files and nodes; exceptions are logged,
		/// not returned.
		/// </summary>
		public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
		{
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, ref nodesToRefresh);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
		}

        /// <summary>
        /// Updates the pending changes window for files within the given projects; exceptions are
        /// logged.
        /// </summary>
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, IVsProject[] projects)
        {
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, projects);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

		/// <summary>
		/// Collects every project that is not uncontrolled. Solution properties are cleared only
		/// when the solution is uncontrolled and that list is empty; otherwise the list is
		/// published, even if empty.
		/// </summary>
		private void SetOrClearSolutionProperties()
		{
			List<SSCMVSIPCachedProjectObject> projArray = new List<SSCMVSIPCachedProjectObject>();
			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) 
			{
				if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled) 
				{
					projArray.Add(proj);
				}
			}
			// A controlled solution with no controlled projects still publishes an empty project
			// list.
			if (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled && 
				projArray.Count == 0) 
			{
				_providerService.ClearSolutionProperties();
			}
			else 
			{
				_providerService.SetSolutionProperties(projArray);
			}
		}

		/// <summary>
		/// Adds the solution and all its projects' files. It proceeds when the solution already has
		/// branch and repository, or when an add-mode bind with the new-repository prompt succeeds;
		/// otherwise it returns cmdStat_NotAllowed.
		/// </summary>
		private SSCMVSIPErrorCode AddSolutionToSurround(IntPtr pWindow)
		{
			// The short-circuit skips the bind prompt whenever the refresh already found both a
			// branch and a repository.
			if (this.RefreshSolutionBindingInfo() || this.BindSolution(pWindow, true, true).Equals(SSCMVSIPErrorCode.cmdStat_OK))
			{
				// Commit and keep checked out the files already checked out
				StringBuilder comment = new StringBuilder(256);
				IList<VSITEMSELECTION> selNodes = null;

				Hashtable checkedOutFiles = new Hashtable();
				Hashtable newlyAddedFiles = new Hashtable();

				string repoPath = _solutionObject.SolutionRepoPath;
            
                string solnRootPath = _providerService.Provider.DetermineSolutionRootDirectory();

                if (_solutionObject.SolutionFilePath.StartsWith(solnRootPath, true,  null) &&  
                    _solutionObject.SolutionFilePath[solnRootPath.Length] == '\\')
                {
                    string subDir = _solutionObject.SolutionFilePath.Remove(0, solnRootPath.Length+1);
                    subDir = subDir.Replace('\\', '/');
                    if (subDir.Contains("/"))
                    {
                      subDir = subDir.Remove(subDir.LastIndexOf('/'));
                    }
                    if (subDir.Length > 0)
                    {   
                        string repositorySeparator = "/";
                        repoPath = repoPath + repositorySeparator + subDir;
                    }
                }
				List<string> lsCheckedInSln = new List<string>();
				lsCheckedInSln.Add(_solutionObject.SolutionFilePath);
				// The solution file is keyed by the solution hierarchy, which ExecCommitChanges
				// accepts when the hierarchy is missing from the project table.
				newlyAddedFiles.Add(_solutionObject.SolutionHierarchy, lsCheckedInSln);

				//foreach project
				foreach (IVsHierarchy projectHierarchy in _projectObjects.Keys)
				{
					SSCMVSIPCachedProjectObject project = _projectObjects[projectHierarchy] as SSCMVSIPCachedProjectObject;
					if (project == null) {
						continue;
					}

					List<string> lsCheckedIn = new List<string>();

					string originalPath = project.ProjectRepoPath;
					// A project sharing the solution's file path takes the solution's repository
					// path, and its file is not added twice.
					if (project.ProjectFilePath.Equals(_solutionObject.SolutionFilePath)) 
					{
						project.ProjectRepoPath = _solutionObject.SolutionRepoPath;
					}
						
					// Non-web projects add their project file. Web projects are bound through
					// ExecBind instead, and the strings it returns are discarded.
					if (!project.IsWebProject)
					{
						if (!project.ProjectFilePath.Equals(_solutionObject.SolutionFilePath)) {
							lsCheckedIn.Add(project.ProjectFilePath);
						}
					}
					else 
					{
						string directoryPath = project.ProjectFilePath;
                        string projectRepository;
						string projectBranch;
                        String projectPath;
                        
						this.ExecBind(projectHierarchy, pWindow, out projectPath, out projectBranch, 
							out projectRepository);
					}

					// Projects that implement IVsSccProject2 are registered with the provider name
					// before their files are listed.
					IVsSccProject2 iSccProject = projectHierarchy as IVsSccProject2;
                    if (iSccProject != null) {
                        iSccProject.SetSccLocation(project.ProjectName, "", "", _providerService.Provider.ProviderName);
                    }
      
					// Only cached files that exist on disk are added; deleted or not yet saved
					// files are skipped.
					foreach (string fileName in project.ProjectFileObjects.Keys)
					{
						FileInfo in_sync_test = new FileInfo( fileName );
						if(in_sync_test.Exists)
							lsCheckedIn.Add(fileName);
					}
					newlyAddedFiles.Add(projectHierarchy, lsCheckedIn);
				}

				try 
				{
					// Exceptions from trimming duplicates are swallowed, so a failure there
					// commits the lists as built.
					RemoveDuplicatesFromAddFilesHashtable(ref newlyAddedFiles); //it's okay if this fails.
				}
				catch (Exception) 
				{ }
				
				//save solution prior to committing it to the server
				IVsSolution pSol = _providerService.Provider.GetSolution();
				if (pSol != null)
				{
					// SaveIfDirty writes pending solution edits to disk before the solution file
					// is committed.
					pSol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
				}

				// Uses the add-projects path of ExecCommitChanges with an empty comment, no
				// checked-out files and no kept checkouts.
				SSCMVSIPErrorCode returnVal = this.ExecCommitChanges(pWindow, checkedOutFiles, newlyAddedFiles,
					false, comment.ToString(), ref selNodes, true);
                
				return returnVal;
			}
			return SSCMVSIPErrorCode.cmdStat_NotAllowed;
		}

		/// <summary>
		/// For each pair of distinct hierarchies, removes from the first list every name found in
		/// the second. A shared file therefore stays only in the list processed later. For example,
		/// with A:{x,y} and B:{y}, processing A first leaves A:{x} and B:{y}.
		/// </summary>
		private void RemoveDuplicatesFromAddFilesHashtable(ref Hashtable newlyAddedFiles)
		{
			foreach (IVsHierarchy project in newlyAddedFiles.Keys)
			{
				List<string> projectFiles = newlyAddedFiles[project] as List<string>;
				if (projectFiles == null) {
					continue;
				}
				// The keys are only read while the lists are changed, so the Hashtable itself is
				// not modified during enumeration.
				foreach (IVsHierarchy otherProj in newlyAddedFiles.Keys) 
				{
					if (project == otherProj)
						continue;
					List<string> otherProjFiles = newlyAddedFiles[otherProj] as List<string>;
					if (otherProjFiles == null)
						continue;
					foreach (string filename in otherProjFiles) 
					{
						// List.Remove drops only the first occurrence, so a name listed twice in
						// one list keeps one copy.
						if (projectFiles.Contains(filename))
							projectFiles.Remove(filename);
					}
				}
			}
		}


		/// <summary>
		/// Keeps the first occurrence of each name in order, for example {a, b, a} becomes {a, b},
		/// and replaces the caller's variable with the new list.
		/// </summary>
		private void RemoveDuplicateFilenamesFromStringList(ref List<string> filenames)
		{
			List<string> duplicatefreeList = new List<string>();
			foreach (string str in filenames)
			{
				if (!duplicatefreeList.Contains(str))
					duplicatefreeList.Add(str);
			}
			filenames = duplicatefreeList;
		}

		/// <summary>
		/// Binds the solution together with the given projects, then adds each cached project's
		/// file and all its cached files in one batch. A failed bind returns cmdStat_NotAllowed
		/// without adding anything.
		/// </summary>
		private SSCMVSIPErrorCode AddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_NotAllowed;
			// BindSolutionWithProjects also seeds each project's file cache, which fills the file
			// tables read below.
			if (BindSolutionWithProjects(pWindow, projectHierarchies))
			{
				returnVal = SSCMVSIPErrorCode.cmdStat_OK;

				List<string> filesToAdd = new List<string>();
				// Keys that are not cached projects are skipped; nothing else in the table is
				// read.
				foreach (IVsHierarchy projectHierarchy in projectHierarchies.Keys) 
				{
					SSCMVSIPCachedProjectObject project = _projectObjects[projectHierarchy] as SSCMVSIPCachedProjectObject;
					if (project != null)
					{
						filesToAdd.Add(project.ProjectFilePath);
						foreach (string fileName in project.ProjectFileObjects.Keys)
						{
							filesToAdd.Add(fileName);
						}
					}
				}

				// Add the files
				this._batchManager.RootPath = this._providerService.Provider.DetermineSolutionRootDirectory();
				// Default options, an empty comment and no kept checkouts are set before
				// FilesToAdd, so no earlier advanced options apply to this add.
				this._batchManager.SetWithDefaultOptions();
				this._batchManager.Comment         = "";
				this._batchManager.KeepCheckedOut  = false;
				this._batchManager.FilesToAdd      = filesToAdd;
				// EndBatch follows the commit whatever it returned.
				returnVal = this._batchManager.CommitChanges(pWindow);
				this._batchManager.EndBatch(pWindow);
			}
			
			return returnVal;
		}
		
		/// <summary>
		/// Stores whatever branch and repository the library wrote, so a failed refresh blanks both
		/// fields. Returns true only when both strings are non-empty.
		/// </summary>
		private unsafe bool RefreshSolutionBindingInfo()
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
			StringBuilder pvtbstrBranch        = new StringBuilder(256);
			StringBuilder pvtbstrRepositoryURL = new StringBuilder(256);
			
			returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, _solutionObject.SolutionFilePath,
				pvtbstrBranch, pvtbstrRepositoryURL);
			
			_solutionObject.SolutionBranchName = pvtbstrBranch.ToString();
			_solutionObject.SolutionRepoPath   = pvtbstrRepositoryURL.ToString();

			if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				ConnectionTimerReset();

			// The result depends on the buffers, not on the return code.
			return pvtbstrBranch.Length != 0 && pvtbstrRepositoryURL.Length != 0;
		}

		/// <summary>
		/// Binds without the new-repository prompt flag.
		/// </summary>
		private SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution)
		{
			return BindSolution(pWindow, bIsBindOnAddSolution, false);
		}

		/// <summary>
		/// Binds the solution through the native dialog and stores the branch and repository it
		/// returns. In add mode it also binds every cached project under the solution repository
		/// and seeds their file caches.
		/// </summary>
		private unsafe SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution,
			bool bShowNewPendingRepos)
		{
			string slnPath = _solutionObject.SolutionFilePath;
			// In add mode the path sent is the solution root, a backslash and the solution name;
			// otherwise it is the solution file path.
			if (bIsBindOnAddSolution) 
			{
				slnPath = _providerService.Provider.DetermineSolutionRootDirectory();
				slnPath += "\\";
				slnPath += _solutionObject.SolutionName;
			}
			StringBuilder pvtbstrBranch        = new StringBuilder(256);
			StringBuilder pvtbstrRepositoryURL = new StringBuilder(256);

			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
			returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow,
				slnPath, true, false, pvtbstrBranch, pvtbstrRepositoryURL, bShowNewPendingRepos);

			// These fields are written even when the bind fails, so a cancel leaves them as the
			// library returned them.
			_solutionObject.SolutionBranchName = pvtbstrBranch.ToString();
			_solutionObject.SolutionRepoPath   = pvtbstrRepositoryURL.ToString();

			//set status for new object
			if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
			{
				// Setting CONTROLLED through SetStatusToCachedObject still honours exclusion of
				// the solution path.
				SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, 
                                        _solutionObject.SolutionFilePath);
				if (bIsBindOnAddSolution) 
				{
					string repositorySeparator = "/";
					string solnRootPath = _providerService.Provider.DetermineSolutionRootDirectory();
					foreach (IVsHierarchy projectHierarchy in _projectObjects.Keys)
					{
						SSCMVSIPCachedProjectObject project = _projectObjects[projectHierarchy] as SSCMVSIPCachedProjectObject;
						if (project != null) 
						{
							if (project.IsWebProject && project.ProjectName.StartsWith("http://")) 
							{
								string directoryPath = "";

								if (project.ProjectFileObjects.Count > 0) 
								{
									foreach (string filePath in project.ProjectFileObjects.Keys) 
									{
										directoryPath = filePath;
										break;
									}
								}

							}
							// Each project takes the solution branch. Its repository defaults to
							// the solution's repository URL unless its path lies in a subfolder of
							// the solution root.
							project.ProjectBranchName = pvtbstrBranch.ToString();
							String repositoryPath = pvtbstrRepositoryURL.ToString();
							// For a root "C:\\Work" and a project "C:\\Work\\Lib\\Lib.csproj", the
							// remainder "Lib\\Lib.csproj" becomes "Lib/Lib.csproj", then "Lib",
							// giving the solution repository plus "/Lib".
							if (project.ProjectFilePath.StartsWith(solnRootPath, true,  null) &&  
								project.ProjectFilePath[solnRootPath.Length] == '\\') {
								string subDir = project.ProjectFilePath.Remove(0, solnRootPath.Length+1);
								subDir = subDir.Replace('\\', '/');
								if (subDir.Contains("/"))
								{
									subDir = subDir.Remove(subDir.LastIndexOf('/'));
								}
								if (subDir.Length > 0)
								{                            
									repositoryPath = _solutionObject.SolutionRepoPath + repositorySeparator + subDir;
								}
							}
							// Unlike BindSolutionWithProjects, this replaces any repository path
							// the project already had.
							project.ProjectRepoPath = repositoryPath;

							// Associate the hierarchies with the SCC provider
							IVsSccProject2 sccProj = projectHierarchy as IVsSccProject2;
							if(sccProj != null)
							{
								// Seeds every project file as not controlled;
								// AddFileToProjectCache leaves out the project file itself.
								IList<string> fileList = _providerService.Provider.GetProjectFiles(sccProj);
								foreach (string fileName in fileList)
								{
									AddFileToProjectCache(projectHierarchy, fileName, 
										SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED,
										SSCMVSIPControlStatus.scsUncontrolled);
								}
							}						
						}
					}
					// Publishes solution properties through the overload without a project list,
					// once all projects are updated.
					this._providerService.SetSolutionProperties();
				}
				ConnectionTimerReset();
			}
			else
				// If solution is not bound set all objects as uncontrolled
				SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, 
                                        _solutionObject.SolutionFilePath);
			// On failure only the solution object is marked not controlled; project entries keep
			// their status.
			return returnVal;
		}

		/// <summary>
		/// Makes sure the solution is bound, prompting if the library has no branch or repository
		/// for it. The given projects then get the solution branch, a repository under it, and
		/// seeded file caches.
		/// </summary>
		private unsafe bool BindSolutionWithProjects(IntPtr pWindow, Hashtable projectHierarchies)
		{
			StringBuilder pvtbstrBranch        = new StringBuilder(256);
			StringBuilder pvtbstrRepositoryURL = new StringBuilder(256);

			// Bind the solution if not done so
			SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, _solutionObject.SolutionFilePath,
				pvtbstrBranch, pvtbstrRepositoryURL);

			// The prompt is shown only when the stored binding is incomplete; an existing binding
			// is reused without asking.
			if (pvtbstrBranch.Length == 0 || pvtbstrRepositoryURL.Length == 0)
			{
				//Should prompt for solution selection
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
				// The new-repository prompt flag is true here, as in add mode.
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow,
					_solutionObject.SolutionFilePath + _solutionObject.SolutionName, true, false, pvtbstrBranch, pvtbstrRepositoryURL,
					true);
	               
				//set status for new object
				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK)) 
				{
					SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, 
            	                            _solutionObject.SolutionFilePath);	
					ConnectionTimerReset();
				}
				else 
					SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, 
        	                                _solutionObject.SolutionFilePath);
			}

			// Success is judged by the two buffers, not by VsipBind's return code.
			if (pvtbstrBranch.Length != 0 && pvtbstrRepositoryURL.Length != 0)
			{
				_solutionObject.SolutionBranchName = pvtbstrBranch.ToString();
				_solutionObject.SolutionRepoPath = pvtbstrRepositoryURL.ToString();
				
				string repositorySeparator = "/";

				List<SSCMVSIPCachedProjectObject> lsProjects = new List<SSCMVSIPCachedProjectObject>();
				foreach (IVsHierarchy projectHierarchy in projectHierarchies.Keys) 
				{
					SSCMVSIPCachedProjectObject project = _projectObjects[projectHierarchy] as SSCMVSIPCachedProjectObject;
					if (project != null) 
					{
						project.ProjectBranchName = pvtbstrBranch.ToString();
						// The default repository is the solution's plus "/" plus the project name,
						// for example "/Main" and "Lib" give "/Main/Lib". A project with a
						// non-empty repository path keeps it.
						string repositoryPath = _solutionObject.SolutionRepoPath + repositorySeparator + project.ProjectName;
						if (project.ProjectRepoPath == string.Empty)
							project.ProjectRepoPath = repositoryPath;

						lsProjects.Add(project);

						// Associate the hierarchies with the SCC provider
						IVsSccProject2 sccProj = projectHierarchy as IVsSccProject2;
						if (sccProj != null) 
						{
							IList<string> fileList = _providerService.Provider.GetProjectFiles(sccProj);
							foreach (string fileName in fileList)
							{
								AddFileToProjectCache(projectHierarchy, fileName, 
									SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED,
									SSCMVSIPControlStatus.scsUncontrolled);
							}
						}						
					}
				}
				// Only the projects handled here are published, not every controlled project.
				_providerService.SetSolutionProperties(lsProjects);
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Unbinds the solution file in the library; the cached branch, repository and statuses are
		/// cleared only when that returns OK.
		/// </summary>
		private unsafe SSCMVSIPErrorCode UnbindSolution()
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

			returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUnbind(
				_connectionContext, _solutionObject.SolutionFilePath);

			// On failure the cached binding stays, so the solution still appears bound.
			if (returnVal == SSCMVSIPErrorCode.cmdStat_OK) 
			{
				_solutionObject.SolutionBranchName   = "";
				_solutionObject.SolutionRepoPath     = "";
				_solutionObject.ControlStatus        = SSCMVSIPControlStatus.scsUncontrolled;
				_solutionObject.FileStatus           = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
				ConnectionTimerReset();
			}
			return returnVal;
		}

		/// <summary>
		/// Stores whatever branch and repository the library wrote for the project file, blanking
		/// them on failure, and returns true only when both are non-empty.
		/// </summary>
		private unsafe bool RefreshProjectBindingInfo(SSCMVSIPCachedProjectObject objProject)
		{
			StringBuilder pvtbstrBranch        = new StringBuilder(256);
			StringBuilder pvtbstrRepositoryURL = new StringBuilder(256);

			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_OK;
			returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, objProject.ProjectFilePath,
				pvtbstrBranch, pvtbstrRepositoryURL);

			objProject.ProjectBranchName = pvtbstrBranch.ToString();
			objProject.ProjectRepoPath   = pvtbstrRepositoryURL.ToString();

			if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				ConnectionTimerReset();

			// ExecRefreshBindingInfo ignores this result; SetBindingInfo calls it only to trigger
			// the refresh before overwriting the values.
			return pvtbstrBranch.Length != 0 && pvtbstrRepositoryURL.Length != 0;
		}

		/// <summary>
		/// Binds one cached project through the native dialog and stores its branch and repository.
		/// On OK it marks the project controlled, registers it and seeds its file cache; otherwise
		/// it marks it not controlled.
		/// </summary>
		private unsafe SSCMVSIPErrorCode BindProject(IVsHierarchy pHier, IntPtr pWindow)
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

			SSCMVSIPCachedProjectObject proj = _projectObjects[pHier] as SSCMVSIPCachedProjectObject;
			if (proj != null)
			{
				string path = proj.ProjectFilePath;
				// Non-web projects append ProjectName to the path sent, while web projects send
				// their path as it stands. The same path is later used for the exclusion check.
				if(!this.IsProjectWebProject(pHier))
					path += proj.ProjectName;

				StringBuilder pvtbstrBranch        = new StringBuilder(256);
				StringBuilder pvtbstrRepositoryURL = new StringBuilder(256);

				// The project flag is false, and the web flag comes from IsProjectWebProject,
				// which is true for web projects.
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow, path, false, 
					IsProjectWebProject(pHier), pvtbstrBranch, pvtbstrRepositoryURL, false);

				proj.ProjectBranchName = pvtbstrBranch.ToString();
				proj.ProjectRepoPath   = pvtbstrRepositoryURL.ToString();

				//set status for new object
				if (returnVal.Equals(SSCMVSIPErrorCode.cmdStat_OK))
				{
					// The status is set with the bound path, so an excluded path gives an excluded
					// project even after a successful bind.
					SetStatusToCachedObject(proj, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, path);
						
					IVsSccProject2 sccProj = pHier as IVsSccProject2;
                            
					if (sccProj != null)
					{
						// Registration uses the provider name; empty strings are passed for the
						// other location fields.
						sccProj.SetSccLocation(proj.ProjectName, "", "", _providerService.Provider.ProviderName);
						IList<string> fileList = _providerService.Provider.GetProjectFiles(sccProj);
						foreach (string fileName in fileList)
						{
							AddFileToProjectCache(pHier, fileName, 
								SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED,
								SSCMVSIPControlStatus.scsUncontrolled);
						}
					}
					ConnectionTimerReset();
				}
				else 
					SetStatusToCachedObject(proj, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, path);
			}
			return returnVal;
		}

		/// <summary>
		/// Unbinds one cached project in the library. On OK it clears the binding and statuses,
		/// empties the file cache and resets the project's location to empty strings.
		/// </summary>
		private unsafe SSCMVSIPErrorCode UnbindProject(IVsHierarchy pProject)
		{
			SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;

			SSCMVSIPCachedProjectObject proj = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
			if (proj != null)
			{
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUnbind(_connectionContext, proj.ProjectFilePath); 
				if (returnVal == SSCMVSIPErrorCode.cmdStat_OK) 
				{
					proj.ProjectBranchName   = "";
					proj.ProjectRepoPath     = "";
					proj.ControlStatus       = SSCMVSIPControlStatus.scsUncontrolled;
					proj.FileStatus          = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
					// Clearing the file cache removes every file status, so a later bind seeds the
					// files again.
					proj.ClearFileCache();

					IVsSccProject2 sccProj = pProject as IVsSccProject2;
					if (sccProj != null)
					{
						// Empty strings are sent for all four location fields.
						sccProj.SetSccLocation("", "", "", "");
					}

					ConnectionTimerReset();
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Blanks branch and repository on the solution and every project; control and file
		/// statuses are left as they were.
		/// </summary>
		private void ClearBindingInfo()
		{
			_solutionObject.SolutionBranchName = "";
			_solutionObject.SolutionRepoPath = "";

			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
				proj.ProjectBranchName = "";
				proj.ProjectRepoPath = "";
			}
		}

		/// <summary>
		/// Hands out the buffered advanced options only to a command of the same type as the last
		/// dialog. It clears the buffer and type on every call, so a check-in dialog followed by a
		/// check-out gives the check-out "" and discards the check-in options.
		/// </summary>
		private string GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType commandType)
		{
			string advOpts = "";
			if (commandType.Equals(_lastAdvancedType)) 
			{
				advOpts = _lastAdvancedOptions.ToString();
			}

			//clear the command type and options buffer
			_lastAdvancedOptions.Length = 0;
			// Resetting the type to cmdInvalid means a second command of the same type gets no
			// options.
			_lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;

			return advOpts;
		}

		/// <summary>
		/// Finds the controlled solution in a directory and opens it; an empty result from the
		/// search makes the open return false.
		/// </summary>
		private bool OpenControlledSolutionInLocalDirectory(string solutionDirectory, IntPtr pWindow) 
		{
			string solutionPath = "";
			// The search shows its own error message when no suitable solution is found.
			FindControlledSolutionInDirectory(solutionDirectory, ref solutionPath);
			return OpenControlledSolutionAtPath(solutionPath, pWindow);
		}

		//we will always open a solution since both projects and solutions
		//have three files (solution, project, and userprefs).  This method
		//should rarely be called since all users will use right-click menu
		//to add projects.
		public bool OpenControlledProjectsInLocalDirectory(string projectDirectory, IntPtr pWindow)
		{
			// Lists the controlled solution and project files in the directory. A solution found
			// there is opened instead; otherwise each project is created in the current solution
			// and files are fetched. Returns true if any project was created.
			bool retVal = false;
			bool isSolutionFile = false;
			List<string> fileNames = new List<string>();
			List<string> filePaths = new List<string>();
			BuildControlledSolutionOrProjectFileListing(projectDirectory, ref filePaths,
				ref fileNames, ref isSolutionFile);
			// The listing returns at most one solution, always at index 0, so filePaths[0] is safe
			// here.
			if (isSolutionFile) 
			{
				return OpenControlledSolutionAtPath(filePaths[0], pWindow);
			}


			// The cached solution hierarchy is cast to IVsSolution to create projects in the open
			// solution.
			IVsSolution pSln = (IVsSolution)_solutionObject.SolutionHierarchy;
			if (pSln != null)
			{
				// Projects are opened from existing files without UI.
				uint grfCreateFlags = (uint)(__VSCREATEPROJFLAGS.CPF_OPENFILE | 
                                             __VSCREATEPROJFLAGS.CPF_SILENT);

				for(int i= 0; i< fileNames.Count && i<filePaths.Count; i++)
				{
					string fileName = fileNames[i];
					string path = filePaths[i];

					Guid rguidProjectID = new Guid();
					IntPtr[] ppProject = new IntPtr[1];
					Guid rguidProjectTypeGUID = new Guid();

					// The directory and file name passed are the path and name from the listing,
					// paired by index.
					if (pSln.CreateProject(ref rguidProjectID, path, path,
						fileName, grfCreateFlags, ref rguidProjectTypeGUID, out ppProject[0]).Equals(VSConstants.S_OK)) 
					{
						retVal = true;
						List<string> fileList = new List<string>();
						// After each successful open, the files of every cached project are
						// collected and fetched, not just those of the new project.
						foreach (IVsHierarchy hierarchy in _projectObjects.Keys)
						{
							IVsSccProject2 iSccProject = hierarchy as IVsSccProject2;
							if (iSccProject != null)
							{
								IList<string> fileNameList = _providerService.Provider.GetProjectFiles(iSccProject);
								fileList.AddRange(fileNameList);
								foreach (string fileName2 in fileNameList)
								{
									// The files go through the provider service's solution cache
									// with INVALID status until the get below refreshes them.
									_providerService.GetSolutionCache().AddFileToProjectCache(hierarchy, fileName2, 
										SSCMVSIPFileStatus.VSIP_STATUS_INVALID,
										SSCMVSIPControlStatus.scsUncontrolled);
								}
							}
						}
						IList<VSITEMSELECTION> selNodes = new List<VSITEMSELECTION>();
						// The get uses an empty node list, so its refresh treats the nodes as a
						// single-node, non-solution selection only if the list is filled.
						this.ExecGet(pWindow, fileList, ref selNodes);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Closes the current solution, opens the one at solutionPath silently, then fetches files
		/// for cached projects that are not local web projects. Returns true only when the get
		/// succeeds.
		/// </summary>
		private bool OpenControlledSolutionAtPath(string solutionPath, IntPtr pWindow) 
		{
			// An empty path returns false without closing anything.
			if (!solutionPath.Equals("")) 
			{
				//first we need to close any solutions that my be in memory *and* on disk.
				IVsSolution nativeSol = (IVsSolution)_solutionObject.SolutionHierarchy;
				if (nativeSol != null)
				{
					uint dwAllProject = 0;
					uint saveOptions = 0xFFFF;
					// Anything other than S_OK from the close stops here, so the current solution
					// stays open and nothing else happens.
					if (!nativeSol.CloseSolutionElement(saveOptions, null, dwAllProject).Equals(VSConstants.S_OK)) 
					{
						return false;
					}
				}

				IVsSolution iVsSol = _providerService.Provider.GetSolution();
				if(iVsSol != null)
				{
					// The open is silent, so it shows no prompts.
					uint openFlags = (uint)__VSSLNOPENOPTIONS.SLNOPENOPT_Silent;
					if (!iVsSol.OpenSolutionFile(openFlags, solutionPath).Equals(VSConstants.S_OK)) 
					{
						return false;
					}
					List<string> fileList = new List<string>();
					// Local web projects are skipped; every other cached project that implements
					// IVsSccProject2 contributes its files.
					foreach (IVsHierarchy hierarchy in _projectObjects.Keys)
					{
						SSCMVSIPCachedProjectObject project = _projectObjects[hierarchy] as SSCMVSIPCachedProjectObject;
						if (project != null && project.IsLocalWebProject == false)
						{
							IVsSccProject2 iSccProject = hierarchy as IVsSccProject2;
							if (iSccProject != null)
							{
								IList<string> fileNameList = _providerService.Provider.GetProjectFiles(iSccProject);
								fileList.AddRange(fileNameList);
							}
						}
					}
					IList<VSITEMSELECTION> selNodes = new List<VSITEMSELECTION>();
					// The result is the get's result, so an open that succeeds but a failed get
					// still returns false.
					return (this.ExecGet(pWindow, fileList, ref selNodes).Equals(SSCMVSIPErrorCode.cmdStat_OK));
				}
			}
			return false;
		}

		/// <summary>
		/// Looks at the top-level files of the directory. A file with the solution extension counts
		/// when the library reports a nonzero status for it and the first line containing the
		/// marker text also contains "True". The first file to match wins; if none does, the user
		/// sees an error message.
		/// </summary>
		private unsafe void FindControlledSolutionInDirectory(string directoryPath, ref string solutionPath)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
			// Only the directory itself is searched, not subdirectories.
			FileInfo[] files = dirInfo.GetFiles();
			bool solutionFilesFound = false;

			string slnExtension = SSCMVSIPExtensions.GetExtensionForExtensionIndex(SSCMVSIPExtensionIndex.eSolution);
			foreach (FileInfo file in files) 
			{
				if (file.Extension.Equals(slnExtension))
				{
					solutionFilesFound = true;
					string[] filePath = {file.FullName};
					// The status starts at zero, so a failed query leaves it at zero and the file
					// is passed over.
					int[] status = {0};
					//find out if it's a controlled solution
					SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, 1, filePath, status);
					// Only the first line containing the marker decides: "True" accepts the file,
					// and anything else stops reading that file.
					if(status[0] != 0)
					{
						StreamReader sr = file.OpenText();
						while (!sr.EndOfStream) 
						{
							string line = sr.ReadLine();
							if (line.Contains("SurroundSCMIntegrationSolutionIsControlled"))
							{
								if (line.Contains("True"))
								{
									solutionPath = file.FullName;
									sr.Close();
									return;
								}
								sr.Close();
								break;
							}
						}
					}
				}
			}

			//In version mismatch the solution file will be a mismatch and we should access the parent solution.
			if (solutionPath.Length == 0) {
				// The message says whether solution files were present but none was accepted, or
				// no solution files were found at all.
				string errMsg = VSPackage.Error_OpenSolution_Generic;
				if (solutionFilesFound) {
					errMsg += VSPackage.Error_OpenSolution_VersionMismatch;
				}
				else 
				{
					errMsg += VSPackage.Error_OpenSolution_NoSolutionFiles;
					
				}
				MessageBox.Show(errMsg, VSPackage.Title_OpenFromSurround, 
					MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Queries the status of every top-level file in one call and keeps those reported as
		/// nonzero whose extension matches one of extension indexes 0 to 22. Index 0 is the
		/// solution: the lists are replaced by that one file and the method returns at once.
		/// </summary>
		private unsafe void BuildControlledSolutionOrProjectFileListing(string directoryPath, 
			ref List<string> filePaths, ref List<string> fileNames, ref bool isSolutionFile)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
			FileInfo[] files = dirInfo.GetFiles();
			List<string> fullNames = new List<string>();
			foreach (FileInfo file in files)
			{
				fullNames.Add(file.FullName);
			}
			int[] status = new int[fullNames.Count];
			// The names are built in the same order as files, so status[i] belongs to files[i].
			SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, fullNames.Count, fullNames.ToArray(), status);
			
			isSolutionFile = false;
			// isSolutionFile is reset before the scan, so it is true only when a solution is found
			// in this call.
			for (int i=0; i<files.Length; i++)
			{
				if (status[i] != 0)
				{
					FileInfo file = files[i];
					//need to find out if it's a solution or project file
					for (int j=0; j<23; j++) 
					{
						// The extension is compared exactly, so letter case must match the
						// extension table.
						string ext = SSCMVSIPExtensions.GetExtensionForExtensionIndex((SSCMVSIPExtensionIndex)j);
						if (file.Extension.Equals(ext))
						{
							string name = file.Name;
							name.Remove(name.IndexOf(ext));
							// A solution found after some projects discards those projects, so a
							// solution anywhere in the directory takes priority.
							if (j.Equals(0)) 
							{
								isSolutionFile = true;
								fileNames.Clear();
								filePaths.Clear();
								fileNames.Add(name);
								filePaths.Add(file.FullName);
								return;
							}
							else 
							{
								fileNames.Add(name);
								filePaths.Add(file.FullName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// After validation, sProjectPath is set to the location name the dialog returned, which
		/// may be empty; without a valid connection it is left unchanged.
		/// </summary>
		public unsafe void BrowseRepositoriesForWebProject(IntPtr pWindow, ref string sProjectPath)
		{
			if (this.ValidateConnectionStatus()) 
			{
				StringBuilder pbuffConnectionName = new StringBuilder(256);
				StringBuilder pbuffBranchName     = new StringBuilder(256);
				SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext, pWindow, pbuffConnectionName, pbuffBranchName);
				// The branch buffer and the call's return code are not used.
				sProjectPath = pbuffConnectionName.ToString();
			}
		}

		/// <summary>
		/// Maps an operation key to its display name and message text, then writes one status line.
		/// A nonzero result replaces the message with the error text for that code. For example
		/// ("rename", 0, "a to b") writes "Rename", OK and Msg_Rename followed by "a to b
		/// successfully.".
		/// </summary>
		public void updateOutput(SSCMVSIPOutputToolWindow outWin, string operation, int result, string filename) 
		{
			string action;
			switch (operation) 
			{
				case "add":
					operation = "Add";
					action = VSPackage.Msg_AddFile;
					break;
				case "get":
					operation = "Get";
					action = VSPackage.Msg_GetFile;
					break;
				case "checkin":
					operation = "Check in";
					action = VSPackage.Msg_CheckinFile;
					break;
				case "checkout":
					operation = "Check out";
					action = VSPackage.Msg_CheckedoutFile;
					break;
				case "undo":
					operation = "Undo Checkout";
					action = VSPackage.Msg_UndoCheckout;
					break;
				case "rename":
					operation = "Rename";
					action = VSPackage.Msg_Rename;
					break;
				case "remove":
					operation = "Remove";
					action = VSPackage.Msg_Remove;
					break;
				// An unknown key is used as both the display name and the message text.
				default:
					action = operation;
					break;
			}

			// Zero means success, matching the per-file codes the callers pass.
			if (result != 0) 
			{
				action = SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)result);
				outWin.AppendStatusMessage(operation, "Error", action + " for file " + filename + ".");
			}
			else 
				outWin.AppendStatusMessage(operation, "OK", action + " " + filename + " successfully.");
		}

		/// <summary>
		/// Returns fixed text for each known code. Codes without a case return "Unknown error"
		/// followed directly by the code's ToString, with no space.
		/// </summary>
		public string SCMGetDefaultErrorTextForCmdStatus(SSCMVSIPErrorCode cmdStatByte)
		{
			string defaultMsg = "Unknown error";
			switch (cmdStatByte)
			{
				case SSCMVSIPErrorCode.cmdStat_OK:
					defaultMsg = "OK";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidDatabase:
					defaultMsg = "Invalid repository";
					break;
				case SSCMVSIPErrorCode.cmdStat_OperationCancelled:
					defaultMsg = "Operation aborted due to user cancel or previous errors";
					break;
				case SSCMVSIPErrorCode.cmdStat_MissingParam:
					defaultMsg = "Missing parameter";
					break;
				case SSCMVSIPErrorCode.cmdStat_UnknownUser:
					defaultMsg = "Unknown user";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidPassword:
					defaultMsg = "Invalid password";
					break;
				case SSCMVSIPErrorCode.cmdStat_NotAllowed:
					defaultMsg = "You do not have proper security access to perform the selected action or server cannot get your security information due to cache lock or other reason";
					break;
				case SSCMVSIPErrorCode.cmdStat_RecordNotFound:
					defaultMsg = "Record not found; the selected item may not exist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_EditRecordNotFound:
					defaultMsg = "Record not found; the selected item may not exist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_UserAlreadyLoggedIn:
					defaultMsg = "User already logged in";
					break;
				case SSCMVSIPErrorCode.cmdStat_ServerNotFound:
					defaultMsg = "Server not found";
					break;
				case SSCMVSIPErrorCode.cmdStat_CommunicationErr:
					defaultMsg = "Communication error";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidParameter:
					defaultMsg = "Invalid parameter";
					break;
				case SSCMVSIPErrorCode.cmdStat_DatabaseError:
					defaultMsg = "Database error";
					break;
				case SSCMVSIPErrorCode.cmdStat_MaxConcurrentUsers:
					defaultMsg = "The maximum number of users for your license number has been\nreached.  Contact Alrelia Software to obtain additional licenses.";
					break;
				case SSCMVSIPErrorCode.cmdStat_MissingWebPage:
					defaultMsg = "Missing web page";
					break;
				case SSCMVSIPErrorCode.cmdStat_UnsupportedCommand:
					defaultMsg = "Unsupported Command";
					break;
				case SSCMVSIPErrorCode.cmdStat_GeneralError:
					defaultMsg = "General error";
					break;
				case SSCMVSIPErrorCode.cmdStat_NotLoggedIn:
					defaultMsg = "Not logged in";
					break;
				case SSCMVSIPErrorCode.cmdStat_MultiActionWarning:
					defaultMsg = "One or more operations on a selection has failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoLicenseFound:
					defaultMsg = "No license found";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoNamedLicenseAvailable:
					defaultMsg = "No named license available";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoFloatingLicenseAvailable:
					defaultMsg = "No floating license available";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoLicenseTypeAssigned:
					defaultMsg = "No license type associated with the user";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidLicense:
					defaultMsg = "The serial number entered is not a valid Surround SCM\nserial number.";
					break;
				case SSCMVSIPErrorCode.cmdStat_LicenseInUse:
					defaultMsg = "License in use";
					break;
				case SSCMVSIPErrorCode.cmdStat_RecordLocked:
					defaultMsg = "Record locked";
					break;
				case SSCMVSIPErrorCode.cmdStat_DataValidationError:
					defaultMsg = "Data validation error";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_AddFailed:
					defaultMsg = "Add failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RemoveFailed:
					defaultMsg = "Remove failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailed:
					defaultMsg = "Check Out failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNoWorkingDir:
					defaultMsg = "Working directory not specified, so check out could not be performed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNotAllowed:
					defaultMsg = "Not allowed to check out file, so check out was not performed ";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CheckinFailed:
					defaultMsg = "Check In failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_UnCheckoutFailed:
					defaultMsg = "Undo Check Out failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NoAttachActions:
					defaultMsg = "No attached actions";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_HistoryFailed:
					defaultMsg = "History failed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NoTTServerSession:
					defaultMsg = "No TT server session";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidBranch:
					defaultMsg = "Invalid branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_MaintConflict:
					defaultMsg = "Maintenance conflict";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoMaintConflict:
					defaultMsg = "No maintenance conflict";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoDedicatedMaint:
					defaultMsg = "No dedicated maintenance";
					break;
				case SSCMVSIPErrorCode.cmdStat_MaxDedicatedMaint:
					defaultMsg = "Maximum dedicated maintenance reached";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidMaintenanceLicense:
					defaultMsg = "Invalid maintenance license";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileVersion:
					defaultMsg = "Invalid file version specified";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NoWorkingDir:
					defaultMsg = "No working directory specified";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyCheckedOut:
					defaultMsg = "You already have the file checked out.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileCheckedOutToAnother:
					defaultMsg = "File is checked out by another user";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut:
					defaultMsg = "File is not checked out";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileLocked:
					defaultMsg = "File is exclusively locked.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidAncestor:
					defaultMsg = "Invalid ancestor branch specified.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExists:
					defaultMsg = "File already exists.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_BranchAlreadyExists:
					defaultMsg = "Branch already exists.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryAlreadyExists:
					defaultMsg = "Repository already exists";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeletedFileAlreadyExists:
					defaultMsg = "A removed file of the same name already exists";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeletedRepositoryAlreadyExists:
					defaultMsg = "A removed repository of the same name already exists";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeletedBranchAlreadyExists:
					defaultMsg = "A removed branch of the same name already exists";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_WorkspaceBranchAlreadyExists:
					defaultMsg = "A Workspace branch of the same name already exists";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileTypeForMerge:
					defaultMsg = "Only text files can be merged";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryNotDeleted:
					defaultMsg = "Repository not removed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileNotDeleted:
					defaultMsg = "File not removed";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnSnapshotBranch:
					defaultMsg = "Action not allowed on snapshot branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnFrozenBranch:
					defaultMsg = "Action not allowed on frozen branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoNotEmpty:
					defaultMsg = "A repository that contains files and/or child repositories \ncannot be removed. Please remove all files and child repositories \nbefore attempting to remove the repository. To force the removal, \nselect the \"Force recursive remove\" option.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedFileCheckedOut:
					defaultMsg = "The file is currently checked out and cannot be removed.\nPlease check in the file or undo the check out before\nattempting to remove the file again.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryDirectoryAlreadyUsed:
					defaultMsg = "The given directory has already\nbeen used on the server. You must give a unique directory name\nfor each mainline branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ErrorCreatingDirectory:
					defaultMsg = "Error creating directory";
					break;
				case SSCMVSIPErrorCode.cmdStat_ErrorCopyingFiles:
					defaultMsg = "Error copying files";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_LabelNotFound:
					defaultMsg = "Label not found";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyLabeled:
					defaultMsg = "One or more files had pre-existing label";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidName:
					defaultMsg = "Invalid name";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DuplicateName:
					defaultMsg = "Duplicate name";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CannotEditHiddenFile:
					defaultMsg = "Cannot edit SCM hidden file";
					break;
				case SSCMVSIPErrorCode.cmdStat_MergeConflictWarning:
					defaultMsg = "Unresolved conflicts during merge";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfMainBranchNotAllowed:
					defaultMsg = "Not allowed to remove mainline branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfBranchWithChildNotAllowed:
					defaultMsg = "The branch cannot be removed because it has child branches.\nYou must first remove all child branches.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DestroyOfBranchWithChildNotAllowed:
					defaultMsg = "The branch cannot be destroyed because it has child branches.\nYou must first destroy all child branches.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsRoot:
					defaultMsg = "Not allowed to remove root repository of a branch.\nYou must remove the branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsMainRoot:
					defaultMsg = "Not allowed to remove root repository of the mainline branch.\nYou must remove the mainline branch";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_OldDbFormat:
					defaultMsg = "Old database format. The mainline branch must be upgraded to\nthe current format before use.";
					break;
				case SSCMVSIPErrorCode.cmdStat_DatabaseUnreadable:
					defaultMsg = "Mainline repository cache not initialized. Check server log for errors.";
					break;
				case SSCMVSIPErrorCode.cmdStat_NotInitialized:
					defaultMsg = "Mainline repository is inactive or is loading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ConflictingCustomField:
					defaultMsg = "Custom fields in this mainline differ from the server's definition.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ConflictingWorkflow:
					defaultMsg = "Workflow/States in this mainline differ from the server's definition.";
					break;
				case SSCMVSIPErrorCode.cmdStat_NoWorkflowDefined:
					defaultMsg = "The repository is not set with workflow.";
					break;

				case SSCMVSIPErrorCode.cmdStat_SCM_DirDoesNotContainValidRepoDb:
					defaultMsg = "Directory does not contain a valid mainline repository database.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DbConversionNotNeeded:
					defaultMsg = "Database in directory does not require upgrading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_Invalid_Recusive_Share:
					defaultMsg = "Invalid destination path.  Destination is a child of source.\nCould lead to infinite recursive sharing loop.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExistsAndIsDeleted:
					defaultMsg = "Sharing failed because one or more of the selected files conflicts with a \ndeleted file or deleted repository name in the target repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShareConflictsWithExistingFile:
					defaultMsg = "Sharing failed because one or more of the selected files conflicts with an \n existing file or share in a branch of the target repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DbActiveOnConversion:
					defaultMsg = "Database is in current format and does not require upgrading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_CacheLockFailed:
					defaultMsg = "The server cache is busy. Please try again later.";
					break;
				case SSCMVSIPErrorCode.cmdStat_CacheIsReadOnly:
					defaultMsg = "You cannot make any changes because the database is currently locked. Please try again later.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ServerIsBusy:
					defaultMsg = "Server is busy. Try again later.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ExistingMainlineSecurityChanged:
					defaultMsg = "When the mainline branch was added some security group overrides were removed because they no longer exist.\n\nPlease review security for this base repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_BreakSharesWarningRepoInaccessible:
					defaultMsg = "Warning, some shares were not broken because they are inacessible due to security.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_GroupSavedExcludingUsers:
					defaultMsg = "Warning, the security group was saved successfully, however, when\nattempting to add users to the group an error occurred.\n\nEdit the security group again and attempt to add users.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryDoesNotExist:
					defaultMsg = "The specified server directory does not exist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryIsAFile:
					defaultMsg = "The specified directory is actually a file.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotWriteable:
					defaultMsg = "The specified directory is not writeable.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotEmpty:
					defaultMsg = "the specified directory must be empty.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowBranchErrorOnBranch:
					defaultMsg = "The specified branch is either inactive, of an old format, or had an error when loading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowMultipleShadowsExist:
					defaultMsg = "Multiple shadow folders exist for the given branch and repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToSameVersion:
					defaultMsg = "Rollback to current version, nothing to rollback.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToInvalidVersion:
					defaultMsg = "Invalid revision for rollback.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToDeletedVersion:
					defaultMsg = "Unable to rollback to a deleted version.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackFileCheckedOut:
					defaultMsg = "Unable to rollback while file is checked out.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowServerPathAlreadyInUse:
					defaultMsg = "The shadow path is already in use by another shadow folder.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderDirectoryHasBeenRemoved:
					defaultMsg = "The shadow folder directory does not exist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch:
					defaultMsg = "Shadow folders cannot be created on snapshot branches.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderNotFound:
					defaultMsg = "The specified shadow folder does not exist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidSecurityGroupName:
					defaultMsg = "Invalid security group name";
					break;
				case SSCMVSIPErrorCode.cmdStat_InactiveUser:
					defaultMsg = "The selected user is inactive.";
					break;
				case SSCMVSIPErrorCode.cmdStat_CommunicationErrorToLS:
					defaultMsg = "The Helix ALM License Server is not running or \nthe connection settings are incorrect.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch:
					defaultMsg = "Action not allowed on a branch that is either inactive, old, or had an error loading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedToRenameMainlineBranch:
					defaultMsg = "Not allowed to rename mainline branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameSharedFileWarning:
					defaultMsg = "The rename operation on shared files is not allowed to be part of a changelist. Remove this rename operation from the changelist and execute the rename separately.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnMainlineBranch:
					defaultMsg = "Action not allowed on mainline branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch:
					defaultMsg = "Restore not allowed on non-deleted branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents:
					defaultMsg = "Unable to restore branch because the branch specified has a parent which is deleted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DeleteNotAllowedOnDeletedBranch:
					defaultMsg = "The branch specified has already been deleted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedFileCheckedOut:
					defaultMsg = "Not allowed to rename file while the file is checked out.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_PreTriggerAbortedCommand:
					defaultMsg = "A script associated with a trigger could not be found or did not successfully finish.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut:
					defaultMsg = "You cannot rename a repository when a file is checked out from the repository or one of its child repositories.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch:
					defaultMsg = "Not allowed to rename the root path of a branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameAlreadyExists:
					defaultMsg = "A file with the same name already exists in the parent repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameAlreadyExists:
					defaultMsg = "A repository with the same name already exists in the parent repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch:
					defaultMsg = "A file with the same name already exists in the parent repository in a different branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch:
					defaultMsg = "A repository with the same name already exists in the parent repository in a different branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading:
					defaultMsg = "Rename not allowed because a branch had problems loading.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RenameErrorLoadingNonCachedBranch:
					defaultMsg = "An error occurred while attempting to load a non-cached branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_PasswordChangeRequired:
					defaultMsg = "Your password has expired.  You will need to enter a new password.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameInvalid:
					defaultMsg = "Branch name contains illegal characters \"\\/:*?\"<>|\".";
					break;

				case SSCMVSIPErrorCode.cmdStat_ErrorGettingMAPIProfiles:
				case SSCMVSIPErrorCode.cmdStat_ErrorWritingToRegistry:
				case SSCMVSIPErrorCode.cmdStat_ErrorDatabaseAlreadyExists:
				case SSCMVSIPErrorCode.cmdStat_SendMailNoMailEnabled:
				case SSCMVSIPErrorCode.cmdStat_SendMailSomeUsersUnreachable:
				case SSCMVSIPErrorCode.cmdStat_DemoModeLimitation:
				case SSCMVSIPErrorCode.cmdStat_LicenseInUseForDB:
				case SSCMVSIPErrorCode.cmdStat_DuplicateNumber:
				case SSCMVSIPErrorCode.cmdStat_AdminLockOverrideAllowed:
				case SSCMVSIPErrorCode.cmdStat_SCM_UnableToLockDefect:
					defaultMsg = "Unable to lock defect";
					break;
				case SSCMVSIPErrorCode.cmdStat_ServerMemoryAllocFailure:
					defaultMsg = "Server memory allocation failure.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_WSBranchRequired:
					defaultMsg = "A workspace branch is required for this operation.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_BranchHasAncestorsThatAreWSBranches:
					defaultMsg = "The branch specified has one or more ancestor branches that are also workspace branches.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CurrentAndNewBranchOwnersSame:
					defaultMsg = "The current and new branch owners cannot be the same.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameConflict:
					defaultMsg = "The selected branch's name is not unique. Please specify a different branch name.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_AncestorBranchNameConflict:
					defaultMsg = "An ancestor of the selected branch has a name conflict with another branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidNewOwner:
					defaultMsg = "An invalid user id was specified for the branch's new owner.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidPreviousOwner:
					defaultMsg = "An invalid user id was specified for the branch's previous owner.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DescendantBranchNameConflict:
					defaultMsg = "A descendant of the selected branch has a name conflict with another branch.";
					break;

				case SSCMVSIPErrorCode.cmdStat_SCM_NoEventsCanPassEventFilter:
					defaultMsg = "No events can pass the specified event filter.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_StartDateTimeLaterThanEndDateTime:
					defaultMsg = "The start date time must be less than or equal to the end date time.";
					break;
				case SSCMVSIPErrorCode.cmdStat_CouldNotCreateTempFile:
					defaultMsg = "Could not create temporary file.";
					break;

				case SSCMVSIPErrorCode.cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion:
					defaultMsg = "Unable to rollback changes made to binary file because the version to rollback is not the most recent version.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CorruptFileVersionInfoList:
					defaultMsg = "File's version info list is corrupted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch:
					defaultMsg = "The date time this file was rebased doesn't match the most recent rebase.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch:
					defaultMsg = "The date time this file was promoted doesn't match the most recent promote from this branch.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_VersionAlreadyRolledBack:
					defaultMsg = "Changes to the version specified have already been rolled out.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback:
					defaultMsg = "File is already checked out for a rollback rebase or promote action.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase:
					defaultMsg = "Another user already has the file checked out for rolling back a promote or rebase.";
					break;

				case SSCMVSIPErrorCode.cmdStat_SCM_FileNotFound:
					defaultMsg = "One or more files were not found.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_RepoRenameConflictsWithExistingName:
					defaultMsg = "Name conflicts with existing renamed repository.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_AlreadyInPendingChangelist:
					defaultMsg = "The selected item is already in a pending changelist.";
					break;
				case SSCMVSIPErrorCode.cmdStat_TT_ServerDbAdminLock:
					defaultMsg = "You cannot logon to corresponding Helix ALM Server while an administrative user has the server database locked.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ServerNeedsRestarted:
					defaultMsg = "Users cannot login to this server until it is restarted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_ServerDbIsBeingConverted:
					defaultMsg = "Users cannot login to this server while the server database is being converted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_LS_AttemptingToStartConversion:
					defaultMsg = "Another user is attempting to start the server database conversion process on the license server. Logins are not allowed.";
					break;
				case SSCMVSIPErrorCode.cmdStat_PromptToAddLicense:
					defaultMsg = "No license found. Please add serial number from License Server Admin Utility.";
					break;

				case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchIsDeleted:
					defaultMsg = "The specified branch is deleted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryIsDeleted:
					defaultMsg = "The specified repository is deleted.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchNotFound:
					defaultMsg = "The specified branch was not found.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryNotFound:
					defaultMsg = "The specified repository was not found.";
					break;
				case SSCMVSIPErrorCode.cmdStat_InvalidDateTimeRange:
					defaultMsg = "An invalid date-time range was specified.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped:
					defaultMsg = "File skipped";
					break;
				// For a value with no named enum member, ToString gives the number itself.
				default:
					defaultMsg = "Unknown error" +cmdStatByte.ToString();
					break;
			} 
			return defaultMsg;
		}

		/// <summary>
		/// Creates the background refresh worker for this cache and enables cancellation before any
		/// refresh is queued.
		/// </summary>
		private void CreateRefreshBackgroundThread()
		{
			_threadRefresh = new SSCMVSIPRefreshThread(this);       
			_threadRefresh.WorkerSupportsCancellation = true;
		}

		/// <summary>
		/// Starts a repeating hourly timer at construction; System.Timers.Timer raises Elapsed on a
		/// thread-pool thread, not on the UI thread.
		/// </summary>
		private void InitializeConnectionTimer()
		{
			_connectionTimer = new System.Timers.Timer();
			_connectionTimer.Interval = TIMEOUT_INTERVAL;
			// The handler is attached before Start, so the first expiry cannot be missed.
			_connectionTimer.Elapsed += new System.Timers.ElapsedEventHandler(ConnectionTimerHandler);
			_connectionTimer.Start();
		}

		/// <summary>
		/// Overwrites whatever status is current. After a quiet hour any state, including working
		/// disconnected, becomes idle, and the next validation tries a connection refresh.
		/// </summary>
		private void ConnectionTimerHandler(object source, System.EventArgs e)
		{
			_connectionStatus = SSCMVSIPConnectionStatus.idleConnection;
		}

		/// <summary>
		/// Stopping and starting restarts a full interval, so each successful call pushes the idle
		/// point an hour later.
		/// </summary>
		private void ConnectionTimerReset()
		{
			_connectionTimer.Stop();
			_connectionTimer.Interval = TIMEOUT_INTERVAL;
			_connectionTimer.Start();
		}

		public SSCMVSIPCachedSolutionObject SolutionObject
		{
			get{ return _solutionObject; }
		}

		/// <summary>
		/// Returns the live table, so callers that enumerate or change it act on the cache
		/// directly.
		/// </summary>
		public Hashtable ProjectObjects
		{
			get{ return _projectObjects; }
		}

		/// <summary>
		/// The setter writes the field directly, with no side effects; ExecConnect and
		/// ExecDisconnect use it.
		/// </summary>
		public SSCMVSIPConnectionStatus ConnectionStatus
		{
			get{ return _connectionStatus; }
			set{ _connectionStatus = value; }
		}

		public string ConnectionName
		{
			get{ return _connectionName; }
			set{ _connectionName = value; }
		}

		public bool AllowLazyLocking
		{
			get { return _allowLazyLocking; }
			set { _allowLazyLocking = value; }
		}

		/// <summary>
		/// Asks the library whether the issue plug-in is active. A nonzero return code or any
		/// exception gives false.
		/// </summary>
		public unsafe bool IsIssuePlugInActive()
		{
			bool bResult = false;
			try 
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipIsIssuePlugInActive(
					_connectionContext, ref bResult);
				if (returnVal != 0)
					bResult = false;
			} 
			catch 
			{
				return false;
			}
			return bResult;
		}

		/// <summary>
		/// Same pattern as IsIssuePlugInActive for the integration flag: only a zero return code
		/// lets the library's answer through.
		/// </summary>
		public unsafe bool IsTestTrackIntegrationEnabled()
		{
			bool bResult = false;
			try 
			{
				SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_UnknownErr;
				returnVal = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipIsTestTrackIntegrationEnabled(
					_connectionContext,  ref bResult);
				if (returnVal != 0)
					bResult = false;
			} 
			catch 
			{
				return false;
			}
			return bResult;
		}

		//helper functions for keeping the excluded file list in sync.
		public void filterExcludedFiles(ref List<string> files) 
		{
			// A null list is ignored, which callers rely on when a Hashtable lookup finds no file
			// list.
			if (files == null)
				return;

			string filename;
			// Walking backwards means a removal never shifts an index not yet visited. For example
			// {"a", "b"} with b excluded becomes {"a"}.
			for (int i = files.Count - 1; i >= 0; i--) {
				filename = (string)files[i];
				if (_solutionObject.isFileExcluded(filename))
					files.Remove(filename);
			}
		}

		/// <summary>
		/// Fills the caller's list from the solution's excluded-file list.
		/// </summary>
		public void getExcludedFilesList(ref List<String> files) 
		{
			_solutionObject.getExcludedFilesList(ref files);
		}

		/// <summary>
		/// Adds one path to the solution's excluded list.
		/// </summary>
		public void excludeFile(string file) 
		{
			_solutionObject.excludeFile(file);
		}
		/// <summary>
		/// Checks a path against the solution's excluded list.
		/// </summary>
		public bool isFileExcluded(string file) 
		{
			return _solutionObject.isFileExcluded(file);
		}

		/// <summary>
		/// Same effect as excludeFile; both write to the solution's excluded list.
		/// </summary>
		public void AddFileToExcludedList(string file)
		{
			_solutionObject.excludeFile(file);
		}

		/// <summary>
		/// Marks each file excluded, recomputes any cached file entry so it picks up the excluded
		/// status, flags the solution properties as dirty and refreshes. The solution itself is
		/// never excluded.
		/// </summary>
		public void ExcludeFromSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			//solution can't be excluded.
			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
				// The exclusion is recorded once per project and file pair. With no cached
				// projects the outer loop never runs, so nothing is excluded.
				foreach (string filename in filenames) {
					_solutionObject.excludeFile(filename);
					SSCMVSIPLockableCachedObject o = proj.ProjectFileObjects[filename] as SSCMVSIPLockableCachedObject;
					if (o != null)
						this.SetStatusToCachedObject(o, o.FileStatus, filename);
				}
			}
			// Flagging the solution properties as dirty makes the changed exclusion list part of
			// the solution's saved state.
			this._providerService.Provider.SolutionHasDirtyProps = true;
			this.ExecRefresh(filenames, ref selectedNodes);
		}

		/// <summary>
		/// Reverses ExcludeFromSurround: each file is bound again on the solution object, loses the
		/// EXCLUDED flag and has its control status recomputed, then the solution is marked dirty
		/// and refreshed.
		/// </summary>
		public void BindToSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			//need to do refresh info and setStatus
			foreach (SSCMVSIPCachedProjectObject proj in _projectObjects.Values) {
				foreach (string filename in filenames) {
					// As with exclusion, this runs once per project and file pair and never runs
					// when no projects are cached.
					_solutionObject.bindFile(filename);
					
					SSCMVSIPLockableCachedObject o = proj.ProjectFileObjects[filename] as SSCMVSIPLockableCachedObject;
					if (o != null) 
					{
						// Masking out the flag before recomputing means, for example,
						// CONTROLLED|EXCLUDED becomes CONTROLLED and gives scsControlled.
						o.FileStatus = o.FileStatus & ~SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
						SetStatusToCachedObject(o, o.FileStatus, filename);
					}
				}
			}
			this._providerService.Provider.SolutionHasDirtyProps = true;
			this.ExecRefresh(filenames, ref selectedNodes);
		}

		#region cache state methods

		private SSCMVSIPStateCache StateCache
		{
			get { return _stateCache; }
		}

		private SSCMVSIPBatchManager BatchManager
		{
			get { return _batchManager; }
		}

		/// <summary>
		/// Soft-refreshes the files' states, then returns their common state. setChecked is false
		/// when the result is null or the multiple-states marker, and true otherwise.
		/// </summary>
		public string GetCurrentStateForFileList(List<string> files, ref bool setChecked)
		{
			StateCache.SoftRefresh(files);
			string state = StateCache.GetCurrentStateForFileList(files);
			setChecked = true;

			// The marker text must match exactly, because CompareTo is used for the comparison.
			if (state == null || state.CompareTo("<Multiple file states selected>") == 0)
			{
				setChecked = false;
			}
			return state;
		}

		/// <summary>
		/// Soft-refreshes the files, then returns the transitions allowed for the whole selection.
		/// </summary>
		public List<string> GetValidTransitionsForFileList(List<string> files)
		{
			StateCache.SoftRefresh(files);
			return StateCache.GetValidTransitionsForFileList(files);
		}

		/// <summary>
		/// Soft-refreshes the files, then returns the override transitions for the selection.
		/// </summary>
		public List<string> GetOverrideTransisionsForFileList(List<string> files)
		{
			StateCache.SoftRefresh(files);

			return StateCache.GetOverrideTransisionsForFileList(files);
		}
		#endregion

		#region Logger Functions

		/// <summary>
		/// Fetches the activity log on first use. A failed or null fetch leaves _log null and is
		/// tried again on the next access.
		/// </summary>
		public IVsActivityLog Logger
		{
			get
			{
				// Once a log has been obtained it is cached for the life of this object.
				if (this._log == null)
				{
					try
					{
						this._log = Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
					}
					catch
					{
						this._log = null;
					}
				}

				return this._log;
			}
		}

		/// <summary>
		/// Writes an information entry when a log is available; the source is this.ToString(),
		/// which is the full type name since the class does not override it.
		/// </summary>
		public void LogMessage(string sMessage)
		{
			if (this.Logger != null)
			{
				this.Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION,
                            this.ToString(), sMessage);
			}
		}

		public void LogError(string sError)
		{
			if (this.Logger != null)
			{
				this.Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR,
					this.ToString(), sError);
			}
		}

		/// <summary>
		/// A null exception is ignored; otherwise the message, a newline and the stack trace are
		/// written as one error entry.
		/// </summary>
		public void LogException(Exception exception)
		{
			if (exception != null)
			{
				string sError = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
				this.LogError(sError);
			}
		}

		#endregion
	}
}
