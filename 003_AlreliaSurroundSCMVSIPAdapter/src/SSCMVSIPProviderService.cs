/*
 * Acts as the Visual Studio source control provider for Surround SCM. It receives solution,
 * project, document-tracking and edit/save query events from the IDE and turns them into work on
 * the shared SSCMVSIPCache, which holds solution, project and file control states and runs the
 * Surround commands. The constructor subscribes to solution and project-document events, and
 * Dispose unsubscribes them with the stored cookies. Opening a solution fills the cache from the
 * loaded projects, using the LoadingControlled lists that outside code sets beforehand, then
 * refreshes statuses, glyphs and the pending-changes window; closing sets _solutionIsClosing so
 * per-project handlers stand down until OnAfterCloseSolution clears the cache. Edit and save
 * queries use the cached control status and may check files out, prompt the user or allow
 * in-memory edits, while file removals are queued per hierarchy and sent to Surround at the end of
 * a HandsOffFiles/HandsOnFiles batch or right after a single removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;


using System.Globalization;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
	/// This command service implements the provider interface.
	/// This service is responsible for handling events from Visual Studio's solution explorer and for responding
	/// to events by making SCC 1.1 compliant calls to the Surround SCM VS Adapter.
	/// </summary>
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
	public class SSCMVSIPProviderService : IVsSccProvider, IVsSccManager2, IVsSccManagerTooltip, IVsSolutionEvents, IVsSolutionEvents2,
		IVsSolutionEvents3, IVsSolutionEvents4, IVsQueryEditQuerySave2, IVsTrackProjectDocumentsEvents2,
		IVsTrackProjectDocumentsEvents3, IVsSccAddWebProjectFromSourceControl, IVsSccControlNewSolution,
		IVsSccEnlistmentPathTranslation, IVsSccGlyphs, IVsSccGlyphs2, IVsSccOpenFromSourceControl,
		IVsSccProjectEnlistmentChoice, IVsSccProjectEnlistmentFactory, IVsSccProjectProviderBinding, IVsSccToolsOptions,
		IVsToolWindowFactory, IVsSccVirtualFolders
	{
		// Member variables

		private uint _vsSolutionEventsCookie;
		/// <summary>
		/// Cookies returned by the Advise calls in the constructor; Dispose passes them back to
		/// unadvise and then sets them to VSCOOKIE_NIL, so a second Dispose call does nothing.
		/// </summary>
		private uint _tpdTrackProjectDocumentsCookie;
		
		/// <summary>
		/// Number of entries in the default source control glyph list; CustomSCCMonikers starts its
		/// values here so custom glyph indices come right after the defaults, for example
		/// Custom_PendingAdd is 12.
		/// </summary>
		private const int DefaultSCCMonikersListSize = 12;

		/// <summary>
		/// Set by SetActive and cleared by SetInactive; while false, AnyItemsUnderSourceControl
		/// reports no controlled items whatever the cache holds.
		/// </summary>
		private bool _active = false;
		private SSCMVSIPProvider _provider = null;

		/// <summary>
		/// Repository location of a solution being opened from source control, set from outside
		/// through LoadingControlledSolutionLocation. A non-empty value makes OnAfterOpenSolution
		/// register the solution and its solution folders as controlled; it is reset to empty after
		/// open, merge and close.
		/// </summary>
		private string _loadingControlledSolutionLocation = "";
		/// <summary>
		/// Parallel lists describing the projects of a solution being opened from source control:
		/// the same index in the unique-names list and the paths list refers to one project, and
		/// AddProjectsToCache finds a project's repository path by the index of its
		/// solution-relative file name.
		/// </summary>
		private List<string> _loadingControlledProjectNames = new List<string>();
		private List<string> _loadingControlledProjectUniqueNames = new List<string>();
		private List<string> _loadingControlledProjectPaths = new List<string>();

		/// <summary>
		/// Lower-cased document paths the user has already approved for in-memory editing;
		/// QueryEditFiles lets these through as in-memory edits without asking again, and
		/// OnAfterCloseSolution empties the table.
		/// </summary>
		private Hashtable _approvedForInMemoryEdit = new Hashtable();

		/// <summary>
		/// Cache of solution, project and file control states used by every handler here; it is
		/// created in the constructor and not replaced afterwards, only cleared through ClearCache.
		/// </summary>
		private SSCMVSIPCache _solutionCache = null;

		/// <summary>
		/// True from OnBeforeCloseSolution until OnAfterCloseSolution; OnBeforeCloseProject and
		/// UnregisterSccProject check it to skip per-project check-in, refreshes and tool-window
		/// updates while the whole solution is closing.
		/// </summary>
		private bool _solutionIsClosing = false;
		/// <summary>
		/// Re-entrance guard for OnAfterOpenSolution; a nested call still rebuilds the cache but
		/// skips the get-latest step.
		/// </summary>
		private bool _solutionIsOpening = false;

		//bulk add/edit operation stuff
		private bool _bulkOperation_IsAllowed = false;
		/// <summary>
		/// Last answer from the remove-confirmation prompt as an SSCMButtonID2 value, with -1
		/// meaning no answer yet. While _bulkOperation_IsAllowed is true, a Yes to All, No or
		/// Cancel answer is reused for later files; HandsOnFiles and OnAfterRemoveFiles reset it to
		/// -1.
		/// </summary>
		private int _bulkOperation_PromptResult = -1;
		/// <summary>
		/// Files confirmed for removal from Surround, keyed by hierarchy with a List&lt;string&gt;
		/// value. OnQueryRemoveFiles appends to it, and HandsOnFiles or OnAfterRemoveFiles runs
		/// ExecRemove for each entry and then empties it.
		/// </summary>
		private Hashtable _bulkOperation_RemoveFiles = new Hashtable();

        //Bulk Remove instances
        private SSCMVSIPSolutionCloseManager _solutionManager = null;
        /// <summary>
        /// Activity log service, fetched on first use by the Logger property; stays null while the
        /// service cannot be obtained.
        /// </summary>
        private IVsActivityLog _log = null;

		/// <summary>
		/// The standard constructor needed by provider services.
		/// </summary>
		public SSCMVSIPProviderService(SSCMVSIPProvider provider)
		{
			// The cache and the close manager are built before the Advise calls below, so both
			// exist before any event handler in this class can run and use them.
			_provider = provider;
			_solutionCache = new SSCMVSIPCache(this);
            _solutionManager = new SSCMVSIPSolutionCloseManager(this);

			// Hook up to the events that we are interested in    
			IVsSolution solution = _provider.GetSolution();
			// Subscribes this object to solution open, close and project load events; the cookie
			// is kept for Dispose.
			solution.AdviseSolutionEvents(this, out _vsSolutionEventsCookie);

			IVsTrackProjectDocuments2 trackProjDocs = _provider.GetTrackProjectDocuments();
			// Subscribes to project document add, remove and rename notifications and to the
			// hands-off and query-batch calls handled in the IVsTrackProjectDocumentsEvents
			// regions.
			trackProjDocs.AdviseTrackProjectDocumentsEvents(this, out _tpdTrackProjectDocumentsCookie);
		}

		/// <summary>
		/// Returns the same object as the SolutionCache and Cache properties; all three expose the
		/// one cache built in the constructor.
		/// </summary>
		public SSCMVSIPCache GetSolutionCache()
		{
			return this.SolutionCache;
		}

		public SSCMVSIPCache SolutionCache
		{
			get {return this._solutionCache;}
		}

		public void Dispose()
		{
			// Each subscription is undone only if its cookie is still live, so calling Dispose a
			// second time does nothing.
			if (this._vsSolutionEventsCookie != (uint)VSConstants.VSCOOKIE_NIL)
			{
				IVsSolution solution = _provider.GetSolution();
				solution.UnadviseSolutionEvents(this._vsSolutionEventsCookie);
				this._vsSolutionEventsCookie = (uint)VSConstants.VSCOOKIE_NIL;
			}
			if (this._tpdTrackProjectDocumentsCookie != (uint)VSConstants.VSCOOKIE_NIL)
			{
				IVsTrackProjectDocuments2 trackProjDocs = _provider.GetTrackProjectDocuments();
				trackProjDocs.UnadviseTrackProjectDocumentsEvents(this._tpdTrackProjectDocumentsCookie);
				this._tpdTrackProjectDocumentsCookie = (uint)VSConstants.VSCOOKIE_NIL;
			}
		}

		#region IVsSccProvider Members

		/// <summary>
		/// Reports 1 only when the provider is active and the cache says at least one item is
		/// controlled; an inactive provider always reports 0.
		/// </summary>
		public int AnyItemsUnderSourceControl(out int pfResult)
		{
			if (!this._active)
			{
				pfResult = (int)0;
			}
			else
			{
				pfResult = this._solutionCache.AnyItemsUnderSourceControl() ? 1 : 0;
			}
			
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Called when this provider becomes the active one. The solution hierarchy is stored on
		/// the cache first, then AddProjectsToCache rebuilds the project entries, and only then is
		/// command enabling updated so it sees the filled cache; pending-changes window settings
		/// are loaded last.
		/// </summary>
		public int SetActive()
		{
			_active = true;

			IVsHierarchy sHier = _provider.GetSolutionHierarchy();
			if (sHier != null) _solutionCache.SolutionObject.SolutionHierarchy = sHier;

			AddProjectsToCache();
			
			//update command-enabling for package
			Provider.UpdateCommandEnabling();

            LoadPendingChangesWindowSettings();

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Clears the active flag before updating command enabling so commands reflect the inactive
		/// state, then hides the pending-changes window; the cache contents are left as they are.
		/// </summary>
		public int SetInactive()
		{
			_active = false;

			//update command-enabling for package
			Provider.UpdateCommandEnabling();

            HidePendingChangesToolWindow();

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Browsing for a project is not offered; C# requires the out parameters to be assigned
		/// even when E_NOTIMPL is returned.
		/// </summary>
		public int BrowseForProject(out string pbstrDirectory, out int pfOK)
		{
			pbstrDirectory = null;
			pfOK = 0;
			return VSConstants.E_NOTIMPL;
		}

		public int CancelAfterBrowseForProject()
		{
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		/// Always reports the provider as installed.
		/// </summary>
		public int IsInstalled(out int pbInstalled)
		{
			pbInstalled = 1;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Fills rgsiGlyphs for each of the cFiles paths; rgdwSccStatus is left untouched. Per
		/// file: an uncontrolled solution gives the invalid-status glyph; working disconnected
		/// gives the glyph the glyph manager derives from the path alone; otherwise the cached
		/// status decides. A cached invalid status marks a file the cache does not know, shown as
		/// pending add unless a non-local web project lists it. A glyph index of 0 from the manager
		/// is also shown as pending add.
		/// </summary>
		public int GetSccGlyph([In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)] string[] rgpszFullPaths, [Out, MarshalAs(UnmanagedType.LPArray)] VsStateIcon[] rgsiGlyphs, [Out, MarshalAs(UnmanagedType.LPArray), ComAliasName("Microsoft.VisualStudio.Interop.uint[]")] uint[] rgdwSccStatus)
		{
			for (int i = 0; i < cFiles; i++)
			{
                if (!SolutionCache.IsSolutionControlled())
                {
                    rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID); //invalid file status
                }
                else if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileInDisconnectedMode(rgpszFullPaths[i]);
                }
                else
                {
				    SSCMVSIPFileStatus cachedFileStatus = _solutionCache.GetFileStatusForFile(rgpszFullPaths[i]);

                    if (SolutionCache.IsSolutionControlled() && cachedFileStatus == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
                    {
                        bool isRemoteWebFile = false;
                        // A file listed in a web project that is not local keeps the invalid
                        // glyph; only files outside such projects get the pending-add glyph.
                        foreach(SSCMVSIPCachedProjectObject proj in _solutionCache.ProjectObjects.Values)
                        {
                            if(proj.IsWebProject && !proj.IsLocalWebProject && proj.ProjectFileObjects.ContainsKey(rgpszFullPaths[i]))
                            {
                                rgsiGlyphs[i] = (VsStateIcon)SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(SSCMVSIPFileStatus.VSIP_STATUS_INVALID);
                                isRemoteWebFile = true;
                                break;
                            }
                        }
					
                        if (!isRemoteWebFile)
                            rgsiGlyphs[i] = (VsStateIcon)CustomSCCMonikers.Custom_PendingAdd; //File has not been added to SSCM yet. Let's display the plus icon over the file.
                    }
                    else
                    {
                        // The glyph manager maps a status to an image index; 0 is treated like an
                        // unknown file and replaced with the pending-add glyph.
                        uint glyphID = SSCMVSIPGlyphManager.GetGlyphIndexForFileStatus(cachedFileStatus);
                        if (glyphID == 0)
                        {
                            rgsiGlyphs[i] = (VsStateIcon)CustomSCCMonikers.Custom_PendingAdd; //File has not been added to SSCM yet. Let's display the plus icon over the file.
                        }
                        else
                        {
                            rgsiGlyphs[i] = (VsStateIcon)glyphID;
                        }
                    }
                }
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Maps a raw SCC status by exact match: only a value equal to SCC_STATUS_CHECKEDOUT or
		/// SCC_STATUS_CONTROLLED gets an icon, so a combined value such as CONTROLLED | CHECKEDOUT
		/// (1 | 2 = 3) falls to the blank icon.
		/// </summary>
		public int GetSccGlyphFromStatus([In] uint dwSccStatus, [Out] VsStateIcon[] psiGlyph)
		{
			switch (dwSccStatus)
			{
			    case (uint)__SccStatus.SCC_STATUS_CHECKEDOUT: //checked out
				    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
				    break;
			    case (uint)__SccStatus.SCC_STATUS_CONTROLLED:
				    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
				    break;
			    default:
				    psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
				    break;
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Records a project, or the solution when pscp2Project is null, as controlled in the
		/// cache. A provider name that differs from this provider's gets E_FAIL and changes
		/// nothing. File statuses start as VSIP_STATUS_INVALID; it is the control status
		/// scsControlled that marks the item as controlled.
		/// </summary>
		public int RegisterSccProject([In] IVsSccProject2 pscp2Project, [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccProjectName, [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccAuxPath, [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccLocalPath, [In, MarshalAs(UnmanagedType.LPWStr)] string pszProvider)
		{
			if (pszProvider.CompareTo(_provider.ProviderName) != 0)
			{
				return VSConstants.E_FAIL;
			}
			else
			{
                if (pscp2Project == null)//register the solution
                {
                    // For the solution, pszSccProjectName becomes its repository path; its name
                    // and file path come from the open solution rather than from the arguments.
                    _solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
                    _solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
                    _solutionCache.SolutionObject.SolutionRepoPath = pszSccProjectName;
                    _solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                    _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
                }
                else
                {
                    IVsHierarchy pHierarchy = pscp2Project as IVsHierarchy;
                    // Removing before adding lets a project registered again get a fresh entry
                    // built from its current file list, with every file marked controlled.
                    _solutionCache.RemoveProjectFromSolution(pHierarchy); //if necessary remove the project from the Surround repository

                    //create a new project for the Surround repository
                    _solutionCache.AddProjectToCache(pHierarchy, pszSccProjectName, _provider.GetProjectFileName(pscp2Project, false), SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
                    IList<string> projFileList = _provider.GetProjectFiles(pscp2Project);
                    foreach (string file in projFileList)
                    {
                        _solutionCache.AddFileToProjectCache(pHierarchy, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
                    }
					// Project mappings are reset only after the project and all its files are in
					// the cache.
					_solutionCache.ExecResetProjectMappings();
                }
			}
			return VSConstants.S_OK;
		}

		/// <summary>
		/// A null argument unregisters the solution by marking it uncontrolled; for a project the
		/// cache entry is removed and the cache's return value is passed back as the HRESULT. The
		/// pending-changes window is updated only outside a solution close, where
		/// OnAfterCloseSolution clears it instead.
		/// </summary>
		public int UnregisterSccProject([In] IVsSccProject2 pscp2Project)
		{

			int ret = 0;
			if (pscp2Project == null)
			{
				_solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
				_solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
			}
			else
			{
				IVsHierarchy pHierarchy = pscp2Project as IVsHierarchy;
				ret = _solutionCache.RemoveProjectFromSolution(pHierarchy);
			}

            if (!_solutionIsClosing)
                UpdatePendingChangesToolWindow(pscp2Project as IVsProject2);

			return ret;
		}

		/// <summary>
		/// A node with no files returns an empty tooltip and S_OK; otherwise SSCMVSIPToolTipManager
		/// supplies the text for the cached status of the node's first file.
		/// </summary>
		public int GetGlyphTipText([In] IVsHierarchy phierHierarchy, [In] uint itemidNode, out string pbstrTooltipText)
		{
			pbstrTooltipText = "";

			IList<string> nodeFiles = _provider.GetNodeFiles(phierHierarchy, itemidNode);

			if (nodeFiles.Count == 0) return VSConstants.S_OK;

			//Note that this supports only one file per project nodes
			SSCMVSIPFileStatus fileStatus = _solutionCache.GetFileStatusForFile(nodeFiles[0]);

		    pbstrTooltipText = SSCMVSIPToolTipManager.GetToolTipForFileStatus(fileStatus);
			
			return VSConstants.S_OK;
		}

		#endregion

		#region IVsSolutionEvents Members

		/// <summary>
		/// Resets per-solution state once the close has finished: the dirty-properties flag, the
		/// pending solution location, the in-memory approvals and the closing flag, then clears the
		/// cache and the pending-changes window. Clearing _solutionIsClosing here ends the stretch
		/// begun in OnBeforeCloseSolution.
		/// </summary>
		public int OnAfterCloseSolution([In] object pUnkReserved)
		{
            _provider.SolutionHasDirtyProps = false;
			_loadingControlledSolutionLocation = "";
			_approvedForInMemoryEdit.Clear();
			_solutionIsClosing = false;
			ClearCache();

            ClearPendingChangesToolWindow();
            
            return VSConstants.S_OK;
		}

		public int OnAfterLoadProject([In] IVsHierarchy pStubHierarchy, [In] IVsHierarchy pRealHierarchy)
		{
			return VSConstants.S_OK;
		}

        /// <summary>
        /// Handles a project that was opened or added; fAdded is 1 for a project added to an
        /// already open solution. An added solution folder in a controlled solution is registered
        /// and a full refresh runs; any other added project enters the cache as uncontrolled. With
        /// fAdded 0 only the status refresh at the end can run, and it runs only with a valid
        /// connection and at least one controllable object.
        /// </summary>
        public int OnAfterOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
        {
            try
            {
                if (_provider.IsSolutionFolderProject(pHierarchy) && fAdded == 1)
                {
                    IVsHierarchy sHier = _provider.GetSolutionHierarchy();
                    if (IsProjectControlled(null))
                    {
                        IVsSccProject2 sccProject2 = pHierarchy as IVsSccProject2;
                            // The solution folder is registered with the solution file path as its
                            // SCC project name.
                            RegisterSccProject(sccProject2, _solutionCache.SolutionObject.SolutionFilePath, "", "", _provider.ProviderName);
                            ExecRefresh();
                    }
                }
                else
                {
                    if (fAdded == 1)
                    {
                        // Update our cache of project
                        string projectName = _provider.GetProjectName(pHierarchy);

                        IVsSccProject2 sccProject2 = pHierarchy as IVsSccProject2;
                        if (sccProject2 != null)
                        {
                            string projectPath = _provider.GetProjectFileName(sccProject2, false);
                            // A newly added project enters the cache with a not-controlled file
                            // status and an uncontrolled control status, and binding info is
                            // refreshed right after.
                            _solutionCache.AddProjectToCache(pHierarchy, projectName, projectPath, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);

							_solutionCache.ExecRefreshBindingInfo();
                        }
                    }
                }

                // Refresh statuses
                if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && _solutionCache.DoesControllableObjectExist())
                {
                    // The as-cast gives null if GetProjectFiles returns some other IList type;
                    // only the project itself, with item id 0, is passed as the node to refresh.
                    List<string> projFiles = _provider.GetProjectFiles(pHierarchy as IVsSccProject2) as List<string>;
                    IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
                    VSITEMSELECTION anode;
                    anode.pHier = pHierarchy;
                    anode.itemid = 0;
                    nodes.Add(anode);
                    ExecRefresh(projFiles, ref nodes);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                throw ex;
            }

            return VSConstants.S_OK;
        }

		/// <summary>
		/// Rebuilds the cache entry of every loaded controllable project. A project whose
		/// solution-relative file name appears in LoadingControlledProjectUniqueNames is entered as
		/// controlled and given the repository path at the same index of
		/// LoadingControlledProjectPaths; the rest enter as uncontrolled. Example: unique names
		/// ["A\A.csproj", "B\B.csproj"] and paths ["$/r/A", "$/r/B"] give project B the repository
		/// path "$/r/B". File entries are added only for projects the cache then reports as
		/// controlled.
		/// </summary>
		public void AddProjectsToCache()
		{
			Hashtable projectsHash = _provider.GetLoadedControllableProjectsEnum();

			foreach (IVsHierarchy pHierarchy in projectsHash.Keys)
			{
				string pathFromSolutionDir = _provider.GetRelativeProjectFileNameToSolution(pHierarchy);
				// List<string>.Contains compares ordinally, so the solution-relative name must
				// match the stored unique name exactly, including case.
				bool bLoadingControlled = _loadingControlledProjectUniqueNames.Contains(pathFromSolutionDir);

				string pszProjectName = _provider.GetProjectName(pHierarchy);
				// The direct cast throws InvalidCastException for a hierarchy without
				// IVsSccProject2, which ends the loop for all remaining projects.
				IVsSccProject2 sccProject2 = (IVsSccProject2)pHierarchy;
				string pszProjectPath = _provider.GetProjectFileName(sccProject2, false);

				SSCMVSIPCachedProjectObject projObject = null;

				if (bLoadingControlled)
				{
					_solutionCache.RemoveProjectFromSolution(pHierarchy); //if necessary remove the project from the Surround repository
					_solutionCache.AddProjectToCache(pHierarchy, pszProjectName, pszProjectPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);

					projObject = _solutionCache.ProjectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
					if (projObject != null)
					{
						// IndexOf uses the same ordinal match as Contains above, so the path taken
						// is the one stored at this project's position in the parallel list.
						string actualPath = _loadingControlledProjectPaths[_loadingControlledProjectUniqueNames.IndexOf(pathFromSolutionDir)];
						projObject.ProjectRepoPath = actualPath;
					}
				}
				else
				{
					_solutionCache.RemoveProjectFromSolution(pHierarchy); //if necessary remove the project from the Surround repository
					_solutionCache.AddProjectToCache(pHierarchy, pszProjectName, pszProjectPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
				}


				// Checks the cache after the entry was added above, so the control status chosen
				// there decides whether the file entries are created.
				if (IsProjectControlled(pHierarchy))
				{
					IList<string> projFileList = _provider.GetProjectFiles((IVsSccProject2)pHierarchy);
					foreach (string file in projFileList)
					{
						_solutionCache.AddFileToProjectCache(pHierarchy, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);
					}
				}
			}
		}

		/// <summary>
		/// Builds the cache for a newly opened solution. In order: cache all projects; register the
		/// solution and its solution folders when a controlled location was supplied, otherwise
		/// record the solution as uncontrolled; store the solution hierarchy; then, if anything
		/// controllable exists, refresh statuses, show the pending-changes window, optionally get
		/// latest and refresh bindings. The loading lists are cleared at the end so a later open
		/// does not reuse them, and _solutionIsOpening is reset on both the normal and the
		/// exception path.
		/// </summary>
		public int OnAfterOpenSolution([In] object pUnkReserved, [In] int fNewSolution)
		{
			//check for re-entrance
			bool bReentering = false;
			// A call arriving while an open is already running is marked re-entering; it still
			// runs fully but skips the get-latest step, and its reset of _solutionIsOpening at the
			// end also ends the outer call's guard.
			if (_solutionIsOpening) bReentering = true;
			else _solutionIsOpening = true;

			try
			{//handle project files
				//create a project for the solution 
                AddProjectsToCache();

				//get any connection info
                IVsHierarchy sHier;
				if (_loadingControlledSolutionLocation.Length > 0)
				{
                    // The supplied location becomes the repository path of the solution and of
                    // every solution folder that implements IVsSccProject2.
                    RegisterSccProject(null, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);

                    Hashtable solutionFolders = _provider.GetSolutionFoldersEnum();
                    foreach (IVsHierarchy pFolder in solutionFolders.Keys)
                    {
                        IVsSccProject2 sccP2 = pFolder as IVsSccProject2;
                        if (sccP2 != null) RegisterSccProject(sccP2, _loadingControlledSolutionLocation, "", "", _provider.ProviderName);
                    }
				}
                else
                {
                    _solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
                    _solutionCache.SolutionObject.SolutionFilePath = _provider.GetSolutionFileName();
					_solutionCache.SolutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                    _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                }
				
                // Allow the solution cache to keep track of the Solution COM object
                sHier = _provider.GetSolutionHierarchy();
                if (sHier != null) _solutionCache.SolutionObject.SolutionHierarchy = sHier;

				if (_solutionCache.DoesControllableObjectExist())
				{
					_solutionCache.ExecRefresh();

                    LoadPendingChangesWindowSettings();
                    ShowPendingChangesToolWindow(true);

					// Get latest runs only when the user option asks for it and this is not a
					// nested call.
					if (SSCMVSIPProvider.UserOptions.GetEverythingOnOpen && bReentering == false)
					{//get latest if requested
						
						//Build list of projects and files to get latest
						bool anyWebProjects = false;
                        List<string> getFiles = new List<string>();

                        // The list holds the solution file if it is controlled, then, for each
                        // controlled project, its project file and each of its files whose cached
                        // control status is not uncontrolled.
                        if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
							getFiles.Add(_solutionCache.SolutionObject.SolutionFilePath);
                        }
                        foreach (SSCMVSIPCachedProjectObject proj in _solutionCache.ProjectObjects.Values)
                        {
                            if (proj.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                getFiles.Add(proj.ProjectFilePath);
                                foreach (string file in proj.ProjectFileObjects.Keys)
                                {
                                    SSCMVSIPLockableCachedObject lockObject = proj.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                                    if (lockObject != null && lockObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                                    {
                                        getFiles.Add(file);
                                    }
                                }
                                // Any web project among the controlled projects, local or not,
                                // makes the provider refresh folders after the get.
                                if (proj.IsWebProject || proj.IsLocalWebProject)
                                    anyWebProjects = true;
                            }
                        }

                        IntPtr pWindow = _provider.GetMainWindowPtr();
						IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
                        ExecGet(pWindow, getFiles, true, ref nodes);

						if (anyWebProjects)
							_provider.RefreshFolders();
					}

                    ExecRefreshBindingInfo(_provider.GetMainWindowPtr());
				}
                else
                {
                    // With nothing controllable only the glyphs of the major nodes and the
                    // pending-changes window are refreshed.
                    _provider.RefreshNodesGlyphs(_provider.GetAllMajorNodes());
                    UpdatePendingChangesToolWindow();
                }
			

				//clear data
				_loadingControlledSolutionLocation = "";
				_loadingControlledProjectUniqueNames.Clear();
				_loadingControlledProjectPaths.Clear();
				_loadingControlledProjectNames.Clear();

                // Project mappings are reset only when the connection is valid.
                if (SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection)
                {
                    _solutionCache.ExecResetProjectMappings();
                }
			}

            catch (Exception ex)
            {
                _solutionIsOpening = false;
                LogException(ex);
                throw ex;
            }

			_solutionIsOpening = false;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Runs only outside a solution close, since OnBeforeCloseSolution does its own
		/// solution-wide check-in. With the check-in-on-close option and a controlled project, it
		/// gathers checked-out files as changes and uncontrolled files as additions; a project that
		/// is itself uncontrolled inside a controlled solution is offered whole as new. When
		/// fRemoved is 1 the project's entry is dropped from the cache and its files are refreshed.
		/// </summary>
		public int OnBeforeCloseProject([In] IVsHierarchy projectHier, [In] int fRemoved)
		{
			if (!_solutionIsClosing)
			{
				//Check in if necessary
				if (SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose && _solutionCache.IsProjectControlled(projectHier))
				{
					string comments = "";

					Hashtable changedFiles = new Hashtable();
					Hashtable newFiles = new Hashtable();
					List<string> modifiedFiles = new List<string>();

					SSCMVSIPCachedProjectObject projObject = _solutionCache.ProjectObjects[projectHier] as SSCMVSIPCachedProjectObject;

					if (projObject != null)
					{

						List<string> checkedOutFiles = new List<string>();
						List<string> addedFiles = new List<string>();

						if (projObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
						{
							if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
							{
								addedFiles.Add(projObject.ProjectFilePath);
								IList<string> projFiles = _provider.GetProjectFiles((IVsSccProject2)projectHier);
								addedFiles.AddRange(projFiles);
							}
							else
							{
								return VSConstants.S_OK;
							}
						}
						else
						{
							if (projObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
							{
								checkedOutFiles.Add(projObject.ProjectFilePath);
							}

							foreach (string file in projObject.ProjectFileObjects.Keys)
							{
								SSCMVSIPLockableCachedObject lockObject = projObject.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
								if (lockObject != null)
								{
									if (lockObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
									{
										checkedOutFiles.Add(file);
									}
									else if (lockObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
									{
										addedFiles.Add(file);
									}
								}
							}
						}

						// Each table maps the project hierarchy to a list of paths; modifiedFiles
						// is the flat union used to decide whether to commit at all and to build
						// the dialog's node table.
						if (checkedOutFiles.Count > 0)
						{
							changedFiles.Add(projectHier, checkedOutFiles);
							modifiedFiles.AddRange(checkedOutFiles);
						}

						if (addedFiles.Count > 0)
						{
							newFiles.Add(projectHier, addedFiles);
							modifiedFiles.AddRange(addedFiles);
						}
					}

					if (modifiedFiles.Count > 0)
					{
						bool bShowDialog = true;

						// When NoShowCheckIn is set no dialog appears and the gathered tables are
						// committed as they are; with the dialog, OK replaces them with the user's
						// selection and Cancel skips the commit.
						if (SSCMVSIPProvider.UserOptions.NoShowCheckIn == false)
						{
							Hashtable nodes = _provider.GetTableOfNodesFromStringList(modifiedFiles);
							IVsSolution sol = _provider.GetSolution();
							SSCMVSIPCheckInDialog dialog = new SSCMVSIPCheckInDialog();
							dialog.SetProvider(_provider);
							dialog.Initialize(_solutionCache, sol, nodes, false, false);
							dialog.ShowDialog();

							if (dialog.DialogResult.Equals(DialogResult.OK))
							{
								comments = dialog.Comments;
								// Choosing the dialog's silent option stores NoShowCheckIn in the
								// registry, so later closes commit without asking.
								if (dialog.SilentOption)
								{
									SSCMVSIPProvider.UserOptions.NoShowCheckIn = dialog.SilentOption;
									SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
								}

								changedFiles = dialog.FilesCheckedOut;
								newFiles = dialog.FilesAdded;
							}
							else
							{
								bShowDialog = false;
							}
						}

						if (bShowDialog)
						{
							IntPtr pWindow = _provider.GetMainWindowPtr();
							IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
							// KeepItemsCheckedOut is passed here and is also ORed in again inside
							// ExecCommitChanges.
							ExecCommitChanges(pWindow, changedFiles, newFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, comments, ref selectedNodes);
						}
					}
				}
				// The project's file list and node are captured before its cache entry is removed,
				// then used to refresh those files and the pending-changes window.
				if (fRemoved == 1)
				{
					List<string> filesToRemove = _provider.GetProjectFiles(projectHier as IVsSccProject2) as List<string>;
					IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
					VSITEMSELECTION anode;
					anode.pHier = projectHier;
					anode.itemid = 0;
					nodes.Add(anode);
					
					_solutionCache.RemoveProjectFromSolution(projectHier);
					ExecRefresh(filesToRemove, ref nodes);

                    UpdatePendingChangesToolWindow(projectHier as IVsProject2);
				}
				

			}
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Sets _solutionIsClosing first so the project-close and unregister handlers that run
		/// during the close skip their own work. Then saves the pending-changes window settings,
		/// optionally checks everything in through one dialog, and unregisters the solution folders
		/// and the solution. Any exception goes to the provider's handler and S_FALSE is returned;
		/// the closing flag stays set until OnAfterCloseSolution.
		/// </summary>
		public int OnBeforeCloseSolution([In] object pUnkReserved)
		{
			_solutionIsClosing = true;

			try
			{
                
                _provider.SavePendingChangesWindowSettings();
                
				//Check in if necessary
				if (SSCMVSIPProvider.UserOptions.CheckInEverythingOnClose && _solutionCache.DoesControllableObjectExist())
				{
					//Check in the solution first if it is checked out, it should not be checked in separately

					string comments = "";
					Hashtable changedFilesTable = new Hashtable();
					Hashtable newFilesTable = new Hashtable();
					List<string> allFiles = new List<string>();
					// The solution file is listed under the solution hierarchy only when the
					// solution itself is checked out.
					if (_solutionCache.SolutionObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
					{
						List<string> changedFilesList = new List<string>();
						changedFilesList.Add(_solutionCache.SolutionObject.SolutionFilePath);
						IVsHierarchy sHier = Provider.GetSolutionHierarchy();
						changedFilesTable.Add(sHier, changedFilesList);
						allFiles.AddRange(changedFilesList);
					}
					foreach (IVsHierarchy pHierarchy in _solutionCache.ProjectObjects.Keys)
					{
						SSCMVSIPCachedProjectObject projObject = _solutionCache.ProjectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
						if (projObject != null)
						{
							List<string> addedFilesList = new List<string>();
							List<string> changedFilesList = new List<string>();

							if (projObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
							{
								if (_solutionCache.SolutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
								{
									addedFilesList.Add(projObject.ProjectFilePath);
									IList<string> projFiles = _provider.GetProjectFiles((IVsSccProject2)pHierarchy);
									addedFilesList.AddRange(projFiles);
								}
								else
								{
									// An uncontrolled project under an uncontrolled solution
									// contributes nothing.
									continue;
								}

							}
							else
							{
								if (projObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
								{
									changedFilesList.Add(projObject.ProjectFilePath);
								}
	
								foreach (string file in projObject.ProjectFileObjects.Keys)
								{
									SSCMVSIPLockableCachedObject lockObject = projObject.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
									if (lockObject != null)
									{
										if (lockObject.ControlStatus == SSCMVSIPControlStatus.scsCheckedOut)
										{
											changedFilesList.Add(file);
										}
										else if (lockObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
										{
											addedFilesList.Add(file);
										}
									}
								}
							}

							if (changedFilesList.Count > 0)
							{
								changedFilesTable.Add(pHierarchy, changedFilesList);
								allFiles.AddRange(changedFilesList);
							}

							if (addedFilesList.Count > 0)
							{
								newFilesTable.Add(pHierarchy, addedFilesList);
								allFiles.AddRange(addedFilesList);
							}
						}
					}

					//Pop up dialog if there were any files to be checked in 
					if (allFiles.Count > 0)
					{
						bool bShowDialog = true;

						if (SSCMVSIPProvider.UserOptions.NoShowCheckIn == false)
						{
							IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();

							// The dialog's node table is built from the root of every cached
							// project, not only the projects that have changes.
							foreach (IVsHierarchy s in SolutionCache.ProjectObjects.Keys)
							{
								VSITEMSELECTION pI;
								pI.itemid = VSConstants.VSITEMID_ROOT;
								pI.pHier = s as IVsHierarchy;
								nodes.Add(pI);
							}

							Hashtable tableOfNodes = Provider.GetTableOfNodesFromNodes(nodes);

							IVsSolution solution = _provider.GetSolution();
							SSCMVSIPCheckInDialog dialog = new SSCMVSIPCheckInDialog();
							dialog.SetProvider(_provider);
							dialog.Initialize(_solutionCache, solution, tableOfNodes, true, false);
							dialog.ShowDialog();

							if (dialog.DialogResult.Equals(DialogResult.OK))
							{
								comments = dialog.Comments;
								if (dialog.SilentOption)
								{
									SSCMVSIPProvider.UserOptions.NoShowCheckIn = dialog.SilentOption;
									SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
								}

								changedFilesTable = dialog.FilesCheckedOut;
								newFilesTable = dialog.FilesAdded;
							}
							else
							{
								bShowDialog = false;
							}
						}

						if (bShowDialog)
						{
							IntPtr pWindow = _provider.GetMainWindowPtr();
							IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
							ExecCommitChanges(pWindow, changedFilesTable, newFilesTable, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, comments, ref selectedNodes);
						}
					}
				}
				
				// Solution folders are unregistered before the solution; because
				// _solutionIsClosing is true, these calls skip the pending-changes window update.
				Hashtable newProjects = _provider.GetSolutionFoldersEnum();
				foreach (IVsHierarchy pFolder in newProjects.Keys)
				{
					IVsSccProject2 sccP2 = pFolder as IVsSccProject2;

					if (sccP2 != null) UnregisterSccProject(sccP2);
				}

				UnregisterSccProject(null);
			}
			catch (Exception exception)
			{
				Provider.HandleException(exception);
				return VSConstants.S_FALSE;
			}

			return VSConstants.S_OK;
		}

		public int OnBeforeUnloadProject([In] IVsHierarchy pRealHierarchy, [In] IVsHierarchy pStubHierarchy)
		{
			//this has been called in prep for removing some projects but maybe not all of them, 
			//so you can't really handle situations here, but instead need to wait until OnQueryCloseProject

			//ex. If we get this event for a solution folder, there will never be an onqueryclose project event
			return (VSConstants.S_OK);
		}

		/// <summary>
		/// While the close manager is blocking, SetCanceled is called and pfCancel is set to 1;
		/// otherwise pfCancel is left as passed in.
		/// </summary>
		public int OnQueryCloseProject([In] IVsHierarchy pHierarchy, [In] int fRemoving, [In] ref int pfCancel)
		{
			if (_solutionManager.ClosingBlocked())
			{
				_solutionManager.SetCanceled();
				pfCancel = 1;
			}		
		
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Same blocking rule as OnQueryCloseProject, applied to closing the whole solution.
		/// </summary>
		public int OnQueryCloseSolution([In] object pUnkReserved, [In] ref int pfCancel)
		{
            if (_solutionManager.ClosingBlocked())
			{
                _solutionManager.SetCanceled();
				pfCancel = 1;
			}
           
            return VSConstants.S_OK;
		}

		public int OnQueryUnloadProject([In] IVsHierarchy pRealHierarchy, [In] ref int pfCancel)
		{
            if (_solutionManager.ClosingBlocked())
			{
                _solutionManager.SetCanceled();
				pfCancel = 1;
			}
			return VSConstants.S_OK;
		}

		/// <summary>
		/// A merge clears any pending controlled-solution location so the next open does not
		/// register the solution with it.
		/// </summary>
		public int OnAfterMergeSolution([In] object pUnkReserved)
		{
			_loadingControlledSolutionLocation = "";
			return VSConstants.S_OK;
		}

		public int OnAfterClosingChildren([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterOpeningChildren([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeClosingChildren([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeOpeningChildren([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterAsynchOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterChangeProjectParent([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterRenameProject([In] IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Never objects to moving a project under a new parent.
		/// </summary>
		public int OnQueryChangeProjectParent([In] IVsHierarchy pHierarchy, [In] IVsHierarchy pNewParentHier, ref int pfCancel)
		{
			pfCancel = 0;
			return VSConstants.S_OK;
		}


		#endregion

		#region IVsQueryEditQuerySave2 Members

		public int BeginQuerySaveBatch()
		{
			return VSConstants.S_OK;
		}

		public int EndQuerySaveBatch()
		{
			return VSConstants.S_OK;
		}

		public int DeclareReloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		public int DeclareUnreloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		public int IsReloadable([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, out int pbResult)
		{
			pbResult = 1; // Always reloadable
			return VSConstants.S_OK;
		}

		public int OnAfterSaveUnreloadableFile([In, MarshalAs(UnmanagedType.LPWStr)] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Decides whether the IDE may edit each document. Verdicts and info flags of all files are
		/// ORed together; since QER_EditOK is 0 and QER_EditNotOK is 1, one refused file refuses
		/// the whole call, for example verdicts 0, 1, 0 combine to 1. Per file: files not on disk
		/// are allowed, paths already approved are allowed as in-memory edits, uncontrolled and
		/// checked-out files are allowed, and controlled files go through the OnEdit option, which
		/// may check out or prompt.
		/// </summary>
		public int QueryEditFiles(
			[In] uint rgfQueryEdit,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] uint[] rgrgf,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
			out uint pfEditVerdict,
			out uint prgfMoreInfo)
		{
			pfEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; // Assume edit approved
			prgfMoreInfo = (uint)0; // Zero additional information

			try
			{
				// Loop through all files and set the QEQS values for each of them
				for (int i = 0; i < cFiles; i++)
				{
					// Each file starts refused; a control status outside the three handled cases
					// leaves it refused.
					uint iEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
					uint iMoreInfo = (uint)0;

					// Check the status of the document
					SSCMVSIPControlStatus status = GetFileStatus(rgpszMkDocuments[i]);

					bool bFileExists = System.IO.File.Exists(rgpszMkDocuments[i]);
					bool bReadOnlyLocal = false;
					if (bFileExists)
					{
						bReadOnlyLocal = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
					}
					// A checked-out status on a read-only local file triggers a fresh status query
					// for that one file before the decision is made.
					if (bReadOnlyLocal && (status == SSCMVSIPControlStatus.scsCheckedOut))
					{
						//We possibly have a read-only file that wasn't downloaded or refreshed correctly when it got checked out
						//check the read-only attribute refresh the file statuses if the file is read-only
						List<string> filenames = new List<string>();
						filenames.Add(rgpszMkDocuments[i]);
						_solutionCache.QueryInfo(filenames);

						//get latest file status
						status = GetFileStatus(rgpszMkDocuments[i]);
					}

					if (!bFileExists)
					{
						iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; //if the file doesn't exist, let Visual Studio handle it
					}
					else if (_approvedForInMemoryEdit.ContainsKey(rgpszMkDocuments[i].ToLower()))
					{
						//The checkout has failed, and user approved anyway making it possible for the file to be edited in memory.
						iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
						iMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit; //file is edited in memory only
					}
					else
					{
						switch (status)
						{
							case SSCMVSIPControlStatus.scsControlled:
								// When this bit is set in rgfQueryEdit the file stays refused with
								// info 320, and no checkout or dialog happens.
								if ((rgfQueryEdit & 16u) != 0)
								{
									iMoreInfo = 320u; //Checkout information was not provided
								}
								else
								{
									int onEdit = SSCMVSIPProvider.UserOptions.OnEdit;

									// In-memory-edit mode never checks out; AllowItemsToBeEdited
									// chooses between an in-memory edit, remembered for later
									// queries, and a refusal.
									if (onEdit.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnEdit.ACTION_ALLOW_IN_MEMORY_EDIT))
									{
										if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
										{
											iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; //edit the file without checking it out
											iMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit; //file gets checked out when it is attempted to be saved

											_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
										}
										else
										{
											//user does not want to be able to edit uncheckedOut items
											iMoreInfo = 320u;
											iEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
										}
									}
									else if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
									{
										if (bReadOnlyLocal)
										{
											if (onEdit.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnEdit.ACTION_CHECKOUT) || MessageBox.Show("The file is read only.\n\nWould you like to check out the file for edit?", "Disconnected check out", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
											{
												List<string> lst = new List<string>();
												IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
												// Every document in the call, not only the current
												// one, is made writable and then refreshed.
												foreach (string name in rgpszMkDocuments)
												{
													System.IO.File.SetAttributes(name, System.IO.FileAttributes.Normal);
													lst.Add(name);
												}

												ExecRefresh(lst, ref selectedNodes);
												iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
											}
											else
											{
												iEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
											}
										}
										else
										{
											iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
										}
									}
									else
									{
										//Check out the file
										
										List<string> files = new List<string>();

										// Every document in the call goes into the checkout list,
										// so one controlled file starts a checkout of the whole
										// batch.
										foreach (string file in rgpszMkDocuments)
										{
											files.Add(file);
										}

										//
										//Comment the checkout
										//

										string comments = "";
										bool bShowDialog = true;
										// The dialog is shown only for the two prompt actions; any
										// other OnEdit value checks out at once with no comment.
										bool doCheckOut = onEdit.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnEdit.ACTION_PROMPT_WITH_COMMENTS) || onEdit.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnEdit.ACTION_PROMPT_WITHOUT_COMMENTS);
										if (doCheckOut)
										{
											Hashtable nodes = _provider.GetTableOfNodesFromStringList(files);
											IVsSolution sol = _provider.GetSolution();
											string solStr = Provider.GetSolutionFileName();
											bool bOnSol = false;
											if (files.Contains(solStr)) bOnSol = true;
											SSCMVSIPCheckOutDialog dialog = new SSCMVSIPCheckOutDialog();
											dialog.SetProvider(_provider);
											dialog.Initialize(_solutionCache, sol, nodes, bOnSol, false);
											dialog.ShowDialog();

											if (dialog.DialogResult.Equals(DialogResult.OK))
											{
												comments = dialog.Comments;
												if (dialog.SilentOption)
												{
													SSCMVSIPProvider.UserOptions.NoShowCheckOut = dialog.SilentOption;
													SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
												}

												// OK replaces the list with the files the user kept
												// selected; Cancel leads to the AllowItemsToBeEdited
												// branch below instead of a checkout.
												files = dialog.FilesToCheckOut;
											}
											else
											{
												bShowDialog = false;
											}
										}

										if (bShowDialog)
										{
											SSCMVSIPErrorCode errorCode = SSCMVSIPErrorCode.cmdStat_OK;
											IntPtr pWindow = _provider.GetMainWindowPtr();

											IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>(); // I don't think we need any of this information
											// The cache's checkout result decides the verdict; on
											// failure the user may still edit in memory, and that
											// choice is remembered by lower-cased path.
											errorCode = _solutionCache.ExecCheckOut(pWindow, files, comments, ref nodes);
										
											if (errorCode.Equals(SSCMVSIPErrorCode.cmdStat_OK))
											{
												iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; //No need for further processing. The checkout was successful
												iMoreInfo = (uint)tagVSQueryEditResultFlags.QER_MaybeCheckedout; //the file was checked out
											}
											else
											{
												if (MessageBox.Show("The check out operation failed.\n\nWould you like to edit the file without checking it out?", "Edit Local File", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
												{
													iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; //edit the file without checking it out
													iMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit; //file gets checked out when it is attempted to be saved
													_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
												}
												else
												{
													iEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
													iMoreInfo = 288u;
												}
											}
										}
										else
										{
											if (SSCMVSIPProvider.UserOptions.AllowItemsToBeEdited)
											{
												iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK; //edit the file without checking it out
												iMoreInfo = (uint)tagVSQueryEditResultFlags.QER_InMemoryEdit; //file gets checked out when it is attempted to be saved

												_approvedForInMemoryEdit[rgpszMkDocuments[i].ToLower()] = true;
											}
											else
											{
												iEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK; //don't edit the file
												iMoreInfo = 288u;
											}
										}
									}
								}
								break;
							case SSCMVSIPControlStatus.scsUncontrolled:
							case SSCMVSIPControlStatus.scsCheckedOut:
								iEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
								break;
						}
					}
					// Combining with OR means a refusal from an earlier file is never undone by a
					// later allowed one.
					prgfMoreInfo |= iMoreInfo;
					pfEditVerdict |= iEditVerdict;
				}
			}
			catch (Exception)
			{
				pfEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK; //with IIS, files do not have local refs. Setting verdict to 1.
				// Any exception replaces the accumulated verdict and info with these fixed values
				// for the whole call.
				prgfMoreInfo = 64u;
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Single-document form: wraps the path and flags into one-element arrays and calls
		/// QuerySaveFiles, passing rgf both as the batch flags and as the file's own flags.
		/// </summary>
		public int QuerySaveFile(
		[In, MarshalAs(UnmanagedType.BStr)] string pszMkDocument,
		uint rgf,
		[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo,
		out uint pdwQSResult)
		{
			string[] rgpszMkDocuments = new string[1];
			uint[] rgrgf = new uint[1];
			rgpszMkDocuments[0] = pszMkDocument;
			rgrgf[0] = rgf;

			return QuerySaveFiles(rgf, 1, rgpszMkDocuments, rgrgf, pFileInfo, out pdwQSResult);
		}

		/// <summary>
		/// Decides whether documents may be saved. Uncontrolled and checked-out files are made
		/// writable if read-only and OR SaveOK into the result. For controlled files the OnSave
		/// option applies: ACTION_FAIL forces Save As; working disconnected leaves the result
		/// unchanged; otherwise the batch is checked out, after a comment dialog or with an
		/// expanded file list, and on failure or cancel the user chooses between saving anyway and
		/// skipping the save.
		/// </summary>
		public int QuerySaveFiles(
			[In] uint rgfQuerySave,
			[In] int cFiles,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.BStr, SizeParamIndex = 1)] string[] rgpszMkDocuments,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] uint[] rgrgf,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1)] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
			out uint pdwQSResult)
		{
			pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK; // Assume edit approved

			try
			{
				// Loop through all files and set the QSQS values for each of them
				for (int i = 0; i < cFiles; i++)
				{
					// Check the status of the document
					SSCMVSIPControlStatus status = GetFileStatus(rgpszMkDocuments[i]);

					bool bFileExists = System.IO.File.Exists(rgpszMkDocuments[i]);
					bool bReadOnlyLocal = false;
					if (bFileExists)
					{
						bReadOnlyLocal = ((System.IO.File.GetAttributes(rgpszMkDocuments[i]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly);
					}
					
					switch (status)
					{
					case SSCMVSIPControlStatus.scsControlled:
						int onSave = SSCMVSIPProvider.UserOptions.OnSave;

						if (onSave.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnSave.ACTION_FAIL))
						{
							pdwQSResult = (uint)tagVSQuerySaveResult.QSR_ForceSaveAs;
						}
						else if (_solutionCache.ConnectionStatus != SSCMVSIPConnectionStatus.workingDisconnected)
						{

							List<string> files = new List<string>();
							// All documents in the call are gathered, so one controlled file
							// triggers checkout of the whole batch. The result written to
							// pdwQSResult is overwritten by each later controlled file, so the
							// last controlled file's outcome wins.
							foreach (string file in rgpszMkDocuments)
							{
								files.Add(file);
							}

							string comments = "";
							bool bShowDialog = true;

							// The dialog path is taken only when OnSave is the
							// prompt-with-comments action and not the prompt-without-comments
							// action; every other OnSave value goes to the else branch, which adds
							// files to the list without showing a dialog.
							if (onSave.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnSave.ACTION_PROMPT_WITHOUT_COMMENTS) == false &&
								onSave.Equals((int)SSCMVSIPProvider.UserOptions.AdvOnSave.ACTION_PROMPT_WITH_COMMENTS))
							{
								Hashtable nodes = _provider.GetTableOfNodesFromStringList(files);
								IVsSolution sol = _provider.GetSolution();
								string solStr = Provider.GetSolutionFileName();
								bool bOnSol = false;
								if (files.Contains(solStr)) bOnSol = true;
								SSCMVSIPCheckOutDialog dialog = new SSCMVSIPCheckOutDialog();
								dialog.SetProvider(_provider);
								dialog.Initialize(_solutionCache, sol, nodes, bOnSol, false);
								dialog.ShowDialog();

								if (dialog.DialogResult.Equals(DialogResult.OK))
								{
									comments = dialog.Comments;
									if (dialog.SilentOption)
									{
										SSCMVSIPProvider.UserOptions.NoShowCheckOut = dialog.SilentOption;
										SSCMVSIPProvider.UserOptions.WriteSettingsToRegistry();
									}

									files = dialog.FilesToCheckOut;
								}
								else
								{
									bShowDialog = false;
								}
							}
							else
							{
                                Hashtable nodes = _provider.GetTableOfNodesFromStringList(files);
                                SSCMVSIPCachedProjectObject projObject = null;
                                IList<VSITEMSELECTION> filesToAdd = null;
                                IList<string> projNodeFiles = null;
                                // Only cached projects that are not remote web projects
                                // contribute; each node's files are appended once, skipping paths
                                // already in the list.
                                foreach (IVsHierarchy pHier in nodes.Keys)
                                {
                                    projObject = SolutionCache.ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;
                                    if (projObject != null && (!projObject.IsWebProject || projObject.IsLocalWebProject))
                                    {
                                        filesToAdd = nodes[pHier] as IList<VSITEMSELECTION>;
                                        if (filesToAdd != null)
                                        {
                                            for (int i2 = 0; i2 < filesToAdd.Count; i2++)
                                            {
                                                projNodeFiles = _provider.GetNodeFiles(pHier, filesToAdd[i2].itemid);
                                                if (projNodeFiles != null)
                                                {
                                                    foreach (string file in projNodeFiles)
                                                    {
                                                        if (!files.Contains(file))
                                                            files.Add(file);
                                                    }
                                                }
                                                projNodeFiles = null;
                                            }
                                        }
                                        filesToAdd = null;
                                    }
                                }
							}

							if (bShowDialog)
							{
								SSCMVSIPErrorCode errorCode = SSCMVSIPErrorCode.cmdStat_OK;
								
								//
								// Check out the file
								//
								IntPtr pWindow = _provider.GetMainWindowPtr();

								IList<VSITEMSELECTION> nodes2 = new List<VSITEMSELECTION>(); // I don't think we need any of this information
								errorCode = _solutionCache.ExecCheckOut(pWindow, files, comments, ref nodes2);

								if (errorCode.Equals(SSCMVSIPErrorCode.cmdStat_OK))
								{
									pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK; //No need for further processing. The checkout was successful
								}
								else
								{
                                    // Yes saves without a checkout; No answers
                                    // QSR_NoSave_Continue, which skips this save without stopping
                                    // the rest of the operation.
                                    pdwQSResult = MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutFailed, VSPackage.Title_SaveFiles, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) ==
                                        DialogResult.Yes ? (uint)tagVSQuerySaveResult.QSR_SaveOK : (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
								}
							}
							else
							{
                                if (MessageBox.Show(VSPackage.Error_SaveFiles_CheckOutCancelled, VSPackage.Title_SaveFiles, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    //make sure file is writeable
                                    if (bFileExists && bReadOnlyLocal)
                                    {
                                        System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
                                    }

                                    pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;
                                }
                                else
                                {
                                    pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
                                }
							}
							
						}
						break;
					case SSCMVSIPControlStatus.scsUncontrolled:
					case SSCMVSIPControlStatus.scsCheckedOut:
                        //make sure file is writeable
                        if(bFileExists && bReadOnlyLocal)
                        {
                            System.IO.File.SetAttributes(rgpszMkDocuments[i], System.IO.FileAttributes.Normal);
                        }
                        
                        // ORing SaveOK, which is 0, leaves any earlier result for the call in
                        // place.
                        pdwQSResult |= (uint)tagVSQuerySaveResult.QSR_SaveOK;
						break;
					}
				}
			}
			catch (Exception)
			{
				pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue; //do not save if anything failed
			}

			return VSConstants.S_OK;
		}

		#endregion

		#region IVsTrackProjectDocumentsEvents2 Members

        public int OnQueryAddFiles([In] IVsProject pProject, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILEFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILERESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILERESULTS[] rgResults)
        {
			return VSConstants.E_NOTIMPL;
        }

		/// <summary>
		/// Caches newly added files and checks out those that Surround already controls.
		/// rgFirstIndices gives each project's first index into rgpszMkDocuments, and the next
		/// project's first index ends the range; the last project runs to cFiles. Example:
		/// cProjects 2, cFiles 5, rgFirstIndices {0, 3} give project 0 files 0 to 2 and project 1
		/// files 3 and 4. Projects without IVsSccProject2 are skipped.
		/// </summary>
		public int OnAfterAddFilesEx([In] int cProjects, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSADDFILEFLAGS[] rgFlags)
		{
			// nodes is shared across the project loop, so each refresh also carries the nodes
			// collected for earlier projects.
			IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
			for (int i = 0; i < cProjects; i++)
			{
				//Check if projects are managed projects or not
				IVsSccProject2 sccProj2 = rgpProjects[i] as IVsSccProject2;
				IVsHierarchy pHierarchy = rgpProjects[i] as IVsHierarchy;
				if (sccProj2 == null)
				{
					continue;
				}
				
				//if im here, it is controlled project (may include solutions)
				int iReferenceFileIndex = rgFirstIndices[i];
				int cFilesInProject = cFiles;

				//Check if we have to constrain cFilesInProject
				if (i < (cProjects - 1))
				{
					cFilesInProject = rgFirstIndices[i + 1];
				}

				List<string> affectedFiles = new List<string>();
				
				for (int j = iReferenceFileIndex; j < cFilesInProject; j++)
				{
					string currentfile = rgpszMkDocuments[j];
					// Every added file first enters the cache as uncontrolled; the refresh below
					// then runs against these entries.
					_solutionCache.AddFileToProjectCache(pHierarchy, currentfile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
					affectedFiles.Add(currentfile);

					IList<VSITEMSELECTION> ctrlProjectsContainingFile = GetControlledProjectsContainingFile(currentfile);
					foreach (VSITEMSELECTION node in ctrlProjectsContainingFile)
					{
						nodes.Add(node);
					}
				}
				
				//update the glyphs
                if (_solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && _solutionCache.DoesControllableObjectExist()) 
                    _solutionCache.ExecRefresh(affectedFiles, ref nodes);
				
				IntPtr pWindow = _provider.GetMainWindowPtr();
				IList<VSITEMSELECTION> checkOutSelectedNodes = new List<VSITEMSELECTION>();
				//need to checkout any child docs that need it
                //If web project, we need to auto check out on managed files only
				List<string> filesToCheckOut = new List<string>();
				// Files whose status after the refresh is controlled are checked out with an empty
				// comment.
				foreach (string file in affectedFiles)
				{
					if (GetFileStatus(file) == SSCMVSIPControlStatus.scsControlled)
					{
						filesToCheckOut.Add(file);
					}
				}

				if (filesToCheckOut.Count > 0)
				{
					_solutionCache.ExecCheckOut(pWindow, filesToCheckOut, "", ref checkOutSelectedNodes);
				}
			}
			return VSConstants.S_OK;
		}


	public int OnQueryAddDirectories([In] IVsProject pProject, [In] int cDirectories, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDDIRECTORYFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDDIRECTORYRESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDDIRECTORYRESULTS[] rgResults)
	{
		return VSConstants.E_NOTIMPL;
	}

	public int OnAfterAddDirectoriesEx([In] int cProjects, [In] int cDirectories, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSADDDIRECTORYFLAGS[] rgFlags)
	{
		return VSConstants.E_NOTIMPL;
	}


	/// <summary>
	/// Asks before removing files that Surround controls and queues confirmed files for removal
	/// from Surround. Results start as all OK; excluded and uncontrolled files pass without a
	/// prompt. Inside a HandsOffFiles batch the prompt offers Yes, Yes to All, No and Cancel and
	/// the answer is reused for later files; outside a batch only Yes and No are offered. Cancel
	/// also marks the summary result as not OK.
	/// </summary>
	public int OnQueryRemoveFiles([In] IVsProject pProject, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEFILEFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEFILERESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEFILERESULTS[] rgResults)
	{
		pSummaryResult[0] = 0;
		if (rgResults != null)
		{
			for (int i = 0; i < cFiles; i++)
			{
				rgResults[i] = 0;
			}
		}

		try
		{
			IVsSccProject2 sccProj2 = pProject as IVsSccProject2;
			IVsHierarchy pHier = pProject as IVsHierarchy;

			string parentPath = null;

            // A project without IVsSccProject2 is handled as the solution, so the solution
            // hierarchy keys its queue entry.
            if (sccProj2 == null)
            {
                pHier = _provider.GetSolutionHierarchy();
                parentPath = _provider.GetSolutionFileName();
            }
            else
            {
                if (sccProj2 != null)
                {
                    parentPath = _provider.GetProjectFileName(sccProj2, false);
                }
            }
			
			if (parentPath != null)
			{
				List<string> filesToQuery = new List<string>();
				for (int i = 0; i < cFiles; i++)
				{
					if (!isFileExcluded(rgpszMkDocuments[i]))
					{
						SSCMVSIPControlStatus iStatus = _solutionCache.GetControlStatusForFileInProject(pHier, rgpszMkDocuments[i]);
						if (iStatus != SSCMVSIPControlStatus.scsUncontrolled)
						{
							// A stored Yes to All queues the file without asking again.
							if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.YesAll))
							{
								filesToQuery.Add(rgpszMkDocuments[i]);
							}
							else if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.No) || _bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
							{
								if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
									pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
								// Refused files are not queued for the later back-end remove,
								// and removal from the project is marked not OK.
								rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
							}
							else
							{
								IVsUIShell pUIShell = _provider.GetService<SVsUIShell, IVsUIShell>();
								Guid gEmpty = Guid.Empty;
								string sMessage = VSPackage.Warning_DeleteFiles_ErrorMessage;

								if (_bulkOperation_IsAllowed)
								{
									SSCMVSIPErrorWarningDialog dialog = new SSCMVSIPErrorWarningDialog(String.Format(CultureInfo.CurrentUICulture, sMessage, rgpszMkDocuments[i]), SSCMButtonGroup.YesYesAllNoCancel, SSCMMessageIcon.Warning);
									_bulkOperation_PromptResult = (int)dialog.ShowMessageBox();
								}
								else
								{
									SSCMVSIPErrorWarningDialog dialog = new SSCMVSIPErrorWarningDialog(String.Format(CultureInfo.CurrentUICulture, sMessage, rgpszMkDocuments[i]), SSCMButtonGroup.YesNo, SSCMMessageIcon.Warning);
									_bulkOperation_PromptResult = (int)dialog.ShowMessageBox();
								}

								if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Yes) || _bulkOperation_PromptResult.Equals((int)SSCMButtonID2.YesAll))
								{
									filesToQuery.Add(rgpszMkDocuments[i]);
								}
								else
								{
									if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
										pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
									if (rgResults != null)
									{
										rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
										if (_bulkOperation_PromptResult.Equals((int)SSCMButtonID2.No) || _bulkOperation_PromptResult.Equals((int)SSCMButtonID2.Cancel))
										{
											// After No or Cancel the loop stops, marking every
											// remaining file not OK without prompting.
											for (int j = i + 1; j < cFiles; j++)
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

				// An existing entry is replaced by a list holding the new files first, followed by
				// those queued earlier for the same hierarchy.
				if (_bulkOperation_RemoveFiles.Contains(pHier))
				{
					filesToQuery.AddRange(_bulkOperation_RemoveFiles[pHier] as List<string>);
					_bulkOperation_RemoveFiles[pHier] = filesToQuery;
				}
				else _bulkOperation_RemoveFiles.Add(pHier, filesToQuery);
			}
		}
		catch (Exception)
		{
			// On any exception the summary and every file are refused.
			pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
			if (rgResults != null)
			{
				for (int i = 0; i < cFiles; i++)
				{
					rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
				}
			}
		}

		return VSConstants.S_OK;
	}

	/// <summary>
	/// Outside a batch, sends the queued removals to Surround right after the IDE has removed the
	/// files; inside a batch the queue waits for HandsOnFiles. When nothing was queued, the removed
	/// paths only update the pending-changes window.
	/// </summary>
	public int OnAfterRemoveFiles([In] int cProjects, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSREMOVEFILEFLAGS[] rgFlags)
	{
		if (!_bulkOperation_IsAllowed)
		{
			if (_bulkOperation_RemoveFiles.Count > 0)
			{
				foreach (IVsHierarchy key in _bulkOperation_RemoveFiles.Keys)
				{
					List<string> filesToRemove = _bulkOperation_RemoveFiles[key] as List<string>;
					if (filesToRemove != null && filesToRemove.Count > 0)
					{
						IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
						_solutionCache.ExecRemove(_provider.GetMainWindowPtr(), key, filesToRemove, ref nodes);
					}
				}
				_bulkOperation_RemoveFiles.Clear();
			}
			else
			{
				IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
				List<string> filesToRemove = new List<string>();
				for (int i = 0; i < cFiles; i++)
				{
					filesToRemove.Add(rgpszMkDocuments[i]);
				}

				_solutionCache.UpdatePendingChangesToolWindow(filesToRemove, rgpProjects);
			}

			// Clearing the stored answer here makes the next removal outside a batch prompt again.
			_bulkOperation_PromptResult = -1;
		}
		return VSConstants.S_OK;
	}

	public int OnQueryRemoveDirectories([In] IVsProject pProject, [In] int cDirectories, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
	{
		return VSConstants.E_NOTIMPL;
	}

	public int OnAfterRemoveDirectories([In] int cProjects, [In] int cDirectories, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSREMOVEDIRECTORYFLAGS[] rgFlags)
	{
		return VSConstants.E_NOTIMPL;
	}

	/// <summary>
	/// Refuses renaming any non-excluded file that is checked out in its project and shows a single
	/// error message, naming the first such file; other files keep the OK results set above. A
	/// project without IVsSccProject2 is looked up as the solution.
	/// </summary>
	public int OnQueryRenameFiles([In] IVsProject pProject, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszMkOldNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszMkNewNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEFILEFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEFILERESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEFILERESULTS[] rgResults)
	{
		pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
		if (rgResults != null)
		{
			for (int i = 0; i < cFiles; i++)
			{
				rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK; //assume they are all satisfied to be renamed
			}
		}

		try
		{
			IVsSccProject2 sccProj2 = pProject as IVsSccProject2;
			IVsHierarchy pHier = pProject as IVsHierarchy;

			string parentPath = null;

			if (sccProj2 == null) //Handle this as a solution file operation
			{
				pHier = _provider.GetSolutionHierarchy();
				parentPath = _provider.GetSolutionFileName();
			}
			else
			{
				if (sccProj2 != null)
				{
					parentPath = _provider.GetProjectFileName(sccProj2, false);
				}
			}

			if (parentPath != null)
			{
				bool bMessageAlreadyShown = false;
				for (int i = 0; i < cFiles; i++)
				{
					if (!isFileExcluded(rgszMkOldNames[i]))
					{
						SSCMVSIPControlStatus iStatus = _solutionCache.GetControlStatusForFileInProject(pHier, rgszMkOldNames[i]);
						if (iStatus == SSCMVSIPControlStatus.scsCheckedOut)
						{
							rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
							pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
							if (!bMessageAlreadyShown)
							{
								string msg = VSPackage.Error_RenameFiles_FilesCheckedOut;
								SSCMVSIPErrorWarningDialog errorDialog = new SSCMVSIPErrorWarningDialog(String.Format(CultureInfo.CurrentUICulture, msg, rgszMkOldNames[i]), SSCMButtonGroup.OK, SSCMMessageIcon.Error);
								errorDialog.ShowMessageBox();
								bMessageAlreadyShown = true;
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
				for (int i = 0; i < cFiles; i++)
				{
					rgResults[i] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;//set all to be rejected if anything failed
				}
			}
		}


		return VSConstants.S_OK;
	}

	/// <summary>
	/// Splits the renamed files among projects by rgFirstIndices, the same way OnAfterAddFilesEx
	/// does, and asks the cache to rename each non-excluded file in Surround. The exclusion check
	/// uses the old name, while the nodes to refresh are found from the new name.
	/// </summary>
	public int OnAfterRenameFiles([In] int cProjects, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszMkOldNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszMkNewNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSRENAMEFILEFLAGS[] rgFlags)
	{
		//Loop through all projects
		for (int i = 0; i < cProjects; i++)
		{
			IVsSccProject2 sccProj2 = rgpProjects[i] as IVsSccProject2;
			IVsHierarchy pHier = rgpProjects[i] as IVsHierarchy;

			string parentPath = null;

			if (sccProj2 == null) //Handle this as a solution file operation
			{
				pHier = _provider.GetSolutionHierarchy();
				parentPath = _provider.GetSolutionFileName();
			}
			else
			{
				parentPath = _provider.GetProjectFileName(sccProj2, false);
			}

			int iReferenceFileIndex = rgFirstIndices[i];
			int cFilesInProject = cFiles;

			//Check if we have to constrain cFilesInProject
			if (i < (cProjects - 1))
			{
				cFilesInProject = rgFirstIndices[i + 1];
			}

			//Rename
			for (int j = iReferenceFileIndex; j < cFilesInProject; j++)
			{
				if (!isFileExcluded(rgszMkOldNames[j]))
				{
					IList<VSITEMSELECTION> nodes = GetControlledProjectsContainingFile(rgszMkNewNames[j]);
					_solutionCache.ExecRename(_provider.GetMainWindowPtr(), pHier, rgszMkOldNames[j], rgszMkNewNames[j], ref nodes);
				}
			}
		}
		return VSConstants.S_OK;
	}

	public int OnQueryRenameDirectories([In] IVsProject pProject, [In] int cDirs, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszMkOldNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszMkNewNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
	{
		return VSConstants.E_NOTIMPL;
	}

	public int OnAfterRenameDirectories([In] int cProjects, [In] int cDirs, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszMkOldNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszMkNewNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] VSRENAMEDIRECTORYFLAGS[] rgFlags)
	{
		return VSConstants.E_NOTIMPL;
	}

	public int OnAfterSccStatusChanged([In] int cProjects, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IVsProject[] rgpProjects, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgFirstIndices, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2)] uint[] rgdwSccStatus)
	{
		return VSConstants.E_NOTIMPL;
	}

	/// <summary>
	/// Starts a batch: until HandsOnFiles, OnQueryRemoveFiles offers Yes to All and keeps its
	/// answer, and OnAfterRemoveFiles leaves queued removals alone.
	/// </summary>
	public int HandsOffFiles([In] uint grfRequiredAccess, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszMkDocuments)
	{
		_bulkOperation_IsAllowed = true;
		return VSConstants.S_OK;
	}

	/// <summary>
	/// Ends the batch: runs ExecRemove for every hierarchy with queued files, empties the queue,
	/// and resets the stored answer and the batch flag.
	/// </summary>
	public int HandsOnFiles([In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)] string[] rgpszMkDocuments)
	{
		if (_bulkOperation_RemoveFiles.Count > 0)
		{
			//we have files to remove. Just call the surround operation for this and resume normal processing
			foreach (IVsHierarchy key in _bulkOperation_RemoveFiles.Keys)
			{
				List<string> filesToRemove = _bulkOperation_RemoveFiles[key] as List<string>;
				if (filesToRemove != null && filesToRemove.Count > 0)
				{
					IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
					_solutionCache.ExecRemove(_provider.GetMainWindowPtr(), key, filesToRemove, ref nodes);
				}
			}
			_bulkOperation_RemoveFiles.Clear();
		}

		_bulkOperation_PromptResult = -1;
		_bulkOperation_IsAllowed = false;

		return VSConstants.S_OK;
	}

	#endregion

	#region IVsTrackProjectDocumentsEvents3 Members

	public int OnBeginQueryBatch()
	{
		return VSConstants.S_OK;
	}

	public int OnCancelQueryBatch()
	{
		return VSConstants.S_OK;
	}

	/// <summary>
	/// Never vetoes a query batch.
	/// </summary>
	public int OnEndQueryBatch(out int pfActionOK)
	{
		pfActionOK = 1;
		return VSConstants.S_OK;
	}

	/// <summary>
	/// Accepts every add query without checks.
	/// </summary>
	public int OnQueryAddFilesEx([In] IVsProject pProject, [In] int cFiles, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszNewMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgpszSrcMkDocuments, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILEFLAGS[] rgFlags, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILERESULTS[] pSummaryResult, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1)] VSQUERYADDFILERESULTS[] rgResults)
	{
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccAddWebProjectFromSourceControl Members

	public int AddWebProjectFromSourceControl([In, MarshalAs(UnmanagedType.BStr)] string bstrLocalPath, [In, MarshalAs(UnmanagedType.BStr)] string bstrDatabasePath, [In, MarshalAs(UnmanagedType.BStr)] string bstrAuxiliarPath, [In, MarshalAs(UnmanagedType.BStr)] string bstrProviderName, [In, MarshalAs(UnmanagedType.BStr)] string bstrDebuggingPath)
	{
		_solutionCache.OpenControlledProjectsInLocalDirectory(bstrLocalPath, _provider.GetMainWindowPtr());
		return VSConstants.S_OK;
	}

	public int BrowseForServerLocation(out string pbstrLocationDescription, out string pbstrLocalPath, out string pbstrDatabasePath, out string pbstrAuxiliarPath, out string pbstrProviderName)
	{
		pbstrLocalPath = "";
		_solutionCache.BrowseRepositoriesForWebProject(_provider.GetMainWindowPtr(), ref pbstrLocalPath);

		pbstrLocationDescription = "The project sucks.";
		pbstrDatabasePath = "";
		pbstrAuxiliarPath = "";
		pbstrProviderName = "";
		return VSConstants.S_OK;
	}

	public int IsAddWebProjectSupported(out bool pfResult)
	{
		pfResult = true;
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccControlNewSolution Members

	/// <summary>
	/// Caches every loaded controllable project as controlled but all of its files as uncontrolled,
	/// opens the Surround dialog that adds the solution, and then shows the pending-changes window.
	/// Unlike AddProjectsToCache, it does not remove existing project entries first.
	/// </summary>
	public int AddNewSolutionToSourceControl()
	{
		Hashtable projectsHash = _provider.GetLoadedControllableProjectsEnum();

		foreach (IVsHierarchy pHierarchy in projectsHash.Keys)
		{

			string pszPathFromSolutionDir = _provider.GetRelativeProjectFileNameToSolution(pHierarchy);
            string pszProjectName = _provider.GetProjectName(pHierarchy);
            IVsSccProject2 sccProject2 = (IVsSccProject2)pHierarchy;
            string pszProjectPath = _provider.GetProjectFileName(sccProject2, false);
            _solutionCache.AddProjectToCache(pHierarchy, pszProjectName, pszProjectPath, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsControlled);

            IList<string> projFileList = _provider.GetProjectFiles((IVsSccProject2)pHierarchy);
            foreach (string file in projFileList)
            {
                _solutionCache.AddFileToProjectCache(pHierarchy, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
            }
		}

		//open the solution browser so the user can create new projects
		ExecAddSolutionToSurround(_provider.GetMainWindowPtr());

        LoadPendingChangesWindowSettings();
        ShowPendingChangesToolWindow(false);

        return VSConstants.S_OK;
	}

	public int GetDisplayStringForAction(out string pbstrActionName)
	{
		pbstrActionName = "Add to Surround SCM";
		return VSConstants.S_OK;
	}




	#endregion

	#region IVsSccEnlistmentPathTranslation Members

	public int TranslateEnlistmentPathToProjectPath([In, MarshalAs(UnmanagedType.LPWStr)] string lpszEnlistmentPath, out string pbstrProjectPath)
	{
		pbstrProjectPath = lpszEnlistmentPath; //Actually this is not allowed by the doc but it is the only thing this checkin will allow.
		return VSConstants.S_OK;
	}

	public int TranslateProjectPathToEnlistmentPath([In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath, out string pbstrEnlistmentPath, out string pbstrEnlistmentPathUNC)
	{
		pbstrEnlistmentPath = lpszProjectPath; //Actually this is not allowed by the doc
		pbstrEnlistmentPathUNC = lpszProjectPath;
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccGlyphs Members

	/// <summary>
	/// Hands the IDE the glyph manager's image list and stores the base index the IDE assigned to
	/// the custom glyphs on the static SSCMVSIPGlyphManager.
	/// </summary>
	public int GetCustomGlyphList([In] uint BaseIndex, out IntPtr pdwImageListHandle)
	{
		System.Windows.Forms.ImageList il = SSCMVSIPGlyphManager.GetImageList();
		pdwImageListHandle = il.Handle;
		SSCMVSIPGlyphManager.BaseIndex = BaseIndex;
		return VSConstants.S_OK;
	}

	/// <summary>
	/// One shared moniker list; GetCustomGlyphMonikerList returns this same instance whatever base
	/// index it is given.
	/// </summary>
	private readonly IVsImageMonikerImageList customMonikerList = new CustomMonikerList();

	public IVsImageMonikerImageList GetCustomGlyphMonikerList(uint baseIndex)
	{
		return customMonikerList;
	}

	#endregion

	#region IVsSccOpenFromSourceControl Members

	public int AddItemFromSourceControl([In] IVsProject pProject, [In] uint itemidLoc, [In] uint cFilesToAdd, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgpszFilesToAdd, [In] IntPtr hwndDlgOwner, [In] uint grfEditorFlags, [In] ref Guid rguidEditorType, [In, MarshalAs(UnmanagedType.LPWStr)] string pszPhysicalView, [In] ref Guid rguidLogicalView, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] VSADDRESULT[] pResult)
	{
		return VSConstants.S_OK;
	}

	public int AddProjectFromSourceControl([In, MarshalAs(UnmanagedType.LPWStr)] string pszProjectStoreUrl)
	{
		SSCMVSIPErrorCode errorCode = ExecAddProjectFromSurround(_provider.GetMainWindowPtr());

		return VSConstants.S_OK;
	}

	public int GetNamespaceExtensionInformation([In] int vsofsdDlg, out string pbstrNamespaceGUID, out string pbstrTrayDisplayName, out string pbstrProtocolPrefix)
	{
		pbstrNamespaceGUID = "";
		pbstrTrayDisplayName = "";
		pbstrProtocolPrefix = "";

		return VSConstants.S_OK;
	}

	public int OpenSolutionFromSourceControl([In, MarshalAs(UnmanagedType.LPWStr)] string pszSolutionStoreUrl)
	{
		SSCMVSIPErrorCode errorCode = ExecOpenSolutionFromSurround(_provider.GetMainWindowPtr());

		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccProjectEnlistmentChoice Members

	public int GetEnlistmentChoice([Out, MarshalAs(UnmanagedType.LPArray)] VSSCCENLISTMENTCHOICE[] pvscecEnlistmentChoice)
	{
		//this function no longer exists in the SCC api
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccProjectEnlistmentFactory Members

	public int BrowseEnlistment([In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszInitialEnlistment, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrChosenEnlistment, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrChosenEnlistmentUNC)
	{
		pbstrChosenEnlistment = "";
		pbstrChosenEnlistmentUNC = "";
		return VSConstants.S_OK;
	}

	public int GetDefaultEnlistment([In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath,
									[Out, MarshalAs(UnmanagedType.BStr)] out string pbstrDefaultEnlistment,
									[Out, MarshalAs(UnmanagedType.BStr)] out string pbstrDefaultEnlistmentUNC)
	{
		pbstrDefaultEnlistment = "";
		pbstrDefaultEnlistmentUNC = "";
		return VSConstants.S_OK;
	}

	public int GetEnlistmentFactoryOptions(out uint pvscefoOptions)
	{
		pvscefoOptions = (uint)__VSSCCENLISTMENTFACTORYOPTIONS.VSSCC_EFO_CANBROWSEENLISTMENTPATH;
		return VSConstants.S_OK;
	}

	public int OnAfterEnlistmentCreate([In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszEnlistment, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszEnlistmentUNC)
	{
		return VSConstants.S_OK;
	}

	public int OnBeforeEnlistmentCreate([In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszEnlistment, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszEnlistmentUNC)
	{
		return VSConstants.S_OK;
	}

	public int ValidateEnlistmentEdit([In] int fQuick, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszProjectPath, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszChosenEnlistment, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrChosenEnlistmentUNC, out int pfValidEnlistment)
	{
		pbstrChosenEnlistmentUNC = "";
		pfValidEnlistment = 1;
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccProjectProviderBinding Members

	public int BrowseServerPath([In, MarshalAs(UnmanagedType.LPWStr)] string lpszServerPath, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrNewServerPath)
	{
		pbstrNewServerPath = "";
		return VSConstants.S_OK;
	}

	public int GetProviderBinding([Out, MarshalAs(UnmanagedType.LPArray)] VSSCCPROVIDERBINDING[] pvscpbBinding)
	{
		//Actually this no longer exists in the api
		return VSConstants.S_OK;
	}

	public int GetProviderBindingOptions(out uint pvscpboOptions)
	{
		pvscpboOptions = (uint)__VSSCCPROVIDERBINDINGOPTIONS.VSSCC_PBO_CANBROWSESERVERPATH;
		return VSConstants.S_OK;
	}

	public int GetProviderService(out Guid pguidService)
	{
		pguidService = Guid.Empty; //probably not the correct thing to do
		return VSConstants.S_OK;
	}

	public int GetProviderSession(out object punkSession)
	{
		punkSession = new object();
		return VSConstants.S_OK;
	}

	public int TranslateEnlistmentPath([In, MarshalAs(UnmanagedType.LPWStr)] string lpszPath, [Out] out int pfAlternateIsDisplay, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrAlternatePath)
	{
		pfAlternateIsDisplay = 0;
		pbstrAlternatePath = "";
		return VSConstants.S_OK;
	}

	public int ValidateServerPathEdit([In] int fQuick, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszServerPath, [Out] out int pfValidServer)
	{
		pfValidServer = 1;
		return VSConstants.S_OK;
	}

	#endregion

	#region IVsSccToolsOptions Members

	/// <summary>
	/// Returns a new empty object for every option; SetSccToolsOption accepts values without
	/// storing them.
	/// </summary>
	public int GetSccToolsOption([In] SccToolsOptionsEnum sctoOptionToBeSet, out object pvarValueToGet)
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

	public int IsItemChildOfVirtualFolder([In, MarshalAs(UnmanagedType.LPWStr)] string pszItemName, out bool pfResult)
	{
		pfResult = false;
		return VSConstants.S_OK;
	}

	#endregion

	#region SSCM API wrapper

	public void ToggleOfflineStatus(IVsHierarchy pHier)
	{
		if (pHier == null) _solutionCache.ToggleSolutionControlStatus();
		_solutionCache.ToggleProjectControlStatus(pHier);
	}

	public void AddProjectsToSourceControl(ref Hashtable hashUncontrolledProjects, bool addSolutionToSourceControl)
	{
		//For each project, prompt the user for a location in Surround, and connect the two there
		foreach (IVsHierarchy pHierarchy in hashUncontrolledProjects.Keys)
		{
			IVsSccProject2 sccProject2 = pHierarchy as IVsSccProject2;
			sccProject2.SetSccLocation(_provider.GetProjectName(pHierarchy), "", "", _provider.ProviderName);
			_solutionCache.AddProjectToCache(pHierarchy, _provider.GetProjectName(pHierarchy), _provider.GetProjectFileName(sccProject2, false), SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, SSCMVSIPControlStatus.scsControlled);
			
			bool webProject = false;
			IList<string> filesInFileList = _provider.GetProjectFiles((IVsSccProject2)pHierarchy);
			foreach (string file in filesInFileList)
			{
				if (file.StartsWith("http://") || file.StartsWith("ftp://"))
				{
					webProject = true;
					break;
				}
				_solutionCache.AddFileToProjectCache(pHierarchy, file, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
			}

			if (webProject)
				_solutionCache.ProjectObjects.Remove(pHierarchy);//trick it so we don't add web projects to our cache
		}

		//Add the solution to source control if needed
		IntPtr pMainWindow = _provider.GetMainWindowPtr();

		string sFilename = _provider.GetSolutionFileName();

		_solutionCache.SolutionObject.SolutionName = _provider.GetSolutionName(false);
		_solutionCache.SolutionObject.SolutionFilePath = sFilename;


		if (addSolutionToSourceControl)
		{
			ExecAddSolutionToSurround(pMainWindow);
		}
		else
		{
            // Pending-changes window settings are saved only on the projects-only path; both paths
            // reload them at the end.
            _provider.SavePendingChangesWindowSettings();
			ExecAddProjectsToSurround(hashUncontrolledProjects, pMainWindow);
		}

		//Ensure that all the glyphs are up to date

		IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
		foreach (IVsHierarchy pHier in hashUncontrolledProjects.Keys)
		{
			VSITEMSELECTION pI;
			pI.itemid = VSConstants.VSITEMID_ROOT;
			pI.pHier = pHier;
			nodes.Add(pI);
		}

		if (addSolutionToSourceControl)
		{
			VSITEMSELECTION pI;
			pI.itemid = VSConstants.VSITEMID_ROOT;
			// A null hierarchy with the root item id stands for the solution node, the same form
			// GetControlledProjectsContainingFile returns for the solution file.
			pI.pHier = null;
			nodes.Add(pI);
		}

		_provider.RefreshNodesGlyphs(nodes);

        _provider.LoadPendingChangesWindowSettings();
        ShowPendingChangesToolWindow(false);
	}

	public void ClearCache()
	{
		_solutionCache.ExecUninitialize();
	}

	/// <summary>
	/// Returns the solution node (null hierarchy, root item id) when the path equals the solution
	/// file name by a case-sensitive comparison; otherwise the cache adds a node for each
	/// controlled project that contains the file.
	/// </summary>
	public IList<VSITEMSELECTION> GetControlledProjectsContainingFile(string file)
	{
		IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();

		if (file.CompareTo(_provider.GetSolutionFileName()) == 0) 
		{
			VSITEMSELECTION pI;
			pI.itemid = VSConstants.VSITEMID_ROOT;
			pI.pHier = null;
			nodes.Add(pI);
		}
		else
		{
			_solutionCache.GetControlledProjectsContainingFile(nodes, file);
		}
		return nodes;
	}


	/// <summary>
	/// The control status comes from the cache only; nothing is queried from Surround here.
	/// </summary>
	public SSCMVSIPControlStatus GetFileStatus(string filename)
	{
		return _solutionCache.GetControlStatusForFile(filename);
	}

	/// <summary>
	/// A null hierarchy means the solution, as in IsProjectOffline.
	/// </summary>
	public bool IsProjectControlled(IVsHierarchy pHier)
	{
		if (pHier == null) return _solutionCache.IsSolutionControlled();
		return _solutionCache.IsProjectControlled(pHier);
	}

	/// <summary>
	/// The solution, passed as null, is never reported as a web project.
	/// </summary>
	public bool IsProjectWebProject(IVsHierarchy pHier)
	{
		if (pHier == null) return false;
		return _solutionCache.IsProjectWebProject(pHier);
	}

	public bool IsProjectOffline(IVsHierarchy pHier)
	{
		if (pHier == null) return _solutionCache.IsSolutionOffline();
		return _solutionCache.IsProjectOffline(pHier);
	}

	public string GetSolutionBindingProperty()
	{
		return _solutionCache.GetSolutionBindingProperty();
	}

	public string GetProjectBindingProperty(IVsHierarchy pHier)
	{
		return _solutionCache.GetProjectBindingProperty(pHier);
	}

	/// <summary>
	/// Saves a dirty solution first and returns without committing if the save does not give S_OK.
	/// Items stay checked out if either the user option or bKeepAllCheckedOut asks for it; for
	/// example option false and argument true keep them checked out.
	/// </summary>
	public void ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles, bool bKeepAllCheckedOut, string strComments, ref IList<VSITEMSELECTION> selectedNodes)
	{
		//save the solution first
		IVsSolution sol = _provider.GetSolution();
		if (sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0) != VSConstants.S_OK)
		{
			return;
		}

		//Then perform check-in/check-out
		_solutionCache.ExecCommitChanges(pWindow, checkedOutFiles, newlyAddedFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut | bKeepAllCheckedOut, strComments, ref selectedNodes, false);
	}

	/// <summary>
	/// Same save-first rule as ExecCommitChanges, then checks in with an empty comment and the
	/// KeepItemsCheckedOut option.
	/// </summary>
	public void ExecCheckIn(IntPtr pWindow, List<string> checkedOutFiles, ref IList<VSITEMSELECTION> selectedNodes)
	{
		//save the solution first
		IVsSolution sol = _provider.GetSolution();
		if (sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0) != VSConstants.S_OK)
		{
			return;
		}

		//Then perform check-in/check-out
		string comments = "";
		_solutionCache.ExecCheckIn(pWindow, checkedOutFiles, SSCMVSIPProvider.UserOptions.KeepItemsCheckedOut, comments, ref selectedNodes);
	}

	public void ExecCheckOut(IntPtr pWindow, List<string> filenames, string comments, ref IList<VSITEMSELECTION> selectedNodes)
	{
		//no need to save, this happens in other cases
		_solutionCache.ExecCheckOut(pWindow, filenames, comments, ref selectedNodes);
	}

	public void ExecAttachToTTPro(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecAttachToTTPro(pWindow, filenames, ref selectedNodes);
	}

	public void ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecUndoCheckOut(pWindow, filenames, ref selectedNodes);
	}


	public void ExecGet(IntPtr pWindow, List<string> filenames, bool bGetCheckedOutVersion, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecGet(pWindow, filenames, ref selectedNodes);
	}

	public void ExecViewHistory(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecViewHistory(pWindow, filename, ref selectedNodes);
	}

	public void ExecLabel(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecLabel(pWindow, filenames, ref selectedNodes);
	}

	public void ExecMerge(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecMerge(pWindow, filename, ref selectedNodes);
	}

	public void ExecChangeState(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes, string stateName)
	{
		_solutionCache.ExecChangeState(pWindow, filenames, ref selectedNodes, stateName);
	}

	public string[] ExecGetStates()
	{
		return _solutionCache.ExecGetStates();
	}

	public void ExecRefresh()
	{
		_solutionCache.ExecRefresh();
	}

	public void ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecRefresh(filesToRefresh, ref selectedNodes);
	}

    public void ExecShowRefreshStartedMessage()
    {
        _solutionCache.ExecShowRefreshStartedMessage();
    }

    public void ExecShowRefreshCompleteMessage()
    {
        _solutionCache.ExecShowRefreshCompleteMessage();
    }

	public void ExecRefreshStates()
	{
		_solutionCache.QueryStateInfo(null);
	}

	public void ExecDiff(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecDiff(pWindow, filename, ref selectedNodes);
	}

	public void ExecAnnotate(IntPtr pWindow, string filename)
	{
		_solutionCache.ExecAnnotate(pWindow, filename);
	}

	public void ExecShowInSurround(string filename, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecShowInSurround(filename, ref selectedNodes);
	}

	public void ExecProperties(IntPtr pWindow, string filename, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExecProperties(pWindow, filename, ref selectedNodes);
	}

	public void ExecRunSurroundClient()
	{
		_solutionCache.ExecRunSurroundClient();
	}

	public SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
	{
		return _solutionCache.ExecOpenSolutionFromSurround(pWindow);
	}

	public SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
	{
		return _solutionCache.ExecAddProjectFromSurround(pWindow);
	}

	public void ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
	{
		SSCMVSIPErrorCode errorCode = _solutionCache.ExecAddProjectsToSurround(projectHierarchies, pWindow);
	}

	public void ExecAddSolutionToSurround(IntPtr pWindow)
	{
		SSCMVSIPErrorCode errorCode = _solutionCache.ExecAddSolutionToSurround(pWindow);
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

	public void ExecCreateDirectoryForProject(String projectBranch, String projectRepo, String projectPath)
	{
		_solutionCache.ExecCreateDirectoryForProject(projectBranch, projectRepo, projectPath);
	}

    /// <summary>
    /// Order matters: ForceClearSolutionProperties is set while SetSolutionProperties marks
    /// everything checked out, raises the dirty-properties flag and saves, so that save runs with
    /// the clear flag on. The flag is then reset, the solution is saved again if dirty, and finally
    /// the solution and every project are marked uncontrolled in the cache.
    /// </summary>
    public void ClearSolutionProperties()
    {
        _provider.ForceClearSolutionProperties = true;
        SetSolutionProperties();
        _provider.ForceClearSolutionProperties = false;
        IVsSolution sol = _provider.GetSolution();
        sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

        _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
        foreach (SSCMVSIPCachedProjectObject projObj in _solutionCache.ProjectObjects.Values)
        {
            projObj.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
        }
    }

    /// <summary>
    /// Marks the solution and every cached project checked out, then saves the solution if dirty
    /// with SolutionHasDirtyProps raised.
    /// </summary>
    public void SetSolutionProperties()
    {
        _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
        foreach (SSCMVSIPCachedProjectObject projObj in _solutionCache.ProjectObjects.Values)
        {
            projObj.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
        }

        _provider.SolutionHasDirtyProps = true;
        IVsSolution sol = _provider.GetSolution();
        sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
    }

    /// <summary>
    /// Like the parameterless form but only for the listed projects; the solution is marked checked
    /// out only for the duration of the save and gets its earlier status back afterwards, while the
    /// listed projects stay marked checked out.
    /// </summary>
    public void SetSolutionProperties(List<SSCMVSIPCachedProjectObject> listProjects)
    {
        SSCMVSIPControlStatus solutionStatus = _solutionCache.SolutionObject.ControlStatus;
        _solutionCache.SolutionObject.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
        foreach (SSCMVSIPCachedProjectObject projObj in listProjects)
        {
            projObj.ControlStatus = SSCMVSIPControlStatus.scsCheckedOut;
        }

        _provider.SolutionHasDirtyProps = true;
        IVsSolution sol = _provider.GetSolution();
        sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

        _solutionCache.SolutionObject.ControlStatus = solutionStatus;
    }

	#region Getters

    public bool Active
    {
        get { return _active; }
    }

    /// <summary>
    /// Set by callers before a controlled solution opens; OnAfterOpenSolution reads it and then
    /// resets it to empty.
    /// </summary>
    public string LoadingControlledSolutionLocation
    {
        get { return _loadingControlledSolutionLocation; }
        set { _loadingControlledSolutionLocation = value; }
    }

    public SSCMVSIPCache Cache
    {
        get { return _solutionCache; }
    }

    /// <summary>
    /// The loading lists are handed out as the live objects, so callers fill them in place before
    /// the solution opens; OnAfterOpenSolution clears them when it finishes.
    /// </summary>
    public List<string> LoadingControlledProjectNames
    {
        get {return _loadingControlledProjectNames;}
    }

    public List<string> LoadingControlledProjectUniqueNames
    {
        get {return _loadingControlledProjectUniqueNames;}
    }

    public List<string> LoadingControlledProjectPaths
    {
        get {return _loadingControlledProjectPaths;}
    }

    public SSCMVSIPProvider Provider
    {
        get { return _provider; }
    }

	#endregion

	#endregion

    #region SSCMVSIPSolutionCloseManager
    /// <summary>
    /// Custom glyph moniker list holding a single image, the KnownMonikers.Add moniker; it always
    /// writes index 0 of the output array, whatever firstImageIndex is.
    /// </summary>
    class CustomMonikerList : IVsImageMonikerImageList
    {
        public int ImageCount => 1;

        public void GetImageMonikers(int firstImageIndex, int imageMonikerCount, ImageMoniker[] imageMonikers)
        {
            imageMonikers[0] = KnownMonikers.Add;
        }
    }

    /// <summary>
    /// Custom glyph indices given to the IDE; Custom_PendingAdd equals DefaultSCCMonikersListSize
    /// (12), the position right after the default glyphs, and GetSccGlyph uses it for files not yet
    /// added to Surround.
    /// </summary>
    enum CustomSCCMonikers
    {
        Custom_PendingAdd = DefaultSCCMonikersListSize,
    }

    /// <summary>
    /// These three forward to the close manager, whose ClosingBlocked state makes the OnQueryClose
    /// and OnQueryUnload handlers cancel solution and project closes.
    /// </summary>
    public void StartBlockingSolutionClose()
    {
        _solutionManager.StartBlocking();
    }

    public void ReleaseSolutionCloseBlocking()
    {
        _solutionManager.ReleaseBlock();
    }

    public void ResetCloseBlocking()
    {
        _solutionManager.ResetBlocking();
    }

	#endregion

	#region SSCMVSIPCacheAPI
	public bool IsIssuePlugInActive()
	{
		return _solutionCache.IsIssuePlugInActive();
	}

    public bool IsTestTrackIntegrationEnabled()
    {
        return _solutionCache.IsTestTrackIntegrationEnabled();
    }

	/// <summary>
	/// Exclusion checks are answered by the cache; OnQueryRemoveFiles, OnQueryRenameFiles and
	/// OnAfterRenameFiles skip excluded files.
	/// </summary>
	public bool isFileExcluded(string file)
	{
		return _solutionCache.isFileExcluded(file);
	}
	public void AddFileToExcludedList(string file)
	{
		_solutionCache.AddFileToExcludedList(file);
	}
	public void ExcludeFromSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.ExcludeFromSurround(filenames, ref selectedNodes);
	}
	public void BindToSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
	{
		_solutionCache.BindToSurround(filenames, ref selectedNodes);
	}

	public void getExcludedFilesList(ref List<string> filenames)
	{
		_solutionCache.getExcludedFilesList(ref filenames);
	}
    #endregion

    #region SSCMVSIPLogger
    /// <summary>
    /// Fetches the activity log service on first use. A failure is swallowed and leaves _log null,
    /// so the next access tries again and the log methods do nothing in the meantime.
    /// </summary>
    public IVsActivityLog Logger
    {
        get
        {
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

    public void LogMessage(string sMessage)
    {
        if (Logger != null)
        {
            // ToString() supplies the entry's source, which for this class is its full type name.
            Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION, ToString(), sMessage);
        }
    }

    public void LogError(string sError)
    {
        if (Logger != null)
        {
            Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR, ToString(), sError);
        }
    }

    /// <summary>
    /// Converts the specified exception into a logged error.
    /// </summary>
    /// <param name="exception">Exception to log.</param>
    public void LogException(Exception exception)
    {
        // Logs the message and stack trace as one error entry; a null exception logs nothing.
        if (exception != null)
        {
            string message = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
            LogError(message);
        }
    }

    /// <summary>
    /// The private tool-window helpers below catch and log every exception, so a pending-changes
    /// window failure cannot abort the solution or provider event that called them.
    /// </summary>
    private void UpdatePendingChangesToolWindow()
    {
        try
        {
            _provider.UpdatePendingChangesToolWindow(false);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void UpdatePendingChangesToolWindow(IVsProject2 project)
    {
        try
        {
            // Passes an empty file list and a one-element project array built from the given
            // project, which is null when the caller's as-cast to IVsProject2 failed.
            _provider.UpdatePendingChangesToolWindow(new List<string>(), new IVsProject[] {project});
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void ClearPendingChangesToolWindow()
    {
        try
        {
            _provider.ClearPendingChangesToolWindow();
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void HidePendingChangesToolWindow()
    {
        try
        {
            _provider.HidePendingChangesToolWindow();
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void ShowPendingChangesToolWindow(bool bNoRefresh)
    {
        try
        {
            _provider.ShowPendingChangesToolWindow(bNoRefresh);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void LoadPendingChangesWindowSettings()
    {
        try
        {
            _provider.LoadPendingChangesWindowSettings();
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }
    #endregion
}}
