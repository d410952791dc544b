/*
 * Acts as the Surround SCM source control provider for Visual Studio. It receives solution,
 * project-document and query-edit/query-save events from the shell and turns them into updates of
 * one SSCMVSIPCache, or into check-out, check-in, add, remove and rename commands run through that
 * cache. The constructor advises the solution and document-tracking services, and Dispose
 * unadvises them using the stored cookies. Solution open reads the _loadingControlled* lists that
 * callers fill beforehand through the public properties, then empties them. Removals are collected
 * per hierarchy in query events and executed after the remove, or when HandsOnFiles ends a batch.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.OLE.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// This class is the core Surround SCM for Visual Studio adapter.  Event management is centralized here.
	/// </summary>
	[Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
	public class SSCMVSIPProviderService :
		IVsSccProvider,
		IVsSccManager2,
		IVsSccManagerTooltip,
		IVsSolutionEvents3,
		IVsSolutionEvents4,
		IVsQueryEditQuerySave2,
		IVsTrackProjectDocumentsEvents2,
		IVsTrackProjectDocumentsEvents3,
		IVsSccAddWebProjectFromSourceControl,
		IVsSccControlNewSolution,
		IVsSccEnlistmentPathTranslation,
		IVsSccGlyphs,
		IVsSccOpenFromSourceControl,
		IVsSccProjectEnlistmentChoice,
		IVsSccProjectEnlistmentFactory,
		IVsSccProjectProviderBinding,
		IVsSccToolsOptions,
		IVsToolWindowFactory,
		IVsSccVirtualFolders
	{
		#region Member variables

		/// <summary>
		/// Set by SetActive and cleared by SetInactive. While false, AnyItemsUnderSourceControl
		/// reports no controlled items whatever the cache holds. The Active property exposes it to
		/// callers.
		/// </summary>
		bool _active;
		SSCMVSIPProvider _provider;
		/// <summary>
		/// Cookie from AdviseSolutionEvents. Dispose unadvises only while it differs from
		/// VSCOOKIE_NIL, then sets it back to VSCOOKIE_NIL.
		/// </summary>
		uint _vsSolutionEventsCookie;
		/// <summary>
		/// Cookie from AdviseTrackProjectDocumentsEvents, handled by Dispose the same way as the
		/// solution events cookie.
		/// </summary>
		uint _tpdTrackProjectDocumentsCookie;
		/// <summary>
		/// The one cache for the open solution. It is built with a back reference to this service,
		/// and nearly every event handler and Exec* wrapper reads or changes it.
		/// </summary>
		SSCMVSIPCache _solutionCache;
		/// <summary>
		/// True from the start of OnBeforeCloseSolution until OnAfterCloseSolution. While it is
		/// set, OnBeforeCloseProject does nothing and UnregisterSccProject skips the pending
		/// changes window update.
		/// </summary>
		bool _solutionIsClosing;
		/// <summary>
		/// Re-entry guard for OnAfterOpenSolution. It is reset on both the normal and the exception
		/// exit of that method.
		/// </summary>
		bool _solutionIsOpening;
		/// <summary>
		/// Repository location for the solution now being opened. A non-empty value makes
		/// OnAfterOpenSolution register the solution and its solution folders as controlled. It is
		/// emptied after the open, on merge and on close.
		/// </summary>
		string _loadingControlledSolutionLocation = "";
		List<string> _loadingControlledProjectNames = new List<string>();
		/// <summary>
		/// Parallel to _loadingControlledProjectPaths: the solution-relative project file name at
		/// index k pairs with the repository path at index k. For example, names ["A\\A.csproj"]
		/// with paths ["repo/A"] give that project the ProjectRepoPath "repo/A" in
		/// AddProjectsToCache.
		/// </summary>
		List<string> _loadingControlledProjectUniqueNames = new List<string>();
		List<string> _loadingControlledProjectPaths = new List<string>();
		/// <summary>
		/// Keys are lower-cased full paths that the user allowed to edit without a check-out;
		/// values are true. QueryEditFiles answers these with an in-memory edit and asks nothing
		/// more. The table is cleared when the solution closes.
		/// </summary>
		Hashtable _approvedForInMemoryEdit = new Hashtable();
		/// <summary>
		/// True between HandsOffFiles and HandsOnFiles. While true, OnAfterRemoveFiles leaves
		/// collected removals to HandsOnFiles, and the removal prompt offers Yes to All and Cancel.
		/// </summary>
		bool _bulkOperation_IsAllowed;
		/// <summary>
		/// Last answer to the removal prompt as an SSCMButtonID2 value, or -1 when no answer is
		/// stored. A stored Yes to All, No or Cancel is applied to later files without prompting
		/// again.
		/// </summary>
		int _bulkOperation_PromptResult = -1;
		/// <summary>
		/// Maps each IVsHierarchy to the List&lt;string&gt; of files approved for source-control
		/// removal. OnQueryRemoveFiles fills it; OnAfterRemoveFiles or HandsOnFiles runs the
		/// removals and empties it.
		/// </summary>
		Hashtable _bulkOperation_RemoveFiles = new Hashtable();
		/// <summary>
		/// Decides whether close and unload queries are vetoed; the Start/Release/Reset blocking
		/// wrappers drive it.
		/// </summary>
		SSCMVSIPSolutionCloseManager _solutionManager;
		/// <summary>
		/// Activity log service, fetched lazily by the Logger property.
		/// </summary>
		private IVsActivityLog _log;
		
		#endregion // Member variables
		#region Constructor/Destructor

		/// <summary>
		/// Construct the core SSCM VSIP Provider Service.  Enables and performs all interface event bindings.
		/// </summary>
		/// <param name="provider">lets this object reference the outer SSCMVSIPProvider</param>
		public SSCMVSIPProviderService(SSCMVSIPProvider provider)
		{
			// The cache and the close manager are built before either advise call, so any handler
			// the shell calls once advised finds them set.
			_provider = provider;
			_solutionCache = new SSCMVSIPCache(this);
			_solutionManager = new SSCMVSIPSolutionCloseManager(this);
			
			// Register for solutionEvents
			IVsSolution solution = _provider.GetSolution();
			// The cookie received here is the only handle Dispose has to unadvise these events.
			solution.AdviseSolutionEvents(this, out _vsSolutionEventsCookie);
			
			// Register for IVsTrackProjectDocumentsEvents2
			IVsTrackProjectDocuments2 trackProjectUpdates = _provider.GetTrackProjectDocuments();
			trackProjectUpdates.AdviseTrackProjectDocumentsEvents(this, out _tpdTrackProjectDocumentsCookie);
		}

		/// <summary>
		/// Returns the same object as the SolutionCache and Cache properties.
		/// </summary>
		public SSCMVSIPCache GetSolutionCache()
		{
			return SolutionCache;
		}

		public SSCMVSIPCache SolutionCache
		{
			get { return _solutionCache; }
		}
		
		public void Dispose()
		{
			// Each cookie is reset to VSCOOKIE_NIL after unadvising, so a second Dispose call
			// skips both unadvise calls.
			if (_vsSolutionEventsCookie != (uint)VSConstants.VSCOOKIE_NIL)
			{
				// Unregister for solutionEvents
				IVsSolution solution = _provider.GetSolution();
				solution.UnadviseSolutionEvents(_vsSolutionEventsCookie);
				_vsSolutionEventsCookie = (uint)VSConstants.VSCOOKIE_NIL;
			}
			if (_tpdTrackProjectDocumentsCookie != (uint)VSConstants.VSCOOKIE_NIL)
			{
				// Unregister for IVsTrackProjectDocumentsEvents2
				IVsTrackProjectDocuments2 trackProjectUpdates = _provider.GetTrackProjectDocuments();
				trackProjectUpdates.UnadviseTrackProjectDocumentsEvents(_tpdTrackProjectDocumentsCookie);
				_tpdTrackProjectDocumentsCookie = (uint)VSConstants.VSCOOKIE_NIL;
			}
		}
		#endregion // Constructor/Destructor

		#region IVsSccManager2 Members
		/// <summary>
		/// Always returns S_OK. pfResult is 1 only when the provider is active and the cache
		/// reports controlled items, otherwise 0.
		/// </summary>
		public int AnyItemsUnderSourceControl(out int pfResult)
		{
			if (_active == false)
			{
				pfResult = 0;
			}
			else
			{
				pfResult = (_solutionCache.AnyItemsUnderSourceControl() == true) ? 1 : 0;
			}
			return 0;
		}
		
		/// <summary>
		/// Order matters. The solution hierarchy goes into the cache first, then the projects are
		/// cached, then command enabling is recomputed from that cache. Window settings are loaded
		/// before the pending changes window is shown.
		/// </summary>
		public int SetActive()
		{
			_active = true;
			
			IVsHierarchy hierarchy = _provider.GetSolutionHierarchy();
			if (hierarchy != null)
			{
				_solutionCache.SolutionObject.SolutionHierarchy = hierarchy;
			}
			
			// Uses the loading lists. When they are empty, as after an earlier open cleared them,
			// every loaded project is cached as uncontrolled.
			AddProjectsToCache();
			
			_provider.UpdateCommandEnabling();
			LoadPendingChangesWindowSettings();
			ShowPendingChangesToolWindow(false);
			return 0;
		}
		
		/// <summary>
		/// Leaves the cache as it is. Only the active flag, command enabling and the window's
		/// visibility change.
		/// </summary>
		public int SetInactive()
		{
			_active = false;
			_provider.UpdateCommandEnabling();
			HidePendingChangesToolWindow();
			return 0;
		}
		#endregion
		
		#region IVsSccManager Members
		public int BrowseForProject(out string pbstrDirectory, out int pfOK)
		{
			pbstrDirectory = null;
			pfOK = 0;
			return VSConstants.E_NOTIMPL;
		}
		
		public int CancelAfterBrowseForProject()
		{
			// Cannot use shellAfter hook, must manually clean up if IVsSccGlueWindow::BrowseForProject.pfOK == 0, return an SCC_E_UNSPECIFIEDERROR
			return VSConstants.E_NOTIMPL;
		}
		
		public int IsInstalled(out int pbInstalled)
		{
			pbInstalled = 1;
			return 0; // Always installed.
		}
		#endregion
		
		#region IVsSccManagerTooltip Members
		/// <summary>
		/// Fills one glyph per path and leaves rgdwSccStatus unset. If the solution is
		/// uncontrolled, every path gets the invalid-status glyph. If the connection is invalid,
		/// the glyph depends on the path alone. Otherwise the cached status decides, except that an
		/// invalid status maps to the invalid glyph only for files of remote web projects, and to
		/// BaseIndex for all other files.
		/// </summary>
		public int GetSccGlyph(
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=0)] string[] rgpszFullPaths,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] VsStateIcon[] rgsiGlyphs,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=0)] uint[] rgdwSccStatus)
		{
			for (int i = 0; i < cFiles; ++i)
			{
				if (!SolutionCache.IsSolutionControlled())
				{
					rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID);
				}
				else if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
				{
					rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileInDisconnectedMode(rgpszFullPaths[i]);
				}
				else
				{
					SSCMVSIPFileStatus status = _solutionCache.GetFileStatusForFile(rgpszFullPaths[i]);
					if (SolutionCache.IsSolutionControlled() && (status == SSCMVSIPFileStatus.VSIP_STATUS_INVALID))
					{
						bool found = false;
						// Scans every cached project for the path, but only remote web projects
						// (web projects that are not local) can claim it. The first match wins.
						foreach (SSCMVSIPCachedProjectObject projObj in _solutionCache.ProjectObjects.Values)
						{
							if (projObj.IsWebProject && !projObj.IsLocalWebProject)
							{
								if (projObj.ProjectFileObjects.ContainsKey(rgpszFullPaths[i]))
								{
									rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID);
									found = true;
									break;	
								}
							}
						}
						if (!found)
						{
							// BaseIndex is the value the shell passed to GetCustomGlyphList, so
							// this selects the first custom glyph in that list.
							rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.BaseIndex;
						}
					}
					else
					{
						rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(status);
					}
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Checked out maps to the checked-out icon and controlled to the checked-in icon. Every
		/// other value, uncontrolled included, maps to the blank icon. Always returns S_OK.
		/// </summary>
		public int GetSccGlyphFromStatus(
			[In]  uint dwSccStatus,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeConst=1)] VsStateIcon[] psiGlyph)
		{
			switch ((SSCMVSIPControlStatus) dwSccStatus)
			{
				case SSCMVSIPControlStatus.scsCheckedOut:
					psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
					break;
				
				case SSCMVSIPControlStatus.scsControlled:
					psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
					break;
				
				default:
					psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
					break;
			}
			return 0;
		}
		
		/// <summary>
		/// Returns E_FAIL unless pszProvider matches this provider's name under a
		/// culture-sensitive, case-sensitive CompareTo. With a null project, the solution is
		/// recorded as controlled at pszSccProjectName with an invalid file status. With a project,
		/// its cache entry is rebuilt, every file is marked controlled with invalid status until a
		/// refresh, and the project mappings are reset.
		/// </summary>
		public int RegisterSccProject(
			[In] IVsSccProject2 pscp2Project,
			[In] string pszSccProjectName,
			[In] string pszSccAuxPath,
			[In] string pszSccLocalPath,
			[In] string pszProvider)
		{
			// Only respond when we are the asked for source control provider
			if (pszProvider.CompareTo(_provider.ProviderName) != 0)
			{
				return VSConstants.E_FAIL;
			}

			if (pscp2Project == null)
			{
				// Project is null; (1) clear the cache and re-cache, (2) set each dummy CachedProject's file CachedProject in project to
				// controlled with an invalid status (user will have to hit refresh)
				_solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
				_solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
				_solutionCache.SolutionObject.SolutionRepoPath = pszSccProjectName;
				_solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
				_solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
			}
			else
			{
				IVsHierarchy projectHier = pscp2Project as IVsHierarchy;
				// Removing first keeps re-registration from leaving the earlier project entry and
				// its files beside the new one.
				_solutionCache.RemoveProjectFromSolution(projectHier);
				_solutionCache.AddProjectToCache(projectHier, pszSccProjectName, _provider.GetProjectFileName(pscp2Project,false), SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
				
				// Get all project files and cache
				IList<string> files = _provider.GetProjectFiles(pscp2Project);
				foreach (string file in files)
				{
					_solutionCache.AddFileToProjectCache(projectHier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
				}
				_solutionCache.ExecResetProjectMappings();
			}
			return 0;
		}
		
		/// <summary>
		/// A null project marks only the solution record uncontrolled and leaves cached projects as
		/// they are. For a project, the cache's removal result becomes the return value, so a
		/// failure code from the cache reaches the shell.
		/// </summary>
		public int UnregisterSccProject([In] IVsSccProject2 pscp2Project)
		{
			int retval = 0;
			if (pscp2Project == null)
			{
				// Hammer the solution, mark the solution not controlled
				_solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
				_solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
			}
			else
			{
				// Are there any checked out files?
				IVsHierarchy projectHier = pscp2Project as IVsHierarchy;
				retval = _solutionCache.RemoveProjectFromSolution(projectHier);
			}
			
			if (!_solutionIsClosing)
			{
				// If the solution IS expected to close, don't try to update the pending changes window.
				// (OnBeforeCloseSolution will perform a final clear, no need to refresh)
				UpdatePendingChangesToolWindow(pscp2Project as IVsProject2);
			}
					
			return retval;
		}
		
		/// <summary>
		/// The tooltip reflects only the first disk file that GetNodeFiles returns for the node. A
		/// node with no files gets an empty tooltip, and S_OK is returned either way.
		/// </summary>
		public int GetGlyphTipText([In] IVsHierarchy phierHierarchy, [In] uint itemidNode, out string pbstrTooltipText)
		{
			pbstrTooltipText = "";
			IList<string> diskFiles = _provider.GetNodeFiles(phierHierarchy, itemidNode);
			if (diskFiles.Count == 0)
			{
				return 0;
			}
			SSCMVSIPFileStatus status = _solutionCache.GetFileStatusForFile(diskFiles[0]);
			pbstrTooltipText = SSCMVSIPToolTipManager.GetToolTipForFileStatus(status);
			return 0; 
		}
		#endregion
		#region Solution Events
		public int OnAfterCloseSolution([In] object pUnkReserved)
		{
			// Resets every per-solution field set during open and close, so the next open starts
			// clean. The pending changes window is cleared last, after the cache has been emptied.
			_provider.SolutionHasDirtyProps = false;
			_loadingControlledSolutionLocation = "";
			
			// clear the list of approved-for-in-set-memory-edit files
			_approvedForInMemoryEdit.Clear();
			
			// release blocking on the 'Solution Closing' variable
			_solutionIsClosing = false;
			
			// clear back the cache and refresh
			ClearCache();
			
			ClearPendingChangesToolWindow();
			return 0;
		}
		
		public int OnAfterLoadProject([In] IVsHierarchy pStubHierarchy, [In] IVsHierarchy pRealHierarchy)
		{
			// Nothing to do here.
			return 0;
		}
		
		/// <summary>
		/// Three cases. An added solution folder in a controlled solution is registered under the
		/// solution's repository path. Any other added project that implements IVsSccProject2
		/// enters the cache as uncontrolled, and binding info is refreshed. After either case, a
		/// connected cache with something controllable refreshes the project's files.
		/// </summary>
		public int OnAfterOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
		{
			try
			{
				if (_provider.IsSolutionFolderProject(pHierarchy) && (fAdded == 1))
				{
					_provider.GetSolutionHierarchy();

					if (IsProjectControlled(null))
					{
						IVsSccProject2 sccProject = pHierarchy as IVsSccProject2;
						RegisterSccProject(sccProject, _solutionCache.SolutionObject.SolutionFilePath, "",
																	"", _provider.ProviderName);
						ExecRefresh(); // Hopefully we don't call OnAfterOpenProject with another project later
					}
				}
				else if (fAdded == 1)
				{
					string projFileName = _provider.GetProjectName(pHierarchy);
					IVsSccProject2 sccProject = pHierarchy as IVsSccProject2;
					if (sccProject != null)
					{
						string absProjPath = _provider.GetProjectFileName(sccProject,false);
						_solutionCache.AddProjectToCache(pHierarchy, projFileName, absProjPath, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
						_solutionCache.ExecRefreshBindingInfo();
					}
				}
				// This refresh also runs for projects that were loaded rather than added (fAdded
				// 0). The project's root node is passed so its own glyph is refreshed along with
				// its files.
				if ((_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection) && (_solutionCache.DoesControllableObjectExist() == true))
				{
					List<string> projFiles = _provider.GetProjectFiles(pHierarchy as IVsSccProject2) as List<string>;
					IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
					VSITEMSELECTION vse;

					vse.pHier = pHierarchy;
					vse.itemid = 0;
					nodes.Add(vse);

					ExecRefresh(projFiles, ref nodes);
				}
			}
			catch (Exception ex)
			{
				// The exception is logged to the activity log and then rethrown to the shell.
				this.LogException(ex);
				throw ex;
			}
			return 0;
		}

		/// <summary>
		/// Rebuilds the cache entry of every loaded controllable project. A project counts as
		/// controlled only when its solution-relative file name appears in
		/// LoadingControlledProjectUniqueNames. Only projects the cache then reports as controlled
		/// get their files cached, each as controlled with invalid status until a refresh.
		/// </summary>
		public void AddProjectsToCache()
		{
			Hashtable allProjects = _provider.GetLoadedControllableProjectsEnum();
			foreach (IVsHierarchy hier in allProjects.Keys)
			{
				string relativePath = _provider.GetRelativeProjectFileNameToSolution(hier);
				bool controlled = _loadingControlledProjectUniqueNames.Contains(relativePath);
				
				string projFileName = _provider.GetProjectName(hier);
				string absProjPath = _provider.GetProjectFileName(hier as IVsSccProject2, false);
				
				SSCMVSIPCachedProjectObject projObj = null;
				if (controlled)
				{
					_solutionCache.RemoveProjectFromSolution(hier);
					_solutionCache.AddProjectToCache(hier, projFileName, absProjPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, 
						SSCMVSIPControlStatus.scsControlled);
						
					projObj = _solutionCache.ProjectObjects[hier] as SSCMVSIPCachedProjectObject;
					if (projObj != null)
					{
						// Needs the unique-names and paths lists to have the same length and
						// order. IndexOf returns the first match, so a duplicated name always
						// resolves to the first path.
						string repoPath = _loadingControlledProjectPaths[_loadingControlledProjectUniqueNames.IndexOf(relativePath)];
						projObj.ProjectRepoPath = repoPath;	
					}
				}
				else
				{
					_solutionCache.RemoveProjectFromSolution(hier);
					_solutionCache.AddProjectToCache(hier, projFileName, absProjPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
				}

				if (IsProjectControlled(hier))
				{
					// If the project is controlled, cache it files and their statuses
					IList<string> projFiles = _provider.GetProjectFiles(hier as IVsSccProject2);
					foreach (string file in projFiles)
					{
						_solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the cache for the opened solution from the loading lists and registers the
		/// solution when a repository location was supplied. If anything is controllable, it then
		/// refreshes status, shows the pending changes window, optionally gets every controlled
		/// file and refreshes binding info. The loading lists are emptied before a normal return,
		/// so they apply to one open only.
		/// </summary>
		public int OnAfterOpenSolution(
			[In] object pUnkReserved,
			[In] int fNewSolution)
		{
			// In Visual Studio 2010, OnAfterOpenSolution is being called twice on solution open for some reason.
			// This work is expensive; this critical section prevents the second call from doing anything, and the first one
			// will handle things appropriately.
			bool secondInvocation = false;
			// Only the get-everything step checks secondInvocation. Caching, registration and
			// refresh run on both calls.
			if (_solutionIsOpening)
			{
				secondInvocation = true;
			}
			else
			{
				_solutionIsOpening = true;
			}
			
			// Cache all files and their statuses
			try
			{
				AddProjectsToCache();

				// Set the Solution Control Parameters - Do not Ping
				if (_loadingControlledSolutionLocation.Length > 0)
				{
					RegisterSccProject(null, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);	
					Hashtable solutionFolderList = _provider.GetSolutionFoldersEnum();
					foreach (IVsHierarchy projHierarchy in solutionFolderList.Keys)
					{
						IVsSccProject2 project = projHierarchy as IVsSccProject2;
						if (project != null)
						{
							RegisterSccProject(project, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);	
						}
					}
				}
				else
				{
					_solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
					_solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
					_solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
					_solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
				}
				IVsHierarchy hierarchy = _provider.GetSolutionHierarchy();
				if (hierarchy != null)
				{
					_solutionCache.SolutionObject.SolutionHierarchy = hierarchy;
				}
				// Controllable means the solution or at least one project is controlled. Otherwise
				// only glyphs and the pending changes window are updated.
				if (_solutionCache.DoesControllableObjectExist())
				{
					_solutionCache.ExecRefresh();
					LoadPendingChangesWindowSettings();
					ShowPendingChangesToolWindow(true);
					if (SSCMVSIPProvider.UserOptions.GetEverythingOnOpen && !secondInvocation)
					{
						bool doRefreshFolders = false;
						
						// Get status for everything
						List<string> everythingFileNames = new List<string>();
						// The get list holds the solution file when the solution is controlled,
						// each controlled project file, and each controlled lockable file in those
						// projects. A controlled local or remote web project also triggers a
						// folder refresh after the get.
						if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
						{
							everythingFileNames.Add(_solutionCache.SolutionObject.SolutionFilePath);
						}
						foreach (SSCMVSIPCachedProjectObject projObject in _solutionCache.ProjectObjects.Values)
						{
							if (projObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
							{
								everythingFileNames.Add(projObject.ProjectFilePath);
								foreach (string file in projObject.ProjectFileObjects.Keys)
								{
									SSCMVSIPLockableCachedObject lockableObj = projObject.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
									// Entries that are not SSCMVSIPLockableCachedObject, or are
									// uncontrolled, stay out of the get.
									if (lockableObj != null && lockableObj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
									{
										everythingFileNames.Add(file);
									}
								}
								if (projObject.IsWebProject || projObject.IsLocalWebProject)
								{
									doRefreshFolders = true;
								}
							}
						}
						
						// Do the get
						IntPtr mainWindow = _provider.GetMainWindowPtr();
						IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
						ExecGet(mainWindow, everythingFileNames, true, ref nodes);
						if (doRefreshFolders)
						{
							_provider.RefreshFolders();
						}
					}
					
					// Refresh the binding info on each project
					ExecRefreshBindingInfo(_provider.GetMainWindowPtr());
				}
				else
				{
					// Update the pending changes window as we've opened an uncontrolled solution
					_provider.RefreshNodesGlyphs(_provider.GetAllMajorNodes());
					UpdatePendingChangesToolWindow();
				}
				// These run only on the success path. After an exception the lists keep their
				// contents.
				_loadingControlledSolutionLocation = "";
				_loadingControlledProjectUniqueNames.Clear();
				_loadingControlledProjectPaths.Clear();
				_loadingControlledProjectNames.Clear();
				if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
				{
					_solutionCache.ExecResetProjectMappings();
				}
			}
			catch (Exception oe)
			{
				// The flag is reset before rethrowing, so a later open is not taken for a second
				// invocation.
				_solutionIsOpening = false;
				this.LogException(oe);
				throw oe;
			}
			
			_solutionIsOpening = false;
			return 0;
		}

		/// <summary>
		/// Does nothing while the whole solution is closing, because OnBeforeCloseSolution handles
		/// that case. With check-in-on-close set and a controlled project, the project's
		/// checked-out items are collected for check-in and its uncontrolled files for addition.
		/// After confirmation through the check-in dialog, unless that dialog is suppressed, they
		/// are committed. A project being removed (fRemoved 1) is then dropped from the cache and
		/// refreshed.
		/// </summary>
		public int OnBeforeCloseProject([In] IVsHierarchy projectHier, [In] int fRemoved)
		{
			if (_solutionIsClosing == false)
			{
				// Handle Checkin all on close (project level).  This should only be triggered if the proj is controlled.
				if ((SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose) && (_solutionCache.IsProjectControlled(projectHier)))
				{
					string comments = "";
					Hashtable checkedOutFiles = new Hashtable();
					Hashtable newlyAddedFiles = new Hashtable();
					List<string> filesToProcess = new List<string>();
					
					SSCMVSIPCachedProjectObject projObject = _solutionCache.ProjectObjects[projectHier] as SSCMVSIPCachedProjectObject;
					if (projObject != null)
					{
						List<string> addFiles = new List<string>();
						List<string> checkedOutList = new List<string>();
						// If the project record is uncontrolled but the solution is controlled,
						// the project file and all its files become additions. If both are
						// uncontrolled, the method returns at once, which also skips the fRemoved
						// step at the end.
						if (projObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
						{
							// If the solution is controlled, check the proj and all its files in
							if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
							{
								addFiles.Add(projObject.ProjectFilePath);
								IList<string> projFiles = _provider.GetProjectFiles(projectHier as IVsSccProject2);
								addFiles.AddRange(projFiles);
							}
							else
							{
								// Nothing to check in, we're done here.
								return 0;
							}
						}
						
						else
						{
							if (projObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
							{
								checkedOutList.Add(projObject.ProjectFilePath);	
							}
							
							// Handle all the files
							foreach (string key in projObject.ProjectFileObjects.Keys)
							{
								SSCMVSIPLockableCachedObject file = projObject.ProjectFileObjects[key] as SSCMVSIPLockableCachedObject;
								if (file != null)
								{
									if (file.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
									{
										checkedOutList.Add(key);
									}
									else if (file.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
									{
										addFiles.Add(key);
									}
								}
							}
						}
						if (checkedOutList.Count > 0)
						{
							// Both tables are keyed by hierarchy with a List<string> value, the
							// shape the dialog returns and ExecCommitChanges takes.
							checkedOutFiles.Add(projectHier, checkedOutList);
							filesToProcess.AddRange(checkedOutList);
						}
						if (addFiles.Count > 0)
						{
							newlyAddedFiles.Add(projectHier, addFiles);
							filesToProcess.AddRange(addFiles);
						}
					}
					if (filesToProcess.Count > 0)
					{
						bool keepProcessing = true;
						if (!SSCMVSIPProvider.UserOptions.NoShowCheckIn)
						{
							// Show the checkin dialog
							Hashtable nodesHash = this._provider.GetTableOfNodesFromStringList(filesToProcess);
							IVsSolution solution = _provider.GetSolution();
							SSCMVSIPCheckInDialog dlg = new SSCMVSIPCheckInDialog();
							dlg.SetProvider(_provider);
							dlg.Initialize(this._solutionCache, solution, nodesHash, false, false);
							dlg.ShowDialog();
							// On OK, the dialog's own selections replace the collected tables, and
							// a ticked silent option is saved so later closes skip the dialog.
							// Cancel skips the commit but not the removal step.
							if (dlg.DialogResult.Equals(DialogResult.OK))
							{
								comments = dlg.Comments;
								if (dlg.SilentOption)
								{
									SSCMVSIPProvider.UserOptions.NoShowCheckIn = dlg.SilentOption;
									SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
								}
								
								checkedOutFiles = dlg.FilesCheckedOut;
								newlyAddedFiles = dlg.FilesAdded;
							}
							else
							{
								keepProcessing = false;
							}
						}
						if (keepProcessing)
						{
							// Perform the check in
							IntPtr mainWindow = _provider.GetMainWindowPtr();
							IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
							ExecCommitChanges(mainWindow, checkedOutFiles, newlyAddedFiles, (SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut ? true : false), comments, ref nodes);
						}
					}
				}
				// The file list and root node are captured while the project is still in the
				// cache. The refresh and window update then run after it has been removed.
				if (fRemoved == 1)
				{
					// Remove from cache
					List<string> projFiles = _provider.GetProjectFiles(projectHier as IVsSccProject2) as List<string>;
					IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
					VSITEMSELECTION vse;
					vse.pHier = projectHier;
					vse.itemid = 0;
					nodes.Add(vse);

					this._solutionCache.RemoveProjectFromSolution(projectHier);
					ExecRefresh(projFiles, ref nodes);	
					UpdatePendingChangesToolWindow(projectHier as IVsProject2);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Sets _solutionIsClosing first, so project-close and unregister events raised during the
		/// close skip their own work. It saves the window layout, commits the solution file and
		/// every cached project under the same rules as OnBeforeCloseProject, and then unregisters
		/// every solution folder and finally the solution. Any exception goes to the provider's
		/// handler, and S_FALSE is returned.
		/// </summary>
		public int OnBeforeCloseSolution([In] object pUnkReserved)
		{
			// Block Solution Closing Here
			_solutionIsClosing = true;
			
			try
			{
				// Save the dock state.
				_provider.SavePendingChangesWindowSettings();
				
				if (SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose && _solutionCache.DoesControllableObjectExist())
				{
					string comments = "";
					Hashtable checkedOutFiles = new Hashtable();
					Hashtable newlyAddedFiles = new Hashtable();
					List<string> filesToProcess = new List<string>();
					
					// Handle checkout of the solution file
					if (_solutionCache.SolutionObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
					{
						List<string> solutionList = new List<string>();
						solutionList.Add(_solutionCache.SolutionObject.SolutionFilePath);
						IVsHierarchy solutionHierarchy = Provider.GetSolutionHierarchy();
						checkedOutFiles.Add(solutionHierarchy, solutionList);
						filesToProcess.AddRange(solutionList);
					}
					
					// Handle all of the projects in the solution
					foreach (IVsHierarchy projHierarchy in _solutionCache.ProjectObjects.Keys)
					{
						SSCMVSIPCachedProjectObject projObject = _solutionCache.ProjectObjects[projHierarchy] as SSCMVSIPCachedProjectObject;
						if (projObject != null)
						{
							List<string> addFiles = new List<string>();
							List<string> checkedOutList = new List<string>();
							// An uncontrolled project in a controlled solution is queued for
							// addition, with its project file and all its files. In an
							// uncontrolled solution it is skipped.
							if (projObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
							{
								// If the solution is controlled, check the proj and all its files in
								if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
								{
									addFiles.Add(projObject.ProjectFilePath);
									IList<string> projFiles = _provider.GetProjectFiles(projHierarchy as IVsSccProject2);
									addFiles.AddRange(projFiles);
								}
								else
								{
									continue;
								}
							}
							
							else
							{
								if (projObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
								{
									checkedOutList.Add(projObject.ProjectFilePath);	
								}
								
								// Handle all the files
								foreach (string key in projObject.ProjectFileObjects.Keys)
								{
									SSCMVSIPLockableCachedObject file = projObject.ProjectFileObjects[key] as SSCMVSIPLockableCachedObject;
									if (file != null)
									{
										if (file.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
										{
											checkedOutList.Add(key);
										}
										else if (file.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
										{
											addFiles.Add(key);
										}
									}
								}
							}
							if (checkedOutList.Count > 0)
							{
								checkedOutFiles.Add(projHierarchy, checkedOutList);
								filesToProcess.AddRange(checkedOutList);
							}
							if (addFiles.Count > 0)
							{
								newlyAddedFiles.Add(projHierarchy, addFiles);
								filesToProcess.AddRange(addFiles);
							}
						}
					}
					
					// Check the files into Surround if need be
					if (filesToProcess.Count > 0)
					{
						bool keepProcessing = true;
						if (!SSCMVSIPProvider.UserOptions.NoShowCheckIn)
						{
							// Show the checkin dialog
							IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
							// This dialog is seeded with the root node of every cached project,
							// whether or not that project has anything to commit.
							foreach (IVsHierarchy proj in this.SolutionCache.ProjectObjects.Keys)
							{
								VSITEMSELECTION vse;
								vse.itemid = VSConstants.VSITEMID_ROOT;
								vse.pHier = proj;
								nodes.Add(vse);
							}
							Hashtable nodesHash = this.Provider.GetTableOfNodesFromNodes(nodes);
							IVsSolution solution = _provider.GetSolution();
							SSCMVSIPCheckInDialog dlg = new SSCMVSIPCheckInDialog();
							dlg.SetProvider(_provider);
							dlg.Initialize(this._solutionCache, solution, nodesHash, true, false);
							dlg.ShowDialog();
							if (dlg.DialogResult.Equals(DialogResult.OK))
							{
								comments = dlg.Comments;
								if (dlg.SilentOption)
								{
									SSCMVSIPProvider.UserOptions.NoShowCheckIn = dlg.SilentOption;
									SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
								}
								
								checkedOutFiles = dlg.FilesCheckedOut;
								newlyAddedFiles = dlg.FilesAdded;
							}
							else
							{
								keepProcessing = false;
							}
						}
						if (keepProcessing)
						{
							// Perform the check in
							IntPtr mainWindow = _provider.GetMainWindowPtr();
							IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
							ExecCommitChanges(mainWindow, checkedOutFiles, newlyAddedFiles, (SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut ? true : false), comments, ref nodes);
						}
					}
				}
				// Unregistration runs whether the check-in ran, was cancelled or was never needed,
				// and the solution record comes last.
				Hashtable solutionFolders = _provider.GetSolutionFoldersEnum();
				foreach (IVsHierarchy projHier in solutionFolders.Keys)
				{
					IVsSccProject2 project = projHier as IVsSccProject2;
					if (project != null)
					{
						UnregisterSccProject(project);
					}
				}
				UnregisterSccProject(null);
			}
			catch (Exception e)
			{
				_provider.HandleException(e);
				return VSConstants.S_FALSE;
			}
			return VSConstants.S_OK;
		}
		
		public int OnBeforeUnloadProject(
			[In] IVsHierarchy pRealHierarchy,
			[In] IVsHierarchy pStubHierarchy)
		{
			// Nothing to do here.
			return 0;
		}
		
		public int OnQueryCloseProject(
			[In] IVsHierarchy pHierarchy,
			[In] int fRemoving,
			[In] ref int pfCancel)
		{
			// While the close manager reports closing as blocked, the cancellation is recorded
			// with it and the close is vetoed through pfCancel. Otherwise pfCancel stays as the
			// caller passed it.
			if (_solutionManager.ClosingBlocked())
			{
				_solutionManager.SetCanceled();
				pfCancel = 1;
			}
			return 0;
		}
		
		public int OnQueryCloseSolution(
			[In] object pUnkReserved,
			[In] ref int pfCancel)
		{
			// Same rule as for project close: a blocked close is recorded with the manager and
			// vetoed.
			if (_solutionManager.ClosingBlocked())
			{
				_solutionManager.SetCanceled();
				pfCancel = 1;
			}
			return 0;
		}
		
		public int OnQueryUnloadProject([In] IVsHierarchy pRealHierarchy, [In] ref int pfCancel)
		{
			// Unloading a project is vetoed under the same blocking rule as closing.
			if (_solutionManager.ClosingBlocked())
			{
				_solutionManager.SetCanceled();
				pfCancel = 1;
			}
			return 0;
		}
		
		public int OnAfterMergeSolution([In] object pUnkReserved)
		{
			// Clears any repository location set for an upcoming open. Nothing else is reset.
			_loadingControlledSolutionLocation = "";
			return 0;
		}
		
		public int OnAfterClosingChildren([In] IVsHierarchy pHierarchy)
		{
			return 0;
		}
		
		public int OnAfterOpeningChildren([In] IVsHierarchy pHierarchy)
		{
			return 0;
		}
		
		public int OnBeforeClosingChildren([In] IVsHierarchy pHierarchy)
		{
			return 0;
		}
		
		public int OnBeforeOpeningChildren([In] IVsHierarchy pHierarchy)
		{
			return 0;
		}
		#endregion // Solution Events
		#region IVsSolutionEvents4 Members

		public int OnAfterAsynchOpenProject(IVsHierarchy pHierarchy, int fAdded)
		{
			return 0;
		}

		public int OnAfterChangeProjectParent(IVsHierarchy pHierarchy)
		{
			return 0;
		}

		public int OnAfterRenameProject(IVsHierarchy pHierarchy)
		{
			return 0;
		}

		public int OnQueryChangeProjectParent(IVsHierarchy pHierarchy, IVsHierarchy pNewParentHier, ref int pfCancel)
		{
			// Reparenting a project is never vetoed.
			pfCancel = 0;
			return 0; // S_OK
		}
		#endregion

		#region IVsQueryEditSave Members
		public int BeginQuerySaveBatch()
		{
			return 0;
		}

		public int EndQuerySaveBatch()
		{
			return 0;
		}

		public int DeclareReloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return 0;
		}

		public int DeclareUnreloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return 0;
		}

		public int IsReloadable([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, out int pbResult)
		{
			// Every file is reported as reloadable.
			pbResult = 1;
			return 0;
		}

		public int OnAfterSaveUnreloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return 0;
		}

		/// <summary>
		/// Decides for each file whether an edit may proceed and ORs that file's verdict and flags
		/// into the outputs. Because QER_EditOK is zero and QER_EditNotOK is one, one refused file
		/// refuses the whole batch. Missing files, approved in-memory edits, and uncontrolled or
		/// checked-out files are allowed. Controlled files follow the OnEdit option. Any exception
		/// refuses the batch.
		/// </summary>
		public int QueryEditFiles([In] uint rgfQueryEdit, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] uint[] rgrgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1)] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo, out uint pfEditVerdict, out uint prgfMoreInfo)
		{
			pfEditVerdict = 0;
			prgfMoreInfo = 0;
			try
			{
				for (int i = 0; i < cFiles; ++i)
				{
					// Each file starts refused, so a status outside the three handled cases stays
					// refused.
					uint verdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
					uint info = 0;
					
					// Determine file status
					SSCMVSIPControlStatus status = GetFileStatus(rgpszMkDocuments[i]);
					
					// Is its read only most likely due to a branch constraint
					//
					// This will "refresh" the status and see if we need to change it.
					bool exists = System.IO.File.Exists(rgpszMkDocuments[i]);
					bool isReadOnly = false;
					if (exists)
					{
						isReadOnly = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
					}
					// The cache says checked out but the file is read-only on disk. Its status is
					// queried again, so a stale entry can fall into the controlled branch below.
					if (isReadOnly && status == SSCMVSIPControlStatus.scsCheckedOut)
					{
						List<string> filenames = new List<string>();
						filenames.Add(rgpszMkDocuments[i]);
						_solutionCache.QueryInfo(filenames);
						status = GetFileStatus(rgpszMkDocuments[i]);
					}
					
					if (!exists)
					{
						verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
					}
					else if (_approvedForInMemoryEdit.ContainsKey(rgpszMkDocuments[i].ToLower()))
					{
						verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
						info = ((uint)tagVSQueryEditResultFlags.QER_InMemoryEdit);
					}
					else
					{
						switch (status)
						{
							case SSCMVSIPControlStatus.scsControlled:
								// If the fDestructive flag is specified (working with TTPro/TTPlan via MSTestManager)
								// prompt the user
								if ((rgfQueryEdit & 0x10u) != 0)
								{
									info = ((uint)(tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc));
									break;
								}
		
								// check with what the user has set for this option and react accordingly
								int option = SSCMVSIPProvider.UserOptions.OnEdit;
								// OnEdit 3 never checks out. It allows an in-memory edit,
								// remembered in _approvedForInMemoryEdit, when
								// AllowItemsToBeEdited is set, and refuses otherwise.
								if (option.Equals(3))
								{
									if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
									{
										verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
										info = ((uint)tagVSQueryEditResultFlags.QER_InMemoryEdit);
										_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
									}
									else
									{
										info = ((uint)(tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc));
										verdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
									}
								}
								else
								{
									// With an invalid connection, a writable file may simply be
									// edited. A read-only one is made writable, either at once for
									// OnEdit 2 or after the user agrees.
									if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
									{
										// Manage readonly in this state
										if (isReadOnly)
										{
											if (option.Equals(2) || (MessageBox.Show("The file is read only.\n\nWould you like to check out the file for edit?", "Disconnected check out", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes))
											{
												List<string> files = new List<string>();
												IList<VSITEMSELECTION> vsSelections = new List<VSITEMSELECTION>();
												// Clears the read-only attribute of every document
												// in the call, not only file i, and refreshes them
												// all.
												foreach (string file in rgpszMkDocuments)
												{
													System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
													files.Add(file);
												}
												ExecRefresh(files, ref vsSelections);
												verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
											}
											else
											{
												verdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
											}
										}
										else
										{
											verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
										}
									}
									else
									{
										// The check-out list is built from every document in the
										// call.
										List<string> checkOutList = new List<string>();
										foreach (string item in rgpszMkDocuments)
										{
											checkOutList.Add(item);
										}
										string comments = "";
										bool keepProcessing = true;
										// OnEdit 0 or 1 shows the check-out dialog. OnEdit 2 and
										// any other value except 3 check out without a dialog,
										// since 3 was handled above.
										bool needDialog = (!option.Equals(2) && (option.Equals(0) || option.Equals(1)));
										if (needDialog)
										{
											Hashtable hashNodes = _provider.GetTableOfNodesFromStringList(checkOutList) as Hashtable;
											IVsSolution solution = _provider.GetSolution();
											string solutionFile = Provider.GetSolutionFileName();
											bool checkOutSolution = false;
											if (checkOutList.Contains(solutionFile))
											{
												checkOutSolution = true;
											}
											SSCMVSIPCheckOutDialog dlg = new SSCMVSIPCheckOutDialog();
											dlg.SetProvider(_provider);
											dlg.Initialize(_solutionCache, solution, hashNodes, checkOutSolution, false);
											dlg.ShowDialog();
											if (dlg.DialogResult.Equals(DialogResult.OK))
											{
												comments = dlg.Comments;
												if (dlg.SilentOption)
												{
													SSCMVSIPProvider.UserOptions.NoShowCheckOut = dlg.SilentOption;
													SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
												}
												// On OK, the dialog's selection replaces the full
												// list, and a ticked silent option is saved to the
												// registry.
												checkOutList = dlg.FilesToCheckOut;

											}
											else
											{
												keepProcessing = false;
											}
										}
										if (keepProcessing)
										{
											IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
											SSCMVSIPErrorCode coStatus = _solutionCache.ExecCheckOut(_provider.GetMainWindowPtr(), checkOutList, comments, ref nodes);
											// A successful check-out allows the edit with the
											// maybe-checked-out flag. A failed one asks whether to
											// edit locally, and yes records an in-memory approval
											// for file i.
											if (coStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
											{
												verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
												info = ((uint)tagVSQueryEditResultFlags.QER_MaybeCheckedout);
											}
											else
											{
												if (MessageBox.Show("The check out operation failed.\n\nWould you like to edit the file without checking it out?", "Edit Local File", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
												{
													verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
													info = ((uint)tagVSQueryEditResultFlags.QER_InMemoryEdit);
													_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
												}
												else
												{
													verdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
													info = ((uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc));
												}
											}
										}
										else
										{
											// A cancelled dialog falls back to
											// AllowItemsToBeEdited, the same rule OnEdit 3 uses.
											if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
											{
												verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
												info = ((uint)tagVSQueryEditResultFlags.QER_InMemoryEdit);
												_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
											}
											else
											{
												verdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
												info = ((uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc));
											}
										}
									}
								}
								break;
							case SSCMVSIPControlStatus.scsUncontrolled:
								verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
								break;
							case SSCMVSIPControlStatus.scsCheckedOut:
								verdict = ((uint)tagVSQueryEditResult.QER_EditOK);
								break;
							default:
								break;
						}
					}
					prgfMoreInfo |= info;
					pfEditVerdict |= verdict;
				}
			}
			catch (Exception)
			{
				// The catch replaces any partial results, so all files in the call are refused
				// together.
				pfEditVerdict = ((uint)tagVSQueryEditResult.QER_EditNotOK);
				prgfMoreInfo = (uint)tagVSQueryEditResultFlags.QER_EditNotPossible;
			}
			return 0;
		}

		public int QuerySaveFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQSResult)
		{
			string[] filenames = new string[1];
			uint[] flags = new uint[1];
			filenames[0] = pszMkDocument;
			flags[0] = rgf;
			// rgf serves both as the batch flags and as the only per-file flag.
			return QuerySaveFiles(rgf, 1, filenames, flags, pFileInfo, out pdwQSResult);
		}

		/// <summary>
		/// Uncontrolled and checked-out files have their read-only bit cleared and SaveOK ORed in.
		/// A controlled file follows OnSave: 2 forces Save As, and an invalid connection leaves the
		/// result unchanged. Any other value checks out all documents, with a dialog for 0 only.
		/// The controlled branch assigns pdwQSResult rather than ORing, so it replaces the value
		/// left by earlier files. Any exception yields NoSave_Continue.
		/// </summary>
		public int QuerySaveFiles([In] uint rgfQuerySave, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] uint[] rgrgf, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1)] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo, out uint pdwQSResult)
		{
			pdwQSResult = 0;
			
			try
			{
				for (int i = 0; i < cFiles; ++i)
				{
					SSCMVSIPControlStatus status = GetFileStatus(rgpszMkDocuments[i]);
					
					bool exists = System.IO.File.Exists(rgpszMkDocuments[i]);
					bool isReadOnly = false;
					if (exists)
					{
						isReadOnly = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
					}
						
					switch (status)
					{
						case SSCMVSIPControlStatus.scsControlled:
							// check with what the user has set for this option and react accordingly
							int option = SSCMVSIPProvider.UserOptions.OnSave;
							if (option.Equals(2))
							{
								pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_ForceSaveAs);
								break;
							}
							else if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
							{
								break;
							}
							
							List<string> checkOutList = new List<string>();
							foreach (string item in rgpszMkDocuments)
							{
								checkOutList.Add(item);
							}
							string comments = "";
							bool keepProcessing = true;
							// OnSave 0 shows the dialog. OnSave 1, and any other value except 2,
							// checks out without one.
							bool needDialog = (!option.Equals(1) && option.Equals(0));
							if (needDialog)
							{
								Hashtable nodesHash = Provider.GetTableOfNodesFromStringList(checkOutList);
								IVsSolution solution = _provider.GetSolution();
								string solutionFile = Provider.GetSolutionFileName();
								bool checkOutSolution = false;
								if (checkOutList.Contains(solutionFile))
								{
									checkOutSolution = true;
								}
								SSCMVSIPCheckOutDialog dlg = new SSCMVSIPCheckOutDialog();
								dlg.SetProvider(_provider);
								dlg.Initialize(_solutionCache, solution, nodesHash, checkOutSolution, false);
								dlg.ShowDialog();
								if (dlg.DialogResult.Equals(DialogResult.OK))
								{
									comments = dlg.Comments;
									if (dlg.SilentOption)
									{
										SSCMVSIPProvider.UserOptions.NoShowCheckOut = dlg.SilentOption;
										SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
									}
									checkOutList = dlg.FilesToCheckOut;
								}
								else
								{
									keepProcessing = false;
								}
							}
							else
							{
								// Without a dialog, the list also takes the disk files of every
								// node that the listed paths map to, without repeats. This applies
								// to projects in the cache, except remote web projects.
								Hashtable nodesHash = Provider.GetTableOfNodesFromStringList(checkOutList);
								SSCMVSIPCachedProjectObject projObj = null;
								IList<VSITEMSELECTION> selectedNodes = null;
								IList<string> diskFiles = null;
								foreach (IVsHierarchy proj in nodesHash.Keys)
								{
									projObj = _solutionCache.ProjectObjects[proj] as SSCMVSIPCachedProjectObject;
									if (projObj != null)
									{
										// If this is a non-local web project, we don't want to add its containing folders.
										if ((projObj == null) || (projObj.IsWebProject == false) || projObj.IsLocalWebProject)
										{
											selectedNodes = nodesHash[proj] as List<VSITEMSELECTION>;
											if (selectedNodes != null)
											{
												int count = selectedNodes.Count;
												for (int j = 0; j < count; ++j)
												{
													diskFiles = Provider.GetNodeFiles(proj, selectedNodes[j].itemid);
													if (diskFiles != null)
													{
														foreach (string item in diskFiles)
														{
															if (!checkOutList.Contains(item))
															{
																checkOutList.Add(item);
															}
														}
													}
													diskFiles = null;
												}
											}
											selectedNodes = null;
										}
									}
								}
							}
							if (keepProcessing)
							{
								IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
								SSCMVSIPErrorCode coStatus = _solutionCache.ExecCheckOut(_provider.GetMainWindowPtr(), checkOutList, comments, ref nodes);
								if (coStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
								{
									pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_SaveOK);
								}
								else
								{
									// After a failed check-out, the user chooses between saving
									// anyway (SaveOK) and skipping this save (NoSave_Continue).
									if (MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutFailed, VSPackage.Title_SaveFiles, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
									{
										pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_SaveOK);
									}
									else
									{
										pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_NoSave_Continue);
									}
								}
							}
							else
							{
								// After a cancelled check-out, yes clears this file's read-only
								// bit and allows the save, while no skips the save.
								if (MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutCancelled, VSPackage.Title_SaveFiles, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
								{
									if (exists)
									{
										if (isReadOnly)
										{
											System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
										}
									}
									pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_SaveOK);
								}
								else
								{
									pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_NoSave_Continue);
								}
							}
							break;
						case SSCMVSIPControlStatus.scsUncontrolled:
							if (exists)
							{
								if (isReadOnly)
								{
									System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
								}
							}
							pdwQSResult |= ((uint)tagVSQuerySaveResult.QSR_SaveOK);
							break;
						case SSCMVSIPControlStatus.scsCheckedOut:
							if (exists)
							{
								if (isReadOnly)
								{
									System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
								}
							}
							pdwQSResult |= ((uint)tagVSQuerySaveResult.QSR_SaveOK);
							break;
						default:
							break;
					}
				}
			}
			catch (Exception)
			{
				pdwQSResult = ((uint)tagVSQuerySaveResult.QSR_NoSave_Continue);
			}
			return 0;
		}
		#endregion // IVsQueryEditSave Members

		#region IVsTrackProjectDocumentsEvents2 Members

		public int OnQueryAddFiles(
			[In] IVsProject pProject,
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILEFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILERESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILERESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		/// For each project implementing IVsSccProject2, its slice of the new files is cached as
		/// uncontrolled. When the cache is connected and holds a controllable object, those files
		/// are refreshed, and any the refresh shows as already controlled are checked out at once,
		/// with no prompt and empty comments. Other projects' files are ignored.
		/// </summary>
		public int OnAfterAddFilesEx(
			[In] int cProjects,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0)] int[] rgFirstIndices,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSADDFILEFLAGS[] rgFlags)
		{
			IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
			for (int i = 0; i < cProjects; ++i)
			{
				IVsSccProject2 scp = rgpProjects[i] as IVsSccProject2;
				IVsHierarchy hier = rgpProjects[i] as IVsHierarchy;
				if (scp != null)
				{
					// rgFirstIndices gives each project's first file, and the next project's first
					// index ends the slice. For example, cProjects 2, cFiles 5 and indices [0,3]
					// give files 0 to 2 to the first project and 3 to 4 to the second.
					int firstIndex = rgFirstIndices[i];
					int lastIndex = cFiles;
					if (i < (cProjects - 1))
					{
						lastIndex = rgFirstIndices[i+1];
					}
					List<string> normalFileNames = new List<string>();
					for (int j = firstIndex; j < lastIndex; ++j)
					{
						// Add the file to the cached object model
						string fileName = rgpszMkDocuments[j];
						_solutionCache.AddFileToProjectCache(hier, fileName, 
							SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, 
							SSCMVSIPControlStatus.scsUncontrolled);
						normalFileNames.Add(fileName);
						
						// Collect the projects containing this file
						IList<VSITEMSELECTION> containingProjects = GetControlledProjectsContainingFile(fileName);
						foreach (VSITEMSELECTION sel in containingProjects)
						{
							nodes.Add(sel);
						}
					}
					
					// If the solution is controlled, do a refresh.  Otherwise, we won't have anything interesting to refresh.
					if ((_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection) 
						&& (_solutionCache.DoesControllableObjectExist() == true))
					{
						_solutionCache.ExecRefresh(normalFileNames, ref nodes);
					}
					
					IntPtr mainWindow = this._provider.GetMainWindowPtr();
					IList<VSITEMSELECTION> checkOutNodes = new List<VSITEMSELECTION>();
					List<string> filesToCheckOut = new List<string>();
					foreach (string fileAdded in normalFileNames)
					{
						if (GetFileStatus(fileAdded) == SSCMVSIPControlStatus.scsControlled)
						{
							filesToCheckOut.Add(fileAdded);
						}
					}
					if (filesToCheckOut.Count > 0)
					{
						_solutionCache.ExecCheckOut(mainWindow, filesToCheckOut, "", ref checkOutNodes);
					}
				}
			}

			return 0;
		}

		public int OnQueryAddDirectories(
			[In] IVsProject pProject,
			[In] int cDirectories,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDDIRECTORYFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDDIRECTORYRESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDDIRECTORYRESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnAfterAddDirectoriesEx(
			[In] int cProjects,
			[In] int cDirectories,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0)] int[] rgFirstIndices,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSADDDIRECTORYFLAGS[] rgFlags)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnQueryRemoveFiles(
			[In] IVsProject pProject,
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYREMOVEFILEFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYREMOVEFILERESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYREMOVEFILERESULTS[] rgResults)
		{
			// This is implemented in a "informational" rather than an "authoritarian" way
			// With regards to multi-selected removal, a project that cancels will not prevent any other 
			// Projects from handling removal.
			//
			// Nevertheless, whether automatic-bulk processing is occurring or not, we will still go through the motions
			// while to check for states.  Thus, when doing bulk processing, there is an extra OnAfterRemoveFiles that does nothing.  Nothing
			// we can do about it other than waste time.
			pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
			
			if (rgResults != null)
			{
				for (int i = 0; i < cFiles; ++i)
				{
					rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
				}
			}
			
			// Only files that are not excluded and are controlled in this project can be refused
			// or prompted for. The rest stay RemoveOK and are not listed. Yes lists the file, and
			// Yes to All lists it and every later file unasked. No refuses this and the later
			// files. Cancel does that and also refuses the summary. For example, in a batch, Yes
			// to All at the first of three files lists all three after one prompt.
			try
			{
				// Figure out what we are being asked to query for
				IVsSccProject2 project = pProject as IVsSccProject2;
				IVsHierarchy projectHier = pProject as IVsHierarchy;
				string projectFileName = null;
				if (project == null)
				{
					// If there is no project, then they are trying to remove a solution-level file (probably)
					// Use the solution hierarchy for the VSITEMSELECTION structs
					projectHier = _provider.GetSolutionHierarchy();
					projectFileName = _provider.GetSolutionFileName();
				}
				else if (project != null)
				{
					projectFileName = _provider.GetProjectFileName(project, false);
				}
				if (projectFileName != null)
				{
					// Check with the user the files that they want to delete
					List<string> filesToDelete = new List<string>();
					for (int i = 0; i < cFiles; ++i)
					{
						// Do not allow to remove one of the excluded files
						if (!isFileExcluded(rgpszMkDocuments[i]))
						{
							SSCMVSIPControlStatus projectLevelStatus = _solutionCache.GetControlStatusForFileInProject(projectHier, rgpszMkDocuments[i]);
							if (projectLevelStatus != SSCMVSIPControlStatus.scsUncontrolled)
							{
								// A stored answer from an earlier file or call is reused here
								// without prompting.
								if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.YesAll))
								{
									//YesAll
									filesToDelete.Add(rgpszMkDocuments[i]);
								}
								else if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.No) || _bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
								{
									//Cancel or Cancel Remove All
									if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
									{
										pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
									}
									rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
								}
								else
								{
									_provider.GetService<SVsUIShell, IVsUIShell>();
									
									string msg = VSPackage.Warning_DeleteFiles_ErrorMessage;
									// Yes to All and Cancel are offered only inside a
									// HandsOff/HandsOn batch. Outside a batch, only Yes and No are
									// offered.
									if (_bulkOperation_IsAllowed)
									{
										SSCMVSIPErrorWarningDialog dlg = new SSCMVSIPErrorWarningDialog(String.Format(CultureInfo.CurrentUICulture, msg, rgpszMkDocuments[i]), SSCMButtonGroup.YesYesAllNoCancel, SSCMMessageIcon.Warning);
										_bulkOperation_PromptResult = (int)dlg.ShowMessageBox();
									}
									else
									{
										SSCMVSIPErrorWarningDialog dlg = new SSCMVSIPErrorWarningDialog(String.Format(CultureInfo.CurrentUICulture, msg, rgpszMkDocuments[i]), SSCMButtonGroup.YesNo, SSCMMessageIcon.Warning);
										_bulkOperation_PromptResult = (int)dlg.ShowMessageBox();
									}
									if ((_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Yes)) || (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.YesAll)))
									{
										filesToDelete.Add(rgpszMkDocuments[i]);
									}
									else
									{
										if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
										{
											pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
										}
										if (rgResults != null)
										{
											rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
											if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.No) || _bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
											{
												for (int j = i+1; j < cFiles; ++j)
												{
													rgResults[j] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
												}
												break;
											}
										}
									}
								}
							}
						}
					}
					// Outside a batch no after-remove event may follow a refusal, so the answer is not kept.
					if (!_bulkOperation_IsAllowed) _bulkOperation_PromptResult = -1;

					// Lists from repeated queries for the same hierarchy are concatenated. An
					// empty list is still stored.
					if (_bulkOperation_RemoveFiles.Contains(projectHier))
					{
						filesToDelete.AddRange(_bulkOperation_RemoveFiles[projectHier] as List<string>);
						_bulkOperation_RemoveFiles[projectHier] = filesToDelete;
					}
					else
					{
						_bulkOperation_RemoveFiles.Add(projectHier, filesToDelete);
					}
				}
			}
			catch (Exception)
			{
				// Any exception refuses every file and the summary.
				pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
				if (rgResults != null)
				{
					for (int i = 0; i < cFiles; ++i)
					{
						rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Outside a batch, runs the removal for every list that OnQueryRemoveFiles collected and
		/// empties the table. When nothing was collected, it only updates the pending changes
		/// window for the removed paths. Inside a batch it does nothing and keeps the stored prompt
		/// answer, so HandsOnFiles does the work.
		/// </summary>
		public int OnAfterRemoveFiles(
			[In] int cProjects,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] 
		int[] rgFirstIndices,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSREMOVEFILEFLAGS[] rgFlags)
		{
			if (!_bulkOperation_IsAllowed)
			{
				if (_bulkOperation_RemoveFiles.Count > 0) 
				{
					foreach	(IVsHierarchy hier in _bulkOperation_RemoveFiles.Keys)
					{
						List<string> projFiles = _bulkOperation_RemoveFiles[hier] as List<string>;
						
						if ((projFiles != null) && (projFiles.Count > 0))
						{
							IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
							_solutionCache.ExecRemove(this._provider.GetMainWindowPtr(), hier, projFiles, ref nodes);
						}
					}
					_bulkOperation_RemoveFiles.Clear();
				}
				else
				{
					List<string> files = new List<string>();
					for (int i = 0; i < cFiles; ++i)
					{
						files.Add(rgpszMkDocuments[i]);
					}
					_solutionCache.UpdatePendingChangesToolWindow(files, rgpProjects);
				}
				_bulkOperation_PromptResult = -1;
			}
			return 0;
		}

		public int OnQueryRemoveDirectories(
			[In] IVsProject pProject,
			[In] int cDirectories,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnAfterRemoveDirectories(
			[In] int cProjects,
			[In] int cDirectories,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] 
		int[] rgFirstIndices,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSREMOVEDIRECTORYFLAGS[] rgFlags)
		{
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		/// A file that is not excluded and is checked out in this project cannot be renamed, and
		/// that refusal also sets the summary. One error dialog per call names the first such file.
		/// Files in any other status keep RenameOK.
		/// </summary>
		public int OnQueryRenameFiles(
			[In] IVsProject pProject,
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgszMkOldNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgszMkNewNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYRENAMEFILEFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYRENAMEFILERESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYRENAMEFILERESULTS[] rgResults)
		{
			pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
			
			if (rgResults != null)
			{
				for (int i = 0; i < cFiles; ++i)
				{
					rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
				}
			}
			
			try
			{
				// Figure out what we are being asked to query for
				IVsSccProject2 project = pProject as IVsSccProject2;
				IVsHierarchy projectHier = pProject as IVsHierarchy;
				string projectFileName = null;
				if (project == null)
				{
					// If there is no project, then they are trying to remove a solution-level file (probably)
					// Use the solution hierarchy for the VSITEMSELECTION structs
					projectHier = _provider.GetSolutionHierarchy();
					projectFileName = _provider.GetSolutionFileName();
				}
				else if (project != null)
				{
					projectFileName = _provider.GetProjectFileName(project, false);
				}
				if (projectFileName != null)
				{
					// Check with the user the files that they want to delete
					bool displayedApology = false;
					for (int i = 0; i < cFiles; ++i)
					{
						// Allow rename of excluded items
						if (!isFileExcluded(rgszMkOldNames[i]))
						{
							SSCMVSIPControlStatus projectLevelStatus = _solutionCache.GetControlStatusForFileInProject(projectHier, rgszMkOldNames[i]);
							if (projectLevelStatus == SSCMVSIPControlStatus.scsCheckedOut)
							{
								rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
								pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
								if (!displayedApology)
								{
									string msg = VSPackage.Error_RenameFiles_FilesCheckedOut;
									SSCMVSIPErrorWarningDialog dlg = new SSCMVSIPErrorWarningDialog(
										String.Format(CultureInfo.CurrentUICulture, msg, rgszMkOldNames[i]), 
										SSCMButtonGroup.OK, SSCMMessageIcon.Error);
									dlg.ShowMessageBox();
									displayedApology = true;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
				if (rgResults != null)
				{
					for (int i = 0; i < cFiles; ++i)
					{
						rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Uses the same slicing by rgFirstIndices as OnAfterAddFilesEx. A project that does not
		/// implement IVsSccProject2 is handled under the solution hierarchy. Each non-excluded old
		/// name is renamed in the repository, with the controlled projects containing the new name
		/// passed as nodes to refresh.
		/// </summary>
		public int OnAfterRenameFiles(
			[In] int cProjects,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] 
		int[] rgFirstIndices,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgszMkOldNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgszMkNewNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSRENAMEFILEFLAGS[] rgFlags)
		{
			for (int i = 0; i < cProjects; ++i)
			{
				IVsSccProject2 scp = rgpProjects[i] as IVsSccProject2;
				IVsHierarchy ivh = rgpProjects[i] as IVsHierarchy;
				if (scp == null)
				{
					ivh = _provider.GetSolutionHierarchy();
					_provider.GetSolutionFileName();
				}
				else
				{
					_provider.GetProjectFileName(scp, false);
				}
				int firstIndex = rgFirstIndices[i];
				int lastIndex = cFiles;
				if (i < (cProjects - 1))
				{
					lastIndex = rgFirstIndices[i + 1];
				}
				for (int j = firstIndex; j < lastIndex; ++j)
				{
					if (!isFileExcluded(rgszMkOldNames[j]))
					{
						IList<VSITEMSELECTION> containingProjects = GetControlledProjectsContainingFile(rgszMkNewNames[j]);
						_solutionCache.ExecRename(this._provider.GetMainWindowPtr(), ivh, rgszMkOldNames[j], rgszMkNewNames[j], ref containingProjects);
					}
				}
			}
			return 0;
		}

		public int OnQueryRenameDirectories(
			[In] IVsProject pProject,
			[In] int cDirs,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgszMkOldNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgszMkNewNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnAfterRenameDirectories(
			[In] int cProjects,
			[In] int cDirs,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] 
		int[] rgFirstIndices,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgszMkOldNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgszMkNewNames,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] 
		VSRENAMEDIRECTORYFLAGS[] rgFlags)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int OnAfterSccStatusChanged(
			[In] int cProjects,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IVsProject[] rgpProjects,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeParamIndex=0)] 
		int[] rgFirstIndices,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] 
		string[] rgpszMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] uint[] rgdwSccStatus)
		{
			return VSConstants.E_NOTIMPL;
		}
		#endregion

		#region IVsTrackProjectDocumentsEvents3 Members

		public int HandsOffFiles(
			[In] uint grfRequiredAccess,
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszMkDocuments)
		{
			// Starts a batch whatever files or access are requested. Removals are then deferred
			// until HandsOnFiles.
			_bulkOperation_IsAllowed = true;
			return 0;
		}

		public int HandsOnFiles(
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=0)] string[] rgpszMkDocuments)
		{
			// Runs every removal deferred during the batch, then resets the prompt answer and ends
			// the batch.
			if (_bulkOperation_RemoveFiles.Count > 0) 
			{
				foreach	(IVsHierarchy hier in _bulkOperation_RemoveFiles.Keys)
				{
					List<string> projFiles = _bulkOperation_RemoveFiles[hier] as List<string>;
					
					if ((projFiles != null) && (projFiles.Count > 0))
					{
						IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
						_solutionCache.ExecRemove(this._provider.GetMainWindowPtr(), hier, projFiles, ref nodes);
					}
				}
				_bulkOperation_RemoveFiles.Clear();
			}
			_bulkOperation_PromptResult = -1;
			_bulkOperation_IsAllowed = false;
			return 0;
		}

		public int OnBeginQueryBatch()
		{
			return 0;
		}

		public int OnCancelQueryBatch()
		{
			return 0;
		}

		public int OnEndQueryBatch(out int pfActionOK)
		{
			// Every query batch is approved.
			pfActionOK = 1;
			return 0;
		}

		public int OnQueryAddFilesEx(
			[In] IVsProject pProject,
			[In] int cFiles,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszNewMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=1)] string[] rgpszSrcMkDocuments,
			[In] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILEFLAGS[] rgFlags,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILERESULTS[] pSummaryResult,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=1)] VSQUERYADDFILERESULTS[] rgResults)
		{
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccAddWebProjectFromSourceControl Members

		public int AddWebProjectFromSourceControl(
			[In, MarshalAs(UnmanagedType.BStr)] string bstrLocalPath,
			[In, MarshalAs(UnmanagedType.BStr)] string bstrDatabasePath,
			[In, MarshalAs(UnmanagedType.BStr)] string bstrAuxiliarPath,
			[In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName,
			[In, MarshalAs(UnmanagedType.BStr)] string bstrDebuggingPath)
		{
			// Opens the controlled projects found under the local path. The database, auxiliary,
			// provider and debugging paths are passed but not consulted here.
			_solutionCache.OpenControlledProjectsInLocalDirectory(bstrLocalPath, this._provider.GetMainWindowPtr());
			return VSConstants.S_OK;
		}

		public int BrowseForServerLocation(out string pbstrLocationDescription, out string pbstrLocalPath, out string pbstrDatabasePath, out string pbstrAuxiliarPath, out string pbstrProviderName)
		{
			pbstrLocalPath = "";
			// Only pbstrLocalPath is filled, by the cache's browse dialog. The database, auxiliary
			// and provider outputs are returned empty.
			_solutionCache.BrowseRepositoriesForWebProject(this._provider.GetMainWindowPtr(), ref pbstrLocalPath);
			pbstrLocationDescription = "The project sucks.";
			pbstrDatabasePath = "";
			pbstrAuxiliarPath = "";
			pbstrProviderName = "";
			return VSConstants.S_OK;
		}

		public int IsAddWebProjectSupported(out bool pfResult)
		{
			pfResult = true;
			return 0;
		}
		#endregion

		#region IVsSccControlNewSolution Members

		public int AddNewSolutionToSourceControl()
		{
			// Go through the projects, cache them, add them to surround;
			Hashtable projectHierarchies = _provider.GetLoadedControllableProjectsEnum();
			// Each loaded project is cached as controlled, with all its files as uncontrolled, so
			// the add-solution command that follows sees them as additions.
			foreach (IVsHierarchy hier in projectHierarchies.Keys)
			{
				string relativePath = _provider.GetRelativeProjectFileNameToSolution(hier);
				string projFileName = _provider.GetProjectName(hier);
				string absProjPath = _provider.GetProjectFileName(hier as IVsSccProject2, false);
				
				_solutionCache.AddProjectToCache(hier, projFileName, absProjPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, 
					SSCMVSIPControlStatus.scsControlled);
				
				IList<string> projFiles = _provider.GetProjectFiles(hier as IVsSccProject2);
				foreach (string file in projFiles)
				{
					_solutionCache.AddFileToProjectCache(hier, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, 
						SSCMVSIPControlStatus.scsUncontrolled);
				}
			}

			// Assume a solution is selected
			ExecAddSolutionToSurround(_provider.GetMainWindowPtr());
			
			LoadPendingChangesWindowSettings();
			ShowPendingChangesToolWindow(false);
			
			return VSConstants.S_OK;
		}
		#endregion // IVsSccControlNewSolution Members

		#region IVsSccEnlistmentPathTranslation Members

		public int GetDisplayStringForAction(out string pbstrActionName)
		{
			pbstrActionName = "Add to Surround SCM";
			return VSConstants.S_OK;
		}

		public int TranslateEnlistmentPathToProjectPath([In] string lpszEnlistmentPath, out string pbstrProjectPath)
		{
			// Paths pass through unchanged in both directions, and the UNC form equals the local
			// path.
			pbstrProjectPath = lpszEnlistmentPath;
			return VSConstants.S_OK;
		}

		public int TranslateProjectPathToEnlistmentPath([In] string lpszProjectPath, out string pbstrEnlistmentPath, out string pbstrEnlistmentPathUNC)
		{
			pbstrEnlistmentPath = lpszProjectPath;
			pbstrEnlistmentPathUNC = lpszProjectPath;
			return VSConstants.S_OK;
		}
		#endregion

		#region IVsSccGlyphs Members

		public int GetCustomGlyphList([In] uint BaseIndex, out uint pdwImageListHandle)
		{
			// The shell's BaseIndex is stored for GetSccGlyph. The image list handle goes through
			// int to uint, the type this interface returns.
			ImageList list = (ImageList) SSCMVSIPGlyphManager.GetImageList();
			pdwImageListHandle = (uint)(int) list.Handle;
			SSCMVSIPGlyphManager.BaseIndex = BaseIndex;
			return VSConstants.S_OK;
		}
		#endregion

		#region IVsSccOpenFromSourceControl Members

		public int AddItemFromSourceControl(
			[In] IVsProject pProject,
			[In] uint itemidLoc,
			[In] uint cFilesToAdd,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex=2)] string[] rgpszFilesToAdd,
			[In] System.IntPtr hwndDlgOwner,
			[In] uint grfEditorFlags,
			[In] ref Guid rguidEditorType,
			[In] string pszPhysicalView,
			[In] ref Guid rguidLogicalView,
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U4, SizeParamIndex=2)]
		VSADDRESULT[] pResult)
		{
			return VSConstants.S_OK;
		}
		
		public int AddProjectFromSourceControl([In, MarshalAs(UnmanagedType.LPWStr)] string pszProjectStoreUrl)
		{
			ExecAddProjectFromSurround(_provider.GetMainWindowPtr());
			return VSConstants.S_OK;
		}

		public int GetNamespaceExtensionInformation(
			[In] int vsofsdDlg, 
			[MarshalAs(UnmanagedType.BStr)] out string pbstrNamespaceGUID, 
			[MarshalAs(UnmanagedType.BStr)] out string pbstrTrayDisplayName, 
			[MarshalAs(UnmanagedType.BStr)] out string pbstrProtocolPrefix)
		{
			pbstrNamespaceGUID = "";
			pbstrTrayDisplayName = "";
			pbstrProtocolPrefix = "";
			return VSConstants.S_OK;
		}
		
		public int OpenSolutionFromSourceControl([In, MarshalAs(UnmanagedType.LPWStr)] string pszSolutionStoreUrl)
		{
			ExecOpenSolutionFromSurround(_provider.GetMainWindowPtr());
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccProjectEnlistmentChoice Members
		
		public int GetEnlistmentChoice(
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeConst=1)]
		VSSCCENLISTMENTCHOICE[] pvscecEnlistmentChoice)
		{
			return VSConstants.S_OK;
		}
		
		public int BrowseEnlistment([In] string lpszProjectPath, [In] string lpszInitialEnlistment, out string pbstrChosenEnlistment, out string pbstrChosenEnlistmentUNC)
		{
			pbstrChosenEnlistment = "";
			pbstrChosenEnlistmentUNC = "";
			return VSConstants.S_OK;
		}
		
		public int GetDefaultEnlistment([In] string lpszProjectPath, out string pbstrDefaultEnlistment, out string pbstrDefaultEnlistmentUNC)
		{
			pbstrDefaultEnlistment = "";
			pbstrDefaultEnlistmentUNC = "";
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccProjectEnlistmentFactory Members
		public int GetEnlistmentFactoryOptions([Out] out uint pvscefoOptions)
		{
			pvscefoOptions = (uint)1;
			return VSConstants.S_OK;
		}
		
		public int OnAfterEnlistmentCreate([In] string lpszProjectPath, [In] string lpszEnlistment, [In] string lpszEnlistmentUNC)
		{
			return VSConstants.S_OK;
		}
		
		public int OnBeforeEnlistmentCreate([In] string lpszProjectPath, [In] string lpszEnlistment, [In] string lpszEnlistmentUNC)
		{
			return VSConstants.S_OK;
		}
		
		public int ValidateEnlistmentEdit([In] int fQuick, [In] string lpszProjectPath, [In] string lpszChosenEnlistment,
			out string pbstrChosenEnlistmentUNC, out int pfValidEnlistment)
		{
			pbstrChosenEnlistmentUNC = "";
			pfValidEnlistment = 1;
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccProjectProviderBinding Members
		public int BrowseServerPath([In] string lpszServerPath, out string pbstrNewServerPath)
		{
			pbstrNewServerPath = "";
			return VSConstants.S_OK;
		}
		
		public int GetProviderBinding(
			[Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.I4, SizeConst=1)]
		VSSCCPROVIDERBINDING[] pvscpbBinding)
		{
			return VSConstants.S_OK;
		}
		
		public int GetProviderBindingOptions(out uint pvscpboOptions)
		{
			pvscpboOptions = (uint)1;
			return VSConstants.S_OK;
		}
		
		public int GetProviderService(out Guid pguidService)
		{
			pguidService = Guid.Empty;
			return VSConstants.S_OK;
		}
		
		public int GetProviderSession(out object punkSession)
		{
			punkSession = new object();
			return VSConstants.S_OK;
		}
		
		public int TranslateEnlistmentPath([In] string lpszPath, out int pfAlternateIsDisplay, out string pbstrAlternatePath)
		{
			pfAlternateIsDisplay = 0;
			pbstrAlternatePath = "";
			return VSConstants.S_OK;
		}
		
		public int ValidateServerPathEdit([In] int fQuick, [In] string lpszServerPath, out int pfValidServer)
		{
			pfValidServer = 1;
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccToolsOptions Members
		
		public int GetSccToolsOption(
			[In] SccToolsOptionsEnum sctoOptionToBeSet,
			out object pvarValueToGet)
		{
			pvarValueToGet = new object();
			return VSConstants.S_OK;
		}

		public int SetSccToolsOption([In] SccToolsOptionsEnum sctoOptionToBeSet, [In] object varValueToBeSet)
		{
			return VSConstants.S_OK;
		}
		#endregion
		
		#region IVsToolWindowFactory Members		
		public int CreateToolWindow([In] ref Guid rguidPersistenceSlot, [In] uint dwToolWindowId)
		{
			return VSConstants.S_OK;
		}
		#endregion
		#region IVsSccVirtualFolders Members
		public int GetVirtualFolders([In] uint itemid, [Out] CALPOLESTR[] pCaStringsOut)
		{
			return VSConstants.S_OK;
		}
		
		public int IsItemChildOfVirtualFolder([In] string pszItemName, out bool pfResult)
		{
			pfResult = false;
			return VSConstants.S_OK;
		}
		#endregion
		#region SSCMVSPAdapter Implementation

		/// <summary>
		/// Toggles the control status of the solution (when no hierarchy is given) and of the project.
		/// </summary>
		/// <param name="pHier">the project hierarchy, or null for the solution</param>
		public void ToggleOfflineStatus(IVsHierarchy pHier)
		{
			// With a null hierarchy, the solution's control status is toggled and
			// ToggleProjectControlStatus is then also called with null. With a project, only that
			// project is toggled.
			if (pHier == null)
			{
				_solutionCache.ToggleSolutionControlStatus();
			}
			 _solutionCache.ToggleProjectControlStatus(pHier);
		}
		
		/// <summary>
		/// This function is used to add a group of projects to VS Cache during a bulk-add operation
		/// </summary>
		/// <param name="hashUncontrolledProjects">The projects that are going to be added to cache</param>
		/// <param name="addSolutionToSourceControl">true to add the whole solution</param>
		public void AddProjectsToSourceControl(ref Hashtable hashUncontrolledProjects, bool addSolutionToSourceControl)
		{
			foreach (IVsHierarchy pUncontrolledHier in hashUncontrolledProjects.Keys)
			{
				IVsSccProject2 scpUncontrolled = pUncontrolledHier as IVsSccProject2;
				scpUncontrolled.SetSccLocation(_provider.GetProjectName(pUncontrolledHier), "", "",_provider.ProviderName);
				
				// Cache this project
				this._solutionCache.AddProjectToCache(pUncontrolledHier, _provider.GetProjectName(pUncontrolledHier), _provider.GetProjectFileName(scpUncontrolled,false),
					SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, SSCMVSIPControlStatus.scsControlled);

				// Get all project files and cache
				bool isProject = false;
				IList<string> projFiles = this._provider.GetProjectFiles(pUncontrolledHier as IVsSccProject2);
				foreach (string file in projFiles)
				{
					if (file.StartsWith("http://") || file.StartsWith("ftp://"))
					{
						// Do not add as a controlled file, rather just remove this project from the list of our controlled projects.
						isProject = true;
						break;
					}
					else
					{
						this._solutionCache.AddFileToProjectCache(pUncontrolledHier, file,
							SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
					}
				}
				if (isProject)
				{
					// This project cannot be added to Surround, remove it from the pending add list.
					this._solutionCache.ProjectObjects.Remove(pUncontrolledHier);
				}
			}


			IntPtr mainWindow = this._provider.GetMainWindowPtr();
			string solutionFile = this._provider.GetSolutionFileName();
			this._solutionCache.SolutionObject.SolutionName = this._provider.GetSolutionName(false);
			this._solutionCache.SolutionObject.SolutionFilePath = solutionFile;

			// Add the solution or the projects to Surround
			if (addSolutionToSourceControl)
			{
				ExecAddSolutionToSurround(mainWindow);
			}
			else
			{
				_provider.SavePendingChangesWindowSettings();
				ExecAddProjectsToSurround(hashUncontrolledProjects, mainWindow);
			}

			// Refresh node statuses
			IList<VSITEMSELECTION> addedNodes = new List<VSITEMSELECTION>();
			foreach (IVsHierarchy hier in hashUncontrolledProjects.Keys)
			{
				VSITEMSELECTION vse;
				vse.itemid = VSConstants.VSITEMID_ROOT;
				vse.pHier = hier;
				addedNodes.Add(vse);
			}
			if (addSolutionToSourceControl)
			{
				// The entry with a null hierarchy and root item stands for the solution node, the
				// same form GetControlledProjectsContainingFile returns for the solution file.
				VSITEMSELECTION vse;
				vse.itemid = VSConstants.VSITEMID_ROOT;
				vse.pHier = null;
				addedNodes.Add(vse);
			}
			_provider.RefreshNodesGlyphs(addedNodes);

			_provider.LoadPendingChangesWindowSettings();
			ShowPendingChangesToolWindow(false);
		}

		public void ClearCache()
		{
			this._solutionCache.ExecUninitialize();
		}
		
		public IList<VSITEMSELECTION> GetControlledProjectsContainingFile(string file)
		{
			IList<VSITEMSELECTION> hierarchies = new List<VSITEMSELECTION>();
			// The solution file is matched with a culture-sensitive, case-sensitive CompareTo. A
			// match yields the solution entry alone; other paths are resolved by the cache.
			if (file.CompareTo(this._provider.GetSolutionFileName()) == 0)
			{
				VSITEMSELECTION vse;
				vse.itemid = (uint) VSConstants.VSITEMID_ROOT;
				vse.pHier = null;
				hierarchies.Add(vse);
			}
			else
			{
				this._solutionCache.GetControlledProjectsContainingFile(hierarchies, file);
			}
			return hierarchies;
		}
		
		public SSCMVSIPControlStatus GetFileStatus(string filename)
		{
			return _solutionCache.GetControlStatusForFile(filename);
		}
		
		public bool IsProjectControlled(IVsHierarchy pHier)
		{
			// A null hierarchy asks about the solution rather than a project.
			if (pHier == null)
			{
				return this._solutionCache.IsSolutionControlled();
			}
			return this._solutionCache.IsProjectControlled(pHier);
		}

		public bool IsProjectWebProject(IVsHierarchy pHier)
		{
			// A null hierarchy (the solution) is never a web project.
			if (pHier == null)
			{
				return false;
			}
			return this._solutionCache.IsProjectWebProject(pHier);
		}
		
		public bool IsProjectOffline(IVsHierarchy pHier)
		{
			// A null hierarchy asks whether the solution is offline.
			if (pHier == null)
			{
				return _solutionCache.IsSolutionOffline();
			}
			return _solutionCache.IsProjectOffline(pHier);
		}
		
		public string GetSolutionBindingProperty()
		{
			return this._solutionCache.GetSolutionBindingProperty();
		}
		
		public string GetProjectBindingProperty(IVsHierarchy pHier)
		{
			return this._solutionCache.GetProjectBindingProperty(pHier);
		}
		
		// Command wrappers so things look a little tighter from a calling code perspective.
		
		/// <summary>
		/// This command will add an item with checkin support in mind.
		/// </summary>
		/// <param name="pWindow">parent window pointer</param>
		/// <param name="checkedOutFiles">list of files to check in and .. check out</param>
		/// <param name="newlyAddedFiles">list of files to add</param>
		/// <param name="bKeepAllCheckedOut">keep everything checked out?</param>
		/// <param name="strComments">comments for check in/out</param>
		/// <param name="selectedNodes">the selected nodes in the project</param>
		public void ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles, bool bKeepAllCheckedOut, string strComments, ref IList<VSITEMSELECTION> selectedNodes)
		{
			// Save all files in solution
			IVsSolution solution = _provider.GetSolution();
			// Every solution element is saved first. Any non-zero result, such as a cancelled
			// save, ends the commit silently. KeepItemsCheckedOut set in the options forces
			// keep-checked-out whatever bKeepAllCheckedOut says.
			if (solution.SaveSolutionElement(0, null, 0) != 0)
			{
				return;
			}
			this._solutionCache.ExecCommitChanges(pWindow, checkedOutFiles, newlyAddedFiles, (SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut) ? true : bKeepAllCheckedOut, strComments, ref selectedNodes, false);
		}

		/// <summary>
		/// This command will perform a check-in on the library.
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="checkedOutFiles">List of files to check in</param>
		/// <param name="selectedNodes">the nodes selected in the GUI to perform a refresh on with bKeepSet</param>
		public void ExecCheckIn(IntPtr pWindow, List<string> checkedOutFiles, ref IList<VSITEMSELECTION> selectedNodes)
		{
			// Save all files in solution
			IVsSolution solution = _provider.GetSolution();
			// Saves first and stops on any non-zero result, like ExecCommitChanges. The check-in
			// always carries empty comments.
			if (solution.SaveSolutionElement(0, null, 0) != 0)
			{
				return;
			}

			String comments = "";
			this._solutionCache.ExecCheckIn(pWindow, checkedOutFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, comments, ref selectedNodes);
		}

		/// <summary>
		/// This command will perform a checkout on the library
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filenames">List of files to attempt to checkout</param>
		/// <param name="comments">User-entered comments</param>
		/// <param name="selectedNodes">the nodes selected in the GUI to perform a refresh on</param>
		public void ExecCheckOut(IntPtr pWindow, List<string> filenames, string comments, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecCheckOut(pWindow, filenames, comments, ref selectedNodes);
		}

		public void ExecAttachToTTPro(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecAttachToTTPro(pWindow, filenames, ref selectedNodes);
		}

		/// <summary>
		/// This command will perform an undo checkout
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filenames">List of files to undo check out</param>
		/// <param name="selectedNodes">the selected nodes for the project</param>
		public void ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecUndoCheckOut(pWindow, filenames, ref selectedNodes);
		}

		/// <summary>
		/// This command will perform a Library Access Get.
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filenames">List of filenames to get from SS Manager</param>
		/// <param name="selectedNodes">The selected nodes in the project</param>
		public void ExecGet(IntPtr pWindow, List<string> filenames, bool bGetCheckedOutVersion, ref IList<VSITEMSELECTION> selectedNodes)
		{
			// Only the file names and nodes reach the cache's get.
			this._solutionCache.ExecGet(pWindow, filenames, ref selectedNodes);
		}
		
		/// <summary>
		/// This command will open the history browser for the given library object (Get Latest Revision)
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filename">File in which to view history</param>
		/// <param name="selectedNodes">The selected nodes on the GUI</param>
		public void ExecViewHistory(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecViewHistory(pWindow, filename, ref selectedNodes);
		}
		
		/// <summary>
		/// This command will open the label browser for a group of files.
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filenames">List of files in which to view label</param>
		/// <param name="selectedNodes">The selected nodes in the solution</param>
		public void ExecLabel(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecLabel(pWindow, filenames, ref selectedNodes);
		}
		
		/// <summary>
		/// This command will open a merge archived version dialog for the given library object
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filename">File in which to merge</param>
		/// <param name="selectedNodes">The selected nodes in the solution</param>
		public void ExecMerge(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecMerge(pWindow, filename, ref selectedNodes);
		}
		
		/// <summary>
		/// Executes a change of state for a set of files
		/// </summary>
		/// <param name="pWindow">The parent window for the command (for modal display)</param>
		/// <param name="filenames">List of files whose state changes</param>
		/// <param name="selectedNodes">The selected nodes in the solution</param>
		/// <param name="stateName">The name of the state</param>
		public void ExecChangeState(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes, string stateName)
		{
			this._solutionCache.ExecChangeState(pWindow, filenames, ref selectedNodes, stateName);
		}
		
		/// <summary>
		/// Executes a retrieval of a list of states
		/// </summary>
		/// <returns>All states names in a string array</returns>
		public string[] ExecGetStates()
		{
			return this._solutionCache.ExecGetStates();
		}
		
		/// <summary>
		/// Performs a refresh on the library (refreshes everything currently having its state cached).
		/// </summary>
		public void ExecRefresh()
		{
			this._solutionCache.ExecRefresh();
		}
		
		/// <summary>
		/// Performs a refresh on a list on files in the library.
		/// </summary>
		/// <param name="selectedNodes">List of nodes to refresh status</param>
		public void ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecRefresh(filesToRefresh, ref selectedNodes);
		}
		
		/// <summary>
		/// Will display a modeless message box signifying that a refresh on Surround has begun.
		/// </summary>
		public void ExecShowRefreshStartedMessage()
		{
			this._solutionCache.ExecShowRefreshStartedMessage();
		}
		
		/// <summary>
		/// Closes the modeless message box signifying that a refresh on Surround has begun.
		/// </summary>
		public void ExecShowRefreshCompleteMessage()
		{
			this._solutionCache.ExecShowRefreshCompleteMessage();
		}
		
		/// <summary>
		/// Allows the content window to refresh the list of available states.
		/// </summary>
		public void ExecRefreshStates()
		{
			this._solutionCache.QueryStateInfo(null);
		}
		
		/// <summary>
		/// ExecDiff - Performs a diff on a file.
		/// </summary>
		/// <param name="filename">File to perform diff on</param>
		/// <param name="selectedNodes">Selected nodes in the VS environment</param>
		public void ExecDiff(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecDiff(pWindow, filename, ref selectedNodes);
		}
		
		/// <summary>
		/// ExecAnnotate - Performs an annotate on a file.
		/// </summary>
		/// <param name="filename">File to perform annotate on</param>
		public void ExecAnnotate(IntPtr pWindow, string filename)
		{
			this._solutionCache.ExecAnnotate(pWindow, filename);
		}
		
		/// <summary>
		/// ExecShowInSurround - Performs a show in library on a file.
		/// </summary>
		/// <param name="filename">File to show</param>
		/// <param name="selectedNodes">Selected nodes in the VS environment</param>
		public void ExecShowInSurround(string filename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecShowInSurround(filename, ref selectedNodes);
		}
		
		/// <summary>
		/// ExecProperties - Shows the properties for a currently selected object.
		/// </summary>
		/// <param name="filename">File to show</param>
		/// <param name="selectedNodes">Selected nodes in the VS environment</param>
		public void ExecProperties(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
		{
			this._solutionCache.ExecProperties(pWindow, filename, ref selectedNodes);
		}
		
		/// <summary>
		/// ExecRunSurroundClient - Runs the Surround SCM client.
		/// </summary>
		public void ExecRunSurroundClient()
		{
			this._solutionCache.ExecRunSurroundClient();
		}

		/// <summary>
		/// This command will open a browse dialog for Surround SCM, letting the user pick which project to open
		/// </summary>
		/// <param name="pWindow">Parent window (for modal close)</param>
		/// <returns>Error Code</returns>
		public SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
		{
			return _solutionCache.ExecOpenSolutionFromSurround(pWindow);
		}

		public SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
		{
			return _solutionCache.ExecAddProjectFromSurround(pWindow);
		}

		/// <summary>
		/// This command will open a browse dialog to let the user select one or more projects contained in a Surround SCM repository
		/// </summary>
		/// <param name="projectHierarchies">A table of the projects selected</param>
		/// <param name="pWindow">Parent window (for modal close)</param>
		public void ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
		{
			_solutionCache.ExecAddProjectsToSurround(projectHierarchies, pWindow);
		}

		/// <summary>
		/// This command will open a browse dialog to let the user select a Surround SCM repository in which to place the current solution.
		/// </summary>
		/// <param name="pWindow">Parent window (for modal close)</param>
		public void ExecAddSolutionToSurround(IntPtr pWindow)
		{
			_solutionCache.ExecAddSolutionToSurround(pWindow);
		}

		public void ExecViewChangelists(IntPtr pWindow)
		{
			_solutionCache.ExecViewChangelists(pWindow);
		}

		public void ExecConnect(IntPtr pWindow, bool bForcePrompt)
		{
			_solutionCache.ExecConnect(pWindow, bForcePrompt);
		}

		public void ExecDisconnect()
		{
			_solutionCache.ExecDisconnect();
		}

		public void ExecBind(IVsHierarchy pHier, IntPtr pWindow, out string strStatus, out string strBranch, out string strRepository)
		{
			_solutionCache.ExecBind(pHier, pWindow, out strStatus, out strBranch, out strRepository);
		}

		public void ExecUnbind(IVsHierarchy pHier, IntPtr pWindow)
		{
			_solutionCache.ExecUnbind(pHier);
		}

		public void ExecRefreshBindingInfo(IntPtr pWindow)
		{
			_solutionCache.ExecRefreshBindingInfo();
		}

		public void ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
		{
			_solutionCache.ExecDisplayAdvancedDialog(pWindow, commandType);
		}

		public void ExecCreateDirectoryForProject(string projectBranch, string projectRepo, string projectPath)
		{
			_solutionCache.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
		}

		public void ClearSolutionProperties()
		{
			// ForceClearSolutionProperties is set only while SetSolutionProperties marks
			// everything checked out and saves. The solution is then saved again with the flag
			// off. Finally, the solution and every cached project are marked uncontrolled.
			this._provider.ForceClearSolutionProperties = true;
			SetSolutionProperties();
			this._provider.ForceClearSolutionProperties = false;

			IVsSolution solution = this._provider.GetSolution();
			solution.SaveSolutionElement(0, null, 0);

			// Mark all cached projects & the main solution as uncontrolled.
			this._solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
			foreach (SSCMVSIPCachedProjectObject projObj in this._solutionCache.ProjectObjects.Values)
			{
				projObj.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
			}
		}

		public void SetSolutionProperties()
		{
			// Mark all cached projects & the main solution as server controlled.
			this._solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
			// Every cached project and the solution are marked checked out, and the
			// dirty-properties flag is raised before saving the solution.
			foreach (SSCMVSIPCachedProjectObject projObj in this._solutionCache.ProjectObjects.Values)
			{
				projObj.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
			}

			this._provider.SolutionHasDirtyProps = true;

			IVsSolution solution = this._provider.GetSolution();
			solution.SaveSolutionElement(0, null, 0);
		}

		public void SetSolutionProperties(List<SSCMVSIPCachedProjectObject> listProjects)
		{
			// The solution's status is saved here and restored after the save. The listed projects
			// keep the checked-out status.
			SSCMVSIPControlStatus currStatus = this._solutionCache.SolutionObject.ControlStatus;

			// Mark supplied projs & the main solution as server controlled.
			this._solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
			foreach (SSCMVSIPCachedProjectObject projObj in listProjects)
			{
				projObj.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
			}

			this._provider.SolutionHasDirtyProps = true;
			
			IVsSolution solution = this._provider.GetSolution();
			solution.SaveSolutionElement(0, null, 0);

			this._solutionCache.SolutionObject.ControlStatus = currStatus;
		}
		
		/// <summary>
		/// This is true if the VS solution is opened from Surround SCM.
		/// </summary>
		public bool Active { get { return _active; } }
		
		/// <summary>
		/// This is the specified Surround SCM repsitory from within IVsSolutionEvents is OnAfterOpenSolution.
		/// </summary>
		public string LoadingControlledSolutionLocation { get { return _loadingControlledSolutionLocation; } set { _loadingControlledSolutionLocation = value; } }
		
		/// <summary>
		/// This is the caching object for the current solution.
		/// </summary>
		public SSCMVSIPCache Cache { get { return _solutionCache; } }
		
		/// <summary>
		/// This is the list of projects which is to be controlled when OnAfterOpenSolution occurs.
		/// </summary>
		public List<string> LoadingControlledProjectNames { get { return _loadingControlledProjectNames; } }
		/// <summary>
		/// Filled by callers before a solution opens and read by AddProjectsToCache. Entries pair
		/// by index with LoadingControlledProjectPaths.
		/// </summary>
		public List<string> LoadingControlledProjectUniqueNames { get { return _loadingControlledProjectUniqueNames; } }
		/// <summary>
		/// Repository paths, matched by index to LoadingControlledProjectUniqueNames.
		/// </summary>
		public List<string> LoadingControlledProjectPaths { get { return _loadingControlledProjectPaths; } }
		
		/// <summary>
		/// Accesses the Provider object.
		/// </summary>
		public SSCMVSIPProvider Provider { get { return _provider; } }
		
		/// <summary>
		/// Starts solution closure pumping.
		/// </summary>
		public void StartBlockingSolutionClose()
		{
			// Forwards to the close manager, whose ClosingBlocked result drives the close and
			// unload vetoes above.
			_solutionManager.StartBlocking();
		}
		
		/// <summary>
		/// Releases the global block on solution close.
		/// </summary>
		public void ReleaseSolutionCloseBlocking()
		{
			_solutionManager.ReleaseBlock();
		}
		public void ResetCloseBlocking()
		{
			_solutionManager.ResetBlocking();
		}
		/// <summary>
		/// This function will specify if the issue plug-in is active
		/// </summary>
		/// <returns>true if the issue plug-in is active.</returns>
		public bool IsIssuePlugInActive()
		{
			return _solutionCache.IsIssuePlugInActive();
		}
		/// <summary>
		/// This function will tell you if test track integration is enabled
		/// </summary>
		/// <returns></returns>
		public bool IsTestTrackIntegrationEnabled()
		{
			return _solutionCache.IsTestTrackIntegrationEnabled();
		}
		/// <summary>
		/// This function returns true if the file is in the excluded file list
		/// </summary>
		/// <param name="file"/><returns>true if the file is excluded</returns>
		public bool isFileExcluded(string file)
		{
			return _solutionCache.isFileExcluded(file);
		}
		/// <summary>
		/// This function adds a file to the excluded file list
		/// </summary>
		/// <param name="file"/>
		public void AddFileToExcludedList(string file)
		{
			_solutionCache.AddFileToExcludedList(file);
		}
		/// <summary>
		/// This function excludes files from Surround 
		/// </summary>
		/// <param name="filenames"/>
		public void ExcludeFromSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			_solutionCache.ExcludeFromSurround(filenames, ref selectedNodes);
		}
		/// <summary>
		/// This function binds excluded files to Surround
		/// </summary>
		/// <param name="filenames"/>
		public void BindToSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
		{
			_solutionCache.BindToSurround(filenames, ref selectedNodes);
		}
		/// <summary>
		/// This function gets all of the files in the excluded file list
		/// </summary>
		/// <param name="filenames"/>
		public void getExcludedFilesList(ref List<string> filenames)
		{
			_solutionCache.getExcludedFilesList(ref filenames);
		}
		
		#region Error/Exception Handling
		/// <summary>
		/// This is an access point to the Activity Log
		/// </summary>
		public IVsActivityLog Logger
		{
			get
			{
				// A failed lookup is caught and leaves null. The lookup is retried on each access
				// until it succeeds, and callers skip logging while it is null.
				if (_log == null)
				{
					try
					{
						_log = Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
					}
					catch
					{
						_log = null;
					}
				}
				return _log;
			}
		}
		/// <summary>
		/// This is the function to use to log a general message
		/// </summary>
		/// <param name="sMessage">The message to log</param>
		public void LogMessage(string sMessage)
		{
			if (Logger != null)
			{
				// The source label is ToString(). The class does not override it, so the label is
				// the full type name.
				Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION, this.ToString(), sMessage);
			}
		}
		/// <summary>
		/// This is the function to use to log an error
		/// </summary>
		/// <param name="sError">The error to log.</param>
		public void LogError(string sError)
		{
			if (Logger != null)
			{
				Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR, this.ToString(), sError);
			}
		}
		/// <summary>
		/// This function is used when an exception is caught
		/// </summary>
		/// <param name="exception"></param>
		public void LogException(Exception exception)
		{
			if (exception != null)
			{
				// The entry holds the exception message and its stack trace, separated by a
				// newline, and is logged as an error.
				string sError = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
				LogError(sError);
			}
		}

		/// <summary>
		/// Each pending-changes wrapper below catches and logs every exception, so a window failure
		/// never escapes into the shell event that called it.
		/// </summary>
		void UpdatePendingChangesToolWindow()
		{
			try
			{
				_provider.UpdatePendingChangesToolWindow(false);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		void UpdatePendingChangesToolWindow(IVsProject2 project)
		{
			try
			{
				// Passes an empty file list and the single project, so the window updates for that
				// project as a whole.
				_provider.UpdatePendingChangesToolWindow(new List<String>(), new IVsProject[] { project });
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		void ClearPendingChangesToolWindow()
		{
			try
			{
				_provider.ClearPendingChangesToolWindow();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		void HidePendingChangesToolWindow()
		{
			try
			{
				_provider.HidePendingChangesToolWindow();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		void ShowPendingChangesToolWindow(bool bNoRefresh)
		{
			try
			{
				_provider.ShowPendingChangesToolWindow(bNoRefresh);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		void LoadPendingChangesWindowSettings()
		{
			try
			{
				_provider.LoadPendingChangesWindowSettings();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}
		#endregion
		#endregion // SSCMVSPAdapter Implementation
	}
}
