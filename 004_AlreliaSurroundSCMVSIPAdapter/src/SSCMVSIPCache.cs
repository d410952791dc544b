/*
 * Keeps an in-memory model of the open solution and its projects (binding branch and repository,
 * control status, file status) and turns the IDE's source-control commands into calls on
 * SSCMVSIPImportedFunctions, all of which share one opaque native connection context. Most public
 * Exec methods follow one pattern: ValidateConnectionStatus (which may initialize the native
 * library, prompt to connect, or reconnect after the idle timer fired), drop excluded files, sort
 * the list, call the native function while solution close is blocked, report results to the output
 * window, restart the idle timer on success, then ExecRefresh to re-query status and redraw
 * glyphs. ExecInitialize has to succeed before a connect can happen, and ExecUninitialize ends by
 * rebuilding empty caches, losing cached bindings. A timer marks the connection idle after an hour
 * with no successful call, and the next validation refreshes it. Refreshes run inline or are
 * queued on a background worker depending on a user option.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using System.ComponentModel;


namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Gives the type a fixed GUID for COM identity; the class is unsafe because it stores a raw
    /// void* context and passes addresses of local bools to native calls.
    /// </summary>
    [GuidAttribute("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public unsafe class SSCMVSIPCache
    {
        //---------------------------------
        //# Defines
        //---------------------------------        
        private const Int32 TIMEOUT_INTERVAL = 3600000; // set to expire every hour.  This forces the DLL to re-connect and give the user the
                                                        // opportunity to re-work with the server.

        //---------------------------------
        //# Members
        //---------------------------------
        private SSCMVSIPProviderService _providerService;
        /// <summary>
        /// Cached solution state; replaced wholesale by ClearCache, and its ControlStatus decides
        /// whether projects are sent to the native side during ExecInitialize.
        /// </summary>
        private SSCMVSIPCachedSolutionObject _solutionObject;
        /// <summary>
        /// Project cache keyed by IVsHierarchy reference with SSCMVSIPCachedProjectObject values;
        /// ProjectObjects hands out this live table, so callers that enumerate it see later
        /// additions and removals.
        /// </summary>
        private SSCMVSIPLockableHashtable _projectObjects;
        /// <summary>
        /// Set only after VsipInitialize returns OK and cleared by ExecUninitialize and ClearCache;
        /// it gates ExecResetProjectMappings and decides whether ValidateConnectionStatus
        /// initializes before connecting.
        /// </summary>
        private bool _dllIsInitialized;
        /// <summary>
        /// Created lazily the first time a refresh is queued with background processing on, then
        /// reused for every later queued refresh.
        /// </summary>
        private SSCMVSIPRefreshThread _threadRefresh;
        /// <summary>
        /// Holds the count from VsipGetStateCount and is then overwritten by the value
        /// VsipGetStates returns; the returned array keeps its first length either way.
        /// </summary>
        private int _total_states;
        /// <summary>
        /// Filled from the out flag of VsipConnect on each connect and exposed through
        /// AllowLazyLocking.
        /// </summary>
        private bool _allowLazyLocking;
        /// <summary>
        /// Idle timer; its Elapsed handler flips the status to idleConnection, and every successful
        /// native call restarts it through ConnectionTimerReset.
        /// </summary>
        private System.Timers.Timer _connectionTimer;
        /// <summary>
        /// Receives state, workflow and lock data from QueryStateInfo and answers the state and
        /// transition queries near the end of the class.
        /// </summary>
        private SSCMVSIPStateCache _stateCache;
        /// <summary>
        /// Gets the native context and solution root after a successful initialize; commits of
        /// added and checked-in files go through it.
        /// </summary>
        private SSCMVSIPBatchManager _batchManager;
        /// <summary>
        /// Holds include and exclude lists read from the native side by SetIgnoredFileSettings.
        /// </summary>
        private SSCMVSIPIgnoredFileManager _ignoredFileManager;
        /// <summary>
        /// Opaque native handle; initialize and reset-mapping calls take it by ref so native code
        /// can replace it, every other call passes it by value.
        /// </summary>
        private void* _connectionContext = null;
        /// <summary>
        /// Starts invalid so the first validated command goes through initialize and connect
        /// instead of assuming a live session.
        /// </summary>
        private SSCMVSIPConnectionStatus _connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
        private string _connectionName = "";
        private string _connectionServer = "";
        /// <summary>
        /// Buffer the advanced-options dialog writes into; it is cleared after one read, so options
        /// apply to a single command.
        /// </summary>
        private StringBuilder _lastAdvancedOptions = new StringBuilder(256);
        /// <summary>
        /// Command type that the stored advanced options belong to; cmdInvalid means no options are
        /// pending.
        /// </summary>
        private SSCMVSIPCommandType _lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;


        //---------------------------------
        //# Constructors / Destructor
        //---------------------------------
        public SSCMVSIPCache()
            : base()
        {
            // This constructor leaves _providerService unassigned and gives the batch manager a
            // null service, so the code paths that reach the provider service have nothing to
            // call.
            _solutionObject = new SSCMVSIPCachedSolutionObject();
            _projectObjects = new SSCMVSIPLockableHashtable();
            _stateCache = new SSCMVSIPStateCache(this);
            _batchManager = new SSCMVSIPBatchManager(null);
            _ignoredFileManager = new SSCMVSIPIgnoredFileManager();
            // The idle countdown starts at construction, before any connection exists; its first
            // Elapsed sets idleConnection even if nothing ever connected.
            InitializeConnectionTimer();
        }
        /// <summary>
        /// Main constructor; the same provider service is shared with the batch manager so both
        /// reach the same output window and IDE helpers.
        /// </summary>
        public SSCMVSIPCache(SSCMVSIPProviderService providerService)
            : base()
        {
            _providerService = providerService;
            _solutionObject = new SSCMVSIPCachedSolutionObject();
            _projectObjects = new SSCMVSIPLockableHashtable();
            // The state cache receives this instance so it can call back into the cache, for
            // example for SoftRefresh queries.
            _stateCache = new SSCMVSIPStateCache(this);
            _batchManager = new SSCMVSIPBatchManager(providerService);
            _ignoredFileManager = new SSCMVSIPIgnoredFileManager();
            InitializeConnectionTimer();
        }

        /// <summary>
        /// Resets connection fields and the one-shot advanced options and rebuilds empty solution
        /// and project caches; ExecUninitialize calls it whether or not the disconnect succeeded,
        /// so all cached bindings and statuses are dropped.
        /// </summary>
        private void ClearCache()
        {
            _solutionObject = null;
            _projectObjects = null;

            // try to clean up the dll
            try
            {
                // Runs a collection and waits for finalizers after the old caches were released;
                // any exception from this is swallowed so the reset continues.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
                // don't handle any exceptions here - the dll can't be changed so it kills us.
            }

            // Clearing name, server and status here means the next ValidateConnectionStatus treats
            // the session as never connected and goes through initialize again.
            _connectionName = "";
            _connectionServer = "";
            _connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
            _dllIsInitialized = false;

            // Setting Length to zero empties the buffer while keeping its capacity for the next
            // advanced dialog.
            _lastAdvancedOptions.Length = 0;
            _lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;

            // re-initialize the cache storage.
            _solutionObject = new SSCMVSIPCachedSolutionObject();

            //Get the project from the solution and set it in the _solutionObject.
            IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
            // The fresh solution object needs the hierarchy again because ExecCommitChanges and
            // the open-solution paths compare or cast SolutionHierarchy.
            if (solutionHierarchy != null)
            {
                _solutionObject.SolutionHierarchy = solutionHierarchy;
            }

            _projectObjects = new SSCMVSIPLockableHashtable();
        }

        /// <summary>
        /// Fills a binding table for the binding dialog: one entry for the solution and one per
        /// cached project, keyed by local path; a null info is ignored.
        /// </summary>
        public void PopulateBindingInfo(ref SSCMVSIPBindingInfo info)
        {
            if (info == null)
            {
                return;
            }

            // Clearing first keeps entries from an earlier population from surviving when a
            // project has since left the cache.
            info.Clear();

            SSCMVSIPProjectBinding binding = null;
            string sSolutionPath = null;
            // When there is no solution object sSolutionPath stays null, so the Equals test below
            // never matches and every project is listed.
            if (SolutionObject != null)
            {
                sSolutionPath = SolutionObject.SolutionFilePath;

                binding = new SSCMVSIPProjectBinding();
                binding.IsSolution = true;
                binding.LocalPath = SolutionObject.SolutionFilePath;
                binding.ShortName = SolutionObject.SolutionName;
                binding.Branch = SolutionObject.SolutionBranchName;
                binding.Repository = SolutionObject.SolutionRepoPath;
                // Bound and IsWorkingDirectory both mean the repository path is non-empty; for
                // example a repository "/Main" gives true for both, "" gives false for both.
                binding.Bound = (binding.Repository.Length > 0) ? true : false;
                binding.IsWorkingDirectory = (binding.Repository.Length > 0) ? true : false;
                // The key is the local path, which SetBindingInfo uses later to look the entry
                // back up.
                info.SetProjectBinding(binding.LocalPath, binding);
            }

            SSCMVSIPCachedProjectObject objProject = null;
            IVsHierarchy pHier = null;
            IDictionaryEnumerator enumerator = ProjectObjects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                objProject = enumerator.Value as SSCMVSIPCachedProjectObject;
                pHier = enumerator.Key as IVsHierarchy;
                // A project whose file path equals the solution path is skipped because its entry
                // would overwrite the solution entry under the same key.
                if (objProject != null
                    && pHier != null
                    && !objProject.ProjectFilePath.Equals(sSolutionPath))
                {
                    binding = new SSCMVSIPProjectBinding();
                    binding.IsSolution = false;
                    binding.LocalPath = objProject.ProjectFilePath;
                    try
                    {
                        // If GetFileName throws on the path, the catch falls back to the cached
                        // project name and traces the exception.
                        binding.ShortName = System.IO.Path.GetFileName(objProject.ProjectFilePath);
                    }
                    catch (Exception ex)
                    {
                        binding.ShortName = objProject.ProjectName;
                        Trace.WriteLine(ex.ToString());
                    }
                    binding.Branch = objProject.ProjectBranchName;
                    binding.Repository = objProject.ProjectRepoPath;
                    // Same rule as the solution entry: binding state is derived only from whether
                    // a repository path is present.
                    binding.Bound = (binding.Repository.Length > 0) ? true : false;
                    binding.IsWorkingDirectory = (binding.Repository.Length > 0) ? true : false;
                    info.SetProjectBinding(binding.LocalPath, binding);
                }
            }
        }

        /// <summary>
        /// Applies an edited binding table back to the cache: the solution first, then each
        /// project, which is bound only when the solution is bound and otherwise unbound;
        /// afterwards solution properties, native mappings and glyphs are refreshed.
        /// </summary>
        public void SetBindingInfo(IntPtr pWindow, SSCMVSIPBindingInfo info)
        {
            SSCMVSIPProjectBinding binding = null;
            SSCMVSIPCachedProjectObject objProject = null;
            IVsHierarchy pHier = null;

            // Looks the solution up by SolutionFilePath, so info must contain an entry under that
            // key, as PopulateBindingInfo produces.
            binding = info.GetProjectBinding(SolutionObject.SolutionFilePath);
            bool bIsBound = false;

            // Do the solution first.
            if (binding.Bound)
            {
                bIsBound = true;

                // The working directory is set first, the binding is then re-read from the native
                // side, and the dialog's branch and repository overwrite what that refresh
                // returned.
                SetWorkingDirectory(pWindow, binding);
                RefreshSolutionBindingInfo();
                _solutionObject.SolutionBranchName = binding.Branch;
                _solutionObject.SolutionRepoPath = binding.Repository;
                // Marks the solution controlled (or excluded, if its path is on the exclusion
                // list) without asking the server.
                SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);
            }
            else
            {
                _solutionObject.SolutionBranchName = "";
                _solutionObject.SolutionRepoPath = "";
                _solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                _solutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                // An unbound solution clears branch and repository on every project too, so the
                // loop below unbinds each of them.
                ClearBindingInfo();
            }

            // Now do all the projects.
            IDictionaryEnumerator enumerator = ProjectObjects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                objProject = enumerator.Value as SSCMVSIPCachedProjectObject;
                pHier = enumerator.Key as IVsHierarchy;

                // Each cached project is looked up in info by its file path.
                binding = info.GetProjectBinding(objProject.ProjectFilePath);
                // Project bindings are honoured only while the solution is bound; otherwise every
                // project goes through ExecUnbind.
                if (bIsBound && binding.Bound)
                {
                    SetWorkingDirectory(pWindow, binding);
                    RefreshProjectBindingInfo(objProject);
                    objProject.ProjectBranchName = binding.Branch;
                    objProject.ProjectRepoPath = binding.Repository;
                    // As for the solution, the project is marked controlled locally instead of
                    // being queried.
                    SetStatusToCachedObject(objProject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, binding.LocalPath);

                    // no need to query the web status since that information is already in binding.
                    IVsSccProject2 pSccProj2 = pHier as IVsSccProject2;

                    if (pSccProj2 != null)
                    {
                        // Registers the project with the IDE's source-control host under the
                        // project name and this provider's name, with empty auxiliary and
                        // local-path strings.
                        pSccProj2.SetSccLocation(objProject.ProjectName, "", "", this._providerService.Provider.ProviderName);
                        IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                        foreach (string sFile in rgProjFiles)
                        {
                            // Project files are cached as not controlled; the next QueryInfo
                            // replaces these placeholders with server statuses.
                            AddFileToProjectCache(pHier, sFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                        }
                    }
                }
                else
                {
                    // ExecUnbind validates the connection first, so it can prompt, and resets
                    // native mappings itself.
                    ExecUnbind(pHier);
                }
            }

            // Clears the solution properties when nothing is controlled, otherwise writes the list
            // of controlled projects.
            SetOrClearSolutionProperties();

            // Tells the native side the new set of controlled solution and project paths.
            ExecResetProjectMappings();

            List<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
            // Calls the provider directly with an empty list, not the local RefreshNodesGlyphs
            // wrapper, which would substitute all major nodes.
            _providerService.Provider.RefreshNodesGlyphs(selectedNodes);
        }

        /// <summary>
        /// Any status other than uncontrolled, including checked out or excluded, toggles to
        /// uncontrolled; only uncontrolled toggles to controlled.
        /// </summary>
        public void ToggleSolutionControlStatus()
        {
            if (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
            {
                _solutionObject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
            }
            else
            {
                _solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
            }
        }

        /// <summary>
        /// Excluded counts as not controlled here, while IsSolutionOffline treats only uncontrolled
        /// as offline.
        /// </summary>
        public bool IsSolutionControlled()
        {
            if ((_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                  || (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsExcluded))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// True if the solution or any cached project is controlled; the solution is checked first
        /// so the project scan is skipped when it is.
        /// </summary>
        public bool DoesControllableObjectExist()
        {
            if (IsSolutionControlled())
                return true;

            foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
            {
                if (IsProjectControlled(pHierarchy))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Used by ValidateConnectionStatus to decide whether a cancelled connect should offer
        /// working disconnected: true when the solution or any project has a repository path, or
        /// while the provider service is loading a controlled solution or projects.
        /// </summary>
        public bool DoesBoundObjectExist()
        {
            if (_solutionObject.SolutionRepoPath.Length > 0)
            {
                return true;
            }
            foreach (SSCMVSIPCachedProjectObject objProj in _projectObjects.Values)
            {
                if (objProj.ProjectRepoPath.Length > 0)
                {
                    return true;
                }
            }
            // Covers the window during solution load when bindings are known to the provider
            // service but not yet in this cache.
            if (_providerService.LoadingControlledSolutionLocation.Length > 0
                 || _providerService.LoadingControlledProjectUniqueNames.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only uncontrolled counts as offline; an excluded solution is neither offline nor
        /// controlled.
        /// </summary>
        public bool IsSolutionOffline()
        {
            return (_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled);
        }

        public string GetSolutionBindingProperty()
        {
            return _solutionObject.SolutionRepoPath;
        }

        /// <summary>
        /// Adds a project entry; a hierarchy already present returns E_FAIL and leaves the existing
        /// entry untouched.
        /// </summary>
        public int AddProjectToCache(IVsHierarchy pHierarchy, string projectName, string projectPath, SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
        {
            if (_projectObjects.ContainsKey(pHierarchy))
            {
                return unchecked((int)VSConstants.E_FAIL);
            }

            SSCMVSIPCachedProjectObject newCachedObject = new SSCMVSIPCachedProjectObject();
            if (newCachedObject != null)
            {
                newCachedObject.FileStatus = statusFile;
                newCachedObject.ControlStatus = statusControl;
                newCachedObject.ProjectName = projectName;
                newCachedObject.ProjectFilePath = projectPath;
                newCachedObject.IsWebProject = projectPath.EndsWith("\\") || projectPath.StartsWith("http://");
                newCachedObject.IsLocalWebProject = newCachedObject.IsWebProject && (projectPath.StartsWith("http://localhost") || projectPath.StartsWith("http://127.0.0.1") || !projectPath.StartsWith("http://"));

                _projectObjects.Add(pHierarchy, newCachedObject);
                return VSConstants.S_OK;
            }

            return unchecked((int)VSConstants.E_FAIL);
        }

        /// <summary>
        /// Adds a file under an existing project; returns E_FAIL when the hierarchy is not cached
        /// (the Hashtable indexer yields null for a missing key) or when the file is the project
        /// file itself.
        /// </summary>
        public int AddFileToProjectCache(IVsHierarchy pProject, string filePath, SSCMVSIPFileStatus statusFile, SSCMVSIPControlStatus statusControl)
        {
            SSCMVSIPCachedProjectObject project = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
            if ((project != null) && !project.ProjectFilePath.Equals(filePath))
            {
                project.AddFileToProject(filePath, statusFile, statusControl);

                return VSConstants.S_OK;
            }
            return unchecked((int)VSConstants.E_FAIL);
        }

        /// <summary>
        /// Returns S_FALSE rather than an error when the hierarchy was never cached.
        /// </summary>
        public int RemoveProjectFromSolution(IVsHierarchy pHierarchy)
        {
            if (!_projectObjects.ContainsKey(pHierarchy))
            {
                return VSConstants.S_FALSE;
            }
            _projectObjects.Remove(pHierarchy);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Unknown hierarchies are ignored; otherwise the same toggle rule as the solution applies.
        /// </summary>
        public void ToggleProjectControlStatus(IVsHierarchy pHierarchy)
        {
            if (!_projectObjects.ContainsKey(pHierarchy))
            {
                return;
            }
            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                if (objProject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    objProject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
                }
                else
                {
                    objProject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                }
            }
        }

        /// <summary>
        /// A hierarchy missing from the cache is reported as uncontrolled instead of failing.
        /// </summary>
        public SSCMVSIPControlStatus GetProjectControlStatus(IVsHierarchy pHierarchy)
        {
            if (!_projectObjects.ContainsKey(pHierarchy))
            {
                return SSCMVSIPControlStatus.scsUncontrolled;
            }

            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                return objProject.ControlStatus;
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        /// <summary>
        /// Excluded counts as not controlled, mirroring IsSolutionControlled.
        /// </summary>
        public bool IsProjectControlled(IVsHierarchy pHierarchy)
        {
            SSCMVSIPControlStatus ctlStatus = GetProjectControlStatus(pHierarchy);
            if ((ctlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                  || (ctlStatus == SSCMVSIPControlStatus.scsExcluded))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unknown hierarchies are reported as web projects (true), and BindProject relies on this
        /// value to decide how to build the local path.
        /// </summary>
        public bool IsProjectWebProject(IVsHierarchy pHierarchy)
        {
            if (!_projectObjects.ContainsKey(pHierarchy))
            {
                return true;
            }

            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                return objProject.IsWebProject;
            }
            return true;
        }
        /// <summary>
        /// Only uncontrolled counts as offline, so excluded projects are not offline.
        /// </summary>
        public bool IsProjectOffline(IVsHierarchy pHierarchy)
        {
            return GetProjectControlStatus(pHierarchy) == SSCMVSIPControlStatus.scsUncontrolled;
        }

        /// <summary>
        /// Same answer as DoesControllableObjectExist, but projects are scanned before the
        /// solution.
        /// </summary>
        public bool AnyItemsUnderSourceControl()
        {
            foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
            {
                if (IsProjectControlled(pHierarchy))
                    return true;
            }

            return IsSolutionControlled();
        }

        /// <summary>
        /// Appends one selection entry for each controlled project that contains the file according
        /// to IVsProject2.IsDocumentInProject, so a file linked into several projects yields
        /// several nodes.
        /// </summary>
        public void GetControlledProjectsContainingFile(IList<VSITEMSELECTION> nodes, string file)
        {
            foreach (IVsHierarchy p in _projectObjects.Keys)
            {
                if (IsProjectControlled(p))
                {
                    IVsProject2 projCasted = p as IVsProject2;
                    VSDOCUMENTPRIORITY[] priority = new VSDOCUMENTPRIORITY[1];
                    int found;
                    uint dwITEMID;
                    // Hierarchies without IVsProject2, failed calls and a zero found flag add
                    // nothing.
                    if ((projCasted != null) && projCasted.IsDocumentInProject(file, out found, priority, out dwITEMID) == VSConstants.S_OK && found != 0)
                    {
                        VSITEMSELECTION item;
                        item.itemid = dwITEMID;
                        item.pHier = p;
                        nodes.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Compares hierarchy references one by one; returns "" both when the hierarchy is not
        /// cached and when its value is not a project object.
        /// </summary>
        public string GetProjectBindingProperty(IVsHierarchy pHier)
        {
            foreach (IVsHierarchy p in ProjectObjects.Keys)
            {
                if (p == pHier)
                {
                    SSCMVSIPCachedProjectObject objProject = ProjectObjects[pHier] as SSCMVSIPCachedProjectObject;
                    if (objProject != null)
                    {
                        return objProject.ProjectRepoPath;
                    }

                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Resolution order: the server-info suffix is excluded, then the solution path, then each
        /// project's own path, then each project's file cache, where the first status other than
        /// uncontrolled wins.
        /// </summary>
        public SSCMVSIPControlStatus GetControlStatusForFile(string filename)
        {
            if (filename.EndsWith(".MySCMServerInfo"))
            {
                return SSCMVSIPControlStatus.scsExcluded;
            }
            // The null check matters because SolutionFilePath may not be set yet on a fresh
            // solution object.
            if ((_solutionObject.SolutionFilePath != null) && _solutionObject.SolutionFilePath.Equals(filename))
            {
                return _solutionObject.ControlStatus;
            }

            foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
            {
                if (objProject.ProjectFilePath.Equals(filename))
                {
                    return objProject.ControlStatus;
                }

                // Asked per project in table order, so a file cached in two projects takes the
                // first non-uncontrolled answer.
                SSCMVSIPControlStatus fileStatus = objProject.GetControlStatusForFile(filename);

                if (fileStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    return fileStatus;
                }
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        /// <summary>
        /// Like GetControlStatusForFile but limited to one project; an unknown hierarchy gives
        /// uncontrolled.
        /// </summary>
        public SSCMVSIPControlStatus GetControlStatusForFileInProject(IVsHierarchy pHierarchy, string filename)
        {
            if (filename.EndsWith(".MySCMServerInfo"))
            {
                return SSCMVSIPControlStatus.scsExcluded;
            }

            if (!_projectObjects.ContainsKey(pHierarchy))
            {
                return SSCMVSIPControlStatus.scsUncontrolled;
            }

            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                return objProject.GetControlStatusForFile(filename);
            }
            return SSCMVSIPControlStatus.scsUncontrolled;
        }

        /// <summary>
        /// Returns VSIP_STATUS_INVALID when not validly connected or when the name is an http or
        /// ftp URL; otherwise solution and project files report their cached status only if a
        /// repository path exists.
        /// </summary>
        public SSCMVSIPFileStatus GetFileStatusForFile(string filename)
        {
            if (filename.EndsWith(".MySCMServerInfo"))
            {
                return SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
            }
            if (ConnectionStatus != SSCMVSIPConnectionStatus.validConnection || filename.StartsWith("http://") || filename.StartsWith("ftp://"))
            {
                return SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
            }

            SSCMVSIPFileStatus fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

            // For the solution file, a missing repository path means INVALID even if a status was
            // cached.
            if (filename.Equals(_solutionObject.SolutionFilePath))
            {
                if (_solutionObject.SolutionRepoPath.Length > 0)
                {
                    fileStatus = _solutionObject.FileStatus;
                }
                else
                {
                    fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                }
            }
            else
            {
                // With no projects cached the result stays VSIP_STATUS_NOTCONTROLLED; otherwise a
                // file found in none of them gets what the last project returned.
                foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
                {
                    if (filename.Equals(objProject.ProjectFilePath))
                    {
                        // A project file reports its cached status if either the project or the
                        // solution has a repository path.
                        if ((objProject.ProjectRepoPath.Length > 0)
                             || (_solutionObject.SolutionRepoPath.Length > 0))
                        {
                            fileStatus = objProject.FileStatus;
                        }
                        else
                        {
                            fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_INVALID;
                        }
                        break;
                    }
                    else
                    {
                        fileStatus = objProject.GetFileStatusForFile(filename);

                        // The first project that returns anything other than INVALID ends the
                        // search.
                        if (fileStatus != SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
                        {
                            break;
                        }
                    }
                }
            }
            return fileStatus;
        }

        /// <summary>
        /// Initializes the native library with the controlled solution and projects; on OK it sets
        /// the initialized flag, hands the context to the batch manager, sets the batch root and
        /// loads ignore settings. Any exception returns cmdStat_UnknownErr.
        /// </summary>
        public SSCMVSIPErrorCode ExecInitialize()
        {
            try
            {
                SSCMVSIPErrorCode tempCmdStat = SSCMVSIPErrorCode.cmdStat_OK;

                List<string> projNames = new List<string>();
                List<string> projFullpaths = new List<string>();

                // Projects are sent only when the solution itself is controlled; an uncontrolled
                // solution initializes with an empty list even if projects are controlled.
                if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    projNames.Add(_solutionObject.SolutionName);
                    projFullpaths.Add(_solutionObject.SolutionFilePath);

                    foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
                    {
                        if (objProject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            projNames.Add(objProject.ProjectName);
                            projFullpaths.Add(objProject.ProjectFilePath);
                        }
                    }
                }

                // The context goes by ref so the native call can store the handle it creates;
                // names and paths are parallel arrays of equal length.
                tempCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipInitialize(
                    ref _connectionContext,
                    "SSCMVSPackage",
                    projNames.Count, projNames.ToArray(), projFullpaths.ToArray());
                if (tempCmdStat == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    _dllIsInitialized = true;
                    // The batch manager keeps its own copy of the context value, so it must be set
                    // again whenever the native handle changes.
                    this._batchManager.Context = _connectionContext;

                    // get the solution root
                    this._batchManager.RootPath = this._providerService.Provider.DetermineSolutionRootDirectory();
                    
                    // Ignore settings need a solution path, so they are skipped while the solution
                    // has none.
                    if (!_solutionObject.SolutionFilePath.Equals(""))
                    {
                        this.SetIgnoredFileSettings(_solutionObject.SolutionFilePath);
                        this.SetupIgnoreFileSession(_solutionObject.SolutionFilePath);
                    }

                }
                
                return tempCmdStat;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }


        /// <summary>
        /// Re-sends the controlled solution and project paths to the native side; unlike
        /// ExecInitialize, controlled projects are sent even when the solution is uncontrolled.
        /// Returns cmdStat_UnknownErr when not initialized.
        /// </summary>
        public SSCMVSIPErrorCode ExecResetProjectMappings()
        {
            try
            {
                SSCMVSIPErrorCode tempCmdStat = SSCMVSIPErrorCode.cmdStat_UnknownErr;

                if (_dllIsInitialized)
                {
                    List<string> projNames = new List<string>();
                    List<string> projFullpaths = new List<string>();

                    if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        projNames.Add(_solutionObject.SolutionName);
                        projFullpaths.Add(_solutionObject.SolutionFilePath);
                    }

                    foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
                    {
                        if (objProject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            projNames.Add(objProject.ProjectName);
                            projFullpaths.Add(objProject.ProjectFilePath);
                        }
                    }

                    // Context by ref, as in initialize, because the native side may update the
                    // handle.
                    tempCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipResetProjectMappings(ref _connectionContext,
                        projNames.Count,
                        projNames.ToArray(),
                        projFullpaths.ToArray());

                    // Ignore lists and the ignore session are reloaded after every mapping reset,
                    // whatever the reset returned.
                    this.SetIgnoredFileSettings(_solutionObject.SolutionFilePath);
                    this.SetupIgnoreFileSession(_solutionObject.SolutionFilePath);

                }
                return tempCmdStat;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Disconnects and, only if that succeeds, uninitializes the library and the batch manager;
        /// ClearCache runs in both cases.
        /// </summary>
        public SSCMVSIPErrorCode ExecUninitialize()
        {
            try
            {
                SSCMVSIPErrorCode tempCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(_connectionContext,
                    _connectionName,
                    _connectionServer);

                if (tempCmdStat.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    _connectionName = "";
                    _connectionServer = "";
                    _connectionStatus = SSCMVSIPConnectionStatus.invalidConnection;

                    // The uninitialize result replaces the disconnect result as the return value.
                    tempCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUninitialize(_connectionContext,
                        "SSCMVSPackage");
                    _dllIsInitialized = false;
                    this._batchManager.Uninitialize();
                }

                // Runs even after a failed disconnect, so the native side may still hold a session
                // while the cache has been wiped.
                ClearCache();

                return tempCmdStat;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Connects through the native dialog or stored settings; when not initialized it goes
        /// through ValidateConnectionStatus, which initializes and then calls back here with the
        /// flag set, so the recursion ends after one round.
        /// </summary>
        public SSCMVSIPErrorCode ExecConnect(IntPtr pWindow, bool bForcePrompt)
        {
            try
            {
                if (!_dllIsInitialized)
                {
                    return ValidateConnectionStatus(pWindow, bForcePrompt);
                }

                // don't worry about checking cmdStat byte here since this could be the first time
                // the user has tried to connect and restoring the previous settings could return
                // an error.  This is not a cause to skip trying to connect here...
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                // Capacity-256 buffers the native connect writes the user name and server into.
                StringBuilder usernameStringBuilder = new StringBuilder(256);
                StringBuilder serverStringBuilder = new StringBuilder(256);
                bool allowLazyLocking = false;
                // Taking the address of a local bool is allowed without fixed because stack locals
                // do not move; the native call fills it before returning.
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipConnect(_connectionContext, pWindow,
                         usernameStringBuilder,
                         serverStringBuilder, bForcePrompt, &allowLazyLocking);

                this._allowLazyLocking = allowLazyLocking;

                SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    // The idle countdown restarts from a full hour at each successful connect.
                    ConnectionTimerReset();
                    _connectionName = usernameStringBuilder.ToString();
                    _connectionServer = serverStringBuilder.ToString();
                    ConnectionStatus = SSCMVSIPConnectionStatus.validConnection;
                    outWin.AppendStatusMessage("Connect", "OK", "Connect to Surround SCM " + _connectionName);
                    outWin.AppendNewLine();

                    // Reads up to 25 default context-menu command ids; a zero ends the list and
                    // duplicates are skipped, so [5, 7, 5, 0, ...] leaves keys 5 and 7.
                    int[] menuCommands = new int[25];
                    SSCMVSIPImportedFunctions.VsipGetContextMenuDefaults(this._connectionContext, 25, menuCommands);
                    // Cleared first so defaults from an earlier connection do not linger.
                    this._providerService.Provider._contextMenuDefaults.Clear();
                    foreach(int i in menuCommands)
                    {
                        if (i.Equals(0))
                        {
                            // not needed to parse the default values after 0 (NULL TERMINATED ARRAY)
                            break;
                        }

                        if (!this._providerService.Provider._contextMenuDefaults.ContainsKey(i))
                        {
                            this._providerService.Provider._contextMenuDefaults.Add(i, true);
                        }
                    }
                }
                else
                {
                    // A failed connect leaves the status invalid, which ValidateConnectionStatus
                    // inspects right after calling here.
                    ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                    outWin.AppendStatusMessage("Connect", "Error", SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    outWin.AppendNewLine();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Disconnects and sets workingDisconnected whatever the native call returned, so later
        /// validations fail without prompting until something sets the status back; the server name
        /// is kept.
        /// </summary>
        public SSCMVSIPErrorCode ExecDisconnect()
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDisconnect(_connectionContext,
                    _connectionName,
                    _connectionServer);
                ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                ConnectionName = "";

                // update source icons
                IList<VSITEMSELECTION> nodesToRefresh = new List<VSITEMSELECTION>();
                // Glyphs are redrawn so nodes show the disconnected state.
                _providerService.Provider.RefreshNodesGlyphs(nodesToRefresh);

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }
        /// <summary>
        /// Commits added and checked-in files through the batch manager inside one StartBatch and
        /// EndBatch pair. In add-projects mode every listed hierarchy that is cached or is the
        /// solution commits its added files. Otherwise hierarchies with check-ins are queued;
        /// uncontrolled projects with new files are bound under the solution's repository and
        /// committed at once; controlled ones are queued, and each queued hierarchy commits its
        /// check-ins and adds together. Returns the last commit's status.
        /// </summary>
        public SSCMVSIPErrorCode ExecCommitChanges(IntPtr pWindow, Hashtable checkedOutFiles, Hashtable newlyAddedFiles, bool bKeepCheckedOut, string strComments, ref IList<VSITEMSELECTION> selectedNodes, bool bIsAddProjects)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                List<string> filenames = new List<string>();

                // Without a valid connection nothing is committed and the result stays cmdStat_OK.
                if (ValidateConnectionStatus())
                {
                    List<string> successfulCheckInFiles = new List<string>();
                    List<string> successfulCheckOutFiles = new List<string>();

                    // Batch settings are set before StartBatch; reading the advanced options
                    // consumes them, so only check-in-type options pending from the last dialog
                    // apply.
                    BatchManager.KeepCheckedOut = bKeepCheckedOut;
                    BatchManager.Comment = strComments;
                    BatchManager.Options = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
                    BatchManager.StartBatch(pWindow);

                    if (bIsAddProjects)
                    {
                        foreach (IVsHierarchy pHierarchy in newlyAddedFiles.Keys)
                        {
                            // Hierarchies that are neither cached projects nor the solution
                            // hierarchy are skipped.
                            SSCMVSIPLockableCachedObject currentProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                            if (currentProject == null)
                            {
                                if (pHierarchy != _solutionObject.SolutionHierarchy)
                                {
                                    continue;
                                }
                            }

                            // The cast gives null when the value is not a string list;
                            // filterExcludedFiles accepts null.
                            List<string> filesToAdd = newlyAddedFiles[pHierarchy] as List<string>;
                            filterExcludedFiles(ref filesToAdd);
                            BatchManager.FilesToAdd = filesToAdd;

                            cmdStatByte = BatchManager.CommitChanges(pWindow);
                            if (cmdStatByte != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                                outWin.AppendMessage("There was an error attempting batched file commit.\n");
                                outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                                outWin.AppendNewLine();
                            }
                        }
                    }
                    else
                    {
                        bool bChangedWebStatus = false;

                        List<IVsHierarchy> processedHiearchies = new List<IVsHierarchy>();

                        // first, process the check-outs
                        foreach (IVsHierarchy pHierarchy in checkedOutFiles.Keys)
                        {
                            // Check-out hierarchies are queued first so they are committed in the
                            // combined pass below.
                            if (!processedHiearchies.Contains(pHierarchy))
                            {
                                processedHiearchies.Add(pHierarchy);
                            }
                        }

                        // now process the check-ins and adds
                        foreach (IVsHierarchy pHierarchy in newlyAddedFiles.Keys)
                        {
                            // A project that is not yet controlled gets bound under the solution
                            // before its new files are added.
                            if (!IsProjectControlled(pHierarchy))
                            {
                                SSCMVSIPCachedProjectObject currentProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                                if (currentProject != null)
                                {
                                    IVsSccProject2 currentProject2 = (IVsSccProject2)(pHierarchy as IVsSccProject2);
                                    currentProject2.SetSccLocation(currentProject.ProjectName, "", "", this._providerService.Provider.ProviderName);
                                    bChangedWebStatus = true;

                                    // For example a solution repository "/Main" and project "Web"
                                    // give "/Main/Web", used only when the project has no
                                    // repository path yet.
                                    string possiblePath = _solutionObject.SolutionRepoPath + "/" + currentProject.ProjectName;
                                    currentProject.ProjectBranchName = _solutionObject.SolutionBranchName;
                                    if (currentProject.ProjectRepoPath == String.Empty)
                                    {
                                        currentProject.ProjectRepoPath = possiblePath;
                                    }
                                    // The project is marked controlled before the solution
                                    // properties are rewritten so it is included in them.
                                    currentProject.ControlStatus = SSCMVSIPControlStatus.scsControlled;
                                    this.SetOrClearSolutionProperties();

                                    // The file cache is filled only when empty, to avoid re-adding
                                    // files for a project that already has entries.
                                    if ((currentProject2 != null) && (currentProject.ProjectFileObjects.Count <= 0))
                                    {
                                        IList<string> projFiles = _providerService.Provider.GetProjectFiles(currentProject2);
                                        foreach (string file in projFiles)
                                        {
                                            AddFileToProjectCache(pHierarchy, file, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                                        }
                                    }

                                    List<string> filesToAdd = newlyAddedFiles[pHierarchy] as List<string>;
                                    filterExcludedFiles(ref filesToAdd);
                                    BatchManager.FilesToAdd = filesToAdd;

                                    cmdStatByte = BatchManager.CommitChanges(pWindow);
                                    if (cmdStatByte != SSCMVSIPErrorCode.cmdStat_OK)
                                    {
                                        SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                                        outWin.AppendMessage("There was an error attempting batched file commit.\n");
                                        outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                                        outWin.AppendNewLine();
                                    }

                                    // Mappings are reset after each newly bound project so the
                                    // native side knows its path before any later commit.
                                    ExecResetProjectMappings();
                                }
                            }
                            else
                            {
                                // if it is not in our checked out list, then add it to our list to process
                                if (!processedHiearchies.Contains(pHierarchy))
                                {
                                    // Controlled projects with new files join the combined pass
                                    // unless already queued from the check-out list.
                                    processedHiearchies.Add(pHierarchy);
                                }
                            }
                        }

                        // single call to process checkins, checkouts, adds at this point
                        // iterate across all checked out projects
                        foreach (IVsHierarchy pHierarchy in processedHiearchies)
                        {
                            // Either list may be null for a hierarchy present in only one of the
                            // two tables.
                            List<string> filesToAdd = newlyAddedFiles[pHierarchy] as List<string>;

                            List<string> filesToCheck = checkedOutFiles[pHierarchy] as List<string>;

                            filterExcludedFiles(ref filesToCheck);
                            filterExcludedFiles(ref filesToAdd);
                            BatchManager.FilesToCheckIn = filesToCheck;
                            BatchManager.FilesToAdd = filesToAdd;
                            cmdStatByte = BatchManager.CommitChanges(pWindow);
                            if (cmdStatByte != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                                outWin.AppendMessage("There was an error attempting batched file commit.\n");
                                outWin.AppendErrorMessage(SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                                outWin.AppendNewLine();
                            }

                            // Files are added to the refresh lists whatever the commit returned,
                            // so they are re-queried after the batch.
                            if (filesToAdd != null)
                                successfulCheckInFiles.AddRange(filesToAdd);
                            if (filesToCheck != null)
                                successfulCheckOutFiles.AddRange(filesToCheck);
                        }
                    }

                    // The batch is closed once after all per-hierarchy commits.
                    BatchManager.EndBatch(pWindow);
                    filenames.AddRange(successfulCheckInFiles);
                    filenames.AddRange(successfulCheckOutFiles);

                    // Refreshes the committed files; a null selectedNodes, as
                    // AddSolutionToSurround passes, counts as a full refresh.
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {

                // Releases solution-close blocking left on by a call that threw.
                _providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Checks in the sorted, non-excluded files in one native call that fills one status per
        /// file; the returned code is the last failing per-file code, or the call's own error.
        /// </summary>
        public SSCMVSIPErrorCode ExecCheckIn(IntPtr pWindow, List<string> filenames, bool bKeepCheckedOut, string comments, 
            ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    // Excluded files are removed before the empty test, so a selection made only
                    // of excluded files returns OK without a server call.
                    filterExcludedFiles(ref filenames);
                    if (filenames.Count <= 0)
                    {
                        return cmdStatByte;
                    }

                    // Sorting happens before the call so cmdStatBytes[i] and the output lines line
                    // up with filenames[i]; the refresh later sees the same order.
                    filenames.Sort();
                    string advancedOptionsString = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckIn);
                    int[] cmdStatBytes = new int[filenames.Count];

                    // Close is blocked only around the native call; if it throws, the catch calls
                    // ResetCloseBlocking instead.
                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckIn(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), bKeepCheckedOut, comments, advancedOptionsString, cmdStatBytes);
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        int fileCount = 0;
                        // For example codes [OK, X, OK] for three files return X and still print
                        // one line per file.
                        foreach (int cmdStat in cmdStatBytes)
                        {
                            if (!cmdStat.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
                            {
                                cmdStatByte = (SSCMVSIPErrorCode)cmdStat;
                            }

                            if (fileCount < filenames.Count)
                            {
                                updateOutput(outWin, "checkin", cmdStat, filenames[fileCount++]);
                            }
                        }
                    }
                    else
                    {
                        // The call failing as a whole prints one message and no per-file lines.
                        outWin.AppendMessage("Checkin failed: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte) + "\tAll other checkins were aborted.");
                    }
                    outWin.AppendNewLine();
                    // Refresh runs even after a failure so glyphs reflect what the server actually
                    // did.
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Checks out files; duplicates are removed first, and the per-file loop stops at the first
        /// code other than OK or CheckinSkipped, showing a message box for that file.
        /// </summary>
        public SSCMVSIPErrorCode ExecCheckOut(IntPtr pWindow, List<string> filenames, string comments,
            ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    // The dedupe replaces the local reference only, so the caller's list object is
                    // not changed by it.
                    RemoveDuplicateFilenamesFromStringList(ref filenames);
                    filterExcludedFiles(ref filenames);
                    if (filenames.Count <= 0)
                    {
                        return cmdStatByte;
                    }

                    filenames.Sort();
                    string advancedOptionsString = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdCheckOut);
                    int[] cmdStatBytes = new int[filenames.Count];

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCheckOut(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), comments, advancedOptionsString, cmdStatBytes);
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        int fileCount = 0;
                        for (int i = 0; i < filenames.Count; i++)
                        {
                            int cmdStat = cmdStatBytes[i];

                            // CheckinSkipped is treated like success and gets an ordinary output
                            // line.
                            if (!cmdStat.Equals((int)SSCMVSIPErrorCode.cmdStat_OK)
                                 && !cmdStat.Equals((int)SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped))
                            {
                                cmdStatByte = (SSCMVSIPErrorCode)cmdStat;
                                outWin.AppendMessage("Checkout failed: " + this.SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)cmdStat) + "\tAll other checkouts were aborted.");
                                // The short name is the text after the last backslash;
                                // "C:\\p\\b.cs" shows "b.cs", and a name without a backslash shows
                                // whole because LastIndexOf returns -1.
                                System.Windows.Forms.MessageBox.Show("Checkout failed for file " + filenames[i].Substring(filenames[i].LastIndexOf("\\") + 1) + ": " + this.SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)cmdStat), "Checkout Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // Files after the failing one get no output line.
                                break;
                            }

                            if (fileCount < filenames.Count)
                            {
                                updateOutput(outWin, "checkout", cmdStat, filenames[fileCount++]);
                            }
                        }
                    }
                    else
                    {
                        outWin.AppendMessage("Checkout failed: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte) + "\tAll other checkouts were aborted.");
                    }
                    outWin.AppendNewLine();
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch (Exception ex)
            {
                _providerService.ResetCloseBlocking();
                Trace.WriteLine(ex.ToString());

                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Undo check-out; the list is sorted before the empty test. The returned code is the last
        /// non-OK per-file code, and the timer restarts only when every file succeeded.
        /// </summary>
        public SSCMVSIPErrorCode ExecUndoCheckOut(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    filterExcludedFiles(ref filenames);
                    filenames.Sort();
                    if (filenames.Count <= 0)
                    {
                        return cmdStatByte;
                    }

                    string advancedOptionsString = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdUndoCheckOut);
                    int[] cmdStatBytes = new int[filenames.Count];

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUndoCheckOut(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), advancedOptionsString, cmdStatBytes);
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    // Unlike check-in, no per-file lines are written; only the summary message
                    // below.
                    foreach (int cmdStat in cmdStatBytes)
                    {
                        if (!cmdStat.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
                        {
                            cmdStatByte = (SSCMVSIPErrorCode)cmdStat;
                        }

                    }
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendMessage("Undo checkout processing complete.");
                    }
                    else
                    {
                        outWin.AppendMessage("Undo checkout aborted due to errors: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {
                _providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Sends the sorted, non-excluded files to the native attach command; there is no per-file
        /// status and no refresh afterwards.
        /// </summary>
        public SSCMVSIPErrorCode ExecAttachToTTPro(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    filterExcludedFiles(ref filenames);
                    filenames.Sort();
                    if (filenames.Count <= 0)
                    {
                        return cmdStatByte;
                    }

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAttachToTTPro(_connectionContext, pWindow, filenames.Count, filenames.ToArray());
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        outWin.AppendMessage("Attach to Helix ALM processing complete.");
                        ConnectionTimerReset();
                    }
                    else
                    {
                        outWin.AppendMessage("Attach to Helix ALM aborted due to errors: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Gets files from the server and shows the native command output; the refresh runs only
        /// when the call returned OK.
        /// </summary>
        public SSCMVSIPErrorCode ExecGet(IntPtr pWindow, List<string> filenames,
            ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    filterExcludedFiles(ref filenames);
                    if (filenames.Count <= 0)
                    {
                        return cmdStatByte;
                    }
                    filenames.Sort();
                    string advancedOptionsString = GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType.cmdGet);
                    int[] cmdStatBytes = new int[(filenames.Count)];
                    // Output buffer capacity is 256 characters per file, for example 1024 for four
                    // files.
                    StringBuilder sbCmdOutput = new StringBuilder(256 * filenames.Count);

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGet(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), advancedOptionsString, cmdStatBytes, sbCmdOutput);
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendMessage(sbCmdOutput.ToString());
                        outWin.AppendMessage("Get processing complete.");
                        outWin.AppendNewLine();

                        ExecRefresh(filenames, ref selectedNodes);
                    }
                    else
                    {
                        outWin.AppendStatusMessage("Get", "Error", SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                        outWin.AppendNewLine();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Shows history for one item; requires selectedNodes to hold at least one node, since
        /// element 0 is read directly.
        /// </summary>
        public SSCMVSIPErrorCode ExecViewHistory(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    bool bIsProject = false;
                    IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
                    VSITEMSELECTION item = selectedNodes[0];
                    
                    bool IsNodeFile = false;
                    // The solution node counts as a project; otherwise the node is a project if
                    // GetNodeFiles returns any files for it.
                    if ((solutionHierarchy != null) && (solutionHierarchy == item.pHier))
                    {
                        bIsProject = true;
                    }
                    else
                    {
                        IList<string> NodeFiles = _providerService.Provider.GetNodeFiles(item.pHier, item.itemid, true, out IsNodeFile);
                        if (NodeFiles.Count > 0)
                        {
                            bIsProject = true;
                        }
                    }
                    _providerService.StartBlockingSolutionClose();
                    // The last argument is the inverse of the IsNodeFile flag reported by
                    // GetNodeFiles.
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipHistory(_connectionContext, pWindow, filename, bIsProject, !IsNodeFile);
                    _providerService.ReleaseSolutionCloseBlocking();
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }

                    List<string> filenames = new List<string>();
                    filenames.Add(filename);
                    // The item is refreshed whatever the history call returned.
                    ExecRefresh(filenames, ref selectedNodes);
                }
                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Labels files; there is no empty-list test, so an empty list still reaches the native
        /// call with a count of zero.
        /// </summary>
        public SSCMVSIPErrorCode ExecLabel(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    filterExcludedFiles(ref filenames);
                    filenames.Sort();

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipLabel(_connectionContext, pWindow, filenames.Count, filenames.ToArray());
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendMessage("Labeling completed successfully.");
                    }
                    else
                    {
                        outWin.AppendMessage("Error labeling files: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }

                    outWin.AppendNewLine();
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {

                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Merges a single file; there is no refresh afterwards.
        /// </summary>
        public SSCMVSIPErrorCode ExecMerge(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipMerge(_connectionContext, pWindow, filename);
                    _providerService.ReleaseSolutionCloseBlocking();
                }

                SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    ConnectionTimerReset();
                    outWin.AppendMessage("Merge completed successfully.");
                }
                else
                {
                    outWin.AppendMessage("Error merging file: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                }

                outWin.AppendNewLine();
                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Changes the workflow state of the sorted, non-excluded files to stateName, then
        /// refreshes them.
        /// </summary>
        public SSCMVSIPErrorCode ExecChangeState(IntPtr pWindow, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes, string stateName)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    filterExcludedFiles(ref filenames);
                    filenames.Sort();

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangeState(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), stateName);
                    _providerService.ReleaseSolutionCloseBlocking();

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendMessage("Change state completed successfully.");
                    }
                    else
                    {
                        outWin.AppendMessage("Error changing state: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }

                    outWin.AppendNewLine();
                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {

                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Announces a refresh; ForceFlush makes the line appear before the refresh work starts,
        /// and the pending-changes window is marked as updating. Exceptions are logged, not thrown.
        /// </summary>
        public void ExecShowRefreshStartedMessage()
        {
            try
            {
                SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                outWin.AppendMessage("Refresh started.");
                outWin.ForceFlush();

                _providerService.Provider.MarkPendingChangesToolWindowAsUpdating();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Called when refresh work finishes; unlike the start message, exceptions here reach the
        /// caller.
        /// </summary>
        public void ExecShowRefreshCompleteMessage()
        {
            SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
            outWin.AppendMessage("Refresh processing complete.");
            outWin.AppendNewLine();
        }

        /// <summary>
        /// Full refresh. With background processing on it is queued on the worker; otherwise file
        /// status, workflow state, glyphs and the pending-changes window are updated in that order.
        /// When working disconnected, only glyphs are redrawn from cached data.
        /// </summary>
        public SSCMVSIPErrorCode ExecRefresh()
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    if (SSCMVSIPProvider.UserOptions.PerformBackground)
                    {
                        if (_threadRefresh == null)
                        {
                            // The worker is created on first use and kept for later refreshes.
                            CreateRefreshBackgroundThread();
                        }

                        _threadRefresh.QueueFullRefresh();
                    }
                    else
                    {
                        // A null list makes QueryInfo and QueryStateInfo build the full file lists
                        // themselves.
                        QueryInfo(null);
                        QueryStateInfo(null);
                        RefreshNodesGlyphs(null);
                        UpdatePendingChangesToolWindow();
                    }
                }
                else if (ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    RefreshNodesGlyphs(null);
                }

                // Command enabling is updated after every path, including when the connection is
                // invalid.
                _providerService.Provider.UpdateCommandEnabling();
                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Partial refresh of the given files; sorts the caller's list in place, so callers see it
        /// sorted afterwards.
        /// </summary>
        public SSCMVSIPErrorCode ExecRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                filesToRefresh.Sort();

                if (ValidateConnectionStatus())
                {
                    if (SSCMVSIPProvider.UserOptions.PerformBackground)
                    {
                        if (_threadRefresh == null)
                        {
                            CreateRefreshBackgroundThread();
                        }

                        bool isFullRefresh = false;

                        // A null selection, or a single node with a null hierarchy and item id
                        // 4294967294, counts as a full refresh; the same test repeats in both
                        // branches below.
                        if (selectedNodes == null ||
                            (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == 4294967294))
                        {
                            isFullRefresh = true;
                        }

                        // The worker receives the files, the selection by ref and the full-refresh
                        // flag.
                        _threadRefresh.QueuePartialRefresh(filesToRefresh, ref selectedNodes, isFullRefresh);
                    }
                    else
                    {
                        // An empty filesToRefresh makes QueryInfo fall back to the full list.
                        QueryInfo(filesToRefresh);
                        QueryStateInfo(filesToRefresh);

                        if (selectedNodes == null ||
                            (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == 4294967294))
                        {
                            RefreshNodesGlyphs(null);
                            UpdatePendingChangesToolWindow();
                        }
                        else
                        {
                            // A specific selection redraws only those nodes and updates the
                            // pending-changes window for just these files and nodes.
                            RefreshNodesGlyphs(selectedNodes);
                            UpdatePendingChangesToolWindow(filesToRefresh, ref selectedNodes);
                        }
                    }
                }
                else if (ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    if (selectedNodes == null ||
                            (selectedNodes.Count == 1 && selectedNodes[0].pHier == null && selectedNodes[0].itemid == 4294967294))
                    {
                        // Disconnected refresh only redraws glyphs from cached status, with the
                        // same full-refresh test.
                        RefreshNodesGlyphs(null);
                    }
                    else
                    {
                        RefreshNodesGlyphs(selectedNodes);
                    }
                }

                _providerService.Provider.UpdateCommandEnabling();
                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Diffs one item; treated as a project when the selection is the solution node or a node
        /// with files, and also when there is no selection at all.
        /// </summary>
        public SSCMVSIPErrorCode ExecDiff(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
                if (ValidateConnectionStatus())
                {
                    bool bIsProject = false;

                    if( (selectedNodes != null) && selectedNodes.Count > 0)
                    {
                        IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
                        VSITEMSELECTION item = selectedNodes[0];

                        if ((solutionHierarchy != null) && (solutionHierarchy == item.pHier))
                        {
                            bIsProject = true;
                        }
                        else
                        {
                            // This GetNodeFiles overload has no out flag, unlike the one in
                            // ExecViewHistory.
                            IList<string> NodeFiles = _providerService.Provider.GetNodeFiles(item.pHier, item.itemid, true);
                            if (NodeFiles.Count > 0)
                            {
                                bIsProject = true;
                            }
                        }
                    }
                    else
                    {
                        // only one item selected
                        bIsProject = true;
                    }
                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipDiff(_connectionContext, pWindow, filename, bIsProject);
                    _providerService.ReleaseSolutionCloseBlocking();

                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }
                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Annotates one file; only the idle timer is touched on success.
        /// </summary>
        public SSCMVSIPErrorCode ExecAnnotate(IntPtr pWindow, String filename)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipAnnotate(_connectionContext, pWindow, filename);
                    _providerService.ReleaseSolutionCloseBlocking();

                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Opens the file in the external client; no window handle is passed and solution close is
        /// not blocked.
        /// </summary>
        public SSCMVSIPErrorCode ExecShowInSurround(String filename,
            ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowInSurround(_connectionContext, filename);

                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }


        /// <summary>
        /// Shows properties for one item; requires selectedNodes to hold at least one node, read as
        /// element 0.
        /// </summary>
        public SSCMVSIPErrorCode ExecProperties(IntPtr pWindow, String filename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    bool bIsProject = false;

                    IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
                    VSITEMSELECTION item = selectedNodes[0];

                    if ((solutionHierarchy != null) && (solutionHierarchy == item.pHier))
                    {
                        bIsProject = true;
                    }
                    else
                    {
                        IList<string> NodeFiles = _providerService.Provider.GetNodeFiles(item.pHier, item.itemid, true);
                        if (NodeFiles.Count > 0)
                        {
                            bIsProject = true;
                        }
                    }

                    _providerService.StartBlockingSolutionClose();
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipProperties(_connectionContext, pWindow, filename, bIsProject);
                    _providerService.ReleaseSolutionCloseBlocking();

                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Removes files on the server; per-file codes match the sorted list by index, successes
        /// leave the project's file cache, and the return is the last failing code.
        /// </summary>
        public SSCMVSIPErrorCode ExecRemove(IntPtr pWindow, IVsHierarchy pProject, List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    // When the project is not cached nothing is removed, but mappings are still
                    // reset and the files refreshed below.
                    SSCMVSIPCachedProjectObject objProject = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
                    if (objProject != null)
                    {
                        filterExcludedFiles(ref filenames);
                        filenames.Sort();
                        int[] cmdStatBytes = new int[filenames.Count];

                        _providerService.StartBlockingSolutionClose();
                        cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRemove(_connectionContext, pWindow, filenames.Count, filenames.ToArray(), cmdStatBytes);
                        _providerService.ReleaseSolutionCloseBlocking();

                        SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                        for (int i = 0; i < cmdStatBytes.Length; i++)
                        {
                            int result = cmdStatBytes[i];
                            if (result.Equals((int)SSCMVSIPErrorCode.cmdStat_OK))
                            {
                                ConnectionTimerReset();
                                // Removal by name relies on filenames being the same sorted list
                                // passed to the native call.
                                objProject.ProjectFileObjects.Remove(filenames[i]);
                            }
                            else
                            {
                                cmdStatByte = (SSCMVSIPErrorCode)result;
                            }
                        }
                        outWin.AppendMessage("Remove processing complete.");
                        outWin.AppendNewLine();
                    }
                    ExecResetProjectMappings();

                    ExecRefresh(filenames, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {

                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Renames on the server only when the old file is controlled or is a folder path ending in
        /// a backslash, and the last path segment actually changes; the cache entry is then moved
        /// to the new name.
        /// </summary>
        public SSCMVSIPErrorCode ExecRename(IntPtr pWindow, IVsHierarchy pProject, string oldFilename, string newFilename, ref IList<VSITEMSELECTION> selectedNodes)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    SSCMVSIPCachedProjectObject objProject = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
                    if (objProject != null)
                    {
                        if ((GetControlStatusForFileInProject(pProject, oldFilename) != SSCMVSIPControlStatus.scsUncontrolled) || oldFilename.EndsWith("\\"))
                        {
                            // Compares the text from the last backslash on; "C:\\p\\a.cs" to
                            // "C:\\p\\b.cs" compares "\\a.cs" with "\\b.cs" and renames, while
                            // "C:\\p\\a.cs" to "C:\\q\\a.cs" skips the native call.
                            if (!oldFilename.Substring(oldFilename.LastIndexOf('\\')).Equals(newFilename.Substring(newFilename.LastIndexOf('\\'))))
                            {

                                _providerService.StartBlockingSolutionClose();
                                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRename(_connectionContext, pWindow, oldFilename, newFilename);
                                _providerService.ReleaseSolutionCloseBlocking();
                            }
                        }

                        SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                        if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                        {
                            ConnectionTimerReset();
                            // The cache entry is re-keyed; if the old name is not a key a null
                            // value is stored, and if the new name already is a key Add throws and
                            // the outer catch returns cmdStat_UnknownErr.
                            SSCMVSIPLockableCachedObject cachedObject = objProject.ProjectFileObjects[oldFilename] as SSCMVSIPLockableCachedObject;
                            objProject.ProjectFileObjects.Remove(oldFilename);
                            objProject.ProjectFileObjects.Add(newFilename, cachedObject);
                        }
                        // A line is printed even when no native call was made, then with an OK
                        // result.
                        updateOutput(outWin, "rename", (int)cmdStatByte, oldFilename + " to " + newFilename);
                        outWin.AppendNewLine();
                    }
                    ExecResetProjectMappings();

                    List<string> filesToRefresh = new List<string>();
                    filesToRefresh.Add(newFilename);
                    // Only the new name is refreshed.
                    ExecRefresh(filesToRefresh, ref selectedNodes);
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Launches the external client; there is no validation and no context is passed.
        /// </summary>
        public SSCMVSIPErrorCode ExecRunSurroundClient()
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRunScc();

                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    ConnectionTimerReset();
                }
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
            return cmdStatByte;
        }

        /// <summary>
        /// Lets the user pick a location from the server, then opens the controlled solution found
        /// in that local directory; the returned branch is stored before opening.
        /// </summary>
        public SSCMVSIPErrorCode ExecOpenSolutionFromSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    StringBuilder sbSolutionPath = new StringBuilder(256);
                    StringBuilder sbBranchName = new StringBuilder(256);
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext, pWindow, sbSolutionPath, sbBranchName);

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK)
                        && (sbSolutionPath.Length != 0))
                    {
                        ConnectionTimerReset();
                        _solutionObject.SolutionBranchName = sbBranchName.ToString();
                        // On failure it returns early, skipping the mapping reset and binding
                        // refresh below.
                        if (!OpenControlledSolutionInLocalDirectory(sbSolutionPath.ToString(), pWindow))
                        {
                            outWin.AppendStatusMessage("Open Solution from Surround", "Error", "Unknown error.");
                            outWin.AppendNewLine();
                            return SSCMVSIPErrorCode.cmdStat_UnknownErr;
                        }

                        outWin.AppendStatusMessage("Open Solution from Surround", "OK", "Opened " + sbSolutionPath.ToString() + " successfully.");
                    }
                    else
                    {
                        outWin.AppendStatusMessage("Open Solution from Surround", "Error", this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                    ExecResetProjectMappings();

                    // Re-reads branch and repository for the solution and every project after the
                    // mapping reset.
                    ExecRefreshBindingInfo();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Same server picker as opening a solution, but opens the projects found in the chosen
        /// directory, or the solution if one is there.
        /// </summary>
        public SSCMVSIPErrorCode ExecAddProjectFromSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    StringBuilder sbSolutionPath = new StringBuilder(256);
                    StringBuilder sbBranchName = new StringBuilder(256);
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext, pWindow, sbSolutionPath, sbBranchName);

                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK)
                        && (sbSolutionPath.Length != 0))
                    {
                        ConnectionTimerReset();
                        OpenControlledProjectsInLocalDirectory(sbSolutionPath.ToString(), pWindow);

                        outWin.AppendStatusMessage("Open project from Surround", "OK", "Opened " + sbSolutionPath.ToString() + " successfully.");
                    }
                    else
                    {
                        outWin.AppendStatusMessage("Open project from Surround", "Error", this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                    ExecResetProjectMappings();

                    ExecRefreshBindingInfo();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Binds the solution together with the given projects and commits their files; mappings
        /// are reset only on success.
        /// </summary>
        public SSCMVSIPErrorCode ExecAddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    cmdStatByte = AddProjectsToSurround(projectHierarchies, pWindow);
                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendStatusMessage("Add project to Surround", "OK", "");

                        ExecResetProjectMappings();
                    }
                    else
                    {
                        outWin.AppendStatusMessage("Add project to Surround", "Error", this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Binds the solution if needed and adds it and its projects; on success mappings are reset
        /// and a full refresh follows.
        /// </summary>
        public SSCMVSIPErrorCode ExecAddSolutionToSurround(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    cmdStatByte = AddSolutionToSurround(pWindow);
                    SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        outWin.AppendStatusMessage("Add solution to Surround", "OK", "");

                        ExecResetProjectMappings();

                        ExecRefresh();
                    }
                    else
                    {
                        outWin.AppendStatusMessage("Add solution to Surround", "Error", this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                    }
                    outWin.AppendNewLine();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Shows the changelist dialog; the newer entry point reports whether anything changed, and
        /// a full refresh runs only then.
        /// </summary>
        public SSCMVSIPErrorCode ExecViewChangelists(IntPtr pWindow)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    bool bDirty = false;
                    _providerService.StartBlockingSolutionClose();
                    try
                    {
                        // The address of the local bool is passed for the native side to set.
                        cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist2(_connectionContext, pWindow, &bDirty);
                    }
                    catch(EntryPointNotFoundException epnfEx)
                    {
                        LogException(epnfEx);

                        // entry point not found - in earlier vsip dll
                        cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipChangelist(_connectionContext, pWindow);
                        // The older entry point has no dirty flag, so a refresh is always assumed
                        // necessary.
                        bDirty = true;
                    }
                    _providerService.ReleaseSolutionCloseBlocking();

                    if (bDirty)
                    {
                        ExecRefresh();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                this._providerService.ResetCloseBlocking();
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Binds the solution or one cached project through the native dialog; the out values
        /// default to "Disconnected" and empty strings, so they are defined on every path,
        /// including exceptions.
        /// </summary>
        public SSCMVSIPErrorCode ExecBind(IVsHierarchy pHier, IntPtr pWindow, out string strStatus, out string strBranch, out string strRepository)
        {
            strStatus = "Disconnected";
            strBranch = "";
            strRepository = "";
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
                    if (pHier == solutionHierarchy)
                    {
                        // Not the add-solution variant, so the solution's own file path is bound.
                        cmdStatByte = BindSolution(pWindow, false);
                        if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            strStatus = "Connected";
                            strBranch = _solutionObject.SolutionBranchName;
                            strRepository = _solutionObject.SolutionRepoPath;
                            // Solution properties are rewritten so the IDE records the new
                            // binding.
                            SetOrClearSolutionProperties();
                        }
                    }
                    else
                    {

                        SSCMVSIPCachedProjectObject objProject = _projectObjects[pHier] as SSCMVSIPCachedProjectObject;
                        if (objProject != null)
                        {
                            cmdStatByte = BindProject(pHier, pWindow);
                            if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                ConnectionTimerReset();
                                strStatus = "Connected";
                                strBranch = objProject.ProjectBranchName;
                                strRepository = objProject.ProjectRepoPath;
                                SetOrClearSolutionProperties();
                            }
                        }
                    }
                    // Mappings are reset whenever validation passed, whatever the bind returned.
                    ExecResetProjectMappings();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Unbinds the solution or one project, then rewrites solution properties and resets
        /// mappings.
        /// </summary>
        public SSCMVSIPErrorCode ExecUnbind(IVsHierarchy pHier)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    IVsHierarchy solutionHierarchy = _providerService.Provider.GetSolutionHierarchy();
                    if (pHier == solutionHierarchy)
                    {
                        cmdStatByte = UnbindSolution();
                        if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            SetOrClearSolutionProperties();
                        }
                    }
                    else
                    {
                        cmdStatByte = UnbindProject(pHier);
                        if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                        {
                            ConnectionTimerReset();
                            SetOrClearSolutionProperties();
                        }
                    }
                    ExecResetProjectMappings();
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Re-reads branch and repository from the native side for the solution and every project;
        /// it also runs when working disconnected, unlike most commands.
        /// </summary>
        public SSCMVSIPErrorCode ExecRefreshBindingInfo()
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus()
                    || (ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected))
                {
                    RefreshSolutionBindingInfo();
                    foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
                    {
                        RefreshProjectBindingInfo(objProject);
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Shows the advanced-options dialog for a command type, using the first controlled
        /// project's path in table order as the representative file, or the solution path if none
        /// is controlled.
        /// </summary>
        public SSCMVSIPErrorCode ExecDisplayAdvancedDialog(IntPtr pWindow, SSCMVSIPCommandType commandType)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    string sRepresentativeFile = "";
                    foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
                    {
                        if (IsProjectControlled(pHierarchy))
                        {
                            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                            if (objProject != null)
                            {
                                sRepresentativeFile = objProject.ProjectFilePath;
                                break;
                            }
                        }
                    }
                    if (sRepresentativeFile.Equals(""))
                    {
                        sRepresentativeFile = _solutionObject.SolutionFilePath;
                    }
                    // The dialog writes its options into _lastAdvancedOptions; the type is
                    // remembered only on OK, and GetAdvancedOptionsStringForCommandType hands them
                    // out once.
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipShowAdvancedDlg(_connectionContext, pWindow, (int)commandType, sRepresentativeFile, _lastAdvancedOptions);

                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                        _lastAdvancedType = commandType;
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Creates the server directory for a project; the arguments go straight to the native
        /// call.
        /// </summary>
        public SSCMVSIPErrorCode ExecCreateDirectoryForProject(String projectBranch, String projectRepo, String projectPath)
        {
            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                if (ValidateConnectionStatus())
                {
                    cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipCreateDirectoryForProject(_connectionContext, projectBranch, projectRepo, projectPath);
                    if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                    {
                        ConnectionTimerReset();
                    }
                }

                return cmdStatByte;
            }
            catch
            {
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Refreshes the connection without any validation, since ValidateConnectionStatus itself
        /// uses it for the idle case.
        /// </summary>
        public SSCMVSIPErrorCode ExecRefreshConnection()
        {
            SSCMVSIPErrorCode tempCmdStat = SSCMVSIPErrorCode.cmdStat_OK;
            try
            {
                tempCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshConnection(_connectionContext);
            }
            catch
            {
                tempCmdStat = SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }

            return tempCmdStat;
        }

        /// <summary>
        /// Returns all state names, or a one-element array holding "Error" when not connected or on
        /// any exception.
        /// </summary>
        public string[] ExecGetStates()
        {
            String[] errState = { "Error" };
            try
            {
                if (ValidateConnectionStatus())
                {
                    // The array is sized from the count call and every slot gets a non-empty
                    // placeholder before the names are requested.
                    _total_states = SSCMVSIPImportedFunctions.VsipGetStateCount(_connectionContext);
                    String[] rpData = new String[_total_states];
                    for (int i = 0; i < _total_states; ++i)
                        rpData[i] = "TEMPORARY HOLDER FOR THE STATE NAME";

                    _total_states = SSCMVSIPImportedFunctions.VsipGetStates(this._connectionContext, rpData);

                    return rpData;
                }
                else
                    return errState;
            }
            catch
            {
                return errState;
            }
        }

       /// <summary>
       /// Runs the branch and repository browser for one binding; on OK the binding takes the
       /// choice and becomes a working directory, and a cancel leaves it unchanged.
       /// </summary>
       public void SetBranchRepositoryForBinding(IntPtr pWindow, ref SSCMVSIPProjectBinding info)
        {
            if (info != null)
            {
                string branch = info.Branch;
                string repository = info.Repository;
                if (BrowseForBranchRepository(pWindow, info.LocalPath, ref branch, ref repository))
                {
                    info.Branch = branch;
                    info.Repository = repository;
                    info.IsWorkingDirectory = true;
                }
            }
        }


        //---------------------------------
        //# Private Methods
        //---------------------------------
        private bool BrowseForBranchRepository(IntPtr pWindow, String sLocalPath, ref String sBranch, ref String sRepository)
        {
            // Starts as cancelled and returns true only when the native browser returned OK;
            // exceptions give false.
            bool bReturnVal = false;
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OperationCancelled;

            try
            {
                StringBuilder sbBranch = new StringBuilder(256);
                StringBuilder sbRepository = new StringBuilder(256);
                // The browser is given the binding's local path; its choice comes back in the two
                // 256-capacity buffers.
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipSelectBranchRepository(_connectionContext, pWindow, sLocalPath, sbBranch, sbRepository, true);

                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    ConnectionTimerReset();
                    sBranch = sbBranch.ToString();
                    sRepository = sbRepository.ToString();
                    bReturnVal = true;
                }
            }
            catch
            {
                bReturnVal = false;
            }

            return bReturnVal;
        }

        public void SetWorkingDirectory(IntPtr pWindow, SSCMVSIPProjectBinding binding)
        {
            // Unpacks the binding's path, branch and repository into the private overload.
            SetWorkingDirectory(pWindow, binding.LocalPath, binding.Branch, binding.Repository);
        }

        /// <summary>
        /// The native result only affects the idle timer and exceptions are swallowed, so callers
        /// such as SetBindingInfo go on even if this fails.
        /// </summary>
        private void SetWorkingDirectory(IntPtr pWindow, string sLocalPath, string sBranch, string sRepository)
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OperationCancelled;

            try
            {
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipSetWorkingDirectory(_connectionContext, pWindow, sLocalPath, sBranch, sRepository);
                if (cmdStatByte == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    ConnectionTimerReset();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exposes the manager that SetIgnoredFileSettings fills.
        /// </summary>
        public SSCMVSIPIgnoredFileManager IgnoredFileManager
        {
            get
            {
                return _ignoredFileManager;
            }
        }

        /// <summary>
        /// Reads the include and exclude ignore lists for a path and passes them to the manager
        /// only when the call returned OK; any exception is swallowed.
        /// </summary>
        private void SetIgnoredFileSettings(string sProjectPath)
        {
            try
            {   
                StringBuilder sbIgnoreFileIncludeList = new StringBuilder(256);
                StringBuilder sbIgnoreFileExcludeList = new StringBuilder(256);

                SSCMVSIPErrorCode bCmdStat = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                bCmdStat = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetIgnoreLists(
                    this._connectionContext,
                    sProjectPath,
                    sbIgnoreFileIncludeList,
                    sbIgnoreFileExcludeList);

                if (bCmdStat == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    this.IgnoredFileManager.SetIgnoredFileSettings(sbIgnoreFileIncludeList.ToString(), sbIgnoreFileExcludeList.ToString());
                }
            }
            catch {}
        }

        /// <summary>
        /// Refreshes the native ignore session for a path; the result and any exception are
        /// ignored.
        /// </summary>
        public void SetupIgnoreFileSession(string sProjectPath)
        {
            try
            {
                SSCMVSIPImportedFunctions.VsipRefreshIgnoreFileSession(this._connectionContext, sProjectPath);
            }
            catch { }
        }

        /// <summary>
        /// Asks the native side whether a path is ignored; false when the call throws.
        /// </summary>
        public bool ShouldIgnorePath(string sPath)
        {
            bool shouldIgnore = false;

            try
            {
                SSCMVSIPImportedFunctions.VsipShouldIgnorePath(this._connectionContext, sPath, &shouldIgnore);
            }
            catch { }

            return shouldIgnore;
        }

        /// <summary>
        /// Uses the IDE main window as the parent for prompts and never forces the connect prompt;
        /// true only for cmdStat_OK.
        /// </summary>
        private bool ValidateConnectionStatus()
        {
            return ValidateConnectionStatus(_providerService.Provider.GetMainWindowPtr(), false).Equals(SSCMVSIPErrorCode.cmdStat_OK);
        }

        /// <summary>
        /// State machine behind every validated command: valid returns OK; workingDisconnected
        /// returns cmdStat_UnknownErr without prompting; invalid initializes if needed and
        /// connects; idle refreshes the existing connection.
        /// </summary>
        private SSCMVSIPErrorCode ValidateConnectionStatus(IntPtr pWindow, bool bForcePrompt)
        {
            switch (ConnectionStatus)
            {
                case SSCMVSIPConnectionStatus.validConnection:
                    // tell the user everything is okay...
                    return SSCMVSIPErrorCode.cmdStat_OK;
                case SSCMVSIPConnectionStatus.workingDisconnected:
                    // tell the user connection is disconnected and they will not be able to execute any relevant icon operations
                    return SSCMVSIPErrorCode.cmdStat_UnknownErr;
                case SSCMVSIPConnectionStatus.invalidConnection:
                    // check to see if we need to initialize the dll...if we do, try to init it and see if we can connect.
                    // if the user wants to connect, prompt them for connection
                    if (!_dllIsInitialized)
                    {
                        // ExecInitialize sets the flag itself, so the flag, not the returned code,
                        // decides whether initialization worked.
                        SSCMVSIPErrorCode cmdStatByte = ExecInitialize();
                        if (!_dllIsInitialized)
                        {
                            // Yes switches to working disconnected; No or Cancel keep the status
                            // invalid, so the next command tries again.
                            if (MessageBox.Show(VSPackage.Error_InitializingDLL,
                                VSPackage.Title_WorkDisconnected, MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                            }
                            else
                            {
                                ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                            }
                            // The initialize code is returned when it is an error, otherwise
                            // cmdStat_UnknownErr because the flag stayed false.
                            if (cmdStatByte != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                return cmdStatByte;
                            }
                            else
                                return SSCMVSIPErrorCode.cmdStat_UnknownErr;
                        }
                    }

                    if (_dllIsInitialized)
                    {
                        // ExecConnect sets ConnectionStatus itself; the status, not the code, is
                        // checked next.
                        SSCMVSIPErrorCode cmdStatByte = this.ExecConnect(pWindow, bForcePrompt);
                        if (ConnectionStatus == SSCMVSIPConnectionStatus.invalidConnection)
                        {
                            // A cancelled connect with bound items offers working disconnected;
                            // any other failure uninitializes.
                            if ((cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OperationCancelled)) && DoesBoundObjectExist())
                            {
                                if (MessageBox.Show(VSPackage.Error_Connecting,
                                     VSPackage.Title_WorkDisconnected, MessageBoxButtons.YesNoCancel,
                                     MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    ConnectionStatus = SSCMVSIPConnectionStatus.workingDisconnected;
                                }
                                else
                                {
                                    ConnectionStatus = SSCMVSIPConnectionStatus.invalidConnection;
                                }
                            }
                            else
                            {
                                // ExecUninitialize ends with ClearCache, so cached bindings and
                                // statuses are lost on this path.
                                ExecUninitialize();
                            }

                            if (cmdStatByte != SSCMVSIPErrorCode.cmdStat_OK)
                            {
                                return cmdStatByte;
                            }

                            return SSCMVSIPErrorCode.cmdStat_UnknownErr;
                        }
                    }

                    // Reached after a successful connect, or when the flag was already set and the
                    // connect left the status valid.
                    return SSCMVSIPErrorCode.cmdStat_OK;
                case SSCMVSIPConnectionStatus.idleConnection:
                    {
                        // Idle status comes from the hourly timer; the refresh result decides
                        // valid or invalid, and the countdown restarts either way.
                        SSCMVSIPErrorCode cmdStatByte = this.ExecRefreshConnection();
                        ConnectionStatus = cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK) ? SSCMVSIPConnectionStatus.validConnection : SSCMVSIPConnectionStatus.invalidConnection;
                        ConnectionTimerReset();
                        return cmdStatByte;
                    }
                // The enum's listed states are all handled above, so other values fall through to
                // an error code.
                default:
                    // impossible to get to this point in the program...
                    return SSCMVSIPErrorCode.cmdStat_UnknownErr;
            }
        }

        /// <summary>
        /// Full-refresh list for QueryInfo: the controlled solution plus, for each project not
        /// uncontrolled, its own path and every cached file whatever that file's status.
        /// </summary>
        private void BuildFilenameList(ref List<string> filenames)
        {
            if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
            {
                filenames.Add(_solutionObject.SolutionFilePath);
            }

            foreach (SSCMVSIPCachedProjectObject project in _projectObjects.Values)
            {
                if (project.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    filenames.Add(project.ProjectFilePath);

                    foreach (string sFile in project.ProjectFileObjects.Keys)
                    {
                        filenames.Add(sFile);
                    }
                }
            }
        }

        /// <summary>
        /// Full-refresh list for QueryStateInfo: like BuildFilenameList, but files must themselves
        /// not be uncontrolled, and a project path equal to the solution path is not added twice.
        /// </summary>
        private void BuildControlledFilenameList(ref List<string> filenames)
        {
            if (_solutionObject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
            {
                filenames.Add(_solutionObject.SolutionFilePath);
            }

            foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
            {
                if (objProject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    // don't add the solution again.
                    if (_solutionObject.SolutionFilePath != objProject.ProjectFilePath)
                    {
                        filenames.Add(objProject.ProjectFilePath);
                    }

                    foreach (string sFile in objProject.ProjectFileObjects.Keys)
                    {
                        // A direct cast, so an entry of another type throws instead of being
                        // skipped.
                        SSCMVSIPLockableCachedObject sscmFile = (SSCMVSIPLockableCachedObject)objProject.ProjectFileObjects[sFile];
                        if (sscmFile.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            filenames.Add(sFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries file statuses in one native call; a null or empty list becomes the full list,
        /// which is sorted so results index-match the names.
        /// </summary>
        public void QueryInfo(List<string> filesToRefresh)
        {
            if (filesToRefresh == null || filesToRefresh.Count < 1)
            {
                // possibly a full refresh - need to refresh entire connection
                filesToRefresh = new List<string>();
                BuildFilenameList(ref filesToRefresh);
            }

            if (filesToRefresh.Count > 0)
            {
                filesToRefresh.Sort();
                int[] cmdStatBytes = new int[filesToRefresh.Count];

                IntPtr pWindow = _providerService.Provider.GetMainWindowPtr();
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, filesToRefresh.Count, filesToRefresh.ToArray(), cmdStatBytes);
                {
                    // On failure while not working disconnected it reports and stops; when working
                    // disconnected it goes on with whatever the status array holds, which starts
                    // as zeros and maps to uncontrolled.
                    if ((!cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK) && (!ConnectionStatus.Equals(SSCMVSIPConnectionStatus.workingDisconnected))))
                    {
                        SSCMVSIPOutputToolWindow outWin = _providerService.Provider.OutputWindow;
                        outWin.AppendMessage("Refresh files failed: " + this.SCMGetDefaultErrorTextForCmdStatus(cmdStatByte));
                        return;
                    }

                    List<SSCMVSIPFileStatus> statusCodes = new List<SSCMVSIPFileStatus>();
                    foreach (int i in cmdStatBytes)
                    {
                        // patch for file sharing/branching:
                        //            if we have a file check out on a different branch, we need the status
                        //            to return from the server as 'scsUncontrolled'
                        if ((i & (int)SSCMVSIPFileStatus.VSIP_STATUS_OTHERBRANCH) != 0)
                        {
                            // Only the NOTCONTROLLED bit is added; the other bits of the code are
                            // kept.
                            statusCodes.Add((SSCMVSIPFileStatus)(i | (int)SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED));
                        }
                        else
                        {
                            statusCodes.Add((SSCMVSIPFileStatus)i);
                        }
                    }
                    // Names and codes stay in the same sorted order, as
                    // PopulateFileStatusAfterRefresh requires.
                    PopulateFileStatusAfterRefresh(filesToRefresh, statusCodes);
                    this.ConnectionTimerReset();
                }
            }
        }

        /// <summary>
        /// Queries workflow state, workflow id and lock flag for each file and stores them in the
        /// state cache; a null or empty list becomes the controlled-only full list.
        /// </summary>
        public void QueryStateInfo(List<string> filesToRefresh)
        {

            if (filesToRefresh == null || filesToRefresh.Count < 1)
            {
                // possibly a full refresh - need to refresh entire connection
                filesToRefresh = new List<string>();
                BuildControlledFilenameList(ref filesToRefresh);
            }

            if (filesToRefresh.Count > 0)
            {
                filesToRefresh.Sort();
                uint[] currentState = new uint[filesToRefresh.Count];
                uint[] currentWorkflow = new uint[filesToRefresh.Count];
                bool[] bIsLocked = new bool[filesToRefresh.Count];
                for (int i = 0; i < filesToRefresh.Count; ++i)
                {
                    currentState[i] = (uint)0;
                    currentWorkflow[i] = (uint)0;
                    bIsLocked[i] = false;
                }

                SSCMVSIPErrorCode returnedStatus = SSCMVSIPErrorCode.cmdStat_UnknownErr;

                // Results are stored only when the whole call returns OK; otherwise the state
                // cache keeps its older values.
                returnedStatus = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipQueryStateInfo(_connectionContext, (uint)filesToRefresh.Count, filesToRefresh.ToArray(), currentState, currentWorkflow, bIsLocked);

                if (returnedStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    //store these results for use
                    for (int i = 0; i < filesToRefresh.Count; ++i)
                        StateCache.SetStateForFile(filesToRefresh[i], currentState[i], currentWorkflow[i], bIsLocked[i]);

                    this.ConnectionTimerReset();
                }
            }
        }

        /// <summary>
        /// Fills the two tables for one workflow: state id to name, and state id to the ids it can
        /// move to. Returns false only if the count or info call fails.
        /// </summary>
        public bool GetWorkflowInfo(uint workflowID, Hashtable hashStateNames, Hashtable hashStateTransitions)
        {
            hashStateNames.Clear();
            hashStateTransitions.Clear();

            uint stateCount = 0;
            SSCMVSIPErrorCode returnedStatus = SSCMVSIPErrorCode.cmdStat_UnknownErr;

            returnedStatus = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateCount(_connectionContext, workflowID, ref stateCount);

            if (!returnedStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                return false;
            }

            // Parallel arrays sized by the count the native side reported.
            uint[] stateIDList = new uint[stateCount];
            string[] stateNameList = new string[stateCount];
            uint[] transitionCountList = new uint[stateCount];
            for (int i = 0; i < stateCount; ++i)
            {
                stateIDList[i] = (uint)0xFFFFFFFF;
                // Each name slot is a 40-character string of null characters, passed to the info
                // call as the name array.
                stateNameList[i] = new string(Convert.ToChar(0), 40);
                transitionCountList[i] = (uint)0;
            }

            returnedStatus = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateInfos(_connectionContext, workflowID, stateCount, stateIDList, stateNameList, transitionCountList);

            if (!returnedStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                return false;
            }

            uint transitionArrayLength = 0;
            for (uint i = 0; i < stateCount; ++i)
            {
                transitionArrayLength = transitionCountList[i];
                uint[] transitionList = new uint[transitionArrayLength];

                // Each state's transitions are fetched with an array sized from the count the info
                // call gave for that state.
                returnedStatus = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetWorkflowStateTransitions(_connectionContext, workflowID, stateIDList[i], transitionArrayLength, transitionList);

                if (returnedStatus.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    List<uint> transitions = new List<uint>();
                    foreach (uint s in transitionList)
                    {
                        transitions.Add(s);
                    }

                    // A state whose transition call fails is left out of both tables; a repeated
                    // state id makes Hashtable.Add throw to the caller.
                    hashStateNames.Add(stateIDList[i], stateNameList[i]);
                    hashStateTransitions.Add(stateIDList[i], transitions);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes refreshed statuses into the cache; nothing is done unless names and codes have
        /// equal counts.
        /// </summary>
        private void PopulateFileStatusAfterRefresh(List<string> filenames, List<SSCMVSIPFileStatus> statusCodes)
        {
            if (filenames.Count != statusCodes.Count)
            {
                return;
            }

            bool found = false;
            for (int i = 0; i < filenames.Count; ++i)
            {
                string filename = filenames[i];
                SSCMVSIPFileStatus statusCode = statusCodes[i];

                // The solution file is matched first; other files go to the project scan.
                if (!found && filename.Equals(_solutionObject.SolutionFilePath))
                {
                    SetStatusToCachedObject(_solutionObject, statusCode, filename);
                }
                else
                {
                    foreach (SSCMVSIPCachedProjectObject project in _projectObjects.Values)
                    {
                        // The scan stops at the first non-web project whose own path matches;
                        // every project visited before that which holds the file in its file cache
                        // gets the status.
                        if (!project.IsWebProject
                             && filename.Equals(project.ProjectFilePath))
                        {
                            SetStatusToCachedObject(project, statusCode, filename);
                            break;
                        }
                        SSCMVSIPLockableCachedObject lockableObj = project.ProjectFileObjects[filename] as SSCMVSIPLockableCachedObject;
                        if (lockableObj != null)
                        {
                            SetStatusToCachedObject(lockableObj, statusCode, filename);
                        }
                    }
                }
            }

            // Command enabling changes with status, so it is recomputed after every population.
            _providerService.Provider.UpdateCommandEnabling();
        }

        /// <summary>
        /// Maps a file status to a control status: excluded paths become scsExcluded with the
        /// EXCLUDED bit added; zero or INVALID become uncontrolled; a set CHECKEDOUT bit becomes
        /// checked out; anything else becomes controlled.
        /// </summary>
        private void SetStatusToCachedObject(SSCMVSIPLockableCachedObject objToSet, SSCMVSIPFileStatus statusCode, string filepath)
        {
            objToSet.FileStatus = statusCode;
            if (isFileExcluded(filepath))
            {
                // fake out things here, because I need to have the file marked as uncontrolled in the project so
                // the icon changes (source control), but keep the file marked as controlled in the dialogs so that
                // they get listed.
                objToSet.ControlStatus = SSCMVSIPControlStatus.scsExcluded;
                objToSet.FileStatus = statusCode | SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
            }
            else
            {
                if (statusCode == 0 || statusCode == SSCMVSIPFileStatus.VSIP_STATUS_INVALID)
                {
                    objToSet.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                }
                else if ((statusCode & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) == SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT || (statusCode & SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT) == SSCMVSIPFileStatus.VSIP_STATUS_CHECKEDOUT)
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
        /// A null or empty list is replaced with all major nodes before the provider redraws them.
        /// </summary>
        public void RefreshNodesGlyphs(IList<VSITEMSELECTION> nodes)
        {
            if ((nodes == null) || (nodes.Count < 1))
            {
                nodes = _providerService.Provider.GetAllMajorNodes();
            }

            _providerService.Provider.RefreshNodesGlyphs(nodes);
        }

        /// <summary>
        /// Exceptions from the provider are logged to the activity log and not rethrown, so a
        /// refresh can finish.
        /// </summary>
        public void UpdatePendingChangesToolWindow()
        {
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(false);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Narrower update for specific files and nodes; failures are logged the same way.
        /// </summary>
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh)
        {
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, ref nodesToRefresh);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Variant keyed by project array; failures are logged the same way.
        /// </summary>
        public void UpdatePendingChangesToolWindow(List<string> filesToRefresh, IVsProject[] projects)
        {
            try
            {
                _providerService.Provider.UpdatePendingChangesToolWindow(filesToRefresh, projects);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Clears solution properties only when the solution and every project are uncontrolled;
        /// otherwise writes the list of projects that are not uncontrolled.
        /// </summary>
        private void SetOrClearSolutionProperties()
        {
            List<SSCMVSIPCachedProjectObject> controlledProjects = new List<SSCMVSIPCachedProjectObject>();
            foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
            {
                if (objProject.ControlStatus != SSCMVSIPControlStatus.scsUncontrolled)
                {
                    controlledProjects.Add(objProject);
                }
            }
            if ((_solutionObject.ControlStatus == SSCMVSIPControlStatus.scsUncontrolled)
                 && (controlledProjects.Count == 0))
            {
                _providerService.ClearSolutionProperties();
            }
            else
            {
                _providerService.SetSolutionProperties(controlledProjects);
            }
        }

        /// <summary>
        /// Puts the solution and its projects under control: binds the solution if no binding
        /// exists, collects the solution file and each project's files per hierarchy, removes
        /// duplicates across hierarchies, saves the solution, and commits everything in
        /// add-projects mode.
        /// </summary>
        private SSCMVSIPErrorCode AddSolutionToSurround(IntPtr pWindow)
        {
            // BindSolution runs only when the refresh found no branch and repository; both failing
            // returns cmdStat_NotAllowed.
            if (!RefreshSolutionBindingInfo() && BindSolution(pWindow, true, true) != SSCMVSIPErrorCode.cmdStat_OK)
            {
                return SSCMVSIPErrorCode.cmdStat_NotAllowed;
            }

            StringBuilder comments = new StringBuilder(256);
 
            IList<VSITEMSELECTION> selectedNodes = null;
            Hashtable noCheckedoutFiles = new Hashtable();
            Hashtable filesToAdd = new Hashtable();
            
            // We need to add the solution file and all project files as an atomic operation.
            // Filter these by the non-uncontrolled projects.

            string solutionRepoBase = _solutionObject.SolutionRepoPath;
            string workingDir = this._providerService.Provider.DetermineSolutionRootDirectory();
            if (_solutionObject.SolutionFilePath.StartsWith(workingDir, true, null))
            {
                if (_solutionObject.SolutionFilePath[workingDir.Length].Equals('\\'))
                {
                    string slndir = _solutionObject.SolutionFilePath.Remove(0, (workingDir.Length + 1));
                    slndir = slndir.Replace('\\', '/');
                    if (slndir.Contains("/"))
                    {
                        slndir = slndir.Remove(slndir.LastIndexOf('/'));
                    }
                    if (slndir.Length > 0)
                    {
                        string s = "/";
                        solutionRepoBase = solutionRepoBase + s + slndir;
                    }
                }
            }

            List<string> solutionFileToAdd = new List<string>();
            solutionFileToAdd.Add(_solutionObject.SolutionFilePath);
            // The solution file is listed under the solution hierarchy, which ExecCommitChanges
            // accepts even though it is not a cached project.
            filesToAdd.Add(_solutionObject.SolutionHierarchy, solutionFileToAdd);

            foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
            {
                SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                if (objProject != null)
                {
                    List<string> projFilesToAdd = new List<string>();

                    // A project sharing the solution's path inherits the solution's repository.
                    if (objProject.ProjectFilePath.Equals(_solutionObject.SolutionFilePath))
                    {
                        objProject.ProjectRepoPath = _solutionObject.SolutionRepoPath;
                    }

                    if ((!objProject.IsWebProject) && (!objProject.ProjectFilePath.Equals(_solutionObject.SolutionFilePath)))
                    {
                        projFilesToAdd.Add(objProject.ProjectFilePath);
                    }
                    // Web projects are bound through ExecBind instead of having a project file
                    // added; all three outputs go into one discarded variable.
                    if (objProject.IsWebProject)
                    {
                        string tempStr;
                        ExecBind(pHierarchy, pWindow, out tempStr, out tempStr, out tempStr);
                    }

                    // updated the mapping....
                    IVsSccProject2 pSccProj2 = pHierarchy as IVsSccProject2;
                    if (pSccProj2 != null)
                    {
                        pSccProj2.SetSccLocation(objProject.ProjectName, "", "", this._providerService.Provider.ProviderName);
                    }

                    foreach (string sProjFile in objProject.ProjectFileObjects.Keys)
                    {
                        // Only cached files that exist on disk are added.
                        FileInfo fInfo = new FileInfo(sProjFile);
                        if (fInfo.Exists)
                        {
                            projFilesToAdd.Add(sProjFile);
                        }
                    }

                    filesToAdd.Add(pHierarchy, projFilesToAdd);
                }
            }

            try
            {
                // A failure while removing duplicates is traced and the commit goes ahead with the
                // lists as they are.
                RemoveDuplicatesFromAddFilesHashtable(ref filesToAdd);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            IVsSolution ivsSln = _providerService.Provider.GetSolution();
            if (ivsSln != null)
            {
                // The solution is saved if dirty before its file is committed.
                ivsSln.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
            }

            // No check-outs and an empty comment; selectedNodes stays null, so the commit's
            // refresh is a full one.
            SSCMVSIPErrorCode returnVal = ExecCommitChanges(pWindow, noCheckedoutFiles, filesToAdd, false,
                                                    comments.ToString(), ref selectedNodes, true);
            return returnVal;

        }

        /// <summary>
        /// Keeps each file under only one hierarchy: for each pair of distinct keys, files in the
        /// other list are removed from the current one. If A and B both list X and A is visited
        /// first, X leaves A, and B keeps it because A no longer has it.
        /// </summary>
        private void RemoveDuplicatesFromAddFilesHashtable(ref Hashtable newlyAddedFiles)
        {
            foreach (IVsHierarchy pHierarchyTry in newlyAddedFiles.Keys)
            {
                List<string> filesToAddTry = newlyAddedFiles[pHierarchyTry] as List<string>;
                if (filesToAddTry != null)
                {
                    foreach (IVsHierarchy pHierarchyRemove in newlyAddedFiles.Keys)
                    {
                        if (pHierarchyTry != pHierarchyRemove)
                        {
                            List<string> filesToAddRemove = newlyAddedFiles[pHierarchyRemove] as List<string>;
                            if (filesToAddRemove != null)
                            {
                                // now see if we can remove matches
                                foreach (string fileToAddRemove in filesToAddRemove)
                                {
                                    if (filesToAddTry.Contains(fileToAddRemove))
                                    {
                                        filesToAddTry.Remove(fileToAddRemove);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order-preserving dedupe; the ref parameter is pointed at a new list, so the caller's
        /// variable changes but the original list object does not.
        /// </summary>
        private void RemoveDuplicateFilenamesFromStringList(ref List<string> filenames)
        {
            List<string> killDupesList = new List<string>();
            foreach (string sTry in filenames)
            {
                if (!killDupesList.Contains(sTry))
                {
                    killDupesList.Add(sTry);
                }
            }

            filenames = killDupesList;
        }

        /// <summary>
        /// Binds the solution with the given projects, then adds each project's file and cached
        /// files in one batch commit with default options, no comment and no kept check-outs.
        /// </summary>
        private SSCMVSIPErrorCode AddProjectsToSurround(Hashtable projectHierarchies, IntPtr pWindow)
        {
            SSCMVSIPErrorCode returnVal = SSCMVSIPErrorCode.cmdStat_NotAllowed;

            if (BindSolutionWithProjects(pWindow, projectHierarchies))
            {
                returnVal = SSCMVSIPErrorCode.cmdStat_OK;

                List<string> filesToAdd = new List<string>();

                foreach (IVsHierarchy pHierarchy in projectHierarchies.Keys)
                {
                    SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                    if (objProject != null)
                    {
                        filesToAdd.Add(objProject.ProjectFilePath);

                        foreach (string sProjFile in objProject.ProjectFileObjects.Keys)
                        {
                            filesToAdd.Add(sProjFile);
                        }
                    }
                }

                // Root and options are set on the batch manager right before this commit.
                this.BatchManager.RootPath = this._providerService.Provider.DetermineSolutionRootDirectory();
                this.BatchManager.SetWithDefaultOptions();
                this.BatchManager.Comment = "";
                this.BatchManager.KeepCheckedOut = false;
                this.BatchManager.FilesToAdd = filesToAdd;
                returnVal = this.BatchManager.CommitChanges(pWindow);
                this.BatchManager.EndBatch(pWindow);
            }

            return returnVal;
        }

        /// <summary>
        /// Reads the solution's binding from the native side and stores branch and repository
        /// whatever the call returned; true only when both are non-empty.
        /// </summary>
        private bool RefreshSolutionBindingInfo()
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

            StringBuilder sbBranch = new StringBuilder(256);
            StringBuilder sbRepository = new StringBuilder(256);

            cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, _solutionObject.SolutionFilePath, sbBranch, sbRepository);
            _solutionObject.SolutionBranchName = sbBranch.ToString();
            _solutionObject.SolutionRepoPath = sbRepository.ToString();

            if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                ConnectionTimerReset();
            }
            if ((sbBranch.Length > 0) && (sbRepository.Length > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bind without showing new pending repositories.
        /// </summary>
        private SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution)
        {
            return BindSolution(pWindow, bIsBindOnAddSolution, false);
        }

        /// <summary>
        /// Binds the solution through the native dialog. For an add, the path sent is the solution
        /// root plus a backslash plus the solution name, for example "C:\\Src" and "App" give
        /// "C:\\Src\\App"; on success, projects under the root also get repository paths derived
        /// from their folders.
        /// </summary>
        private SSCMVSIPErrorCode BindSolution(IntPtr pWindow, bool bIsBindOnAddSolution, bool bShowNewPendingRepos)
        {
            String slnFileName = _solutionObject.SolutionFilePath;
            if (bIsBindOnAddSolution)
            {
                slnFileName = _providerService.Provider.DetermineSolutionRootDirectory();
                slnFileName = slnFileName + "\\";
                slnFileName = slnFileName + _solutionObject.SolutionName;
            }
            StringBuilder sbBranch = new StringBuilder(256);
            StringBuilder sbRepository = new StringBuilder(256);

            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
            // Solution bind, not a web project; branch and repository come back in the two buffers
            // and are stored even on failure.
            cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow, slnFileName, true, false, sbBranch, sbRepository, bShowNewPendingRepos);
            _solutionObject.SolutionBranchName = sbBranch.ToString();
            _solutionObject.SolutionRepoPath = sbRepository.ToString();
            if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, _solutionObject.SolutionFilePath);
                if (bIsBindOnAddSolution)
                {

                    string s = "/";
                    string workingDir = this._providerService.Provider.DetermineSolutionRootDirectory();

                    foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
                    {
                        SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                        if (objProject != null)
                        {
                            objProject.ProjectBranchName = sbBranch.ToString();
                            string possiblePath = sbRepository.ToString();
                            // The prefix test ignores case and uses the current culture.
                            if (objProject.ProjectFilePath.StartsWith(workingDir, true, null))
                            {
                                // The next character must be a backslash so "C:\\Src2\\X" does not
                                // count as inside "C:\\Src".
                                if (objProject.ProjectFilePath[workingDir.Length].Equals('\\'))
                                {
                                    string projdir = objProject.ProjectFilePath.Remove(0, (workingDir.Length + 1));
                                    projdir = projdir.Replace('\\', '/');
                                    if (projdir.Contains("/"))
                                    {
                                        // Keeps the folder part: with root "C:\\Src" and solution
                                        // repository "/Main", "C:\\Src\\Lib\\Lib.csproj" gives
                                        // "Lib/Lib.csproj", trimmed to "Lib", so the path becomes
                                        // "/Main/Lib".
                                        projdir = projdir.Remove(projdir.LastIndexOf('/'));
                                    }
                                    if (projdir.Length > 0)
                                    {
                                        possiblePath = _solutionObject.SolutionRepoPath + s + projdir;
                                    }
                                }
                            }
                            // Projects outside the root keep the plain solution repository
                            // returned by the bind.
                            objProject.ProjectRepoPath = possiblePath;

                            IVsSccProject2 pSccProj2 = pHierarchy as IVsSccProject2;

                            if (pSccProj2 != null)
                            {
                                IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                                foreach (string sFile in rgProjFiles)
                                {
                                    AddFileToProjectCache(pHierarchy, sFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                                }
                            }                                            
                        }
                    }
                    // This overload call takes no project list, unlike the one in
                    // BindSolutionWithProjects.
                    this._providerService.SetSolutionProperties();
                }

                ConnectionTimerReset();
            }
            else
            {
                // A failed bind marks the solution not controlled, or excluded if its path is on
                // the exclusion list.
                SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, _solutionObject.SolutionFilePath);
            }

            return cmdStatByte;
        }

        /// <summary>
        /// Makes sure the solution is bound, prompting only when the current binding lacks a branch
        /// or a repository, then binds each listed project beneath it. Returns false when the
        /// solution is still unbound.
        /// </summary>
        private bool BindSolutionWithProjects(IntPtr pWindow, Hashtable projectHierarchies)
        {
            StringBuilder sbBranch = new StringBuilder(256);
            StringBuilder sbRepository = new StringBuilder(256);

            SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, _solutionObject.SolutionFilePath, sbBranch, sbRepository);
            if ((sbBranch.Length == 0) || (sbRepository.Length == 0))
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;

                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow, _solutionObject.SolutionFilePath + _solutionObject.SolutionName,
                    true, false, sbBranch, sbRepository, true);
                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, _solutionObject.SolutionFilePath);
                    ConnectionTimerReset();
                }
                else
                {
                    SetStatusToCachedObject(_solutionObject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, _solutionObject.SolutionFilePath);
                }
            }
            // Runs for an existing binding as well as for a new one.
            if ((sbBranch.Length > 0) && (sbRepository.Length > 0))
            {
                _solutionObject.SolutionBranchName = sbBranch.ToString();
                _solutionObject.SolutionRepoPath = sbRepository.ToString();

                string s = "/";
                List<SSCMVSIPCachedProjectObject> controlledProjects = new List<SSCMVSIPCachedProjectObject>();
                foreach (IVsHierarchy pHierarchy in projectHierarchies.Keys)
                {
                    SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                    if (objProject != null)
                    {
                        objProject.ProjectBranchName = sbBranch.ToString();
                        // For example "/Main" and project "Lib" give "/Main/Lib"; a project that
                        // already has a repository path keeps it.
                        string possiblePath = _solutionObject.SolutionRepoPath + s + objProject.ProjectName;
                        if (objProject.ProjectRepoPath == String.Empty)
                        {
                            objProject.ProjectRepoPath = possiblePath;
                        }
                        controlledProjects.Add(objProject);

                        IVsSccProject2 pSccProj2 = pHierarchy as IVsSccProject2;
                        if (pSccProj2 != null)
                        {
                            IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                            foreach (string sFile in rgProjFiles)
                            {
                                AddFileToProjectCache(pHierarchy, sFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                            }
                        }
                    }
                }
                // Only the projects in this call are written as controlled solution properties.
                _providerService.SetSolutionProperties(controlledProjects);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unbinds only the solution; project bindings and cached files stay as they are.
        /// </summary>
        private SSCMVSIPErrorCode UnbindSolution()
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_UnknownErr;
            cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUnbind(_connectionContext, _solutionObject.SolutionFilePath);
            if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                _solutionObject.SolutionBranchName = "";
                _solutionObject.SolutionRepoPath = "";
                _solutionObject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                _solutionObject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

                // don't clear the cache.
                ConnectionTimerReset();
            }

            return cmdStatByte;
        }

        /// <summary>
        /// Reads one project's binding from the native side and stores branch and repository
        /// whatever the call returned; true only when both are non-empty.
        /// </summary>
        private bool RefreshProjectBindingInfo(SSCMVSIPCachedProjectObject objProject)
        {
            StringBuilder sbBranch = new StringBuilder(256);
            StringBuilder sbRepository = new StringBuilder(256);

            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_OK;
            cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipRefreshBind(_connectionContext, objProject.ProjectFilePath, sbBranch, sbRepository);
            objProject.ProjectBranchName = sbBranch.ToString();
            objProject.ProjectRepoPath = sbRepository.ToString();

            if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
            {
                ConnectionTimerReset();
            }

            return (sbBranch.Length != 0 && sbRepository.Length != 0);
        }

        /// <summary>
        /// Binds one cached project through the native dialog; for a non-web project the project
        /// name is appended to ProjectFilePath to form the path sent, while web projects send the
        /// path unchanged.
        /// </summary>
        private SSCMVSIPErrorCode BindProject(IVsHierarchy pHier, IntPtr pWindow)
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_UnknownErr;

            SSCMVSIPCachedProjectObject objProject = _projectObjects[pHier] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                string sLocalFile = objProject.ProjectFilePath;
                if (IsProjectWebProject(pHier) == false)
                {
                    sLocalFile += objProject.ProjectName;
                }
                StringBuilder sbBranch = new StringBuilder(256);
                StringBuilder sbRepository = new StringBuilder(256);

                // Not a solution bind; the web flag comes from IsProjectWebProject, which also
                // answers true for uncached hierarchies.
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBind(_connectionContext, pWindow, sLocalFile, false, IsProjectWebProject(pHier), sbBranch, sbRepository, false);
                objProject.ProjectBranchName = sbBranch.ToString();
                objProject.ProjectRepoPath = sbRepository.ToString();

                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    // Status is set using the combined path, so exclusion is checked against that
                    // string.
                    SetStatusToCachedObject(objProject, SSCMVSIPFileStatus.VSIP_STATUS_CONTROLLED, sLocalFile);

                    IVsSccProject2 pSccProj2 = pHier as IVsSccProject2;
                    if (pSccProj2 != null)
                    {
                        pSccProj2.SetSccLocation(objProject.ProjectName, "", "", this._providerService.Provider.ProviderName);
                        IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                        foreach (string sFile in rgProjFiles)
                        {
                            // Files are cached as not controlled until the next QueryInfo.
                            AddFileToProjectCache(pHier, sFile, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, SSCMVSIPControlStatus.scsUncontrolled);
                        }
                    }
                    ConnectionTimerReset();
                }
                else
                {
                    SetStatusToCachedObject(objProject, SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED, sLocalFile);
                }
            }
            return cmdStatByte;
        }

        /// <summary>
        /// Unbinds one project; on success its binding strings, statuses and file cache are cleared
        /// and its IDE source-control location is reset to empty strings.
        /// </summary>
        private SSCMVSIPErrorCode UnbindProject(IVsHierarchy pProject)
        {
            SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_UnknownErr;

            SSCMVSIPCachedProjectObject objProject = _projectObjects[pProject] as SSCMVSIPCachedProjectObject;
            if (objProject != null)
            {
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipUnbind(_connectionContext, objProject.ProjectFilePath);
                if (cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    objProject.ProjectBranchName = "";
                    objProject.ProjectRepoPath = "";
                    objProject.ControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
                    objProject.FileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;
                    objProject.ClearFileCache();

                    IVsSccProject2 pSccProj2 = pProject as IVsSccProject2;
                    if (pSccProj2 != null)
                    {
                        pSccProj2.SetSccLocation("", "", "", "");
                    }
                    ConnectionTimerReset();
                }
            }

            return cmdStatByte;
        }

        /// <summary>
        /// Clears branch and repository strings only; control and file statuses are left unchanged.
        /// </summary>
        private void ClearBindingInfo()
        {
            _solutionObject.SolutionBranchName = "";
            _solutionObject.SolutionRepoPath = "";
            foreach (SSCMVSIPCachedProjectObject objProject in _projectObjects.Values)
            {
                objProject.ProjectBranchName = "";
                objProject.ProjectRepoPath = "";
            }
        }

        /// <summary>
        /// Hands out the pending advanced options once: the matching command type gets them, and
        /// any call, matching or not, clears them. After a check-in dialog, a check-out run first
        /// gets "" and still discards the check-in options.
        /// </summary>
        private string GetAdvancedOptionsStringForCommandType(SSCMVSIPCommandType commandType)
        {
            string returnVal = "";
            if (commandType.Equals(_lastAdvancedType))
            {
                returnVal = _lastAdvancedOptions.ToString();
            }
            _lastAdvancedOptions.Length = 0;
            _lastAdvancedType = SSCMVSIPCommandType.cmdInvalid;
            return returnVal;
        }

        /// <summary>
        /// Finds the controlled solution file in the directory, possibly showing an error box, and
        /// opens it; false when none was found.
        /// </summary>
        private bool OpenControlledSolutionInLocalDirectory(string solutionDirectory, IntPtr pWindow)
        {
            string solutionPath="";
            FindControlledSolutionInDirectory(solutionDirectory, ref solutionPath);

            return OpenControlledSolutionAtPath(solutionPath, pWindow);
        }

        /// <summary>
        /// Lists controlled solution or project files in a directory; a solution found there is
        /// opened instead, otherwise each project is created silently in the current solution and
        /// files are fetched after each success.
        /// </summary>
        public bool OpenControlledProjectsInLocalDirectory(string projectDirectory, IntPtr pWindow)
        {
            bool bAddedAtLeastOne = false;

            bool bSolutionFile = false;
            List<string> filePaths = new List<string>();
            List<string> fileNames = new List<string>();
            BuildControlledSolutionOrProjectFileListing(projectDirectory, ref filePaths, ref fileNames, ref bSolutionFile);

            if (bSolutionFile)
            {
                return OpenControlledSolutionAtPath(filePaths[0], pWindow);
            }
            else
            {
                // A direct cast, so a hierarchy without IVsSolution throws, while a null hierarchy
                // stays null and nothing is created.
                IVsSolution ivsSln = (IVsSolution)_solutionObject.SolutionHierarchy;
                if (ivsSln != null)
                {
                    uint flags = (uint)(__VSCREATEPROJFLAGS.CPF_OPENFILE | __VSCREATEPROJFLAGS.CPF_SILENT);
                    for (int i = 0; (i < fileNames.Count) && (i < filePaths.Count); ++i)
                    {
                        IntPtr pProj;
                        string fileName = fileNames[i];
                        string filePath = filePaths[i];
                        Guid guidDummy = Guid.Empty;
                        Guid guidDummyIID = Guid.Empty;
                        // Empty GUIDs for the project type and interface are passed to
                        // CreateProject.
                        if (ivsSln.CreateProject(ref guidDummy, filePath, filePath, fileName, flags, ref guidDummyIID, out pProj).Equals(VSConstants.S_OK))
                        {
                            bAddedAtLeastOne = true;

                            List<string> updateFiles = new List<string>();

                            // add default project files to cache
                            foreach (IVsHierarchy p in _projectObjects.Keys)
                            {
                                IVsSccProject2 pSccProj2 = p as IVsSccProject2;
                                if (pSccProj2 != null)
                                {
                                    IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                                    updateFiles.AddRange(rgProjFiles);
                                    foreach (string sFile in rgProjFiles)
                                    {
                                        // Files of every cached project, not just the new one, are
                                        // added with INVALID status through the provider service's
                                        // solution cache.
                                        _providerService.GetSolutionCache().AddFileToProjectCache(p, sFile, SSCMVSIPFileStatus.VSIP_STATUS_INVALID, SSCMVSIPControlStatus.scsUncontrolled);
                                    }
                                }
                            }

                            // do one get for the multiple projects created
                            IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                            // One get per created project, covering the files gathered from every
                            // project.
                            this.ExecGet(pWindow, updateFiles, ref selectedNodes);
                        }
                    }
                }
            }

            return bAddedAtLeastOne;
        }

        /// <summary>
        /// Closes the current solution, opens the one at the path silently, then gets the files of
        /// every project that is not a local web project; true only when that get returns OK. An
        /// empty path returns false at once.
        /// </summary>
        private bool OpenControlledSolutionAtPath(string solutionPath, IntPtr pWindow)
        {
            if (solutionPath.Length == 0)
            {
                return false;
            }
            IVsSolution ivsSln = (IVsSolution)_solutionObject.SolutionHierarchy;
            if (ivsSln != null)
            {
                uint dwElementOptions = 0;
                uint dwElement;
                dwElement = (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_SLNSAVEOPT_MASK;
                // A failed close stops here before the new solution is opened.
                int result = ivsSln.CloseSolutionElement(dwElement, null, dwElementOptions);
                if (!result.Equals(VSConstants.S_OK))
                {
                    return false;
                }
            }

            ivsSln = _providerService.Provider.GetSolution();
            if (ivsSln != null)
            {
                uint createFlags = (uint)__VSSLNOPENOPTIONS.SLNOPENOPT_Silent;

                if (!ivsSln.OpenSolutionFile(createFlags, solutionPath).Equals(VSConstants.S_OK))
                {
                    return false;
                }

                // update web project location
                List<string> files = new List<string>();
                foreach (IVsHierarchy pHierarchy in _projectObjects.Keys)
                {
                    SSCMVSIPCachedProjectObject objProject = _projectObjects[pHierarchy] as SSCMVSIPCachedProjectObject;
                    // Local web projects are skipped.
                    if( (objProject != null) && !objProject.IsLocalWebProject)
                    {
                        IVsSccProject2 pSccProj2 = pHierarchy as IVsSccProject2;
                        if (pSccProj2 != null)
                        {
                            IList<string> rgProjFiles = _providerService.Provider.GetProjectFiles(pSccProj2);
                            files.AddRange(rgProjFiles);
                        }
                    }
                }

                IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
                return ExecGet(pWindow, files, ref selectedNodes).Equals(SSCMVSIPErrorCode.cmdStat_OK);
            }
            return false;
        }

        /// <summary>
        /// Searches only the directory's top-level files for one with the solution extension, a
        /// nonzero status from the native query, and a marker line containing "True"; the first
        /// such file wins. With none, an error box is shown, its text depending on whether any
        /// solution-extension file was seen.
        /// </summary>
        private void FindControlledSolutionInDirectory(string directoryPath, ref string solutionPath)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            bool bFoundFile = false;

            string extSolution = SSCMVSIPExtensions.GetExtensionForExtensionIndex(SSCMVSIPExtensionIndex.eSolution);
            foreach (FileInfo fileInfo in fileInfos)
            {
                // The extension comparison is case-sensitive.
                if (fileInfo.Extension.Equals(extSolution))
                {
                    bFoundFile = true;
                    string[] fileNames = new string[1];
                    fileNames[0] = fileInfo.FullName;
                    int[] cmdStatBytes = new int[1];
                    // Only the per-file code is checked; zero means the file is skipped.
                    SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, 1, fileNames, cmdStatBytes);
                    if (cmdStatBytes[0] != 0)
                    {
                        StreamReader sRead = fileInfo.OpenText();
                        while (!sRead.EndOfStream)
                        {
                            string sRet = sRead.ReadLine();
                            // Reading stops at the first marker line; a marker without "True"
                            // rejects the file.
                            if (sRet.Contains("SurroundSCMIntegrationSolutionIsControlled"))
                            {
                                if (sRet.Contains("True"))
                                {
                                    solutionPath = fileInfo.FullName;
                                    sRead.Close();
                                    return;
                                }
                                else
                                {
                                    sRead.Close();
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (solutionPath.Length == 0)
            {
                string err = VSPackage.Error_OpenSolution_Generic;
                if (bFoundFile)
                {
                    err += VSPackage.Error_OpenSolution_VersionMismatch;
                }
                else
                {
                    err += VSPackage.Error_OpenSolution_NoSolutionFiles;
                }

                MessageBox.Show(err, VSPackage.Title_OpenFromSurround, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }

            return;
        }

        /// <summary>
        /// Queries every file in the directory in one native call, then lists those with a nonzero
        /// status whose extension is a known one; a solution file replaces the whole listing with
        /// itself and ends the scan.
        /// </summary>
        private void BuildControlledSolutionOrProjectFileListing(string directoryPath, ref List<string> filePaths, ref List<string> fileNames, ref bool isSolutionFile)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            List<string> testList = new List<string>();
            foreach (FileInfo fileInfo in fileInfos)
            {
                testList.Add(fileInfo.FullName);
            }

            int[] cmdStatBytes = new int[testList.Count];
            SSCMVSIPImportedFunctions.VsipQueryInfo(_connectionContext, testList.Count, testList.ToArray(), cmdStatBytes);

            isSolutionFile = false;
            int i = 0;
            foreach (FileInfo fileInfo in fileInfos)
            {
                // i advances with the loop so cmdStatBytes[i] stays matched to the same file.
                if (cmdStatBytes[i] != 0)
                {
                    // check for solution file first, so this is the first file listed in folder
                    for (int j = 0; j < (int)SSCMVSIPExtensionIndex.eInvalid; ++j)
                    {
                        string sExt = SSCMVSIPExtensions.GetExtensionForExtensionIndex((SSCMVSIPExtensionIndex)j);
                        if (fileInfo.Extension.Equals(sExt))
                        {
                            string fileShortName = fileInfo.Name;
                            // The short name is cut at the first occurrence of the extension, so
                            // "App.csproj" with ".csproj" gives "App".
                            fileShortName = fileShortName.Remove(fileShortName.IndexOf(sExt));
                            if (j.Equals((int)SSCMVSIPExtensionIndex.eSolution))
                            {
                                // update the output parameters
                                isSolutionFile = true;

                                fileNames.Clear();
                                filePaths.Clear();
                                fileNames.Add(fileShortName);                               
                                filePaths.Add(fileInfo.FullName);

                                // Returning here discards project files listed before the solution
                                // file.
                                return;
                            }

                            fileNames.Add(fileShortName);                            
                            filePaths.Add(fileInfo.FullName);
                        }
                    }
                }
                ++i;
            }
        }

        /// <summary>
        /// Lets the user pick a web project location with the same server picker; the path is
        /// overwritten even with an empty result, and left unchanged when validation fails.
        /// </summary>
        public void BrowseRepositoriesForWebProject(IntPtr pWindow, ref string sProjectPath)
        {
            if (ValidateConnectionStatus())
            {
                StringBuilder sbWebProjName = new StringBuilder(256);
                StringBuilder sbBranchName = new StringBuilder(256);
                SSCMVSIPImportedFunctions.VsipOpenFromSCC(_connectionContext, pWindow, sbWebProjName, sbBranchName);
                sProjectPath = sbWebProjName.ToString();
            }
        }

        /// <summary>
        /// Writes one status line: a known lowercase key picks a display name and message resource,
        /// an unknown key is used as both. For "checkin", OK and "a.cs" the line is "Check in",
        /// "OK", then the check-in message, " a.cs successfully.".
        /// </summary>
        public void updateOutput(SSCMVSIPOutputToolWindow outWin, String operation, int result, String filename)
        {
            String outputMessage;

            switch (operation)
            {
                case "add":
                    operation = "Add";
                    outputMessage = VSPackage.Msg_AddFile;
                    break;
                case "get":
                    operation = "Get";
                    outputMessage = VSPackage.Msg_GetFile;
                    break;
                case "checkin":
                    operation = "Check in";
                    outputMessage = VSPackage.Msg_CheckinFile;
                    break;
                case "checkout":
                    operation = "Check out";
                    outputMessage = VSPackage.Msg_CheckedoutFile;
                    break;
                case "undo":
                    operation = "Undo Checkout";
                    outputMessage = VSPackage.Msg_UndoCheckout;
                    break;
                case "rename":
                    operation = "Rename";
                    outputMessage = VSPackage.Msg_Rename;
                    break;
                case "remove":
                    operation = "Remove";
                    outputMessage = VSPackage.Msg_Remove;
                    break;
                default:
                    outputMessage = operation;
                    break;
            }

            // On failure the message becomes the error text, for example "<error text> for file
            // a.cs.".
            if (result != (int)SSCMVSIPErrorCode.cmdStat_OK)
            {
                outputMessage = this.SCMGetDefaultErrorTextForCmdStatus((SSCMVSIPErrorCode)result);
                outWin.AppendStatusMessage(operation, "Error", outputMessage + " for file " + filename + ".");
            }
            else
            {
                outWin.AppendStatusMessage(operation, "OK", outputMessage + " " + filename + " successfully.");
            }
        }


        /// <summary>
        /// Maps a status code to user text; unknown codes give "Unknown error" directly followed by
        /// the enum's ToString, which is the member name or, for an unnamed value, the number.
        /// </summary>
        public string SCMGetDefaultErrorTextForCmdStatus(SSCMVSIPErrorCode cmdStatByte)
        {
            string description = "Unknown error";

            SSCMVSIPErrorCode  statusCode = cmdStatByte;
            switch (statusCode)
            {
                case SSCMVSIPErrorCode.cmdStat_OK:
                    description = "OK";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDatabase:
                    description = "Invalid repository";
                    break;
                case SSCMVSIPErrorCode.cmdStat_OperationCancelled:
                    description = "Operation aborted due to user cancel or previous errors";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingParam:
                    description = "Missing parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnknownUser:
                    description = "Unknown user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidPassword:
                    description = "Invalid password";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotAllowed:
                    // The two literal parts are concatenated into one sentence.
                    description = "You do not have proper security access to perform the selected action or server cannot " +
                    				"get your security information due to cache lock or other reason";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordNotFound:
                    description = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_EditRecordNotFound:
                    description = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UserAlreadyLoggedIn:
                    description = "User already logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNotFound:
                    description = "Server not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErr:
                    description = "Communication error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidParameter:
                    description = "Invalid parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseError:
                    description = "Database error";
                    break;

                case SSCMVSIPErrorCode.cmdStat_MaxConcurrentUsers:
                    description = "The maximum number of users for your license number has been\nreached.  Contact Alrelia Software to obtain additional licenses.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingWebPage:
                    description = "Missing web page";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnsupportedCommand:
                    description = "Unsupported Command";
                    break;
                case SSCMVSIPErrorCode.cmdStat_GeneralError:
                    description = "General error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotLoggedIn:
                    description = "Not logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MultiActionWarning:
                    description = "One or more operations on a selection has failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseFound:
                    description = "No license found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoNamedLicenseAvailable:
                    description = "No named license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoFloatingLicenseAvailable:
                    description = "No floating license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseTypeAssigned:
                    description = "No license type associated with the user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidLicense:
                    description = "The serial number entered is not a valid Surround SCM\nserial number.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LicenseInUse:
                    description = "License in use";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordLocked:
                    description = "Record locked";
                    break;		// Locked by another user		
                case SSCMVSIPErrorCode.cmdStat_DataValidationError:
                    description = "Data validation error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AddFailed:
                    description = "Add failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RemoveFailed:
                    description = "Remove failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailed:
                    description = "Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNoWorkingDir:
                    description = "Working directory not specified, so check out could not be performed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNotAllowed:
                    description = "Not allowed to check out file, so check out was not performed ";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinFailed:
                    description = "Check In failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnCheckoutFailed:
                    description = "Undo Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoAttachActions:
                    description = "No attached actions";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_HistoryFailed:
                    description = "History failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoTTServerSession:
                    description = "No TT server session";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidBranch:
                    description = "Invalid branch";
                    break;

                case SSCMVSIPErrorCode.cmdStat_MaintConflict:
                    description = "Maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoMaintConflict:
                    description = "No maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoDedicatedMaint:
                    description = "No dedicated maintenance";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxDedicatedMaint:
                    description = "Maximum dedicated maintenance reached";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidMaintenanceLicense:
                    description = "Invalid maintenance license";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileVersion:
                    description = "Invalid file version specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoWorkingDir:
                    description = "No working directory specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyCheckedOut:
                    description = "You already have the file checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileCheckedOutToAnother:
                    description = "File is checked out by another user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut:
                    description = "File is not checked out";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileLocked:
                    description = "File is exclusively locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidAncestor:
                    description = "Invalid ancestor branch specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExists:
                    description = "File already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchAlreadyExists:
                    description = "Branch already exists.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryAlreadyExists:
                    description = "Repository already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedFileAlreadyExists:
                    description = "A removed file of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedRepositoryAlreadyExists:
                    description = "A removed repository of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedBranchAlreadyExists:
                    description = "A removed branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WorkspaceBranchAlreadyExists:
                    description = "A Workspace branch of the same name already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileTypeForMerge:
                    description = "Only text files can be merged";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryNotDeleted:
                    description = "Repository not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotDeleted:
                    description = "File not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnSnapshotBranch:
                    description = "Action not allowed on snapshot branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnFrozenBranch:
                    description = "Action not allowed on frozen branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoNotEmpty:
                    description = "A repository that contains files and/or child repositories \ncannot be removed. Please remove all files and child repositories \nbefore attempting to remove the repository. To force the removal, \nselect the \"Force recursive remove\" option.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedFileCheckedOut:
                    description = "The file is currently checked out and cannot be removed.\nPlease check in the file or undo the check out before\nattempting to remove the file again.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryDirectoryAlreadyUsed:
                    description = "The given directory has already\nbeen used on the server. You must give a unique directory name\nfor each mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCreatingDirectory:
                    description = "Error creating directory";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCopyingFiles:
                    description = "Error copying files";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_LabelNotFound:
                    description = "Label not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyLabeled:
                    description = "One or more files had pre-existing label";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidName:
                    description = "Invalid name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DuplicateName:
                    description = "Duplicate name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CannotEditHiddenFile:
                    description = "Cannot edit SCM hidden file";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MergeConflictWarning:
                    description = "Unresolved conflicts during merge";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfMainBranchNotAllowed:
                    description = "Not allowed to remove mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfBranchWithChildNotAllowed:
                    description = "The branch cannot be removed because it has child branches.\nYou must first remove all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DestroyOfBranchWithChildNotAllowed:
                    description = "The branch cannot be destroyed because it has child branches.\nYou must first destroy all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsRoot:
                    description = "Not allowed to remove root repository of a branch.\nYou must remove the branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsMainRoot:
                    description = "Not allowed to remove root repository of the mainline branch.\nYou must remove the mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OldDbFormat:
                    description = "Old database format. The mainline branch must be upgraded to\nthe current format before use.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseUnreadable:
                    description = "Mainline repository cache not initialized. Check server log for errors.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotInitialized:
                    description = "Mainline repository is inactive or is loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingCustomField:
                    description = "Custom fields in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingWorkflow:
                    description = "Workflow/States in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoWorkflowDefined:
                    description = "The repository is not set with workflow.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DirDoesNotContainValidRepoDb:
                    description = "Directory does not contain a valid mainline repository database.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbConversionNotNeeded:
                    description = "Database in directory does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_Invalid_Recusive_Share:
                    description = "Invalid destination path.  Destination is a child of source.\nCould lead to infinite recursive sharing loop.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExistsAndIsDeleted:
                    description = "Sharing failed because one or more of the selected files conflicts with a \ndeleted file or deleted repository name in the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShareConflictsWithExistingFile:
                    description = "Sharing failed because one or more of the selected files conflicts with an \n existing file or share in a branch of the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbActiveOnConversion:
                    description = "Database is in current format and does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheLockFailed:
                    description = "The server cache is busy. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheIsReadOnly:
                    description = "You cannot make any changes because the database is currently locked. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerIsBusy:
                    description = "Server is busy. Try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ExistingMainlineSecurityChanged:
                    description = "When the mainline branch was added some security group overrides were removed because they no longer exist.\n\nPlease review security for this base repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BreakSharesWarningRepoInaccessible:
                    description = "Warning, some shares were not broken because they are inacessible due to security.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_GroupSavedExcludingUsers:
                    description = "Warning, the security group was saved successfully, however, when\nattempting to add users to the group an error occurred.\n\nEdit the security group again and attempt to add users.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryDoesNotExist:
                    description = "The specified server directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryIsAFile:
                    description = "The specified directory is actually a file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotWriteable:
                    description = "The specified directory is not writeable.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotEmpty:
                    description = "the specified directory must be empty.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowBranchErrorOnBranch:
                    description = "The specified branch is either inactive, of an old format, or had an error when loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowMultipleShadowsExist:
                    description = "Multiple shadow folders exist for the given branch and repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToSameVersion:
                    description = "Rollback to current version, nothing to rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToInvalidVersion:
                    description = "Invalid revision for rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToDeletedVersion:
                    description = "Unable to rollback to a deleted version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackFileCheckedOut:
                    description = "Unable to rollback while file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowServerPathAlreadyInUse:
                    description = "The shadow path is already in use by another shadow folder.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderDirectoryHasBeenRemoved:
                    description = "The shadow folder directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch:
                    description = "Shadow folders cannot be created on snapshot branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderNotFound:
                    description = "The specified shadow folder does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidSecurityGroupName:
                    description = "Invalid security group name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InactiveUser:
                    description = "The selected user is inactive.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErrorToLS:
                    description = "The Helix ALM License Server is not running or \nthe connection settings are incorrect.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch:
                    description = "Action not allowed on a branch that is either inactive, old, or had an error loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedToRenameMainlineBranch:
                    description = "Not allowed to rename mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameSharedFileWarning:
                    description = "The rename operation on shared files is not allowed to be part of a changelist. Remove this rename operation from the changelist and execute the rename separately.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnMainlineBranch:
                    description = "Action not allowed on mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch:
                    description = "Restore not allowed on non-deleted branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents:
                    description = "Unable to restore branch because the branch specified has a parent which is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteNotAllowedOnDeletedBranch:
                    description = "The branch specified has already been deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedFileCheckedOut:
                    description = "Not allowed to rename file while the file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_PreTriggerAbortedCommand:
                    description = "A script associated with a trigger could not be found or did not successfully finish.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut:
                    description = "You cannot rename a repository when a file is checked out from the repository or one of its child repositories.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch:
                    description = "Not allowed to rename the root path of a branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameAlreadyExists:
                    description = "A file with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameAlreadyExists:
                    description = "A repository with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch:
                    description = "A file with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch:
                    description = "A repository with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading:
                    description = "Rename not allowed because a branch had problems loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameErrorLoadingNonCachedBranch:
                    description = "An error occurred while attempting to load a non-cached branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PasswordChangeRequired:
                    description = "Your password has expired.  You will need to enter a new password.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameInvalid:
                    description = "Branch name contains illegal characters \"\\/:*?\"<>|\".";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerMemoryAllocFailure:
                    description = "Server memory allocation failure.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WSBranchRequired:
                    description = "A workspace branch is required for this operation.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchHasAncestorsThatAreWSBranches:
                    description = "The branch specified has one or more ancestor branches that are also workspace branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CurrentAndNewBranchOwnersSame:
                    description = "The current and new branch owners cannot be the same.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameConflict:
                    description = "The selected branch's name is not unique. Please specify a different branch name.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AncestorBranchNameConflict:
                    description = "An ancestor of the selected branch has a name conflict with another branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidNewOwner:
                    description = "An invalid user id was specified for the branch's new owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidPreviousOwner:
                    description = "An invalid user id was specified for the branch's previous owner.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DescendantBranchNameConflict:
                    description = "A descendant of the selected branch has a name conflict with another branch.";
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
                // These ten stacked labels all share the text below.
                case SSCMVSIPErrorCode.cmdStat_SCM_UnableToLockDefect:
                    description = "Unable to lock defect";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoEventsCanPassEventFilter:
                    description = "No events can pass the specified event filter.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_StartDateTimeLaterThanEndDateTime:
                    description = "The start date time must be less than or equal to the end date time.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CouldNotCreateTempFile:
                    description = "Could not create temporary file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion:
                    description = "Unable to rollback changes made to binary file because the version to rollback is not the most recent version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CorruptFileVersionInfoList:
                    description = "File's version info list is corrupted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch:
                    description = "The date time this file was rebased doesn't match the most recent rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch:
                    description = "The date time this file was promoted doesn't match the most recent promote from this branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_VersionAlreadyRolledBack:
                    description = "Changes to the version specified have already been rolled out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback:
                    description = "File is already checked out for a rollback rebase or promote action.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase:
                    description = "Another user already has the file checked out for rolling back a promote or rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotFound:
                    description = "One or more files were not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepoRenameConflictsWithExistingName:
                    description = "Name conflicts with existing renamed repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AlreadyInPendingChangelist:
                    description = "The selected item is already in a pending changelist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_TT_ServerDbAdminLock:
                    description = "You cannot logon to corresponding Helix ALM Server while an administrative user has the server database locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNeedsRestarted:
                    description = "Users cannot login to this server until it is restarted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerDbIsBeingConverted:
                    description = "Users cannot login to this server while the server database is being converted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LS_AttemptingToStartConversion:
                    description = "Another user is attempting to start the server database conversion process on the license server. Logins are not allowed.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PromptToAddLicense:
                    description = "No license found. Please add serial number from License Server Admin Utility.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchIsDeleted:
                    description = "The specified branch is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryIsDeleted:
                    description = "The specified repository is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchNotFound:
                    description = "The specified branch was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryNotFound:
                    description = "The specified repository was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDateTimeRange:
                    description = "An invalid date-time range was specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped:
                    description = "File skipped";
                    break;
                default:
                    // No separator is inserted between "Unknown error" and the code text.
                    description = "Unknown error" + cmdStatByte.ToString();
                    break;
            }

              
            return description;
        }

        /// <summary>
        /// Created once and cached; cancellation support is switched on before any refresh is
        /// queued.
        /// </summary>
        private void CreateRefreshBackgroundThread()
        {
            _threadRefresh = new SSCMVSIPRefreshThread(this);
            _threadRefresh.WorkerSupportsCancellation = true;
        }

        private void InitializeConnectionTimer()
        {
            _connectionTimer = new System.Timers.Timer();
            // The default AutoReset of System.Timers.Timer keeps it firing every hour until reset.
            _connectionTimer.Interval = TIMEOUT_INTERVAL;
            _connectionTimer.Elapsed += new System.Timers.ElapsedEventHandler(ConnectionTimerHandler);
            _connectionTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread and only marks the status idle; the reconnect happens in
        /// the next ValidateConnectionStatus.
        /// </summary>
        private void ConnectionTimerHandler(Object source, System.EventArgs e)
        {
            _connectionStatus = SSCMVSIPConnectionStatus.idleConnection;
        }

        /// <summary>
        /// Stop then Start restarts the countdown from a full hour.
        /// </summary>
        private void ConnectionTimerReset()
        {
            _connectionTimer.Stop();
            _connectionTimer.Interval = TIMEOUT_INTERVAL;
            _connectionTimer.Start();
        }
        //---------------------------------
        //# Accessors
        //---------------------------------
        public SSCMVSIPCachedSolutionObject SolutionObject
        {
            get
            {
                return _solutionObject;
            }
        }

        /// <summary>
        /// Returns the live project table, not a copy, so external changes affect this cache
        /// directly.
        /// </summary>
        public Hashtable ProjectObjects
        {
            get
            {
                return _projectObjects;
            }
        }

        /// <summary>
        /// Plain setter with no side effects; ExecConnect and ValidateConnectionStatus go through
        /// it.
        /// </summary>
        public SSCMVSIPConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                _connectionStatus = value;
            }
        }

        public string ConnectionName
        {
            get
            {
                return _connectionName;
            }
            set
            {
                _connectionName = value;
            }
        }
        public bool AllowLazyLocking
        {
            get
            {
                return _allowLazyLocking;
            }
            set
            {
                _allowLazyLocking = value;
            }
        }

        /// <summary>
        /// False when the native call fails or throws.
        /// </summary>
        public bool IsIssuePlugInActive()
        {
            bool bIsActivePlugIn = false;

            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipIsIssuePlugInActive(_connectionContext, ref bIsActivePlugIn);
                if (!cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    bIsActivePlugIn = false;
                }
            }
            catch
            {
                return false;
            }

            return bIsActivePlugIn;
        }

        /// <summary>
        /// Same pattern as IsIssuePlugInActive: false on any failure.
        /// </summary>
        public bool IsTestTrackIntegrationEnabled()
        {
            bool bIsActivePlugIn = false;

            try
            {
                SSCMVSIPErrorCode cmdStatByte = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                cmdStatByte = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipIsTestTrackIntegrationEnabled(_connectionContext, ref bIsActivePlugIn);
                if (!cmdStatByte.Equals(SSCMVSIPErrorCode.cmdStat_OK))
                {
                    bIsActivePlugIn = false;
                }
            }
            catch
            {
                return false;
            }

            return bIsActivePlugIn;
        }

        /// Update the provided 'files' list, removing any files that are excluded from source control.
        public void filterExcludedFiles(ref List<string> files)
        {
            // A null list is allowed and left as is.
            if (files == null) return;
            string file;
            // Walking backwards means each removal does not shift entries still to be checked.
            for (int i = files.Count - 1; i >= 0; i--)
            {
                file = files[i];
                if (_solutionObject.isFileExcluded(file))
                {
                    files.Remove(file);
                }
            }
        }
        /// Update the provided 'files' list with the files that are excluded from source control.
        public void getExcludedFilesList(ref List<string> files)
        {
            // The solution object owns the exclusion list; this appends its entries to the given
            // list.
            _solutionObject.getExcludedFilesList(ref files);
        }

        /// Mark the provided 'file' path as excluded from source control.
        public void excludeFile(string file)
        {
            // Exclusion is stored on the solution object, so it applies to the path in every
            // project.
            _solutionObject.excludeFile(file);
        }

        /// Check if the provided 'file' path is excluded from source control.
        public bool isFileExcluded(string file)
        {
            // Asked by SetStatusToCachedObject on every status update.
            return _solutionObject.isFileExcluded(file);
        }

        public void AddFileToExcludedList(string file)
        {
            // Same as excludeFile.
            _solutionObject.excludeFile(file);
        }

        /// Mark the provided file list as excluded from source control
        public void ExcludeFromSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            // Marks files excluded and re-applies each cached entry's status so it becomes
            // scsExcluded with the EXCLUDED bit; the nested loops call excludeFile once per
            // project for each file.
            foreach (SSCMVSIPCachedProjectObject project in _projectObjects.Values)
            {
                foreach(string file in filenames)
                {
                    _solutionObject.excludeFile(file);
                    SSCMVSIPLockableCachedObject lockableObj = project.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                    if (lockableObj != null)
                    {
                        SetStatusToCachedObject(lockableObj, lockableObj.FileStatus, file);
                    }
                }
            }
            // Marking the solution's properties dirty lets the exclusion list be saved with the
            // solution.
            _providerService.Provider.SolutionHasDirtyProps = true;
            ExecRefresh(filenames, ref selectedNodes);
        }

        /// Mark the provided file list as bound to source control
        public void BindToSurround(List<string> filenames, ref IList<VSITEMSELECTION> selectedNodes)
        {
            foreach (SSCMVSIPCachedProjectObject project in _projectObjects.Values)
            {
                foreach (string file in filenames)
                {
                    // bindFile is called once per project for each file, as excludeFile is in
                    // ExcludeFromSurround.
                    _solutionObject.bindFile(file);
                    SSCMVSIPLockableCachedObject lockableObj = project.ProjectFileObjects[file] as SSCMVSIPLockableCachedObject;
                    if (lockableObj != null)
                    {
                        // The EXCLUDED bit is cleared first so SetStatusToCachedObject maps only
                        // the remaining bits to a control status.
                        lockableObj.FileStatus = lockableObj.FileStatus & ~SSCMVSIPFileStatus.VSIP_STATUS_EXCLUDED;
                        SetStatusToCachedObject(lockableObj, lockableObj.FileStatus, file);
                    }
                }
            }
            // Dirty again so the shortened exclusion list is saved.
            _providerService.Provider.SolutionHasDirtyProps = true;
            ExecRefresh(filenames, ref selectedNodes);
        }
        #region State Cache
        /// <summary>
        /// Private accessor; only this class reaches the state cache.
        /// </summary>
        private SSCMVSIPStateCache StateCache
        {
            get
            {
                return _stateCache;
            }
        }

        private SSCMVSIPBatchManager BatchManager
        {
            get
            {
                return _batchManager;
            }
        }

        /// Find the current state for the files specified.  Note that 'setChecked' will be set to true
        /// if the state is valid for all files (and all files are under source control).
        /// Returns null if any file is not controlled or is out of the workflow.
        public string GetCurrentStateForFileList(List<string> files, ref bool setChecked)
        {
            // our cached state information could be outdated since the pending changes window
            // caches it.  verify the current state before using.
            StateCache.SoftRefresh(files);

            // SoftRefresh runs first so the answer uses current state; setChecked is false when
            // the result is null or the multiple-states marker text.
            String currentState = StateCache.GetCurrentStateForFileList(files);

            setChecked = true;
            if ((currentState == null) || (currentState.CompareTo("<Multiple file states selected>") == 0))
                setChecked = false;

            return currentState;
        }

        /// Find the valid transitions for the specified file list
        public List<string> GetValidTransitionsForFileList(List<string> files)
        {
            // our cached state information could be outdated since the pending changes window
            // caches it.  verify the current state before using.
            StateCache.SoftRefresh(files);

            // Same soft refresh first, then the transitions valid for all files.
            return StateCache.GetValidTransitionsForFileList(files);
        }

        /// Find the valid 'override' transitions for the specified file list
        public List<string> GetOverrideTransisionsForFileList(List<string> files)
        {
            // our cached state information could be outdated since the pending changes window
            // caches it.  verify the current state before using.
            StateCache.SoftRefresh(files);

            // Same soft refresh first, then the override transitions.
            return StateCache.GetOverrideTransisionsForFileList(files);
        }

        #endregion


        /// <summary>
        /// Activity log service, resolved lazily on first use.
        /// </summary>
        private IVsActivityLog _log;

        public IVsActivityLog Logger
        {
            get
            {
                if (_log == null)
                {
                    try
                    {
                        // A failed lookup leaves the log null, so logging is silently skipped; the
                        // lookup is tried again on the next access.
                        _log = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsActivityLog)) as IVsActivityLog;
                    }
                    catch
                    {
                        _log = null;
                    }
                }

                return _log;
            }
        }

        public void LogMessage(String sMessage)
        {
            if (Logger != null)
            {
                // This class does not override ToString, so the entry source is its full type
                // name.
                Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION, this.ToString(), sMessage);
            }
        }

        public void LogError(String sError)
        {
            if (Logger != null)
            {
                Logger.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR, this.ToString(), sError);
            }
        }

        public void LogException(Exception exception)
        {
            if (exception != null)
            {
                // Message and stack trace are joined into one error entry; a null exception logs
                // nothing.
                string strError = "Exception caught: " + exception.Message + "\n" + exception.StackTrace;
                LogError(strError);
            }
        }
    }
}
