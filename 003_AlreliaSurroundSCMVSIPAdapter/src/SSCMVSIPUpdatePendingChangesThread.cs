/*
 * Rebuilds the contents of a pending-changes tool window off the UI thread, using source control
 * status. The window holds a tree of solution and project files and a matching flat list.
 * QueuePendingChangesUpdate stores the latest status cache and puts a job on a queue that every
 * instance shares. It starts the background work only when the provider is active, the connection
 * is valid and no run is in progress. OnDoWork drains that queue, marking the window as updating
 * before each job and done after it, and passes each job to one of two refreshes:
 * PerformFullRefresh builds a new tree and list, and PerformPartialRefresh edits the tree the
 * window already holds. Both refreshes filter each project's files by control status and ignore
 * rules, link each list row to its tree node, and then recompute parent check boxes above
 * unchecked nodes with the helpers at the end.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Runs pending-change refresh jobs on the background thread supplied by its base class. File
    /// status comes from the cache given to the most recent QueuePendingChangesUpdate call, and
    /// results are written into the window passed to the constructor.
    /// </summary>
    public class SSCMVSIPUpdatePendingChangesThread : SSCMVSIPQueuedBackgroundThread
    {

        /// <summary>
        /// Wraps the marking methods below so they can be handed to Control.Invoke, which needs a
        /// delegate to run on the window's thread.
        /// </summary>
        internal delegate void MarkPendingChangesToolWindowAsUpdatingAsync();
        internal delegate void MarkPendingChangesToolWindowDoneUpdatingAsync();

        /// <summary>
        /// Reads the same field as _solutionCache. Both names are used below, and both see the
        /// cache stored by the most recent QueuePendingChangesUpdate call.
        /// </summary>
        private SSCMVSIPCache SolutionCache { get { return _solutionCache; } }

        #region Private Members

        /// <summary>
        /// Supplies solution names, project items, node files, project roots and path splitting for
        /// every refresh.
        /// </summary>
        private SSCMVSIPProvider _provider = null;
        /// <summary>
        /// Replaced on each QueuePendingChangesUpdate call and read by the worker. A job is
        /// therefore processed against whichever cache was stored last, not the cache carried
        /// inside the job.
        /// </summary>
        private SSCMVSIPCache _solutionCache = null;
        /// <summary>
        /// Static, so every instance of this class enqueues into and drains the same queue.
        /// OnDoWork stops taking jobs when Dequeue returns null.
        /// </summary>
        private static readonly SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob> _queue =
            new SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob>();
        /// <summary>
        /// Null until the first QueuePendingChangesUpdate call loads it from the solution file.
        /// Every refresh then appends it to its image list and uses it as the image of the solution
        /// root node.
        /// </summary>
        private Icon _solutionIcon = null;
        /// <summary>
        /// The target of all tree and list updates. It is also the control whose InvokeRequired
        /// decides whether a call must be marshalled to the UI thread.
        /// </summary>
        private SSCMVSIPPendingCheckinsAddsToolWindowControl _pendingWindow = null;
        /// <summary>
        /// True while OnDoWork is draining the queue. QueuePendingChangesUpdate checks it so that,
        /// while it is set, a new job is left for the running loop to pick up instead of a new run
        /// being started.
        /// </summary>
        private bool _running = false;
        #endregion

        #region Public Members

        /// <summary>
        /// Constructor.
        /// </summary>
        public SSCMVSIPUpdatePendingChangesThread(SSCMVSIPProvider provider,
            SSCMVSIPPendingCheckinsAddsToolWindowControl pendingWindow)
        {
            // Only the provider and window are set here. The cache and solution icon stay null
            // until QueuePendingChangesUpdate runs, and that method is where jobs are queued and
            // work is started.
            _provider = provider;
            _pendingWindow = pendingWindow;
        }

        /// <summary>
        /// When this is called off the window's thread, Control.Invoke runs this same method
        /// synchronously on the UI thread. There InvokeRequired is false, so the else branch calls
        /// the provider, and the calling thread waits until that call returns.
        /// </summary>
        internal void DoMarkPendingChangesToolWindowAsUpdatingAsync()
        {
            if (_pendingWindow.InvokeRequired)
            {
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
            }
            else
                _provider.MarkPendingChangesToolWindowAsUpdating();
        }

        /// <summary>
        /// Uses the same marshalling pattern as the method above and ends in the provider's
        /// done-updating call on the UI thread.
        /// </summary>
        internal void DoMarkPendingChangesToolWindowDoneUpdatingAsync() 
        {
            if (_pendingWindow.InvokeRequired)
            {
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
            }
            else
                _provider.MarkPendingChangesToolWindowDoneUpdating();
        }

        /// <summary>
        /// Perform long running process in a background thread.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDoWork(DoWorkEventArgs e)
        {

            // Set before the first Dequeue, so a QueuePendingChangesUpdate call arriving during
            // the run only enqueues its job and leaves it for this loop.
            _running = true;

            // Get job off queue and process until queue is empty
            SSCMVSIPUpdatePendingChangeJob job;
            // Jobs are taken one at a time in queue order until Dequeue returns null. Jobs queued
            // while earlier ones are being processed are handled in the same run.
            while ((job = _queue.Dequeue()) != null)
            {
                // Marking happens only when this code runs off the window's thread. On the UI
                // thread the job runs without the updating and done marks.
                if (_pendingWindow.InvokeRequired)
                {
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
                }

                // A full refresh builds a new tree, list and image list from scratch. A partial
                // refresh edits the root node the window already holds and appends rows to its
                // list.
                if (job.FullRefresh)
                {
                    //update window with solution file and all projects in a flat list
                    PerformFullRefresh(job);
                }
                else 
                {
                    //update window with solution file and projects that just got added
					PerformPartialRefresh(job);
                }

                if (_pendingWindow.InvokeRequired)
                {
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
                }
            }

            // Cleared only after the queue is empty. From this point on, QueuePendingChangesUpdate
            // may ask for a new run again.
            _running = false;
        }

        /// <summary>
        /// Edits the window's existing tree in place. It first makes sure a solution root exists
        /// and that the solution-file entry matches the file's control status. Then, for each
        /// project in the job, it clears the project node's files and rebuilds them from the
        /// project's items. New rows are collected in alistViewItems and appended at the end. The
        /// tree is handed to DoBuildTreeView only when this call created the root node.
        /// </summary>
        protected void PerformPartialRefresh(SSCMVSIPUpdatePendingChangeJob job) 
        {
            IVsSolution solution = job.Solution;
            Hashtable projects = job.Projects;
            // Reusing the window's image list keeps the image indexes of rows already shown valid,
            // because new images are only appended. A new list is used when the window has none.
            ImageList imageList = _pendingWindow.GetImageListForListView();
            List<SSCMVSIPListViewItem> alistViewItems = new List<SSCMVSIPListViewItem>();
            // DoBuildTreeView takes a list of lists. This method only ever puts one inner list
            // into it, holding rootNode.
            List<List<SSCMVSIPNode>> rootNodes = new List<List<SSCMVSIPNode>>();

            // Both flags stay set for the whole edit and are cleared at the end of this method.
            // OnRunWorkerCompleted clears them again after the run.
            _pendingWindow.UpdatingListView = true;
            _pendingWindow.UpdatingTreeView = true;

            bool isNewRootNode = false;

            int updateProgress = 0;

            if (imageList == null)
                imageList = new ImageList();
            // A null root means the window shows no tree yet, so the solution root and
            // solution-file entry are built here as in a full refresh. Otherwise the existing
            // root's first child is checked for a solution-file entry that must be removed or
            // added.
            SSCMVSIPNode rootNode = _pendingWindow.GetRootNode();
            if (rootNode == null)
            {
                isNewRootNode = true;   // a new rootnode will be created pretty soon
                string solutionDir = "";
                string solutionFullName = "";
                string optsFileName = "";
                string solutionName = _provider.GetSolutionName(false);

                // The root label embeds the solution name. The root node is created here even when
                // the solution file itself turns out not to need an entry.
                rootNode = new SSCMVSIPNode("Items below solution '" + solutionName + "'");

                solution.GetSolutionInfo(out solutionDir, out solutionFullName, out optsFileName);

                // The solution icon is appended, so its index is Images.Count - 1 at this point,
                // and the row built below uses that index.
                imageList.Images.Add(_solutionIcon);
                rootNode.Image = _solutionIcon.ToBitmap();
                rootNode.IsChecked = true;

                // The solution file is listed only when it is checked out or not under control. A
                // controlled, unmodified solution file gets no entry, and the root starts without
                // a "Solution File" folder.
                SSCMVSIPControlStatus statusOfFile = _solutionCache.GetControlStatusForFile(solutionFullName);
                if (statusOfFile == SSCMVSIPControlStatus.scsCheckedOut || statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    string fileName = "";
                    string directory = "";

                    _provider.GetDirectoryAndFileFromFilePathString(solutionFullName, out directory, out fileName);

                    // Every row gets three sub-items in the same order: status text, folder, then
                    // last write time. The tree node repeats these as Text2, Text3 and Text4.
                    SSCMVSIPListViewItem itemFile = new SSCMVSIPListViewItem();
                    itemFile.Checked = true;
                    itemFile.Text = fileName;
                    itemFile.ImageIndex = imageList.Images.Count - 1;	//last image in list(the one we have just added) is the image for the solution
                    itemFile.Project = solution as IVsHierarchy;
                    ListViewItem.ListViewSubItem content = new ListViewItem.ListViewSubItem();
                    if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        content.Text = "Newly added file";
                        itemFile.FileIsNew = true;
                    }
                    else
                    {
                        content.Text = "Content";
                    }
                    ListViewItem.ListViewSubItem localFolder = new ListViewItem.ListViewSubItem();
                    localFolder.Text = solutionDir;
                    FileInfo fi = new FileInfo(solutionFullName);
                    ListViewItem.ListViewSubItem modifiedDate = new ListViewItem.ListViewSubItem();
                    modifiedDate.Text = fi.LastWriteTime.ToString();

                    itemFile.SubItems.Add(content);
                    itemFile.SubItems.Add(localFolder);
                    itemFile.SubItems.Add(modifiedDate);
                    alistViewItems.Add(itemFile);

                    // The file is placed inside a "Solution File" folder node. That label is
                    // exactly what the existing-root branch below compares against.
                    SSCMVSIPNode solutionFileFolder = new SSCMVSIPNode("Solution File");
                    solutionFileFolder.Image = VSPackage.Folder.ToBitmap();
                    solutionFileFolder.IsChecked = true;
                    SSCMVSIPNode nodeSolutionFile = new SSCMVSIPNode(solutionName + ".sln");
                    nodeSolutionFile.IsChecked = true;
                    nodeSolutionFile.Image = imageList.Images[0];
                    if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                    {
                        nodeSolutionFile.Text2 = "Newly added file";
                        nodeSolutionFile.Property = NodeProperty.Add;
                    }
                    else
                    {
                        nodeSolutionFile.Text2 = "Content";
                        nodeSolutionFile.Property = NodeProperty.CheckedOut;
                    }
                    // If file was deleted, flag it
                    if (itemFile.FileIsNew == true && !fi.Exists)
                    {
                        content.Text = "File not available";
                        nodeSolutionFile.Text2 = "File not available";
                        modifiedDate.Text = "";
                    }
                    // Trailing backslashes are trimmed so that Path, a backslash and the node text
                    // rebuild the full file name in the lookup further down. For example,
                    // directory "C:\Work\" and text "App.sln" give "C:\Work\App.sln".
                    nodeSolutionFile.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
                    nodeSolutionFile.Path = nodeSolutionFile.Text3;
                    nodeSolutionFile.Text4 = modifiedDate.Text;
                    // The "Solution File" folder is the first child added to a new root, so it is
                    // Nodes[0] when the next partial refresh inspects the root.
                    rootNode.Nodes.Add(solutionFileFolder);
                    solutionFileFolder.Nodes.Add(nodeSolutionFile);
                    // The row and the tree node point at each other, so an entry in one view can
                    // be reached from the other.
                    itemFile.TwinNode = nodeSolutionFile;
                    nodeSolutionFile.TwinItem = itemFile;
                }
            }
            else 
            {
                //remove the solution if it was just checked in from rootnode, and return
                if(rootNode.Nodes != null && rootNode.Nodes.Count > 0 && rootNode.Nodes[0] != null)
                {
                    // Only the first child of an existing root is examined, and only when it has
                    // children. When its label is "Solution File", the solution is looked up
                    // again; once the solution is controlled, its folder and rows are removed, and
                    // both views are cleared if nothing else is left under the root.
                    SSCMVSIPNode tcindlist = rootNode.Nodes[0] as SSCMVSIPNode;    
                    if (tcindlist.Nodes != null && tcindlist.Nodes.Count>0 && tcindlist.Nodes[0] != null){
                         if (tcindlist.Text.Equals("Solution File")){
                             SSCMVSIPNode file = tcindlist.Nodes[0] as SSCMVSIPNode;
                             // The full path is rebuilt from the node's trimmed directory and its
                             // file text, matching how the entry was built when it was first
                             // added.
                             SSCMVSIPControlStatus statusOfFile = _solutionCache.GetControlStatusForFile(file.Path + "\\" + file.Text);
                             if(statusOfFile == SSCMVSIPControlStatus.scsControlled){
                                 _pendingWindow.DoRemoveListViewItemsForNode(tcindlist);
                                 rootNode.Nodes.Remove(tcindlist);
                                 // An empty root after the removal means nothing is pending, so
                                 // both views are cleared instead of showing an empty solution
                                 // root.
                                 if (rootNode.Nodes.Count == 0) {
                                     _pendingWindow.DoClearListView();
                                     _pendingWindow.DoClearTreeView();
                                 }
                             }
                         }else{
                             //we have to add this solution file since it is newly checked out
                            string solutionDir = "";
                            // Reached when the first child is not the solution-file folder. A
                            // solution entry is built as for a new root, but its folder is
                            // inserted into the existing root.
                            string solutionFullName = "";
                            string optsFileName = "";
                            string solutionName = _provider.GetSolutionName(false);

                            tcindlist = new SSCMVSIPNode("Items below solution '" + solutionName + "'");

                            solution.GetSolutionInfo(out solutionDir, out solutionFullName, out optsFileName);

                            imageList.Images.Add(_solutionIcon);
                            tcindlist.Image = _solutionIcon.ToBitmap();
                            tcindlist.IsChecked = true;

                            // Same rule as for a new root: only a checked-out or uncontrolled
                            // solution file gets a folder and a row.
                            SSCMVSIPControlStatus statusOfFile = _solutionCache.GetControlStatusForFile(solutionFullName);
                            if (statusOfFile == SSCMVSIPControlStatus.scsCheckedOut || statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                string fileName = "";
                                string directory = "";

                                _provider.GetDirectoryAndFileFromFilePathString(solutionFullName, out directory, out fileName);

                                SSCMVSIPListViewItem itemFile = new SSCMVSIPListViewItem();
                                itemFile.Checked = true;
                                itemFile.Text = fileName;
                                itemFile.ImageIndex = imageList.Images.Count - 1;	//last image in list(the one we have just added) is the image for the solution
                                itemFile.Project = solution as IVsHierarchy;
                                ListViewItem.ListViewSubItem content = new ListViewItem.ListViewSubItem();
                                if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    content.Text = "Newly added file";
                                    itemFile.FileIsNew = true;
                                }
                                else
                                {
                                    content.Text = "Content";
                                }
                                ListViewItem.ListViewSubItem localFolder = new ListViewItem.ListViewSubItem();
                                localFolder.Text = solutionDir;
                                FileInfo fi = new FileInfo(solutionFullName);
                                ListViewItem.ListViewSubItem modifiedDate = new ListViewItem.ListViewSubItem();
                                modifiedDate.Text = fi.LastWriteTime.ToString();

                                itemFile.SubItems.Add(content);
                                itemFile.SubItems.Add(localFolder);
                                itemFile.SubItems.Add(modifiedDate);
                                alistViewItems.Add(itemFile);

                                SSCMVSIPNode solutionFileFolder = new SSCMVSIPNode("Solution File");
                                solutionFileFolder.Image = VSPackage.Folder.ToBitmap();
                                solutionFileFolder.IsChecked = true;
                                SSCMVSIPNode nodeSolutionFile = new SSCMVSIPNode(solutionName + ".sln");
                                nodeSolutionFile.IsChecked = true;
                                nodeSolutionFile.Image = imageList.Images[0];
                                if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    nodeSolutionFile.Text2 = "Newly added file";
                                    nodeSolutionFile.Property = NodeProperty.Add;
                                }
                                else
                                {
                                    nodeSolutionFile.Text2 = "Content";
                                    nodeSolutionFile.Property = NodeProperty.CheckedOut;
                                }
                                // If file was deleted, flag it
                                if (itemFile.FileIsNew == true && !fi.Exists)
                                {
                                    content.Text = "File not available";
                                    nodeSolutionFile.Text2 = "File not available";
                                    modifiedDate.Text = "";
                                }
                                nodeSolutionFile.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
                                nodeSolutionFile.Path = nodeSolutionFile.Text3;
                                nodeSolutionFile.Text4 = modifiedDate.Text;
                                // Inserting at index 0 instead of adding keeps the solution-file
                                // folder ahead of the project nodes already under the root. This
                                // keeps it where the first-child check above looks for it next
                                // time.
                                rootNode.Nodes.Insert(0, solutionFileFolder);
                                solutionFileFolder.Nodes.Add(nodeSolutionFile);
                                itemFile.TwinNode = nodeSolutionFile;
                                nodeSolutionFile.TwinItem = itemFile;
                            }
                         }
                    }
                }
            }

            //add the rootnode to the _nodes, so we can still find it later in the caller function.
            List<SSCMVSIPNode> checkedInNodes = new List<SSCMVSIPNode>();
            // rootNode is wrapped once, before the project loop, so the later DoBuildTreeView call
            // sees every project node attached to it below.
            List<SSCMVSIPNode> anodemp = new List<SSCMVSIPNode>();
            anodemp.Add(rootNode);
            rootNodes.Add(anodemp);

            //for each project update the slm/ssp files as before and add to the rootNode if there is a node
            foreach (IVsHierarchy project in projects.Keys) 
            {
                // Builds a progress text with a growing tail of dots. For the third of ten
                // projects, (2 + 1) % 7 is 3, which gives "Updating project 3/10 ...." (the fixed
                // dot plus three more). The tail drops back to the single dot on every seventh
                // project.
                string status = "Updating project " + (updateProgress + 1).ToString() + "/" + projects.Count.ToString() + " .";
                for (int i = 0; i < ((updateProgress + 1) % 7); ++i)
                    status = status + ".";

                _pendingWindow.DoSetUpdateText(status);
                // The counter advances before any continue below, so projects that are skipped
                // still count toward the progress text.
                updateProgress++;

                bool newProject = false;
                // A project missing from the cache's project objects is treated as new. Only known
                // projects have their items listed and their name read from the hierarchy.
                if (!_solutionCache.ProjectObjects.Contains(project))
                {
                    // Just partial, so we don't care about a solution folder type project
                    // If it isn't already in the cache, it is new.
                    newProject = true;
                }

                // items stays null for new projects. The file loop below checks for null, so a new
                // project goes through node lookup and clearing but adds no files.
                IList<uint> items = null;
                string solutionFolderTitle = "";
                string projectRelativeRoot = null;
                object propValue = null;
                if (!newProject) // not a solution folder project
                {
                    items = _provider.GetProjectItems(project);

                    // The title comes from the name of the first item in the list the provider
                    // returns. If the property call fails, the title stays empty.
                    if (project.GetProperty(items[0], (int)__VSHPROPID.VSHPROPID_Name, out propValue) ==
                        VSConstants.S_OK)
                    {
                        solutionFolderTitle = "Files below '" + (string)propValue + "'";
                    }

                    projectRelativeRoot = _provider.DetermineRelativeProjectRoot(project);
                    // Ignore rules are set up for the project root before the ignore checks below,
                    // which pass the same root to IsIgnoredPath.
                    SolutionCache.SetupIgnoreFileSession(projectRelativeRoot);
                }
                else 
                {
                    // For new projects, the job's table value says what the key is. A list of two
                    // strings gives a title and a root folder. The string "solution" marks the
                    // solution itself, which is skipped because it was handled above. Any other
                    // value leaves the title and root empty.
                    if (projects[(object)project] is List<string> )		//pass arrays of {title, proj root folder} for solution folder type project
                    {
                        List<string> saveAsProjectSettings = projects[(object)project] as List<string>;				
                        propValue = saveAsProjectSettings[0];	//Title
                        projectRelativeRoot = saveAsProjectSettings[1]; //Root folder
                        solutionFolderTitle = "Files below '" + (string)propValue + "'";
                    }
                    else 
                    {
                        if(projects[(object)project] is string)
                        {
                            string project_type = projects[(object)project] as string;
                            if(project_type.Equals("solution"))
                            {
                                continue;	//If it's the solution don't add it here as we already added it to rootnode.
                            }
                        }
                        propValue = "";
                        projectRelativeRoot = "";
                        solutionFolderTitle = "";
                    }

                    // Here the ignore rules are set up from the solution root instead of a project
                    // root.
                    SolutionCache.SetupIgnoreFileSession(_provider.DetermineSolutionRootDirectory());
                }
                
                // The window looks up an existing node for this project by title and root. When
                // none is found, a fresh root-type node is made that is not yet attached to the
                // tree.
                SSCMVSIPNode node = _pendingWindow.FindNodeForProject(project, solutionFolderTitle, projectRelativeRoot);

                if (node == null)
                {
                    node = new SSCMVSIPNode("");
                    node.Text = solutionFolderTitle;
                    node.Type = SSCMVSIPNode.NodeType.Root;
                    node.IsChecked = true;
                    node.Path = projectRelativeRoot;
                }

                if (node != null)
                {
                    bool rootAdded = false;
                    bool aRootAvailable = false;

                    //remove items from list view related to this node, if it is the _pendingWindow.CurrentlySelectedNode
                    _pendingWindow.DoRemoveListViewItemsForNode(node);

                    // Remove the existing files added, since they may have changed or been deleted.
                    node.Nodes.Clear();

                    SSCMVSIPControlStatus statusOfFile;
                    SSCMVSIPFileStatus aFileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

                    List<SSCMVSIPNode> nodeList = new List<SSCMVSIPNode>();

                    object icon = null;
                    object imageIndex = null;
                    // Image count before this project's items are processed. It is used below to
                    // shift icon indexes reported by the project.
                    int imageCount = imageList.Images.Count;
                    // One row and one tree leaf are built per project item. The first surviving
                    // file of the item provides the entry, and later files become child files of
                    // it.
                    for (int i = 0; (items != null) && (i < items.Count); i++)
                    {
                        aRootAvailable = false;

                        IList<string> itemFiles = _provider.GetNodeFiles(project, items[i]);

                        // An item with no files is skipped, except the project root item, which
                        // may still carry the project node. A root item with no files is skipped
                        // after filtering anyway.
                        if (itemFiles.Count <= 0 && items[i] != VSConstants.VSITEMID_ROOT)
                        {
                            continue;   // Can't be a solution folder, because we don't want the root
                        }

                        // Only one root file per project - so show all others that are in this dir.
                        // Remove root from list
                        for (int j = itemFiles.Count - 1; j >= 0; --j)
                        {
                            statusOfFile = _solutionCache.GetControlStatusForFile(itemFiles[j]);
                            aFileStatus = _solutionCache.GetFileStatusForFile(itemFiles[j]);

                            if (statusOfFile == SSCMVSIPControlStatus.scsControlled)
                            {
                                // With lazy locking, a controlled file that the cache marks as
                                // modified is kept, so it is still listed as a pending change.
                                if (_solutionCache.AllowLazyLocking && ((aFileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) != 0))
                                {
                                    // Don't remove; show as different later
                                }
                                else 
                                {
                                    if (items[i] != VSConstants.VSITEMID_ROOT)	//don't remove rootfile
                                    {
                                        itemFiles.RemoveAt(j);
                                        continue;
                                    }
                                    else
                                    {
                                        if (j == 0) aRootAvailable = true;	//if rootfile is our only file, then don't remove it since its controlled
                                    }
                                }
                            }

                            if (statusOfFile == SSCMVSIPControlStatus.scsExcluded)
                            {
                                itemFiles.RemoveAt(j);
                            }
                        }

                        // Nothing is left to show for this item after filtering.
                        if (itemFiles.Count <= 0)
                        {
                            continue;
                        }

                        // The root item provides the project's icon image list. It is loaded into
                        // imageList before the icon index below is shifted.
                        if (items[i] == VSConstants.VSITEMID_ROOT && project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_IconImgList, out icon) == VSConstants.S_OK)
                        {
                            SSCMVSIPUtils.GetImageListFromHandle(icon, imageList);
                        }

                        // When the item reports no icon index, the shell icon of its first file is
                        // appended instead, or a 16 by 16 information icon when there are no
                        // files. The index of that new last image is then used.
                        if (project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_IconIndex, out imageIndex) != VSConstants.S_OK)
                        {
                            System.Drawing.Icon fileIcon = null;
                            if (itemFiles == null || itemFiles.Count < 1)
                                fileIcon = new Icon(SystemIcons.Information, 16, 16);
                            else
                                fileIcon = SystemIconManager.GetFileIcon(itemFiles[0], SystemIconManager.IconSize.Small, false);
                            imageList.Images.Add(fileIcon);
                            imageIndex = imageList.Images.Count - 1;
                        }
                        else {
                            // Shifts the project's icon index by the number of images present
                            // before this project's items. For example, 5 earlier images and a
                            // project index of 2 give 7.
                            if (imageIndex != null) imageIndex = (int)imageIndex + imageCount;
                        }


                        // The root item renames and sets up the project node and attaches it to
                        // the solution root. rootAdded then stops the per-file code below from
                        // attaching it again.
                        if (items[i] == VSConstants.VSITEMID_ROOT)
                        {
                            object solutionFolderTitle2 = null;
                            if (project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_Name, out solutionFolderTitle2) == VSConstants.S_OK)
                            {
                                node.Text = "Files below '" + (string)solutionFolderTitle2 + "'";
                            }
                            node.Type = SSCMVSIPNode.NodeType.Root;
                            node.IsChecked = true;
                            node.Path = projectRelativeRoot;

                            // An index outside the image list throws. The node is then left
                            // without an image instead of the refresh stopping.
                            try {
                                node.Image = imageList.Images[(int)imageIndex];
                            }
                            catch (Exception)
                            {
                            }

                            // If the root has controlled contents, and there are still other files, don't show an empty root node.
                            if (aRootAvailable)
                            {
                                if (itemFiles.Count > 0)
                                {
                                    rootNode.Nodes.Add(node);
                                    rootAdded = true;
                                }
                            }
                            else if (itemFiles.Count > 0)
                            {
                                rootNode.Nodes.Add(node);
                                rootAdded = true;
                            }

                            // When the root item's first file is controlled, the root item only
                            // serves to attach the project node. No row or leaf is built for its
                            // files.
                            if (aRootAvailable) continue;	//if root has controlled contents, and there are still other files, we already added the root node.. don't do it again
                        }

                        // item and subNode are shared by all files of this project item. The first
                        // file fills them, and later files are added to them as child files.
                        SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();
                        SSCMVSIPNode subNode = new SSCMVSIPNode("");

                        for (int j = 0; j < itemFiles.Count; j++)
                        {
                            string itemFile = itemFiles[j];
                            statusOfFile = _solutionCache.GetControlStatusForFile(itemFile);
                            aFileStatus = _solutionCache.GetFileStatusForFile(itemFile);

                            // Web and FTP paths are not local files and are never listed.
                            if (itemFile.StartsWith("http://") || itemFile.StartsWith("ftp://"))
                                continue;

                            // Don't ever show the contents of a solution folder.
                            if (_provider.IsSolutionFolderProject(project))
                            {
                                string potentialProjFile = "";
                                bool isSolutionFolderNotProject = false;
                                foreach (IVsHierarchy projectKey in projects.Keys)
                                {
                                    potentialProjFile = _provider.GetProjectFileName(projectKey as IVsSccProject2, false);
                                    if (potentialProjFile.Equals(itemFile))
                                    {
                                        isSolutionFolderNotProject = true;
                                        break;
                                    }
                                }
                                if (isSolutionFolderNotProject)
                                    continue;
                            }

                            // Files after the first are attached to the entry built from the first
                            // file instead of getting their own row.
                            if (j > 0)
                            {
                                item.AddChildFile(itemFile);
                                subNode.AddChildFile(itemFile);
                                continue;
                            }

                            string directory = "";
                            string fileName = "";

                            _provider.GetDirectoryAndFileFromFilePathString(itemFile, out directory, out fileName);

                            // Set only for new files that match an ignore rule. It decides below
                            // whether the leaf starts unchecked.
                            bool fileIsIgnored = false;
                            item.Checked = true;
                            item.Text = fileName;
                            item.ImageIndex = (int)imageIndex;
                            ListViewItem.ListViewSubItem content = new ListViewItem.ListViewSubItem();
                            // A new file that matches an ignored name or path, or a path the cache
                            // says to ignore, is still listed but starts unchecked.
                            if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                content.Text = "Newly added file";
                                item.FileIsNew = true;
                                if (SolutionCache != null)
                                {
                                    if (SolutionCache.IgnoredFileManager.IsIgnoredName(fileName) ||
                                        SolutionCache.IgnoredFileManager.IsIgnoredPath(directory, projectRelativeRoot) ||
                                        SolutionCache.ShouldIgnorePath(itemFile) ||
                                        SolutionCache.ShouldIgnorePath(directory))
                                    {
                                        item.Checked = false;      // uncheck by default
                                        fileIsIgnored = true;
                                    }
                                }
                            }
                            else
                                content.Text = "Content";
                            ListViewItem.ListViewSubItem localFolder = new ListViewItem.ListViewSubItem();
                            localFolder.Text = directory;
                            FileInfo fi = new FileInfo(itemFile);
                            ListViewItem.ListViewSubItem modifiedDate = new ListViewItem.ListViewSubItem();
                            modifiedDate.Text = fi.LastWriteTime.ToString();

                            item.SubItems.Add(content);
                            item.SubItems.Add(localFolder);
                            item.SubItems.Add(modifiedDate);
                            item.Project = project as IVsHierarchy;

                            // If the same file was in this project twice, make
                            // sure we use it only once.
                            if (alistViewItems.Exists(item.CheckIfEqual))
                            {
                                continue;
                            }

                            alistViewItems.Add(item);

                            // A leaf starts checked and is unchecked only for ignored new files,
                            // just below.
                            subNode.CheckState = CheckState.Checked;
                            subNode.Text = fileName;
                            subNode.Path = directory;
                            subNode.Type = SSCMVSIPNode.NodeType.Leaf;

                            if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                            {
                                subNode.Text2 = "Newly added file";
                                subNode.Property = NodeProperty.Add;
                                // Unchecked leaves are remembered so that their parents' check
                                // boxes can be recomputed after the tree is built.
                                if (fileIsIgnored)
                                {
                                    subNode.CheckState = CheckState.Unchecked;
                                    checkedInNodes.Add(subNode);
                                }
                            }
                            else
                            {
                                subNode.Text2 = "Content";
                                subNode.Property = NodeProperty.CheckedOut;
                            }

                            // Text3 and Text4 hold the folder and write time shown beside the
                            // leaf, mirroring the row's sub-items.
                            subNode.Text3 = directory;
                            subNode.Text4 = fi.LastWriteTime.ToString();
                            // If file was deleted, flag it
                            if (subNode.Property == NodeProperty.Invalid && fi.Exists == false)
                            {
                                subNode.Text2 = "File not available";
                                content.Text = "File not available";
                                subNode.Text4 = "";
                                modifiedDate.Text = "";
                            }


                            // Same guard as for the project node image: a bad index leaves the
                            // leaf without an image.
                            try {
                                subNode.Image = imageList.Images[(int)imageIndex];
                            }
                            catch (Exception)
                            {
                            }
                            item.TwinNode = subNode;
                            subNode.TwinItem = item;

                            // When no root item has attached the project node, it is attached here
                            // so the leaf ends up under the solution root.
                            if (!rootAdded)
                            {
                                rootNode.Nodes.Add(node);
                            }

                            // A false return means no node for the leaf's folder exists yet.
                            // Folder nodes are then created for each path segment below the
                            // project root, and the leaf is added again.
                            if (!node.AddNodeIfParentExists(ref subNode))
                            {
                                //means the subNode's rootfolder doesn't equal node's rootfolder, so we have to add subfolders.

                                string [] s1 = projectRelativeRoot.Split("\\".ToCharArray());		    //Example: c:\v618\SC\SP	
                                string [] s2 = subNode.Path.Split("\\".ToCharArray());				    //Example: C:\V618\SC\SP\Surround SCM\Subprojects\Tune-up Miniprojects v4.2
                                int length1 = s1.Length;
                                int length2 = s2.Length;
                                string curDir = projectRelativeRoot;
                                // The loop starts at the number of segments in the project root,
                                // so it only creates folders below that root. For root "C:\A\B" (3
                                // segments) and leaf path "C:\A\B\C\D" (5 segments), it makes "C"
                                // with Path "C:\A\B" and then "D" with Path "C:\A\B\C".
                                for (int i2 = length2 - (length2 - length1); i2 < length2; ++i2) 
                                {
                                    SSCMVSIPNode intermediateNode = new SSCMVSIPNode(s2[i2]);
                                    intermediateNode.Path = curDir;	//update path until we get to subNode.Path
                                    // curDir grows by one segment per pass, so each folder node's
                                    // Path is the folder that contains it. This is the same
                                    // convention the leaf follows with its directory as Path.
                                    curDir = curDir + @"\" + intermediateNode.Text;
                                    intermediateNode.Type = SSCMVSIPNode.NodeType.Folder;
                                    intermediateNode.Image = VSPackage.Folder.ToBitmap();
                                    intermediateNode.IsChecked = true;
                                    node.AddNodeIfParentExists(ref intermediateNode);
                                }

                                //now that we have added all folders along the way. we have to add the leaf node.
                                node.AddNodeIfParentExists(ref subNode);
                            }

                            // A project node with no children after this file is taken off the
                            // solution root. Otherwise the window is told to expand the tree.
                            if (node.Nodes == null || node.Nodes.Count < 1)
                            {
                                rootNode.Nodes.Remove(node);
                            }
                            else
                            {
                                _pendingWindow.DoExpandTreeView();
                            }
                        }
                    }

                    // Runs after each project, over every ignored leaf collected so far. Each
                    // ancestor is set to checked, unchecked or indeterminate from its descendants.
                    foreach (SSCMVSIPNode cnode in checkedInNodes) { //Go through our list of nodes that we silently checked in due to ignore list.
                        SetCheckBoxStateOfParentNodes(cnode, cnode.CheckState);
                    }

                    // Removes project nodes left without children, together with their rows. The
                    // loop runs from the end so that a removal does not shift nodes still to be
                    // visited. A root left with no children resets the window's control.
                    if(rootNode.Nodes != null){
                        for (int i = rootNode.Nodes.Count -1; i >= 0; i--){
                             SSCMVSIPNode n = rootNode.Nodes[i] as SSCMVSIPNode;
                             if (n.Nodes == null || n.Nodes.Count == 0){
                                 rootNode.Nodes.Remove(n);
                                 _pendingWindow.DoRemoveListViewItemsForNode(n);
                             }
                        }
                        if (rootNode.Nodes.Count < 1)
                            _pendingWindow.ResetControl();
                    }
                }
            }

            // A root built in this call must be handed to the window. An existing root was edited
            // in place and is not rebuilt.
            if (isNewRootNode && rootNode != null && rootNode.Nodes != null && rootNode.Nodes.Count > 0) {
                _pendingWindow.DoBuildTreeView(rootNodes);
            }

            // New rows are appended together with the image list, so their image indexes resolve
            // against the images added above.
            if (alistViewItems.Count > 0) {
                _pendingWindow.DoAppendItemsToListView(alistViewItems, imageList);
            }

            _pendingWindow.UpdatingListView = false;
            _pendingWindow.UpdatingTreeView = false;
        }

        /// <summary>
        /// Builds a new solution root, solution-file entry and image list, then one project node
        /// for each project already in the cache. Unlike the partial refresh, it never reads the
        /// window's current tree or image list. The tree and list are only passed to the window
        /// when at least one row was collected.
        /// </summary>
        protected void PerformFullRefresh(SSCMVSIPUpdatePendingChangeJob job)
        {
            IVsSolution solution = job.Solution;
            Hashtable projects = job.Projects;

            _pendingWindow.UpdatingListView = true;
            _pendingWindow.UpdatingTreeView = true;

            List<SSCMVSIPListViewItem> alistViewItems = new List<SSCMVSIPListViewItem>();
            List<List<SSCMVSIPNode>> rootNodes = new List<List<SSCMVSIPNode>>();

            // A fresh image list means the solution icon added next sits at index 0. The
            // solution-file node relies on that, and every other index is built on top of it.
            ImageList imageList = new ImageList();

            string solutionDir = "";
            string solutionFullName = "";
            string optsFileName = "";
            string solutionName = _provider.GetSolutionName(true);

            solution.GetSolutionInfo(out solutionDir, out solutionFullName, out optsFileName);

            imageList.Images.Add(_solutionIcon);
            SSCMVSIPNode rootNode = new SSCMVSIPNode("Items below solution '" + solutionName + "'");
            rootNode.Image = _solutionIcon.ToBitmap();
            rootNode.IsChecked = true;

            // Same rule as the partial refresh: only a checked-out or uncontrolled solution file
            // gets a folder and a row.
            SSCMVSIPControlStatus statusOfFile = _solutionCache.GetControlStatusForFile(solutionFullName);
            if (statusOfFile == SSCMVSIPControlStatus.scsCheckedOut || statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
            {
                string fileName = "";
                string directory = "";

                _provider.GetDirectoryAndFileFromFilePathString(solutionFullName, out directory, out fileName);

                SSCMVSIPListViewItem itemFile = new SSCMVSIPListViewItem();

                itemFile.Checked = true;
                itemFile.Text = fileName;
                // This is index 0 here, because the solution icon is the only image so far.
                itemFile.ImageIndex = imageList.Images.Count - 1;	//last image in list(the one we have just added) is the image for the solution
                itemFile.Project = solution as IVsHierarchy;
                ListViewItem.ListViewSubItem content = new ListViewItem.ListViewSubItem();
                if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    content.Text = "Newly added file";
                    itemFile.FileIsNew = true;
                }
                else
                    content.Text = "Content";
                ListViewItem.ListViewSubItem localFolder = new ListViewItem.ListViewSubItem();
                localFolder.Text = solutionDir;
                FileInfo fi = new FileInfo(solutionFullName);
                ListViewItem.ListViewSubItem modifiedDate = new ListViewItem.ListViewSubItem();
                modifiedDate.Text = fi.LastWriteTime.ToString();

                itemFile.SubItems.Add(content);
                itemFile.SubItems.Add(localFolder);
                itemFile.SubItems.Add(modifiedDate);
                alistViewItems.Add(itemFile);

                SSCMVSIPNode solutionFileFolder = new SSCMVSIPNode("Solution File");
                solutionFileFolder.Image = VSPackage.Folder.ToBitmap();
                solutionFileFolder.IsChecked = true;
                SSCMVSIPNode nodeSolutionFile = new SSCMVSIPNode(solutionName + ".sln");
                nodeSolutionFile.IsChecked = true;
                nodeSolutionFile.Image = imageList.Images[0];
                if (statusOfFile == SSCMVSIPControlStatus.scsUncontrolled)
                {
                    nodeSolutionFile.Text2 = "Newly added file";
                    nodeSolutionFile.Property = NodeProperty.Add;
                }
                else
                {
                    nodeSolutionFile.Text2 = "Content";
                    nodeSolutionFile.Property = NodeProperty.CheckedOut;
                }
                // If file was deleted, flag it
                if (itemFile.FileIsNew == true && !fi.Exists)
                {
                    content.Text = "File not available";
                    nodeSolutionFile.Text2 = "File not available";
                    modifiedDate.Text = "";
                }
                nodeSolutionFile.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
                nodeSolutionFile.Path = nodeSolutionFile.Text3;
                nodeSolutionFile.Text4 = modifiedDate.Text;
                rootNode.Nodes.Add(solutionFileFolder);
                solutionFileFolder.Nodes.Add(nodeSolutionFile);
                itemFile.TwinNode = nodeSolutionFile;
                nodeSolutionFile.TwinItem = itemFile;
            }

            //add the rootnode to the _nodes, so we can still find it later in the caller function.
            List<SSCMVSIPNode> anodemp = new List<SSCMVSIPNode>();
            anodemp.Add(rootNode);
            rootNodes.Add(anodemp);

            //for each project update the slm/ssp files as before and add to the rootNode if there is a node
            int updateProgress = 0;
            // aRootAvailable is declared once for all projects in this method; rootAdded is reset
            // for each project, as in a partial refresh.
            bool rootAdded = false;
            bool aRootAvailable = false;
            // Ignored leaves from all projects are collected here and processed once, after the
            // loop.
            List<SSCMVSIPNode> checkedInNodes = new List<SSCMVSIPNode>();
            foreach (IVsHierarchy project in projects.Keys)
            {
                string status = "Updating project " + (updateProgress + 1).ToString() + "/" + projects.Count.ToString() + " .";
                for (int i = 0; i < ((updateProgress + 1) % 7); ++i)
                    status = status + ".";

                _pendingWindow.DoSetUpdateText(status);

                // Projects not in the cache are skipped entirely. They also skip the increment at
                // the end of the loop body, so the progress number only advances for cache
                // projects.
                if (!_solutionCache.ProjectObjects.Contains(project))
                {
                    // Don't add any projects during a full refresh - they are already in.
                    continue;
                }

                string projectRelativeRoot = _provider.DetermineRelativeProjectRoot(project);
                rootAdded = false;

                List<SSCMVSIPNode> nodes = new List<SSCMVSIPNode>();
                // A fresh node per project. It stays unattached until the project's root item or
                // its first leaf adds it to the solution root.
                SSCMVSIPNode node = new SSCMVSIPNode("");

                SolutionCache.SetupIgnoreFileSession(projectRelativeRoot);

                IList<uint> items = _provider.GetProjectItems(project);

                // Image count before this project's items, used to shift the project's icon
                // indexes below.
                int imageCount = imageList.Images.Count;

                for (int i = 0; i < items.Count; i++)
                {
                    // Reset for each item, because only a root item's controlled first file sets
                    // it.
                    aRootAvailable = false;

                    IList<string> itemFiles = _provider.GetNodeFiles(project, items[i]);

                    if (itemFiles.Count <= 0 && items[i] != VSConstants.VSITEMID_ROOT)
                    {
                        continue;   // Can't be a solution folder, because we don't want the root
                    }

                    // Only one root file per project - so show all others that are in this dir.
                    // Remove root from list
                    for (int j = itemFiles.Count - 1; j >= 0; --j)
                    {
                        SSCMVSIPControlStatus fileStatus = _solutionCache.GetControlStatusForFile(itemFiles[j]);
                        SSCMVSIPFileStatus aFileStatus = _solutionCache.GetFileStatusForFile(itemFiles[j]);

                        if (fileStatus == SSCMVSIPControlStatus.scsControlled)
                        {
                            if (_solutionCache.AllowLazyLocking && ((aFileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) != 0))
                            {
                                // Don't remove; show as different later
                            }
                            else 
                            {
                                if (items[i] != VSConstants.VSITEMID_ROOT)//dont remove rootfile
                                {
                                    itemFiles.RemoveAt(j);
                                    continue;
                                }
                                else 
                                {
                                    if(j == 0)		//if rootfile is our only file, then don't remove it since its controlled
                                        aRootAvailable = true;	
                                }
                            }
                        }

                        if (fileStatus == SSCMVSIPControlStatus.scsExcluded)
                        {
                            itemFiles.RemoveAt(j);
                        }
                    }

                    if (itemFiles.Count <= 0)
                    {
                        continue;
                    }

                    object icon = null;
                    if (items[i] == VSConstants.VSITEMID_ROOT && project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_IconImgList, out icon) == VSConstants.S_OK)
                    {
                        SSCMVSIPUtils.GetImageListFromHandle(icon, imageList);
                    }

                    object imageIndex = null;
                    if (project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_IconIndex, out imageIndex) != VSConstants.S_OK)
                    {
                        System.Drawing.Icon fileIcon = null;
                        if (itemFiles == null || itemFiles.Count < 1)
                            fileIcon = new Icon(SystemIcons.Information, 16, 16);
                        else
                            fileIcon = SystemIconManager.GetFileIcon(itemFiles[0], SystemIconManager.IconSize.Small, false);
                        imageList.Images.Add(fileIcon);
                        imageIndex = imageList.Images.Count - 1;
                    }
                    else {
                        // Same shift as in the partial refresh: the project's icon index is moved
                        // past the images present before this project's items.
                        imageIndex = (int)imageIndex + imageCount;
                    }
                    if (items[i] == VSConstants.VSITEMID_ROOT)
                    {
                        object solutionFolderTitle = null;
                        if (project.GetProperty(items[i], (int)__VSHPROPID.VSHPROPID_Name, out solutionFolderTitle) == VSConstants.S_OK)
                        {
                            node.Text = "Files below '" + (string)solutionFolderTitle + "'";
                        }
                        node.Type = SSCMVSIPNode.NodeType.Root;
                        node.IsChecked = true;
                        node.Path = projectRelativeRoot;

                        try {
                            node.Image = imageList.Images[(int)imageIndex];
                        }
                        catch (Exception)
                        {
                        }

                        // If the root has controlled contents, and there are still other files, don't show an empty root node.
                        if (aRootAvailable)
                        {
                            if (itemFiles.Count > 0)
                            {
                                rootNode.Nodes.Add(node);
                                rootAdded = true;
                            }
                        }
                        else if (itemFiles.Count > 0)
                        {
                            rootNode.Nodes.Add(node);
                            rootAdded = true;
                        }

                        if (aRootAvailable) continue;	//if root has controlled contents, and there are still other files, we already added the root node.. don't do it again
                    }

                    SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();
                    SSCMVSIPNode subNode = new SSCMVSIPNode("");

                    for (int j = 0; j < itemFiles.Count; j++)
                    {
                        string itemFile = itemFiles[j];
                        SSCMVSIPControlStatus fileStatus = _solutionCache.GetControlStatusForFile(itemFile);
                        SSCMVSIPFileStatus aFileStatus = _solutionCache.GetFileStatusForFile(itemFile);

                        if (itemFile.StartsWith("http://") || itemFile.StartsWith("ftp://"))
                            continue;
                        // Don't ever show the contents of a solution folder.

                        if (_provider.IsSolutionFolderProject(project))
                        {
                            string potentialProjFile = "";
                            bool isSolutionFolderNotProject = false;
                            foreach (IVsHierarchy projectKey in projects.Keys)
                            {
                                potentialProjFile = _provider.GetProjectFileName(projectKey as IVsSccProject2, true);
                                if (potentialProjFile.Equals(itemFile))
                                {
                                    isSolutionFolderNotProject = true;
                                    break;
                                }
                            }
                            if (isSolutionFolderNotProject)
                                continue;
                        }
                        if (j > 0)
                        {
                            item.AddChildFile(itemFile);
                            subNode.AddChildFile(itemFile);
                            continue;
                        }

                        string directory = "";
                        string fileName = "";

                        _provider.GetDirectoryAndFileFromFilePathString(itemFile, out directory, out fileName);
                        // Filtering, row building and leaf building from here on follow the
                        // partial refresh, except that empty project nodes are removed once, after
                        // all projects, instead of per file.
                        bool fileIsIgnored = false;	//flag to silently check in files in this list
                        item.Checked = true;
                        item.Text = fileName;
                        item.ImageIndex = (int)imageIndex;
                        ListViewItem.ListViewSubItem content = new ListViewItem.ListViewSubItem();
                        if (fileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            content.Text = "Newly added file";
                            item.FileIsNew = true;
                            if (SolutionCache != null)
                            {
                                if (SolutionCache.IgnoredFileManager.IsIgnoredName(fileName) ||
                                    SolutionCache.IgnoredFileManager.IsIgnoredPath(directory, projectRelativeRoot) ||
                                    SolutionCache.ShouldIgnorePath(itemFile) ||
                                    SolutionCache.ShouldIgnorePath(directory))
                                {
                                    item.Checked = false;      // uncheck by default
                                    fileIsIgnored = true;
                                }
                            }
                        }
                        else
                            content.Text = "Content";
                        ListViewItem.ListViewSubItem localFolder = new ListViewItem.ListViewSubItem();
                        localFolder.Text = directory;
                        FileInfo fi = new FileInfo(itemFile);
                        ListViewItem.ListViewSubItem modifiedDate = new ListViewItem.ListViewSubItem();
                        modifiedDate.Text = fi.LastWriteTime.ToString();

                        item.SubItems.Add(content);
                        item.SubItems.Add(localFolder);
                        item.SubItems.Add(modifiedDate);
                        item.Project = project as IVsHierarchy;

                        // If the same file was in this project twice, make
                        // sure we use it only once.
                        if (alistViewItems.Exists(item.CheckIfEqual))
                        {
                            continue;
                        }

                        alistViewItems.Add(item);

                        subNode.CheckState = CheckState.Checked;
                        subNode.Text = fileName;
                        subNode.Path = directory;
                        subNode.Type = SSCMVSIPNode.NodeType.Leaf;

                        if (fileStatus == SSCMVSIPControlStatus.scsUncontrolled)
                        {
                            subNode.Text2 = "Newly added file";
                            subNode.Property = NodeProperty.Add;
                            if (fileIsIgnored)
                            {
                                subNode.CheckState = CheckState.Unchecked;
                                checkedInNodes.Add(subNode);
                            }
                        }
                        else
                        {
                            subNode.Text2 = "Content";
                            subNode.Property = NodeProperty.CheckedOut;
                        }

                        subNode.Text3 = directory;
                        subNode.Text4 = fi.LastWriteTime.ToString();
                        // If file was deleted, flag it
                        if (subNode.Property == NodeProperty.Invalid && fi.Exists == false)
                        {
                            subNode.Text2 = "File not available";
                            content.Text = "File not available";
                            subNode.Text4 = "";
                            modifiedDate.Text = "";
                        }

                        try {
                            subNode.Image = imageList.Images[(int)imageIndex];
                        }
                        catch (Exception)
                        {
                        }
                        item.TwinNode = subNode;
                        subNode.TwinItem = item;


                        // Attaches the project node for projects whose root item did not attach
                        // it. The sweep after the loop removes any project node left without
                        // children.
                        if (!rootAdded)
                        {
                            rootNode.Nodes.Add(node);
                        }

                        if (!node.AddNodeIfParentExists(ref subNode))
                        {
                            //means the subNode's rootfolder doesn't equal node's rootfolder, so we have to add subfolders.

                            string[] s1 = projectRelativeRoot.Split("\\".ToCharArray());		    //Example: c:\v618\SC\SP	
                            string[] s2 = subNode.Path.Split("\\".ToCharArray());				    //Example: C:\V618\SC\SP\Surround SCM\Subprojects\Tune-up Miniprojects v4.2
                            int length1 = s1.Length;
                            int length2 = s2.Length;
                            string curDir = projectRelativeRoot;
                            for (int i2 = length2 - (length2 - length1); i2 < length2; ++i2)
                            {
                                SSCMVSIPNode intermediateNode = new SSCMVSIPNode(s2[i2]);
                                intermediateNode.Path = curDir;	//update path until we get to subNode.Path
                                curDir = curDir + @"\" + intermediateNode.Text;
                                intermediateNode.Type = SSCMVSIPNode.NodeType.Folder;
                                intermediateNode.Image = VSPackage.Folder.ToBitmap();
                                intermediateNode.IsChecked = true;
                                node.AddNodeIfParentExists(ref intermediateNode);
                            }

                            //now that we have added all folders along the way. we have to add the leaf node.
                            node.AddNodeIfParentExists(ref subNode);
                        }
                    }
                }

                // Only reached by projects that passed the cache check above.
                updateProgress++;
            }


            // Done once after all projects, so each ancestor's state is computed from the complete
            // tree.
            foreach (SSCMVSIPNode cnode in checkedInNodes) { //Go through our list of nodes that we silently checked in due to ignore list.
               SetCheckBoxStateOfParentNodes(cnode, cnode.CheckState);
            }
 

			//make sure we don't accidentally add a rootnode that isnt supposed to be there. (its empty)
			if(rootNode != null && rootNode.Nodes != null && rootNode.Nodes.Count > 0){
				// Removes direct children of the root that ended up with no children. The
				// solution-file folder always holds its file, so it stays.
				for(int i = rootNode.Nodes.Count-1;i >= 0;i--){
					SSCMVSIPNode n = rootNode.Nodes[i] as SSCMVSIPNode;
					if (n != null && n.Nodes != null && n.Nodes.Count <= 0)
						rootNode.Nodes.RemoveAt(i);
				}
			}

            // Computed after the sweep, so it is true only when some folder or project node
            // survived.
            bool treeViewWillBeDisplayed = rootNode.Nodes.Count > 0;

            if (alistViewItems.Count > 0)
            {
                // The sort arrows are appended last, so their indexes are Count - 2 and Count - 1.
                // With 12 images already present, they become 12 and 13.
                imageList.Images.Add(VSPackage.sortascend);
                imageList.Images.Add(VSPackage.sortdescend);
                _pendingWindow.UpArrowImageIndex = imageList.Images.Count - 2;
                _pendingWindow.DownArrowImageIndex = imageList.Images.Count - 1;
                // The tree is built only when the root has children, while the list is filled
                // either way. None of these window calls are made when no rows were collected.
                if (treeViewWillBeDisplayed) {
                    _pendingWindow.DoBuildTreeView(rootNodes); 
                }
                Aga.Controls.TimeCounter.Start();
                // The image list is assigned before the rows are added, so their ImageIndex values
                // refer to it.
                _pendingWindow.DoAssignImageListToListView(imageList);
                _pendingWindow.DoAddItemsToListView(alistViewItems);
                // Shows whichever view the window currently has selected.
                if (_pendingWindow.IsShowingTreeView())
                    _pendingWindow.DoShowTreeView();
                else
                    _pendingWindow.DoShowFlatView();
            }

            // Runs whether or not rows were collected. Clearing the status text ends the progress
            // messages set for each project.
            _pendingWindow.DoUpdateButtonsEnabled();
            _pendingWindow.DoSetUpdateText("");
        }

        /// <summary>
        /// Perform any logic that needs to happen in the main, UI thread.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // After the run, clears the updating flags and the window's updating mark, whichever
            // refresh ran last.
            _pendingWindow.UpdatingListView = false;
            _pendingWindow.UpdatingTreeView = false;
            _provider.MarkPendingChangesToolWindowDoneUpdating();
            base.OnRunWorkerCompleted(e);
        }

        /// <summary>
        /// Stores the cache, queues a job and starts the worker when possible. If a run is active,
        /// that run's loop picks the job up. If the provider is inactive or the connection is not
        /// valid, the job waits in the shared queue until a later call starts a run that drains
        /// every queued job in order.
        /// </summary>
        public void QueuePendingChangesUpdate(IVsSolution solution, Hashtable projects, SSCMVSIPCache cache, bool fullRefresh)
        {
            // The solution icon is the shell icon of the solution file. It is loaded only on the
            // first call, and later calls keep it.
            if (_solutionIcon == null)
            {
                // Load it!
                string solutionDir = "";
                string solutionFullName = "";
                string optsFileName = "";
                solution.GetSolutionInfo(out solutionDir, out solutionFullName, out optsFileName);
                _solutionIcon = SystemIconManager.GetFileIcon(solutionFullName, SystemIconManager.IconSize.Small, false);
            }

            SSCMVSIPUpdatePendingChangeJob job =
                new SSCMVSIPUpdatePendingChangeJob(solution, projects, cache, fullRefresh);

            // Stored before the start check below, which reads this cache's connection status. The
            // worker reads this field, not the cache inside the job.
            _solutionCache = cache;

            // Add job to queue and make sure background thread is active
            _queue.Enqueue(job);

            // No new run is requested while _running is true, since the current run's loop will
            // dequeue this job.
            if (_provider.ProviderService.Active && _solutionCache.ConnectionStatus == SSCMVSIPConnectionStatus.validConnection && !_running)
            {
                QueueRunWorkerAsync(solution, projects);
            }
        }


        /// <summary>
        /// Walks from the node's parent up to the top and sets each ancestor from its descendants.
        /// Mixed children give Indeterminate, only unchecked gives Unchecked, only checked gives
        /// Checked, and neither leaves the state as it was. For example, a folder with one Checked
        /// and one Unchecked leaf becomes Indeterminate, and so does every ancestor above it,
        /// because both searches look through folders.
        /// </summary>
        protected void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state)
        {
            for (SSCMVSIPNode parent = node.Parent as SSCMVSIPNode; parent != null; parent = parent.Parent as SSCMVSIPNode)
            {
                bool unchecked1 = DoesParentHaveUnCheckedChildren(parent);
                bool checked1 = DoesParentHaveCheckedChildren(parent);

                if (unchecked1 && checked1)
                    parent.CheckState = CheckState.Indeterminate;
                else if (unchecked1 && !checked1)
                    parent.CheckState = CheckState.Unchecked;
                else if (!unchecked1 && checked1)
                    parent.CheckState = CheckState.Checked;
             }
        }

        /// <summary>
        /// Returns true on the first direct child that is Checked, or the first Folder or Root
        /// child with a Checked descendant. Leaf children in other states count for nothing, and a
        /// node without children gives false.
        /// </summary>
        protected bool DoesParentHaveCheckedChildren(SSCMVSIPNode parent)
        {
            bool anyChecked = false;
            if (parent.Nodes.Count < 1)
                return false;
            foreach (SSCMVSIPNode node in parent.Nodes) {
                if (node.CheckState == CheckState.Checked) {
                    return true;
                }
                if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                {
                    anyChecked = DoesParentHaveCheckedChildren(node);
                }
                if (anyChecked) return anyChecked;
            }
            return anyChecked;
        }


        /// <summary>
        /// Mirror of the check above, looking for Unchecked instead. A leaf in the Indeterminate
        /// state counts as neither checked nor unchecked.
        /// </summary>
        protected bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
        {
            bool anyUnChecked = false;
            if (parent.Nodes.Count < 1)
                return false;
            foreach (SSCMVSIPNode node in parent.Nodes) {
                if (node.CheckState == CheckState.Unchecked) {
                    return true;
                }
                if (node.Type == SSCMVSIPNode.NodeType.Folder || node.Type == SSCMVSIPNode.NodeType.Root)
                {
                    anyUnChecked = DoesParentHaveUnCheckedChildren(node);
                }
                if (anyUnChecked) return anyUnChecked;
            }//End foreach
            return anyUnChecked;
        }
        #endregion
    }
}
