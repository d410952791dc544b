/*
 * Builds the shared selection dialog for source-control commands such as check-in, check-out, get
 * and undo check-out, showing the candidate files both as a checkable flat list and as a checkable
 * tree. Callers construct it, call SetProvider, set DialogType and assign _model, then call
 * Initialize with the solution cache, the solution and a table of selected items per project.
 * Initialize filters each selected file by its control status for the current command and builds a
 * list item and a tree node for it, and links the two as twins. The check handlers then keep the
 * twins and each tree node's ancestors in step whenever the user ticks either view. Derived
 * dialogs override DoUpdateButtonsEnabled to react to every check or selection change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public partial class SSCMVSIPBaseDialog : Form
    {
        /// <summary>
        /// Comparer installed as the list view's item sorter; _listViewColumn_Click changes its
        /// column and order and then asks the list to re-sort.
        /// </summary>
        protected SSCMVSIPListViewColumnSorter _columnSorter;
        /// <summary>
        /// Starts null and is not assigned in this class; it must wrap an Aga TreeModel before
        /// DoBuildTreeView or _treeView_NodeChecked run, because both read its InnerModel.
        /// </summary>
        protected Aga.Controls.Tree.SortedTreeModel _model = null;
        /// <summary>
        /// Dereferenced by Initialize without a null check, so SetProvider has to be called first.
        /// </summary>
        protected SSCMVSIPProvider _provider = null;
    
        protected SSCMVSIPCache _solutionCache = null;
        protected IVsSolution _solution = null;
        /// <summary>
        /// Keys are project hierarchies and values are the selected items of that project, read by
        /// Initialize as a List of VSITEMSELECTION.
        /// </summary>
        protected Hashtable _nodes = null;
        /// <summary>
        /// Chooses which files Initialize keeps and which change-type text it shows; it stays
        /// cmdInvalid until a caller sets DialogType.
        /// </summary>
        protected SSCMVSIPCommandType _dialogType = SSCMVSIPCommandType.cmdInvalid;
        protected List<string> _filenames = new List<string>();
        /// <summary>
        /// Guard flags: while UpdatingListView is true, _listView_ItemChecked skips syncing the
        /// tree, which keeps bulk loading from echoing back into the nodes.
        /// </summary>
        protected bool _updatingTreeView = false;
        protected bool _updatingListView = false;
        protected bool _isSolutionSelected = false;

        /// <summary>
        /// Positions of the sort arrows in the list view's small image list; Initialize sets them
        /// after appending the arrows last, so both stay 0 until then.
        /// </summary>
        protected int _upArrowImageIndex = 0;
        protected int _downArrowImageIndex = 0;        

        /// <summary>
        /// Runs the designer setup, then wires the column-click sorting for both views, which the
        /// designer code does not hook up.
        /// </summary>
        public SSCMVSIPBaseDialog()
        {
            InitializeComponent();
            _listView.ColumnClick += new ColumnClickEventHandler(_listViewColumn_Click);
            _treeView.ColumnClicked += new EventHandler<Aga.Controls.Tree.TreeColumnEventArgs>(_treeViewColumn_Click);
            _columnSorter = new SSCMVSIPListViewColumnSorter();
            _listView.ListViewItemSorter = _columnSorter;
        }

        /// <summary>
        /// Fills both views from the selection; with bRefresh true the stored cache, solution,
        /// nodes and flag keep their earlier values while the arguments are used in their place
        /// wherever this method reads them directly.
        /// </summary>
        public void Initialize(SSCMVSIPCache cache, IVsSolution solution, Hashtable nodes, bool isSolutionSelected, bool bRefresh)
        {
            // Only a first-time call stores the arguments; a refresh reuses the cache, solution
            // and nodes already stored.
            if (!bRefresh)
            {
                SolutionCache = cache;
                Solution = solution;
                Nodes = nodes;
                IsSolutionSelected = isSolutionSelected; //whether the entire solution was selected
            }

            // Both flags stay raised until the views are filled so that check events raised while
            // loading do not trigger the tree/list sync.
            UpdatingListView = true;
            UpdatingTreeView = true;

            //List of items that will populate the list view
            List<SSCMVSIPListViewItem> itemsForflatList = new List<SSCMVSIPListViewItem>();

            //List of items that will populate the tree view
            List<List<SSCMVSIPNode>> itemsForTreeView = new List<List<SSCMVSIPNode>>();

            // One image list is shared by every list item and tree node; project image lists are
            // appended to it as each project is visited, so every index into it depends on the
            // order of appends.
            ImageList imageList = new ImageList();

            String filePath = "";
            String directory = "";
            String iniFilePath = "";

            // Needs SetProvider to have been called, since _provider is used with no null check.
            String solution_name = _provider.GetSolutionName(false);

            // Determine the full path of the filename
            Solution.GetSolutionInfo(out directory, out filePath, out iniFilePath);

            // Add the solution file
            Icon solutionIcon = SystemIconManager.GetFileIcon(filePath, SystemIconManager.IconSize.Small, false);            
            // The solution icon is the first image, so it sits at index 0, which both the list
            // item and the tree node below rely on.
            imageList.Images.Add(solutionIcon);

            // Build the top most item "Items below solution" or "New Items below solution"
            SSCMVSIPNode treeViewSolutionNode = new SSCMVSIPNode("Items below solution '" + solution_name + "'");
            // Top tree node under which the solution file and every project branch are placed; it
            // is always built, even when nothing ends up below it.
            treeViewSolutionNode.Image = solutionIcon.ToBitmap();
            treeViewSolutionNode.IsChecked = true;

            // The status of the .sln file itself decides, below, whether the solution file is
            // listed.
            SSCMVSIPControlStatus status = SolutionCache.GetControlStatusForFile(filePath);

            // The solution file is offered only when the whole solution was selected and its
            // status fits the command: check-in skips a controlled-but-not-checked-out file,
            // check-out skips one already checked out, get skips an uncontrolled one, and undo
            // needs it checked out.
            if (isSolutionSelected && ((DialogType == SSCMVSIPCommandType.cmdCheckIn && status != SSCMVSIPControlStatus.scsControlled) ||
                (DialogType == SSCMVSIPCommandType.cmdCheckOut && status != SSCMVSIPControlStatus.scsCheckedOut) ||
                (DialogType == SSCMVSIPCommandType.cmdGet && status != SSCMVSIPControlStatus.scsUncontrolled) ||
                (DialogType == SSCMVSIPCommandType.cmdUndoCheckOut && status == SSCMVSIPControlStatus.scsCheckedOut)))
            {
                // Build the Solution item
                string solutionFile = "";
                // Filled by the provider with the directory part of filePath; it becomes the tree
                // node's Path.
                string path = "";

                // Determine the full path of the filename
                _provider.GetDirectoryAndFileFromFilePathString(filePath, out path, out solutionFile);
                
                SSCMVSIPListViewItem fileItemSolution = new SSCMVSIPListViewItem();
                fileItemSolution.Checked = true;
                fileItemSolution.Text = solutionFile;
                // Count - 1 is 0 here because only the solution icon has been added so far.
                fileItemSolution.ImageIndex = imageList.Images.Count - 1;
                // The solution is stored as the item's project by casting the IVsSolution to
                // IVsHierarchy.
                fileItemSolution.Project = solution as IVsHierarchy;

                // The change-type sub-item is created for all commands but only added for those
                // other than check-out, keeping sub-item positions in line with the columns shown.
                ListViewItem.ListViewSubItem subItemSolution = new ListViewItem.ListViewSubItem();

                // Check out has no change type column
                if (DialogType != SSCMVSIPCommandType.cmdCheckOut)
                {
                    switch (DialogType)
                    {
                        case SSCMVSIPCommandType.cmdCheckIn:
                        case SSCMVSIPCommandType.cmdUndoCheckOut:
                                // A solution file not under control counts as new; FileIsNew is
                                // later used to detect a new file missing on disk.
                                if (status == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    subItemSolution.Text = "Newly added file";
                                    fileItemSolution.FileIsNew = true;
                                }
                                else
                                {
                                    subItemSolution.Text = "Content";
                                }
                            break;

                        case SSCMVSIPCommandType.cmdGet:
                                subItemSolution.Text = "Get latest version of file";
                            break;
                    }

                    fileItemSolution.SubItems.Add(subItemSolution);
                }

                // Folder and modified-time sub-items follow the change type, matching the Folder
                // and Modified Time columns.
                ListViewItem.ListViewSubItem subItemFolder = new ListViewItem.ListViewSubItem();
                subItemFolder.Text = directory;

                // For a file that does not exist, FileInfo still gives a LastWriteTime (a fixed
                // placeholder date), which is why the missing-file case below clears this text.
                FileInfo fiSolution = new FileInfo(filePath);

                ListViewItem.ListViewSubItem subItemModifiedTime = new ListViewItem.ListViewSubItem();
                subItemModifiedTime.Text = fiSolution.LastWriteTime.ToString();

                fileItemSolution.SubItems.Add(subItemFolder);
                fileItemSolution.SubItems.Add(subItemModifiedTime);
                
                // Add the item to the global list of files that will be shown in the detail pane
                itemsForflatList.Add(fileItemSolution);

                // Build the FileStatus node for the Solution
                SSCMVSIPNode treeViewFileNodeSolution = new SSCMVSIPNode("Solution File");
                // Intermediate folder-like node that holds the solution file under the top
                // solution node.
                treeViewFileNodeSolution.Image = VSPackage.Folder.ToBitmap();
                treeViewFileNodeSolution.IsChecked = true;

                // Leaf node for the solution file; its name is rebuilt from the solution name plus
                // the .sln extension.
                SSCMVSIPNode fileAttributeNodeSolution = new SSCMVSIPNode(solution_name + ".sln");
                fileAttributeNodeSolution.IsChecked = true;
                fileAttributeNodeSolution.Image = imageList.Images[0];

                // Mirrors the change-type text of the list item so that both views show the same
                // wording.
                switch (DialogType)
                {
                    case SSCMVSIPCommandType.cmdCheckIn:
                    case SSCMVSIPCommandType.cmdUndoCheckOut:
                        if (status == SSCMVSIPControlStatus.scsUncontrolled)
                            fileAttributeNodeSolution.Text2 = "Newly added file";
                        else
                            fileAttributeNodeSolution.Text2 = "Content";
                        break;

                    case SSCMVSIPCommandType.cmdCheckOut:
                        break;

                    case SSCMVSIPCommandType.cmdGet:
                        fileAttributeNodeSolution.Text2 = "Get latest version of file";
                        break;
                }
                
                // Path holds the directory while Text3 holds the solution directory from
                // GetSolutionInfo, which is the Folder column shown.
                fileAttributeNodeSolution.Path = path;
                fileAttributeNodeSolution.Text3 = directory;
                fileAttributeNodeSolution.Text4 = subItemModifiedTime.Text;

                // Add the nodes to the tree
                treeViewSolutionNode.Nodes.Add(treeViewFileNodeSolution);
                // Builds the three-level chain solution node, then "Solution File", then the .sln
                // leaf.
                treeViewFileNodeSolution.Nodes.Add(fileAttributeNodeSolution);

                // Sync between the nodes
                fileItemSolution.TwinNode = fileAttributeNodeSolution;
                // Twin links let a check change in either view be copied to the other by the check
                // handlers.
                fileAttributeNodeSolution.TwinItem = fileItemSolution;

                // fix for bug# 102092, 102380
                if (DialogType == SSCMVSIPCommandType.cmdCheckIn && fileItemSolution.FileIsNew && !fiSolution.Exists)
                {
                    // A new solution file that is missing on disk is labelled as unavailable in
                    // both views and loses its modified time.
                    subItemSolution.Text = "File not available";
                    fileAttributeNodeSolution.Text2 = "File not available";
                    subItemModifiedTime.Text = "";                
                }
            }

            // add top node to the first list
            List<SSCMVSIPNode> firstList = new List<SSCMVSIPNode>();
            // Tree data is a list of node lists; this first list holds only the top solution node,
            // and DoBuildTreeView merges later lists under it.
            firstList.Add(treeViewSolutionNode);
            itemsForTreeView.Add(firstList);

            // firstRoot marks that the current project's root node has already been set up; it is
            // cleared after each project handled.
            int currProj = 0;
            bool firstRoot = false;
            // bRootNodeAdded records that a project root with no files was already attached, so
            // adding a leaf does not attach it again.
            bool bRootNodeAdded = false;
            // bTreeNodeUsed marks a selected item that only sets up the root node and must not
            // produce a list entry.
            bool bTreeNodeUsed = false;
            // Nodes that start unchecked and whose parents need their check state updated
            List<SSCMVSIPNode> treeNodes = new List<SSCMVSIPNode>();
            // Becomes true after the ignore-file session is set up, at most once per Initialize
            // call, and afterwards also enables the path-based ignore checks.
            bool bHasUnchecked = false;

            // Iterates the argument, not the stored Nodes property, so a refresh must pass the
            // same table again.
            foreach (IVsHierarchy i in nodes.Keys)
            {
                bRootNodeAdded = false;
                // Projects missing from the cache give null here and are skipped by the next test.
                SSCMVSIPCachedProjectObject theCachedProjectObject = SolutionCache.ProjectObjects[i] as SSCMVSIPCachedProjectObject;

                // Projects that are absent from the cache, or that are web projects but not local
                // ones, are left out entirely; the empty branch is the skip.
                if (theCachedProjectObject == null ||                                                // <-- Checked (not available)
                    (theCachedProjectObject != null &&                                               // 
                        theCachedProjectObject.IsWebProject &&                                       // <-- Checked
                        !theCachedProjectObject.IsLocalWebProject))                                  // <-- Checked
                {
                }
                else
                {
                    // Determine project root
                    string projectRoot = _provider.DetermineRelativeProjectRoot(i);

                    //  Nodes for the tree
                    List<SSCMVSIPNode> fileNodes = new List<SSCMVSIPNode>();

                    // Root node for the specified project
                    SSCMVSIPNode rootNode = new SSCMVSIPNode("");

                    // Items in the project
                    object nodeIcon = null;
                    // nodeIconIndex is an index into the shared image list once offset;
                    // projectIconIndex is the project root's icon, offset the same way.
                    object nodeIconIndex = null;
                    object projectIconIndex = null;

                    // Cast to the list type Initialize expects; each entry carries an itemid
                    // within project i.
                    IList<VSITEMSELECTION> selections = nodes[i] as List<VSITEMSELECTION>;

                    // Determine if it is a root node of a project
                    bool isProjectRoot = false;
                    // Stops at the first selected item that is the project's root; this flag later
                    // relaxes the check-in filter.
                    for (int j = 0; j < selections.Count && !isProjectRoot; j++)
                    {
                        if (selections[j].itemid == VSPackage.VSITEMID_ROOT)
                            isProjectRoot = true;
                    }

                    // Images already in the list before this project's own image list is appended;
                    // project icon indices are relative to their own list, so they are shifted by
                    // this count.
                    int size = imageList.Images.Count;

                    // Appends the project's image list, when it provides one, after the images
                    // already present.
                    if (i.GetProperty(VSPackage.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out nodeIcon) == Microsoft.VisualStudio.VSConstants.S_OK)
                    {
                        // Append the images of the project's image list
                        SSCMVSIPUtils.GetImageListFromHandle(nodeIcon, imageList);
                    }

                    if (i.GetProperty(VSPackage.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconIndex, out projectIconIndex) == Microsoft.VisualStudio.VSConstants.S_OK)
                    {
                        // Example: with only the solution icon present size is 1, so a project
                        // icon index of 4 becomes 5 in the shared list.
                        projectIconIndex = ((int)projectIconIndex) + size;
                    }

                    // Each selected item is filtered by command, then turned into one list item
                    // and one tree leaf for its first file, with any further files attached as
                    // children.
                    for (int j = 0; j < selections.Count; j++)
                    {
                        // Reset per item; only the check-in filter below sets it.
                        bTreeNodeUsed = false;

                        // Get the real file path the node is containing -- this can also be a directory
                        IList<string> files = _provider.GetNodeFiles(i, selections[j].itemid); // can be dir if node is a folder?

                        // Nodes without files are only of interest if they are the project root
                        if (files.Count <= 0 && selections[j].itemid != VSPackage.VSITEMID_ROOT)
                            continue;

                        // fix for bug#101929 ... should we allow checkin of modified, not checked out files?
                        // also check that the files are correctly checked out or at least considered to be sure to have a proper state :)
                        SSCMVSIPControlStatus cs = SSCMVSIPControlStatus.scsUncontrolled;
                        // Defaults used when the item has no files: treated as uncontrolled and
                        // not modified.
                        SSCMVSIPFileStatus fs = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

                        if (files.Count > 0)
                        {
                            // Only the first file's status decides whether the whole item is
                            // shown.
                            cs = SolutionCache.GetControlStatusForFile(files[0]);
                            fs = SolutionCache.GetFileStatusForFile(files[0]);

                            // Check in     --------------------------------------
                            if (DialogType == SSCMVSIPCommandType.cmdCheckIn)
                            {
                                 // whether the node is the root node of a project
                                if (isSolutionSelected || isProjectRoot || !SolutionCache.AllowLazyLocking)
                                {
                                    // --- hide files that are not checked out, unless they are modified and lazy locking is allowed
                                    if (cs == SSCMVSIPControlStatus.scsControlled && (!SolutionCache.AllowLazyLocking || (fs & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0))
                                    {
                                        // A controlled file that is not checked out, and is not
                                        // modified under lazy locking, is dropped, except that the
                                        // project root continues with bTreeNodeUsed set so it
                                        // still sets up the root node.
                                        if (selections[j].itemid != VSPackage.VSITEMID_ROOT)
                                            continue;

                                        bTreeNodeUsed = true;
                                    }
                                }
                            }
                            // Get Latest   --------------------------------------
                            else if (DialogType == SSCMVSIPCommandType.cmdGet)
                            {
                                // uncontrolled are not available
                                if (cs == SSCMVSIPControlStatus.scsUncontrolled)
                                    continue;
                            }
                            // Undo check out   -----------------------------------
                            else if (DialogType == SSCMVSIPCommandType.cmdUndoCheckOut) // only show the files that are checked out
                            {
                                // Undo check-out keeps only checked-out files.
                                if (cs != SSCMVSIPControlStatus.scsCheckedOut)
                                    continue;
                            }
                            // Check out    --------------------------------------
                            else if (DialogType == SSCMVSIPCommandType.cmdCheckOut) // only show checked in files
                            {
                                // Check-out drops files already checked out and files not under
                                // control.
                                if (cs == SSCMVSIPControlStatus.scsCheckedOut || cs == SSCMVSIPControlStatus.scsUncontrolled) // Don't show uncontrolled files that cannot get checked out
                                    continue;
                            }
                        }

                        // When the project gives no icon index for the item, a system icon is
                        // appended and its index used instead.
                        if (i.GetProperty(selections[j].itemid, (int)__VSHPROPID.VSHPROPID_IconIndex, out nodeIconIndex) != Microsoft.VisualStudio.VSConstants.S_OK)
                        {
                            // Fallback to the original icon file of the node if the
                            // project does not provide an icon index
                            // or does not show the default item icons at all
                            // (happens with installshield setup projects)
                            Icon icon = null;

                            // With no file to ask for an icon, a 16x16 information icon is used.
                            if (files == null || files.Count < 1)
                                icon = new Icon(SystemIcons.Information, 16, 16);
                            else
                                icon = SystemIconManager.GetFileIcon(files[0], SystemIconManager.IconSize.Small, false);

                            imageList.Images.Add(icon);

                            // The icon just added is the last image, so its index is Count - 1.
                            nodeIconIndex = imageList.Images.Count - 1; // add it at the end
                        }
                        else
                        {
                            // Same offset as the project icon: the project's index plus the image
                            // count before its list was appended.
                            nodeIconIndex = ((int)nodeIconIndex) + size;
                        }


                        // The root node is set up on the project's root item or on the first item
                        // handled for the project, whichever comes first.
                        if (selections[j].itemid == VSPackage.VSITEMID_ROOT || !firstRoot)
                        {
                            // determine project name
                            object projectName = null;

                            // If the name cannot be read, the root node keeps its empty text.
                            if (i.GetProperty(VSPackage.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out projectName) == Microsoft.VisualStudio.VSConstants.S_OK)
                            {
                                rootNode.Text = "Files below '" + ((string)projectName) + "'";
                            }


                            // Set root node of project
                            rootNode.Type = SSCMVSIPNode.NodeType.Root;
                            // Root node Path is the project root from the provider, which the
                            // folder rebuilding below splits on backslashes.
                            rootNode.IsChecked = true;
                            rootNode.Path = projectRoot;

                            // Add the corresponding project icon to the root node
                            try
                            {
                                // projectIconIndex is null when the project gave no icon index; an
                                // index out of range is swallowed and the root shows no image.
                                if (projectIconIndex != null)
                                    rootNode.Image = imageList.Images[(int)projectIconIndex];
                            }
                            catch (Exception) { }

                            // Set so that later items of the same project do not set up the root
                            // node again unless one is the project root itself.
                            firstRoot = true;

                            // only the root-node and no leafs - -> add it
                            if (files.Count == 0 && selections[j].itemid == VSPackage.VSITEMID_ROOT)
                            {
                                // A selected project root with no files of its own still gets its
                                // branch under the solution node.
                                treeViewSolutionNode.Nodes.Add(rootNode);
                                bRootNodeAdded = true;
                            }
                        }

                        // A project root that passed the check-in filter only to set up the root
                        // node stops here, without a list entry.
                        if (bTreeNodeUsed)
                            continue;

                        // use selected nodes of a project
                        SSCMVSIPListViewItem fileItem = new SSCMVSIPListViewItem();
                        // One list item and one leaf node are filled from the first usable file;
                        // later files become their child files.
                        SSCMVSIPNode fileAttributeNode = new SSCMVSIPNode("");

                        // for each real file path
                        for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
                        {
                            // Files with this suffix or excluded by the provider are skipped one
                            // by one without ending the item.
                            string realFilePath = files[fileIndex];

                            // fix for bug #103597 --- must be some rogue file in the project files --- hide it
                            if (realFilePath.EndsWith(".MySCMServerInfo"))
                                continue;

                            // fix for bug #104069 --- should not add the file to the solution
                            if (_provider.isFileExcluded(realFilePath))
                                continue;

                            // Additional output files can appear, too
                            if (fileIndex > 0)
                            {
                                // These can only exist on leaf nodes since the original attributes node
                                // already has the like modified status of the first file
                                fileItem.AddChildFile(realFilePath);
                                // Child files share the item's status and row; they are carried
                                // along rather than shown as separate rows.
                                fileAttributeNode.AddChildFile(realFilePath);
                            }
                            else
                            {
                                // Build the file path 
                                string path = "";
                                // Receive the directory and file name split from the full path.
                                string file = "";

                                // Determine the full path of the filename
                                _provider.GetDirectoryAndFileFromFilePathString(realFilePath, out path, out file);

                                /* Show only files that can be used */

                                fileItem.Checked = true;
                                fileItem.Text = file;
                                // The list item uses the shifted icon index worked out above.
                                fileItem.ImageIndex = ((int)nodeIconIndex);

                                // Despite its name this flag means the new file matched an ignore
                                // rule and must start unchecked.
                                bool bRootNodeChecked = false;
                                
                                // Added only for commands other than check-out, matching the
                                // solution file row.
                                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();

                                // Check out has no change type column
                                if (DialogType != SSCMVSIPCommandType.cmdCheckOut)
                                {
                                    switch (DialogType)
                                    {
                                        case SSCMVSIPCommandType.cmdCheckIn:
                                        case SSCMVSIPCommandType.cmdUndoCheckOut:
                                            if (cs == SSCMVSIPControlStatus.scsUncontrolled)
                                            {
                                                subItem.Text = "Newly added file";
                                                fileItem.FileIsNew = true;

                                                // Ignore rules apply only to new, uncontrolled files
                                                // under check-in or undo check-out.
                                                if (SolutionCache != null)
                                                {
                                                    // Setup IgnoredFilesManager ... with solution filter info
                                                    if (!bHasUnchecked && !directory.Equals(""))
                                                    {
                                                        // The session is opened once, on the solution
                                                        // directory, before the first path-based ignore
                                                        // test.
                                                        SolutionCache.SetupIgnoreFileSession(directory);
                                                        bHasUnchecked = true;
                                                    }
                                                    // Fix for 106532 - new files that are ignored start unchecked
                                                    if ((SolutionCache.IgnoredFileManager.IsIgnoredName(file) || SolutionCache.IgnoredFileManager.IsIgnoredPath(path, projectRoot)) || 
                                                        (bHasUnchecked && (SolutionCache.ShouldIgnorePath(realFilePath) || SolutionCache.ShouldIgnorePath(path))))
                                                    {
                                                        // Ignored new files are still listed but start
                                                        // unchecked, so the user must opt in to include
                                                        // them.
                                                        fileItem.Checked = false;
                                                        bRootNodeChecked = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Files already under control are shown with the
                                                // change type "Content".
                                                subItem.Text = "Content";
                                            }                                        
                                            break;
                                        case SSCMVSIPCommandType.cmdGet:                    
                                            subItem.Text = "Get latest version of file";
                                            break;
                                    }
                                    
                                    fileItem.SubItems.Add(subItem);
                                }

                                // Folder column shows the directory part of the file path.
                                ListViewItem.ListViewSubItem subItemfolder = new ListViewItem.ListViewSubItem();
                                subItemfolder.Text = path;

                                // As with the solution file, a missing file still yields a
                                // placeholder time that is cleared below.
                                FileInfo fi = new FileInfo(realFilePath);

                                ListViewItem.ListViewSubItem subItemModifiedTime = new ListViewItem.ListViewSubItem();
                                subItemModifiedTime.Text = fi.LastWriteTime.ToString();

                                fileItem.SubItems.Add(subItemfolder);
                                fileItem.SubItems.Add(subItemModifiedTime);

                                // Records which project the file belongs to.
                                fileItem.Project = i;

                                // filter the files "main" entries to make sure we only get valid stuff in here!
                                if (itemsForflatList.Exists(fileItem.CheckIfEqual))
                                    continue;

                                // Add the item to the global list of files that will be shown in the detail pane
                                itemsForflatList.Add(fileItem);

                                // Corresponding attributes of the node        
                                fileAttributeNode.CheckState = CheckState.Checked;
                                // Leaf text and path mirror the list item's name and folder so
                                // both views describe the same file.
                                fileAttributeNode.Text = file;
                                fileAttributeNode.Path = path;
                                fileAttributeNode.Type = SSCMVSIPNode.NodeType.Leaf;

                                // Mirrors the list item's change type on the tree leaf, and marks
                                // ignored new files unchecked for the later parent recompute.
                                switch (DialogType)
                                {
                                    case SSCMVSIPCommandType.cmdCheckIn:
                                    case SSCMVSIPCommandType.cmdUndoCheckOut:
                                        if (cs == SSCMVSIPControlStatus.scsUncontrolled)
                                        {
                                            fileAttributeNode.Text2 = "Newly added file";
                                            fileAttributeNode.Property = NodeProperty.Add;
                                            if (bRootNodeChecked)
                                            {
                                                fileAttributeNode.CheckState = CheckState.Unchecked;
                                                // Queued so its ancestors become unchecked or
                                                // indeterminate once the tree is complete.
                                                treeNodes.Add(fileAttributeNode);
                                            }
                                        }
                                        else
                                        {
                                            fileAttributeNode.Text2 = "Content";
                                            fileAttributeNode.Property = NodeProperty.CheckedOut;
                                        }
                                        break;
                                    case SSCMVSIPCommandType.cmdCheckOut:
                                        break;
                                    case SSCMVSIPCommandType.cmdGet:
                                        fileAttributeNode.Text2 = "Get latest version of file";
                                        break;
                                }
                                
                                fileAttributeNode.Text3 = path;
                                fileAttributeNode.Text4 = fi.LastWriteTime.ToString();
                                // Every leaf ends with Property set to Add here, whatever was set
                                // in the switch above.
                                fileAttributeNode.Property = NodeProperty.Add;

                                // Set the matching icon
                                try
                                {
                                    // Guards against an index past the end of the shared list; any
                                    // other failure is swallowed and the leaf shows no icon.
                                    if ((int)nodeIconIndex < imageList.Images.Count)
                                        fileAttributeNode.Image = imageList.Images[(int)nodeIconIndex];
                                }
                                catch (Exception) { }

                                // Twin links used by both check handlers to copy a check change
                                // across views.
                                fileItem.TwinNode = fileAttributeNode;
                                fileAttributeNode.TwinItem = fileItem;

                                // fix for bug# 102092, 102380
                                if (fileAttributeNode.Property == NodeProperty.Add && !fi.Exists)
                                {
                                    fileAttributeNode.Text2 = "File not available";
                                    subItem.Text = "File not available";
                                    fileAttributeNode.Text4 = "";
                                    subItemModifiedTime.Text = "";
                                }

                                // Add the project's root node to the solution node unless
                                // it was already added as a root without leafs
                                if (!bRootNodeAdded)
                                {
                                    // Attaches the project branch under the solution node when a
                                    // leaf is added, unless the root was already attached as a
                                    // file-less project root.
                                    treeViewSolutionNode.Nodes.Add(rootNode);
                                }

                                //make sure all projectNode in the treeView are valid ones!
                                if (rootNode.AddNodeIfParentExists(ref fileAttributeNode) == false)
                                {
                                    //create all nodes and connections here and add them one by one!!!!!!!!!!!!!!!
                                    String[] pathParts = projectRoot.Split(new Char[] { '\\' });
                                    String[] subPathParts = fileAttributeNode.Path.Split(new Char[] { '\\' });

                                    // The loop below starts at pathPartCount, so it walks only the
                                    // directory parts deeper than the project root.
                                    int pathPartCount = pathParts.Length;
                                    int subPathPartCount = subPathParts.Length;

                                    String iterPath = projectRoot;

                                    // Example: root C:\a\proj (3 parts) and path
                                    // C:\a\proj\sub\deep (5 parts) give k = 3 and 4, making "sub"
                                    // with Path C:\a\proj and then "deep" with Path C:\a\proj\sub.
                                    for (int k = subPathPartCount - (subPathPartCount - pathPartCount); k < subPathPartCount; k++)
                                    {
                                        SSCMVSIPNode forcedFolderNode = new SSCMVSIPNode(subPathParts[k]);
                                        forcedFolderNode.Path = iterPath;
                                        // Each folder node's Path is its parent directory, and
                                        // iterPath grows by one part per step for the next folder.
                                        iterPath += ("\\" + forcedFolderNode.Text);

                                        forcedFolderNode.Type = SSCMVSIPNode.NodeType.Folder;
                                        forcedFolderNode.Image = VSPackage.Folder.ToBitmap();
                                        forcedFolderNode.IsChecked = true;

                                        // Folders are offered from the shallowest part down, so
                                        // each deeper folder comes after its parent.
                                        rootNode.AddNodeIfParentExists(ref forcedFolderNode);
                                    }

                                    // Now retry to add to the tree!
                                    rootNode.AddNodeIfParentExists(ref fileAttributeNode);
                                }
                            }
                        }
                    }

                    // Clears firstRoot so the next project sets up its own root node.
                    currProj++;
                    firstRoot = false;
                }
            }

            // After all nodes are in the pane we need to update the check boxes for folders and projects to reflect attributes
            foreach (SSCMVSIPNode aNode in treeNodes)
            {
                // Runs only after every leaf is in place, because the parent state is computed
                // from all descendants.
                SetCheckBoxStateOfParentNodes(aNode , aNode.CheckState);
            }
            

            // Post process and add sorted / unsorted items to treeview resp listview
            imageList.Images.Add(VSPackage.sortascend);
            // Sort arrows are appended last so their indices follow from the final count: Count -
            // 2 for up and Count - 1 for down.
            imageList.Images.Add(VSPackage.sortdescend);
            _upArrowImageIndex = imageList.Images.Count - 2;
            _downArrowImageIndex = imageList.Images.Count - 1;

            // The tree is rebuilt only when at least one branch sits under the solution node;
            // otherwise the tree model keeps whatever it held before.
            if (treeViewSolutionNode.Nodes.Count > 0)
            {
                // Add items to the tree view
                DoBuildTreeView(itemsForTreeView);
            }

            // The image list is assigned before the items are added, so the item image indices
            // resolve against it.
            DoAssignImageListToListView(imageList);
            DoAddItemsToListView(itemsForflatList);
            // Flags are lowered only after both views are filled, then the derived dialog updates
            // its buttons once.
            UpdatingListView = false;
            UpdatingTreeView = false;
            DoUpdateButtonsEnabled();
        }
        
        /// <summary>
        /// Replaces the list view contents with the given items, hiding the control during the bulk
        /// add and restoring its earlier visibility.
        /// </summary>
        protected void DoAddItemsToListView(List<SSCMVSIPListViewItem> list)
        {
            // Add the items to the listview
            _listView.BeginUpdate();
            _listView.Items.Clear();
            // Checkboxes are turned on again here in case a caller had turned them off.
            _listView.CheckBoxes = true;

            _listView.SuspendLayout();
            bool wasVisible = _listView.Visible;
            _listView.Visible = false;

            foreach (SSCMVSIPListViewItem item in list)
            {
                _listView.Items.Add(item);
            }

            _listView.PerformLayout();            
            _listView.Visible = wasVisible;
            _listView.EndUpdate();
        }

        protected void DoAssignImageListToListView(ImageList list)
        {
            _listView.SmallImageList = list;
        }

        /// <summary>
        /// Uses the first node of the first list as the only top node and merges nodes from any
        /// later lists under it when they have leaves; Initialize passes a single list, so in that
        /// call only the first node is used.
        /// </summary>
        protected void DoBuildTreeView(List<List<SSCMVSIPNode>> list)
        {
            // First Iteration.. Merge all root nodes
            int i = 0;
            SSCMVSIPNode firstNode = null;

            foreach (List<SSCMVSIPNode> nodeList in list)
            {
                if (i == 0)
                {
                    // An empty first list would fail here, since index 0 is read without a check.
                    firstNode = nodeList[0];
                }
                else
                {
                    for (int j = 0; j < nodeList.Count; j++)
                    {
                        SSCMVSIPNode node = nodeList[j];

                        // Add root node if it has childs
                        if (node.HasChildLeafs())
                        {
                            // Merged nodes are forced checked and given the folder icon regardless
                            // of their earlier state.
                            node.IsChecked = true;
                            node.Image = VSPackage.Folder.ToBitmap();
                            firstNode.Nodes.Add(node);
                        }
                    }
                }

                i++;
            }

            // Add all the root nodes to the treeview
            _treeView.BeginUpdate();
            // Replaces the whole tree model content with the single top node and expands
            // everything.
            Aga.Controls.Tree.TreeModel tree = _model.InnerModel as Aga.Controls.Tree.TreeModel;

            tree.Nodes.Clear();
            tree.Nodes.Add(firstNode);
            _treeView.ExpandAll();

            _treeView.EndUpdate();
        }

        /// <summary>
        /// Sets the given state on the node and every descendant, and copies it to the twin list
        /// item of each leaf only.
        /// </summary>
        protected void SetCheckBoxStateOfNodeRecursively(SSCMVSIPNode node, CheckState state)
        {
            if (node.Nodes.Count < 1)
            {
                node.CheckState = state;

                if (node.TwinItem != null)
                {
                    // A list item has only checked or unchecked, so Indeterminate maps to
                    // unchecked.
                    node.TwinItem.Checked = (node.CheckState == CheckState.Checked);
                }
            }
            else
            {
                node.CheckState = state;

                foreach (SSCMVSIPNode currNode in node.Nodes)
                {

                    SetCheckBoxStateOfNodeRecursively(currNode, state);
                }
            }
        }

        /// <summary>
        /// Walks up through every ancestor and recomputes each from its descendants; the passed
        /// state is not used in that recompute.
        /// </summary>
        protected void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state)
        {
            SSCMVSIPNode parent = node.Parent as SSCMVSIPNode;
            while (parent != null)
            {
                // Always check the parent state and adjust it accordingly
                bool bHasChildrenUnchecked = DoesParentHaveUnCheckedChildren(parent);
                bool bHasChildrenChecked = DoesParentHaveCheckedChildren(parent);

                // Mixed children give Indeterminate, only unchecked gives Unchecked, only checked
                // gives Checked; when neither is found, for example all children are
                // indeterminate, the parent's state is left unchanged.
                if (bHasChildrenUnchecked && bHasChildrenChecked)
                    parent.CheckState = CheckState.Indeterminate;
                else if (bHasChildrenUnchecked && !bHasChildrenChecked)
                    parent.CheckState = CheckState.Unchecked;
                else if (!bHasChildrenUnchecked && bHasChildrenChecked)
                    parent.CheckState = CheckState.Checked;

                parent = parent.Parent as SSCMVSIPNode;
            }
        }

        /// <summary>
        /// Returns true as soon as any descendant is Checked, recursing only into Folder and Root
        /// nodes that are not themselves checked.
        /// </summary>
        protected bool DoesParentHaveCheckedChildren(SSCMVSIPNode parent)
        {
            if (parent.Nodes.Count < 1)
                return false;
            else
            {
                bool bContinue = false;

                foreach (SSCMVSIPNode node in parent.Nodes)
                {
                    if (node.CheckState == CheckState.Checked)
                    {
                        return true;
                    }
                    else if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                    {
                        // A leaf child that is unchecked or indeterminate leaves bContinue as it
                        // was, and the loop moves on.
                        bContinue = DoesParentHaveCheckedChildren(node);
                    }

                    if (bContinue)
                        return bContinue;
                }

                return bContinue;
            }
        }

        /// <summary>
        /// Mirror of DoesParentHaveCheckedChildren that looks for an Unchecked descendant instead.
        /// </summary>
        protected bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
        {
            if (parent.Nodes.Count < 1)
                return false;
            else
            {
                bool bContinue = false;

                foreach (SSCMVSIPNode node in parent.Nodes)
                {
                    if (node.CheckState == CheckState.Unchecked)
                    {
                        return true;
                    }
                    else if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                    {
                        bContinue = DoesParentHaveUnCheckedChildren(node);
                    }

                    if (bContinue)
                        return bContinue;
                }

                return bContinue;
            }
        }

        /// <summary>
        /// Hook called after loading and after every check or selection change; the base dialog
        /// does nothing.
        /// </summary>
        protected virtual void DoUpdateButtonsEnabled() { }
       
        // The treeviews columns get sorted
        protected void _treeViewColumn_Click(object sender, Aga.Controls.Tree.TreeColumnEventArgs e)
        {
            Aga.Controls.Tree.TreeColumn column1 = e.Column;

            if (column1.SortOrder == SortOrder.Ascending)
                column1.SortOrder = SortOrder.Descending;
            else
                column1.SortOrder = SortOrder.Ascending;

            (_treeView.Model as Aga.Controls.Tree.SortedTreeModel).Comparer = new SSCMVSIPTreeViewColumnSorter(column1.Header, column1.SortOrder);
        }

        // The listviews columns get sorted
        protected void _listViewColumn_Click(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column flips the order; clicking another column makes it the
            // sort column in ascending order.
            if (e.Column == _columnSorter.SortColumn)
            {
                if (_columnSorter.Order == SortOrder.Ascending)
                    _columnSorter.Order = SortOrder.Descending;
                else
                    _columnSorter.Order = SortOrder.Ascending;
            }
            else
            {
                _columnSorter.SortColumn = e.Column;
                _columnSorter.Order = SortOrder.Ascending;
            }

            // Update the arrow in the sorted column
            if (_columnSorter.Order == SortOrder.Ascending)
            {
                foreach (ColumnHeader column2 in _listView.Columns)
                {
                    // Compares display position with the clicked column index, which differ once
                    // columns have been reordered.
                    if (column2.DisplayIndex == _columnSorter.SortColumn)
                        column2.ImageIndex = _upArrowImageIndex;
                    else
                        column2.ImageIndex = -1;
                }
            }
            else if (_columnSorter.Order == SortOrder.Descending)
            {
                foreach (ColumnHeader column2 in _listView.Columns)
                {
                    if (column2.DisplayIndex == _columnSorter.SortColumn)
                        column2.ImageIndex = _downArrowImageIndex;
                    else
                        column2.ImageIndex = -1;
                }
            }

            // Sort list
            _listView.Sort();
        }

        /// <summary>
        /// Raises UpdatingTreeView around the switch to the tree view.
        /// </summary>
        protected void _buttonShowTreeView_Click(object sender, EventArgs e)
        {
            UpdatingTreeView = true;
            ShowTreeView();
            UpdatingTreeView = false;
        }

        protected void _buttonShowFlatView_Click(object sender, EventArgs e)
        {
            UpdatingListView = true;
            ShowFlatView();
            UpdatingListView = false;
        }

        /// <summary>
        /// Works out the state to spread from the clicked node and pushes it down to descendants
        /// and their list twins, then recomputes the ancestors.
        /// </summary>
        protected void _treeView_NodeChecked(object sender, Aga.Controls.Tree.TreePathEventArgs e)
        {
            Aga.Controls.Tree.TreeModel tree = _model.InnerModel as Aga.Controls.Tree.TreeModel;
            // The node is looked up in the inner model, so _model must already be set.
            SSCMVSIPNode node = tree.FindNode(e.Path) as SSCMVSIPNode;

            if (node != null)
            {
                CheckState state = node.CheckState;

                // Indeterminate becomes Unchecked and Unchecked becomes Checked; Checked is kept
                // as it is.
                if (state == CheckState.Indeterminate)
                    state = CheckState.Unchecked;
                else if (state == CheckState.Unchecked)
                    state = CheckState.Checked;

                _treeView.BeginUpdate();
                _listView.BeginUpdate();

                // FIXES BUG #90498
                _listView.ItemChecked -= new ItemCheckedEventHandler(_listView_ItemChecked);
                SetCheckBoxStateOfNodeRecursively(node, state);
                SetCheckBoxStateOfParentNodes(node, state);
                _listView.ItemChecked += new ItemCheckedEventHandler(_listView_ItemChecked);

                _listView.EndUpdate();
                _treeView.EndUpdate();
            }

            // Buttons are refreshed even when the node was not found.
            DoUpdateButtonsEnabled();
            _listView.EndUpdate();
        }

        /// <summary>
        /// Copies a list item's check onto its twin node and its subtree, then recomputes that
        /// node's ancestors, except while the list is being loaded.
        /// </summary>
        protected void _listView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!UpdatingListView)
            {
                SSCMVSIPListViewItem item = e.Item as SSCMVSIPListViewItem;

                if (item != null)
                {
                    CheckState state = CheckState.Checked;

                    if (!item.Checked)
                        state = CheckState.Unchecked;

                    SSCMVSIPNode node = item.TwinNode;

                    if (node != null)
                    {
                        _treeView.BeginUpdate();
                        _listView.BeginUpdate();
                        // FIXES BUG #90498
                        _listView.ItemChecked -= new ItemCheckedEventHandler(_listView_ItemChecked);
                        SetCheckBoxStateOfNodeRecursively(node, state);
                        SetCheckBoxStateOfParentNodes(node, state);

                        _listView.ItemChecked += new ItemCheckedEventHandler(_listView_ItemChecked);
                        _listView.EndUpdate();
                        _treeView.EndUpdate();
                    }
                }
            }

            // Runs even when syncing was skipped, so buttons reflect every check change.
            DoUpdateButtonsEnabled();
        }

        protected void _listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        protected void _treeView_SelectionChanged(object sender, EventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        public void SetProvider(SSCMVSIPProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Shows the tree and hides the list, and sets both toolbar buttons so that only the tree
        /// button stays checked.
        /// </summary>
        protected void ShowTreeView()
        {
            _listView.Hide();
            _treeView.Show();
            _listView.Dock = DockStyle.None;
            _treeView.Dock = DockStyle.Fill;
            _toolstripButtonShowTreeView.Checked = true;
            _toolstripButtonShowFlatView.Checked = false;
        }

        /// <summary>
        /// Opposite of ShowTreeView: the list fills the panel and only the flat-view button stays
        /// checked.
        /// </summary>
        protected void ShowFlatView()
        {
            _treeView.Hide();
            _listView.Show();
            _treeView.Dock = DockStyle.None;
            _listView.Dock = DockStyle.Fill;
            _toolstripButtonShowFlatView.Checked = true;
            _toolstripButtonShowTreeView.Checked = false;
        }

        /// <summary>
        /// Backed by the checkbox at the bottom left of the dialog, so the value is read from and
        /// written to the control.
        /// </summary>
        public bool SilentOption
        {
            set
            {
                _checkBoxSilent.Checked = value;
            }
            get
            {
                return _checkBoxSilent.Checked;
            }
        }

        public string Comments
        {
            get
            {
                return _textBoxComments.Text;
            }
            set
            {
                _textBoxComments.Text = value;
            }
        }

        /// <summary>
        /// Backed by the check-on-click "Keep all checked out" item in the options drop-down.
        /// </summary>
        public bool KeepCheckedOut
        {
            get
            {
                return _toolStripMenuItemExtra.Checked;
            }
            set
            {
                _toolStripMenuItemExtra.Checked = value;
            }
        }

        /// <summary>
        /// While true the list check handler ignores changes; Initialize and the view-switch
        /// handlers raise and lower it around their work.
        /// </summary>
        public bool UpdatingTreeView
        {
            get
            {
                return _updatingTreeView;
            }
            set
            {
                _updatingTreeView = value;
            }
        }

        public bool UpdatingListView
        {
            get
            {
                return _updatingListView;
            }
            set
            {
                _updatingListView = value;
            }
        }

        public SSCMVSIPCommandType DialogType
        {
            get
            {
                return _dialogType;
            }
            set
            {
                _dialogType = value;
            }
        }

        /// <summary>
        /// Read by Initialize for control and file status, lazy locking and ignore rules, so it
        /// must be set before the views are built.
        /// </summary>
        public SSCMVSIPCache SolutionCache
        {
            get
            {
                return _solutionCache;
            }
            set
            {
                _solutionCache = value;
            }
        }

        public IVsSolution Solution
        {
            get
            {
                return _solution;
            }
            set
            {
                _solution = value;
            }
        }

        public Hashtable Nodes
        {
            get
            {
                return _nodes;
            }
            set
            {
                _nodes = value;
            }
        }

        public bool IsSolutionSelected
        {
            get
            {
                return _isSolutionSelected;
            }
            set
            {
                _isSolutionSelected = value;
            }
        }
    }
}
