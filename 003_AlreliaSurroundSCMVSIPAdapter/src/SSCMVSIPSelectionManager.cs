/*
 * Keeps a copy of the shell's current selection and turns it into Visible, Enabled and
 * EnabledContext flags for a fixed set of menu commands. OnSelectionChanged rewrites
 * _selectedNodes and _selectionCount under a writer lock and then calls UpdateCommandEnabling.
 * UpdateCommandEnabling reads a copy through GetSelectedNodes, asks the provider about the
 * solution, hierarchies and file statuses, and collects controlled or checked-out files.
 * BuildChangeStateMenus passes those files to the cache to get a current state plus valid and
 * override transitions, adding OleMenuCommands on demand; OnStateItemQueryStatus labels them by
 * command ID and OnStateItemExec applies the chosen one. InitializeCommands must run before any
 * selection event, since UpdateCommandEnabling uses every command field without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel.Design;

using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Receives selection changes as an IVsSelectionEvents sink; only OnSelectionChanged does any
    /// work, and the other two members return E_NOTIMPL.
    /// </summary>
    public class SSCMVSIPSelectionManager : IVsSelectionEvents
    {
        /// <summary>
        /// Both references are set once in the constructor and never reassigned; the class reads
        /// them both directly and through the wrappers below.
        /// </summary>
        private SSCMVSIPProvider _provider = null;
        private OleMenuCommandService _mcs = null;
        /// <summary>
        /// Read-only wrappers over the two fields above, used by the state-menu code further down.
        /// </summary>
        private SSCMVSIPProvider Provider { get { return _provider; } }
        private OleMenuCommandService MCS { get { return _mcs; } }

        // Current selection.
        internal List<VSITEMSELECTION> _selectedNodes = new List<VSITEMSELECTION>();
        
        /// <summary>
        /// Each command field stays null until InitializeCommands creates it; after that only its
        /// flags change, on every UpdateCommandEnabling pass.
        /// </summary>
        private SSCMVSIPMenuCommand _cmdItemAddSolution = null;

        private SSCMVSIPMenuCommand _cmdItemAddProject = null;
        private SSCMVSIPMenuCommand _cmdItemGet = null;
        private SSCMVSIPMenuCommand _cmdItemGetLatestRecursive = null;
        private SSCMVSIPMenuCommand _cmdItemCheckOut = null;
        private SSCMVSIPMenuCommand _cmdItemCheckIn = null;
        private SSCMVSIPMenuCommand _cmdItemUndoCheckOut = null;
        private SSCMVSIPMenuCommand _cmdItemLabel = null;
        private SSCMVSIPMenuCommand _cmdItemViewHistory = null;
        private SSCMVSIPMenuCommand _cmdItemRefresh = null;
        private SSCMVSIPMenuCommand _cmdItemDifferences = null;
        private SSCMVSIPMenuCommand _cmdItemMerge = null;
        private SSCMVSIPMenuCommand _cmdItemChangeState = null;
        private SSCMVSIPMenuCommand _cmdItemProperties = null;
        private SSCMVSIPMenuCommand _cmdItemViewChangelists = null;
        private SSCMVSIPMenuCommand _cmdItemOpenFromSurround = null;
        private SSCMVSIPMenuCommand _cmdItemAddProjectFromSurround = null;
        private SSCMVSIPMenuCommand _cmdItemBindUnbindSettings = null;
        private SSCMVSIPMenuCommand _cmdItemLaunchSurround = null;
        private SSCMVSIPMenuCommand _cmdItemPendingChangesToolWin = null;
        private SSCMVSIPMenuCommand _cmdItemAnnotate = null;
        private SSCMVSIPMenuCommand _cmdItemAttachToTTPro = null;
        private SSCMVSIPMenuCommand _cmdItemShowInSurround = null;
        private SSCMVSIPMenuCommand _cmdItemAttachToIssue = null;
        private SSCMVSIPMenuCommand _cmdItemExcludeFromSurround = null;
        private SSCMVSIPMenuCommand _cmdItemBindToSurround = null;

        /// <summary>
        /// Size of the latest selection: 0 for none, 1 for a single item, or the count reported by
        /// IVsMultiItemSelect. OnSelectionChanged writes it under the writer lock.
        /// </summary>
        private uint _selectionCount = 0;
        /// <summary>
        /// Rebuilt on each UpdateCommandEnabling pass from files whose status is controlled or
        /// checked out; BuildChangeStateMenus hands it to the cache to compute the state menu.
        /// </summary>
        private List<string> _controlledSelectedFiles = new List<string>();

        /// <summary>
        /// Guards _selectedNodes: OnSelectionChanged rewrites it under the writer lock and
        /// GetSelectedNodes copies it under a reader lock; a timeout of -1 waits without limit.
        /// </summary>
        private System.Threading.ReaderWriterLock _selectionLock = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// Set once the three fixed state-menu commands are registered, so CreateBaseItems adds
        /// them only on its first call.
        /// </summary>
        private bool _baseItemsCreated = false;
        /// <summary>
        /// Number of transition commands registered so far; it only grows, so each ID slot is
        /// registered once and reused on later passes.
        /// </summary>
        private int _stateItemCount = 0;
        private const uint _maxOverrideItems = 256;          // caps the maximum number of override state items we will create
        /// <summary>
        /// Number of override commands registered so far; like _stateItemCount it never shrinks and
        /// is held below _maxOverrideItems.
        /// </summary>
        private int _overrideItemCount = 0;
        /// <summary>
        /// Both lists stay null until the first BuildChangeStateMenus call. OnStateItemQueryStatus
        /// reads their Count, and the commands it serves are only registered from
        /// BuildChangeStateMenus, which assigns both lists in that same call.
        /// </summary>
        private List<string> _validStateTransitions = null;
        private List<string> _overrideStateTransitions = null;
        /// <summary>
        /// Label shown on the disabled current-state command 302; filled from the cache on each
        /// BuildChangeStateMenus call.
        /// </summary>
        private string _currentState = "";
        /// <summary>
        /// Drives the check mark on command 302; the cache sets it through a ref argument together
        /// with _currentState.
        /// </summary>
        private bool _checkmarkCurrentState = false;

        /// <summary>
        /// Only stores the two references; no command exists until InitializeCommands runs.
        /// </summary>
        public SSCMVSIPSelectionManager(SSCMVSIPProvider provider, OleMenuCommandService mcs)
        {
            _provider = provider;
            _mcs = mcs;
        }

        /// <summary>
        /// Creates one SSCMVSIPMenuCommand per field, each bound to a provider handler and a
        /// command ID in the same command service.
        /// </summary>
        public void InitializeCommands()
        {
            // With no command service nothing is created and every command field stays null.
            if (_mcs != null)
            {
                // The solution and project add commands share ExecAdd and differ only by ID (256
                // and 257); UpdateCommandEnabling decides which of the two is shown.
                _cmdItemAddSolution = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAdd), 256, true, true);
                _cmdItemAddProject = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAdd), 257, true, true);
                _cmdItemGet = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecGet), 258, true, true);
                _cmdItemGetLatestRecursive = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecGetLatestRecursive), 259, true, true);
                _cmdItemCheckOut = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecCheckOut), 260, true, true);
                _cmdItemCheckIn = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecCheckIn), 261, true, true);
                _cmdItemUndoCheckOut = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecUndoCheckOut), 262, true, true);
                _cmdItemLabel = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecLabel), 263, true, true);
                _cmdItemViewHistory = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecViewHistory), 264, true, true);
                _cmdItemRefresh = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecRefresh), 265, false, true);
                _cmdItemDifferences = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecDifferences), 266, true, true);
                _cmdItemAnnotate = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAnnotate), 267, true, true);
                _cmdItemMerge = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecMerge), 268, true, true);
                _cmdItemAttachToTTPro = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAttachToTTPro), 269, true, true);
                // Bound to the same provider handler as _cmdItemAttachToTTPro;
                // UpdateCommandEnabling keeps exactly one of the two visible, depending on whether
                // the issue plug-in is active.
                _cmdItemAttachToIssue = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAttachToTTPro), 270, true, true);
                _cmdItemChangeState = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecChangeState), 274, false, true);
                _cmdItemProperties = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecProperties), 275, true, true);
                _cmdItemShowInSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecShowInSurround), 277, true, true);
                _cmdItemViewChangelists = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecViewChangelists), 276, false, true);
                _cmdItemOpenFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecOpenFromSurround), 278, false, true);
                _cmdItemAddProjectFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecAddProjectFromSurround), 279, false, true);
                _cmdItemBindUnbindSettings = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecBindUnbind), 280, false, true);
                _cmdItemLaunchSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExecLaunchSurround), 281, false, true);
                _cmdItemPendingChangesToolWin = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ShowPendingChangesToolWindow), 299, false, true);
                // These two are the only commands built with false as the last argument;
                // UpdateCommandEnabling never sets their visibility to true, only their Enabled
                // flag.
                _cmdItemExcludeFromSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.ExcludeFromSurround), 300, true, false);
                _cmdItemBindToSurround = new SSCMVSIPMenuCommand(_mcs, new EventHandler(_provider.BindToSurround), 301, true, false);
            }
        }

        #region IVsSelectionEvents Members

        /// <summary>
        /// Rebuilds the cached selection from the new side of the event only; the old hierarchy,
        /// item and container arguments are not read. Command state is recomputed after the writer
        /// lock is released, so the lock is held only while the list is rewritten.
        /// </summary>
        public int OnSelectionChanged([In] IVsHierarchy pHierOld, [In][ComAliasName("VsShell.VSITEMID")] uint itemidOld, [In] IVsMultiItemSelect pMISOld, [In] ISelectionContainer pSCOld, [In] IVsHierarchy pHierNew, [In][ComAliasName("VsShell.VSITEMID")] uint itemidNew, [In] IVsMultiItemSelect multiItemSelect, [In] ISelectionContainer pSCNew)
        {
            // Update internal structure.
            _selectionLock.AcquireWriterLock(-1);
            try
            {
                // Reset first, so a Nil selection, or a multi-select with no IVsMultiItemSelect,
                // leaves an empty list and a count of 0.
                _selectionCount = 0;
                _selectedNodes.Clear();

                // Check if we're dealing with a multi-select.
                if (itemidNew == (uint)VSConstants.VSITEMID.Selection)
                {
                    // Multi-select.
                    if (multiItemSelect != null)
                    {
                        int fSingleHier;
                        // ThrowOnFailure turns a failing HRESULT into an exception; the finally
                        // block still releases the writer lock, but UpdateCommandEnabling is then
                        // not reached for this event.
                        ErrorHandler.ThrowOnFailure(multiItemSelect.GetSelectionInfo(out _selectionCount, out fSingleHier));

                        bool singleHierarchy = (fSingleHier != 0);

                        // Local array to get all the individually selected nodes.
                        if (_selectionCount > 0)
                        {
                            // Sized from the count just reported; e.g. three selected items give a
                            // three-element array that GetSelectedItems fills, with 0 passed as
                            // its flags argument.
                            VSITEMSELECTION[] selectedNodes = new VSITEMSELECTION[_selectionCount];
                            ErrorHandler.ThrowOnFailure(multiItemSelect.GetSelectedItems(0, _selectionCount, selectedNodes));

                            // Add to our private copy.
                            foreach (VSITEMSELECTION node in selectedNodes)
                            {
                                _selectedNodes.Add(node);
                            }
                        }
                    }
                }
                else if ((uint)itemidNew == (uint)VSConstants.VSITEMID.Nil)
                {
                    // Nothing selected, nothing to add.
               }
               else
               {
                    // Its a single item, so add it.
                    VSITEMSELECTION s;
                    // A single item is stored by filling the struct field by field from the new
                    // hierarchy and item id, giving a count of 1.
                    s.pHier = pHierNew;
                    s.itemid = itemidNew;
                    _selectedNodes.Add(s);

                    _selectionCount = 1;
                }
            }
            finally
            {
                _selectionLock.ReleaseWriterLock();
            }

            // Update our cached state (enabled). Our cache is disconnected from the state of selection events; the IDE can go
            // and destroy our instances and pointers without telling us. Thus our cache can _never_ be relied upon to be
            // valid unless we regenerate it.
            UpdateCommandEnabling();

            // S_OK is returned for every kind of selection, including an empty one.
            return VSConstants.S_OK;
        }

        /// <summary>
        /// UI-context changes do not trigger any refresh of the command flags.
        /// </summary>
        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            // We're not managing any specific UI context.
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Element value changes are ignored in the same way.
        /// </summary>
        public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {
            // We're not managing any appropriate elements.
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        /// <summary>
        /// Recomputes the flags in tiers: an inactive provider hides everything; no solution or a
        /// disconnected working state leaves only a few commands; otherwise the full set is shown,
        /// selection-dependent commands are disabled, and they are then re-enabled first from the
        /// selected hierarchies and then from each file's control status. The state submenu is
        /// rebuilt only in the active branches.
        /// </summary>
        public void UpdateCommandEnabling()
        {
            // Cleared first so the list reflects only this pass; it is filled in the file loop and
            // consumed by BuildChangeStateMenus at the end.
            _controlledSelectedFiles.Clear();
            // Becomes true when a mixed selection or a controlled root was handled, or an Add
            // command was shown; it then blocks the Exclude and Bind commands and, together with
            // isMismatch, can skip the file pass.
            bool processedNode = false;

            // When the provider service is inactive every command is hidden and
            // BuildChangeStateMenus is not called.
            if (!_provider.ProviderService.Active)
            {
                _cmdItemAddSolution.Visible = false;
                _cmdItemAddProject.Visible = false;
                _cmdItemGet.Visible = false;
                _cmdItemGetLatestRecursive.Visible = false;
                _cmdItemCheckOut.Visible = false;
                _cmdItemCheckIn.Visible = false;
                _cmdItemUndoCheckOut.Visible = false;
                _cmdItemLabel.Visible = false;
                _cmdItemViewHistory.Visible = false;
                _cmdItemRefresh.Visible = false;
                _cmdItemDifferences.Visible = false;
                _cmdItemMerge.Visible = false;
                _cmdItemChangeState.Visible = false;
                _cmdItemProperties.Visible = false;
                _cmdItemViewChangelists.Visible = false;
                _cmdItemOpenFromSurround.Visible = false;
                _cmdItemAddProjectFromSurround.Visible = false;
                _cmdItemBindUnbindSettings.Visible = false;
                _cmdItemLaunchSurround.Visible = false;
                _cmdItemPendingChangesToolWin.Visible = false;
                _cmdItemAnnotate.Visible = false;
                _cmdItemAttachToTTPro.Visible = false;
                _cmdItemAttachToIssue.Visible = false;
                _cmdItemShowInSurround.Visible = false;
                _cmdItemExcludeFromSurround.Visible = false;
                _cmdItemBindToSurround.Visible = false;
            }
            else
            {
                // Both Add commands start hidden on each active pass and are shown again only by
                // the hierarchy checks below.
                _cmdItemAddSolution.Visible = false;
                _cmdItemAddProject.Visible = false;
                // These commands stay visible whenever the provider is active, whatever the
                // selection.
                _cmdItemOpenFromSurround.Visible = true;
               
                _cmdItemBindUnbindSettings.Visible = true;
                _cmdItemLaunchSurround.Visible = true;
                _cmdItemPendingChangesToolWin.Visible = true;

                // No solution, or a disconnected working state: only Check Out may stay visible,
                // and only when disconnected. This branch sets Visible only, so Enabled keeps
                // whatever an earlier full pass left.
                if (!_provider.IsThereASolution() || _provider.ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                {
                    if (!_provider.IsThereASolution())
                    {
                        // Without a solution the bind/unbind settings command is hidden again.
                        _cmdItemBindUnbindSettings.Visible = false;
                    }

                    if (_provider.ProviderService.SolutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.workingDisconnected)
                    {
                        // Disconnected working mode keeps Check Out visible; with no solution it
                        // is hidden.
                        _cmdItemCheckOut.Visible = true;
                    }
                    else
                    {
                        _cmdItemCheckOut.Visible = false;
                    }

                    _cmdItemGet.Visible = false;
                    _cmdItemGetLatestRecursive.Visible = false;
                    _cmdItemCheckIn.Visible = false;
                    _cmdItemUndoCheckOut.Visible = false;
                    _cmdItemLabel.Visible = false;
                    _cmdItemViewHistory.Visible = false;
                    _cmdItemRefresh.Visible = false;
                    _cmdItemDifferences.Visible = false;
                    _cmdItemMerge.Visible = false;
                    _cmdItemChangeState.Visible = false;
                    _cmdItemProperties.Visible = false;
                    _cmdItemViewChangelists.Visible = false;
                    _cmdItemAddProjectFromSurround.Visible = false;
                    _cmdItemAnnotate.Visible = false;
                    _cmdItemAttachToTTPro.Visible = false;
                    _cmdItemAttachToIssue.Visible = false;
                    _cmdItemShowInSurround.Visible = false;
                    _cmdItemExcludeFromSurround.Visible = false;
                    _cmdItemBindToSurround.Visible = false;
                }
                else
                {
                    // The result gates Refresh and View Changelists and decides what the mismatch
                    // branch below offers.
                    bool controlledProject = _provider.ProviderService.IsProjectControlled(null); // check to see if the root is controlled
                    bool issueTracking = _provider.IsIssuePlugInActive();
                    bool ttpro = _provider.IsTestTrackIntegrationEnabled();

                    // Full mode: every regular command is made visible; the two Add commands and
                    // the Exclude and Bind commands are left as set above.
                    _cmdItemGet.Visible = true;
                    _cmdItemGetLatestRecursive.Visible = true;
                    _cmdItemCheckOut.Visible = true;
                    _cmdItemCheckIn.Visible = true;
                    _cmdItemUndoCheckOut.Visible = true;
                    _cmdItemLabel.Visible = true;
                    _cmdItemViewHistory.Visible = true;
                    _cmdItemRefresh.Visible = true;
                    _cmdItemDifferences.Visible = true;
                    _cmdItemMerge.Visible = true;
                    _cmdItemChangeState.Visible = true;
                    _cmdItemProperties.Visible = true;
                    _cmdItemViewChangelists.Visible = true;
                    _cmdItemAddProjectFromSurround.Visible = true;
                    _cmdItemAnnotate.Visible = true;

                    // Exactly one attach command is visible: the issue command when the plug-in is
                    // active, otherwise the other one, even when ttpro is false; ttpro only
                    // affects enabling.
                    if (issueTracking)
                    {
                        _cmdItemAttachToTTPro.Visible = false;
                        _cmdItemAttachToIssue.Visible = true;
                    }
                    else
                    {
                        _cmdItemAttachToTTPro.Visible = true;
                        _cmdItemAttachToIssue.Visible = false;
                    }
                       
                    _cmdItemShowInSurround.Visible = true;

                    // Baseline: every selection-dependent command starts disabled so later
                    // branches only need to turn things on. Refresh and View Changelists are set
                    // from controlledProject instead.
                    _cmdItemGet.Enabled = false;
                    _cmdItemGetLatestRecursive.Enabled = false;
                    _cmdItemCheckOut.Enabled = false;
                    _cmdItemCheckIn.Enabled = false;
                    _cmdItemUndoCheckOut.Enabled = false;
                    _cmdItemLabel.Enabled = false;
                    _cmdItemViewHistory.Enabled = false;
                    _cmdItemDifferences.Enabled = false;
                    _cmdItemMerge.Enabled = false;
                    _cmdItemChangeState.Enabled = false;
                    _cmdItemProperties.Enabled = false;
                    _cmdItemAnnotate.Enabled = false;
                    _cmdItemAttachToTTPro.Enabled = false;
                    _cmdItemAttachToIssue.Enabled = false;
                    _cmdItemShowInSurround.Enabled = false;
                    _cmdItemExcludeFromSurround.Enabled = false;
                    _cmdItemBindToSurround.Enabled = false;
                    
                    
                    if (!controlledProject)
                    {
                        _cmdItemRefresh.Enabled = false;
                        _cmdItemViewChangelists.Enabled = false;
                        
                    }
                    else
                    {
                        _cmdItemRefresh.Enabled = true;
                        _cmdItemViewChangelists.Enabled = true;
                    }

                    // check for projects/folders

                    bool isMismatch = false;
                    // A copy taken under the reader lock; it is passed by ref, so the root check
                    // below walks the list as GetSelectedHierarchies leaves it.
                    IList<VSITEMSELECTION> nodes = GetSelectedNodes();
                    // get the hierarchies of all items
                    Hashtable hierarchyItems = _provider.GetSelectedHierarchies(ref nodes, out isMismatch);
                    // A mismatch counts as handled: with a controlled root, Get Latest Recursive
                    // is enabled, plus the single-item set when exactly one item is selected; with
                    // an uncontrolled root, Add Solution is offered instead.
                    if (isMismatch) // single checkout at the root or a mix of items
                    {
                        processedNode = true;

                        if (controlledProject)
                        {
                            _cmdItemGetLatestRecursive.Enabled = true;
                            // Uses the count from the last selection event; e.g. two selected
                            // items leave only Get Latest Recursive enabled here.
                            if (_selectionCount == 1)
                            {
                                _cmdItemViewHistory.Enabled = true;
                                _cmdItemDifferences.Enabled = true;
                                _cmdItemMerge.Enabled = true;
                                _cmdItemProperties.Enabled = true;
                                _cmdItemAnnotate.Enabled = true;
                                _cmdItemShowInSurround.Enabled = true;
                                _cmdItemGet.Enabled = true;
                                _cmdItemGetLatestRecursive.Enabled = true;
                                _cmdItemCheckOut.Enabled = true;
                                _cmdItemCheckIn.Enabled = true;
                                _cmdItemUndoCheckOut.Enabled = true;
                                _cmdItemLabel.Enabled = true;
                                _cmdItemChangeState.Enabled = true;

                                if (issueTracking)
                                {
                                    _cmdItemAttachToTTPro.Enabled = false;
                                    _cmdItemAttachToIssue.Enabled = true;
                                }
                                else
                                {
                                    // Enabled only when ttpro is true; the issue command is used
                                    // instead whenever issue tracking is active.
                                    _cmdItemAttachToTTPro.Enabled = ttpro;
                                    _cmdItemAttachToIssue.Enabled = false;
                                }
                            }
                        }
                        else
                        {
                            _cmdItemAddSolution.Visible = true;
                        }
                    }

                    // Each distinct hierarchy in the selection is checked once, as a key of the
                    // table.
                    if (hierarchyItems != null && hierarchyItems.Keys != null && hierarchyItems.Keys.Count > 0)
                    {
                        foreach (IVsHierarchy hier in hierarchyItems.Keys)
                        {
                            // Stops scanning once an Add command is visible and Get Latest
                            // Recursive is already enabled.
                            if ((_cmdItemAddSolution.Visible || _cmdItemAddProject.Visible) && _cmdItemGetLatestRecursive.Enabled)
                            {
                                break;
                            }

                            // An uncontrolled hierarchy offers Add Project, unless Add Solution is
                            // already showing or the hierarchy is a web project.
                            if (!_provider.ProviderService.IsProjectControlled(hier))
                            {
                                if (!_cmdItemAddSolution.Visible)      // if add solution menu item is visible then we don't want to overwrite it with add project
                                {
                                    _cmdItemAddProject.Visible = true;
                                }
                                if (_provider.ProviderService.IsProjectWebProject(hier))
                                    _cmdItemAddProject.Visible = false;                // Add Project doesn't work on web sites
                                
                            }
                            else
                            {
                                // For a controlled hierarchy only its selected root counts: it
                                // enables Get Latest Recursive and, when it is the only selected
                                // node, the single-item commands. Merge and the attach commands
                                // are not enabled in this path, unlike the mismatch branch.
                                foreach (VSITEMSELECTION vsItemSelection in nodes)
                                {
                                    if (vsItemSelection.itemid == (uint)VSConstants.VSITEMID.Root && (vsItemSelection.pHier == hier))
                                    {
                                        processedNode = true;
                                        _cmdItemGetLatestRecursive.Enabled = true;
                                        // turn on Pro commands if only one project item selected (and it's the root)
                                        if (nodes.Count == 1)
                                        {
                                            _cmdItemViewHistory.Enabled = true;
                                            _cmdItemDifferences.Enabled = true;
                                            _cmdItemProperties.Enabled = true;
                                            _cmdItemAnnotate.Enabled = true;
                                            _cmdItemShowInSurround.Enabled = true;
                                            _cmdItemGet.Enabled = true;
                                            _cmdItemGetLatestRecursive.Enabled = true;
                                            _cmdItemCheckOut.Enabled = true;
                                            _cmdItemCheckIn.Enabled = true;
                                            _cmdItemUndoCheckOut.Enabled = true;
                                            _cmdItemLabel.Enabled = true;
                                            _cmdItemChangeState.Enabled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Showing either Add command also counts as handled, which later turns off
                    // Exclude and Bind.
                    if (_cmdItemAddProject.Visible || _cmdItemAddSolution.Visible)
                        processedNode = true;

                    // check for files
                    if (!isMismatch || !processedNode)
                    {
                        bool isSpecial = false;
                        // Returns the selected files that belong to controlled projects; isSpecial
                        // is passed on to the folder check and also blocks most multi-file actions
                        // below.
                        IList<string> fileNames = _provider.GetSelectedFilesInControlledProjects(out isSpecial);
                        if (fileNames.Count > 0)
                        {
                            // Computed once per pass: true only when exactly one item is selected
                            // and IsFolderNodeCurrentSelection does not report it as a folder.
                            bool singleFileActionsCanBeEnabled = CanSingleFileActionsBeEnabled(isSpecial);
                            foreach (string fileName in fileNames)
                            {
                                // Each file's status picks which commands it can turn on; a file
                                // can only enable commands, never disable one set by an earlier
                                // file.
                                SSCMVSIPControlStatus bFileStatus = _provider.ProviderService.GetFileStatus(fileName);
                                
                                switch (bFileStatus)
                                {
                                    // An excluded file only offers Bind, and only if no node was
                                    // handled.
                                    case SSCMVSIPControlStatus.scsExcluded:
                                        if (!processedNode)
                                            _cmdItemBindToSurround.Enabled = true;

                                        break;
								    
								   
                                    // Controlled files feed the state menu and offer Exclude;
                                    // unless isSpecial is set they enable the common
                                    // version-control actions.
                                    case SSCMVSIPControlStatus.scsControlled:
                                        _controlledSelectedFiles.Add(fileName);
                                        if (!processedNode)
                                            _cmdItemExcludeFromSurround.Enabled = true;

                                        if (!isSpecial)
                                        {
                                            _cmdItemGet.Enabled = true;
                                            _cmdItemGetLatestRecursive.Enabled = true;
                                            _cmdItemCheckOut.Enabled = true;
                                            _cmdItemLabel.Enabled = true;
                                            _cmdItemChangeState.Enabled = true;
                                            // Check In is enabled for a merely controlled file
                                            // only if it was already on, a node was handled, or
                                            // the solution cache allows lazy locking; e.g. with
                                            // lazy locking off and no earlier enable it stays off.
                                            _cmdItemCheckIn.Enabled = (_cmdItemCheckIn.Enabled || processedNode || _provider.ProviderService.SolutionCache.AllowLazyLocking);

                                            if (issueTracking)
                                            {
                                                _cmdItemAttachToTTPro.Enabled = false;
                                                _cmdItemAttachToIssue.Enabled = true;
                                            }
                                            else
                                            {
                                                _cmdItemAttachToTTPro.Enabled = ttpro;
                                                _cmdItemAttachToIssue.Enabled = false;
                                            }

                                            // EnabledContext pairs each command with a key in
                                            // _contextMenuDefaults; a command gets true only when
                                            // its key is present.
                                            _cmdItemGet.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.getVersion);
                                            _cmdItemCheckOut.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.check_out);
                                            _cmdItemLabel.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.label);
                                            // Same condition as Enabled above, additionally
                                            // requiring the check_in key.
                                            _cmdItemCheckIn.EnabledContext = (_cmdItemCheckIn.Enabled || processedNode || _provider.ProviderService.SolutionCache.AllowLazyLocking) && _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.check_in);

                                            if (issueTracking)
                                            {
                                                _cmdItemAttachToTTPro.EnabledContext = false;
                                                _cmdItemAttachToIssue.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.attach_to_issue);
                                            }
                                            else
                                            {
                                                _cmdItemAttachToIssue.EnabledContext = false;
                                                // Both attach commands use the attach_to_issue key;
                                                // this one also requires ttpro.
                                                _cmdItemAttachToTTPro.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.attach_to_issue) && ttpro;
                                            }

                                        }

                                        // Single-item actions need exactly one non-folder item, so
                                        // a multi-selection never enables them here.
                                        if (singleFileActionsCanBeEnabled)
                                        {
                                            _cmdItemViewHistory.Enabled = true;
                                            _cmdItemDifferences.Enabled = true;
                                            _cmdItemMerge.Enabled = true;
                                            _cmdItemProperties.Enabled = true;
                                            _cmdItemAnnotate.Enabled = true;
                                            _cmdItemShowInSurround.Enabled = true;

                                            _cmdItemViewHistory.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.history);
                                            _cmdItemDifferences.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.differences);
                                            _cmdItemMerge.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.mergeMenu);
                                            _cmdItemProperties.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.itemProperties);
                                            _cmdItemAnnotate.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.annotateMenu);
                                            // The show command gets EnabledContext true with no
                                            // defaults key, unlike the others.
                                            _cmdItemShowInSurround.EnabledContext = (true);
                                        }
                                        break;
                                    // Checked-out files behave like controlled ones, but Check In
                                    // and Undo Check Out are enabled outright and Check Out is
                                    // left as it was.
                                    case SSCMVSIPControlStatus.scsCheckedOut:
                                        _controlledSelectedFiles.Add(fileName);
                                        if (!processedNode)
                                            _cmdItemExcludeFromSurround.Enabled = true;
                                        if (!isSpecial)
                                        {
                                            _cmdItemGet.Enabled = true;
                                            _cmdItemGetLatestRecursive.Enabled = true;
                                            _cmdItemCheckIn.Enabled = true;
                                            _cmdItemUndoCheckOut.Enabled = true;
                                            _cmdItemLabel.Enabled = true;
                                            _cmdItemChangeState.Enabled = true;
                                            if (issueTracking)
                                            {
                                                _cmdItemAttachToTTPro.Enabled = false;
                                                _cmdItemAttachToIssue.Enabled = true;
                                            }
                                            else
                                            {
                                                _cmdItemAttachToTTPro.Enabled = ttpro;
                                                _cmdItemAttachToIssue.Enabled = false;
                                            }

                                            _cmdItemGet.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.getVersion);
                                            _cmdItemCheckIn.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.check_in);
                                            _cmdItemUndoCheckOut.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.undoCheckout);
                                            _cmdItemLabel.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.label);

                                            if (issueTracking)
                                            {
                                                _cmdItemAttachToTTPro.EnabledContext = false;
                                                _cmdItemAttachToIssue.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.attach_to_issue);
                                            }
                                            else
                                            {
                                                _cmdItemAttachToIssue.EnabledContext = false;
                                                _cmdItemAttachToTTPro.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.attach_to_issue) && ttpro;
                                            }

                                        }
                                        if (singleFileActionsCanBeEnabled)
                                        {
                                            _cmdItemViewHistory.Enabled = true;
                                            _cmdItemDifferences.Enabled = true;
                                            _cmdItemMerge.Enabled = true;
                                            _cmdItemProperties.Enabled = true;
                                            _cmdItemAnnotate.Enabled = true;
                                            _cmdItemShowInSurround.Enabled = true;

                                            _cmdItemViewHistory.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.history);
                                            _cmdItemDifferences.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.differences);
                                            _cmdItemMerge.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.mergeMenu);
                                            _cmdItemProperties.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.itemProperties);
                                            _cmdItemAnnotate.EnabledContext = _provider._contextMenuDefaults.ContainsKey(ContextMenuDefaults.annotateMenu);
                                            _cmdItemShowInSurround.EnabledContext = (true);
                                        }
                                        break;
                                    // Any other status: if some controlled project contains the
                                    // file, Check In is enabled (with no EnabledContext change)
                                    // and Exclude unless a node was handled. The file is not added
                                    // to _controlledSelectedFiles.
                                    default: // uncontrolled
                                        var vItem = _provider.ProviderService.GetControlledProjectsContainingFile(fileName);
                                        if (vItem.Count > 0)
                                        {
                                            _cmdItemCheckIn.Enabled = true;
                                            if (!processedNode)
                                                _cmdItemExcludeFromSurround.Enabled = true;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // Final override: once a node was handled, Exclude and Bind are turned off
                // regardless of what the file pass set.
                if (processedNode)
                {
                    _cmdItemExcludeFromSurround.Enabled = false;
                    _cmdItemBindToSurround.Enabled = false;
                }

                // Runs on every active pass, including the no-solution or disconnected branch,
                // where _controlledSelectedFiles is still empty.
                BuildChangeStateMenus();
            }
        }

        /// <summary>
        /// Reads the count without taking _selectionLock.
        /// </summary>
        public uint SelectionCount
        {
            get { return _selectionCount; }
        }


        /// <summary>
        /// Returns a snapshot taken under a reader lock: ToArray copies the list, Clone copies that
        /// array, and the as cast succeeds because a one-dimensional array implements
        /// IList&lt;T&gt;. Callers can change elements without touching _selectedNodes, but Add or
        /// Remove on the result throws NotSupportedException.
        /// </summary>
        public IList<VSITEMSELECTION> GetSelectedNodes()
        {
            _selectionLock.AcquireReaderLock(-1);
            try
            {
               IList<VSITEMSELECTION> copy = _selectedNodes.ToArray().Clone() as IList<VSITEMSELECTION>;
                return copy;
            }
            finally
            {
                _selectionLock.ReleaseReaderLock();
            }
        }


        /// <summary>
        /// Any selection size other than one returns false, so empty and multi-item selections
        /// never enable single-file actions.
        /// </summary>
        private bool CanSingleFileActionsBeEnabled(bool isSpecial)
        {
            if (_selectionCount == 1)
            {
                return (!IsFolderNodeCurrentSelection(isSpecial));
            }

            return false;
        }

        /// <summary>
        /// Checks only the first selected node. Root, Nil or null-hierarchy nodes, hierarchies that
        /// are not IVsSccProject2, and a failing GetSccFiles all give false; a node counts as a
        /// folder only when GetSccFiles succeeds with no file names and isSpecial is false.
        /// </summary>
        public bool IsFolderNodeCurrentSelection(bool isSpecial)
        {
            IList<VSITEMSELECTION> selNodes = GetSelectedNodes();
            if (selNodes.Count > 0)
            {
                VSITEMSELECTION vsItemSelection = (VSITEMSELECTION)selNodes[0];
                if (vsItemSelection.pHier != null && vsItemSelection.itemid != (uint)VSConstants.VSITEMID.Root && (vsItemSelection.itemid != (uint)VSConstants.VSITEMID.Nil))
                {
                    IVsSccProject2 sccProject2 = vsItemSelection.pHier as IVsSccProject2;
                    if (sccProject2 != null)
                    {
                        // One-element arrays receive the counted list of file names and their
                        // flags for the single item asked about.
                        CALPOLESTR[] pathNames = new CALPOLESTR[1];
                        CADWORD[] flags = new CADWORD[1];
                        int result = sccProject2.GetSccFiles(vsItemSelection.itemid, pathNames, flags);
                        if (result == VSConstants.S_OK)
                        {
                            // A non-zero element count means the item maps to files, so it is not
                            // a folder; the returned string block is released with FreeCoTaskMem
                            // before returning.
                            if (pathNames[0].cElems != 0)
                            {
                                // we're not a folder
                                Marshal.FreeCoTaskMem((IntPtr)pathNames[0].pElems);
                                return false;
                            }

                            // we are a folder but this is a special control case with a child item underneath the folder
                            if (isSpecial)
                                return false;

                            // we are a folder
                            return true;
                        }
                    }
                }
            }

            // Every case not handled above is treated as not a folder.
            return false;
        }

        // Create dynamic state items
        private void BuildChangeStateMenus()
        {
            // Order matters: base items first, then the current state, then each transition list
            // sorted before its commands are created, so an ID offset maps to a position in sorted
            // order in OnStateItemQueryStatus.
            CreateBaseItems();

            // state items get executed on the solution file, not on individual items directly
            // using only controlled files because an excluded file transitions to the Shared state
            _currentState = _provider.Service.Cache.GetCurrentStateForFileList(_controlledSelectedFiles, ref _checkmarkCurrentState);
            // Sort works in place on the list the cache returned.
            _validStateTransitions = _provider.Service.Cache.GetValidTransitionsForFileList(_controlledSelectedFiles);
            _validStateTransitions.Sort();
            CreateChangeStateItems();

            // Overrides are computed from the same file list and sorted the same way.
            _overrideStateTransitions = _provider.Service.Cache.GetOverrideTransisionsForFileList(_controlledSelectedFiles);
            _overrideStateTransitions.Sort();
            CreateOverrideStateItems();
        }

        // create the items that are always used: current state and separator(s)
        private void CreateBaseItems()
        {
            // Registers commands 302, 4352 and 4353 once; they have no exec handler, only the
            // shared query-status handler.
            if (_baseItemsCreated == false)
            {
                var cmdSetStateSeparator1 = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, 302);
                var mcsSetStateSeparator1 = new OleMenuCommand(null, cmdSetStateSeparator1);
                mcsSetStateSeparator1.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
                MCS.AddCommand(mcsSetStateSeparator1);

                var cmdSetStateSeparator2 = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, 4352);
                var mcsSetStateSeparator2 = new OleMenuCommand(null, cmdSetStateSeparator2);
                mcsSetStateSeparator2.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
                MCS.AddCommand(mcsSetStateSeparator2);

                var cmdSetStateSeparator3 = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, 4353);
                var mcsSetStateSeparator3 = new OleMenuCommand(null, cmdSetStateSeparator3);
                mcsSetStateSeparator3.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
                MCS.AddCommand(mcsSetStateSeparator3);

                _baseItemsCreated = true;
            }
        }

        // Create the number of transition state items needed
        private void CreateChangeStateItems()
        {
            // Adds commands only for slots beyond those already registered, with IDs 593, 594 and
            // so on; e.g. with 2 registered and 5 valid transitions, IDs 595 to 597 are added.
            // None are removed when the list shrinks; query status decides visibility per ID.
            int baseOffset = 593;
            while (_stateItemCount < _validStateTransitions.Count)
            {
                var cmdSetState = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, baseOffset + _stateItemCount);
                var mcsSetState = new OleMenuCommand(new EventHandler(OnStateItemExec), cmdSetState);
                mcsSetState.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
                MCS.AddCommand(mcsSetState);

                ++_stateItemCount;
            }
        }

        // Create the number of override state items needed
        private void CreateOverrideStateItems()
        {
            // Override IDs start at 337, and at most _maxOverrideItems (256) are created, so they
            // run from 337 to 592, just below the transition base 593.
            int baseOffset = 337;
            while (_overrideItemCount < _overrideStateTransitions.Count)
            {
                // At the cap, creation stops and transitions beyond it get no command.
                if (_overrideItemCount >= _maxOverrideItems) // if we have too many override state items, stop creating more
                {
                    return;
                }

                var cmdSetState = new CommandID(GuidList.guidSSCMVSIPAdapterContextCmdSet, baseOffset + _overrideItemCount);
                var mcsSetState = new OleMenuCommand(new EventHandler(OnStateItemExec), cmdSetState);
                mcsSetState.BeforeQueryStatus += new EventHandler(OnStateItemQueryStatus);
                MCS.AddCommand(mcsSetState);

                ++_overrideItemCount;
            }
        }

        // execute the state change on the currently selected files
        private void OnStateItemExec(object sender, EventArgs e)
        {
            // The clicked command's Text, set during query status to a transition name, is passed
            // to ExecChangeStateTo; states are then refreshed and enabling recomputed so the menu
            // reflects the new state.
            var mcs = sender as OleMenuCommand;
            if (mcs != null)
            {
                Provider.ExecChangeStateTo(sender, e, mcs.Text);
                Provider.Service.ExecRefreshStates();
                UpdateCommandEnabling();
            }
        }

        /// <summary>
        /// Dispatches by command ID: 4352 and 4353 show only when there are transitions to list,
        /// 302 shows the current state disabled with an optional check mark, and each range maps an
        /// ID to a list index by subtracting its base; e.g. ID 595 shows _validStateTransitions[2].
        /// Any other ID is hidden.
        /// </summary>
        private void OnStateItemQueryStatus(object sender, EventArgs e)
        {
            var mcs = sender as OleMenuCommand;

            if (mcs != null)
            {
                // Every dynamic and fixed state command shares this handler, so the ID alone
                // identifies which slot is being queried.
                int ID = mcs.CommandID.ID;

                if (ID == 4352)
                {
                    // Turn off change states if not using state machines
                    if (_validStateTransitions.Count > 0 || _overrideStateTransitions.Count > 0)
                    {
                        mcs.Visible = true;
                    }
                    else
                    {
                        mcs.Visible = false;
                    }
                }
                else if (ID == 4353)
                {
                    // Turn off override states if not using state machines or if the user doesn't have the right to them
                    if (_overrideStateTransitions.Count > 0)
                    {
                        mcs.Visible = true;
                    }
                    else
                    {
                        mcs.Visible = false;
                    }
                }
                else if (ID == 302)      // current state
                {
                    mcs.Visible = true;
                    mcs.Enabled = false;
                    // Text and check mark come from the values BuildChangeStateMenus stored on the
                    // last pass.
                    mcs.Text = _currentState;
                    mcs.Checked = _checkmarkCurrentState;
                }
                else if (ID >= 593 && ID < 593 + _validStateTransitions.Count)
                {
                    mcs.Visible = true;
                    // Slots past the current count fall through to the next checks instead of
                    // showing a stale name.
                    mcs.Text = _validStateTransitions[ID - 593];
                }
                else if (ID >= 337 && ID < 337 + _overrideStateTransitions.Count)
                {
                    mcs.Visible = true;
                    mcs.Text = _overrideStateTransitions[ID - 337];
                }
                else
                {
                    // Registered slots no longer covered by either list end up hidden here.
                    mcs.Visible = false;
                }
            }
        }
    }
}
