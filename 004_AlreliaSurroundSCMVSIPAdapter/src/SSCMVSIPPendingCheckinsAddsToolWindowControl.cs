using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The same set of pending files lives in both views at once; only one is visible, chosen by
    /// the Tree View and Flat View toolbar toggles.
    /// </summary>
    public class SSCMVSIPPendingCheckinsAddsToolWindowControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Installed as the list view's ListViewItemSorter in the constructor;
        /// _listViewColumn_Click changes its SortColumn and Order and then asks the list to
        /// re-sort.
        /// </summary>
        private SSCMVSIPListViewColumnSorter _columnSorter;
        /// <summary>
        /// Created in Init and null until then; the real nodes live in its InnerModel, which every
        /// method reaches by casting to TreeModel, while the wrapper only supplies sorting.
        /// </summary>
        private SortedTreeModel _model;
        /// <summary>
        /// Passed to the update object when that object is created, and used by the command
        /// handlers to run check in, undo, differences, open and the advanced dialog.
        /// </summary>
        private SSCMVSIPProvider _provider;
        /// <summary>
        /// Created lazily by the first RefreshThread or RefreshThreadPartial call and reused for
        /// every later request.
        /// </summary>
        private SSCMVSIPUpdatePendingChangesThread _updateThread;
        /// <summary>
        /// Set by the view-switch click handlers only for the duration of the switch; exposed
        /// publicly so outside code can raise it too.
        /// </summary>
        private bool _updatingTreeView = false;
        /// <summary>
        /// While true, _listView_ItemChecked ignores check changes instead of copying them into the
        /// tree, which lets code fill or switch the list without echoing state back.
        /// </summary>
        private bool _updatingListView = false;
        /// <summary>
        /// Flipped by the Options menu item and handed to ExecCommitChanges when checking in.
        /// </summary>
        private bool _keepAllCheckedOut = false;
        private bool _initialized = false;

        /// <summary>
        /// Indexes of the up and down arrow images shown on the sorted list column header; set from
        /// outside and used only in _listViewColumn_Click.
        /// </summary>
        private int _upArrowImageIndex;
        private int _downArrowImageIndex;

        /// <summary>
        /// Visibility snapshot taken by DoMarkAsUpdating(true) and restored by
        /// DoMarkAsUpdating(false).
        /// </summary>
        private bool _treeViewShowing = false;
        private bool _listViewShowing = false;
        private bool _commentShowing = false;

        /// <summary>
        /// InitializeComponent must run first because it creates the controls wired here; both
        /// views' double-click opens the selected file through buttonOpen_Click.
        /// </summary>
        public SSCMVSIPPendingCheckinsAddsToolWindowControl()
        {
            InitializeComponent();
            _listView.ColumnClick += new ColumnClickEventHandler(_listViewColumn_Click);
            _treeView.ColumnClicked += new EventHandler<TreeColumnEventArgs>(_treeViewColumn_Click);
            _columnSorter = new SSCMVSIPListViewColumnSorter();
            // From here on every item added to the list is placed according to _columnSorter.
            _listView.ListViewItemSorter = _columnSorter;
            _listView.DoubleClick += new EventHandler(DoubleClickedItem);
            _treeView.DoubleClick += new EventHandler(DoubleClickedItem);
        }

        /// <summary>
        /// Read only by buttonCheckIn_Click; the menu handler toggles it.
        /// </summary>
        public bool KeepAllCheckedOut
        {
            get { return _keepAllCheckedOut; }
            set { _keepAllCheckedOut = value; }
        }

        public bool UpdatingTreeView
        {
            get { return _updatingTreeView; }
            set { _updatingTreeView = value; }
        }

        /// <summary>
        /// Checked by _listView_ItemChecked to decide whether a list check should be mirrored into
        /// the tree.
        /// </summary>
        public bool UpdatingListView
        {
            get { return _updatingListView; }
            set { _updatingListView = value; }
        }

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        /// <summary>
        /// Exposes the inner list view so callers can reach its items and image lists directly.
        /// </summary>
        public ListView ListView
        {
            get
            {
                return _listView;
            }
        }

        public int UpArrowImageIndex
        {
            get { return _upArrowImageIndex; }
            set { _upArrowImageIndex = value; }
        }

        public int DownArrowImageIndex
        {
            get { return _downArrowImageIndex; }
            set { _downArrowImageIndex = value; }
        }

        /// <summary>
        /// Each delegate matches the signature of one Do* method so that method can pass itself to
        /// Invoke and run again on the UI thread.
        /// </summary>
        private delegate void AddIconToListViewImageList(Icon icon);
        private delegate void AddItemToListView(SSCMVSIPListViewItem item);
        private delegate void AddNodeToTreeView(SSCMVSIPNode node);
        internal delegate void AppendItemsToListView(List<SSCMVSIPListViewItem> list, ImageList imageList);
        internal delegate void AssignImageListToListView(ImageList list);
        internal delegate void BuildTreeView(List<List<SSCMVSIPNode>> list);
        internal delegate void ClearListView();
        internal delegate void ClearTreeView();
        internal delegate void ExpandTreeView();
        internal delegate void MarkAsUpdating(bool flag);
        internal delegate void RemoveListViewItemsForNode(SSCMVSIPNode rootNode);
        internal delegate void SetUpdateText(string text);
        internal delegate void ShowFlatViewDelegate();
        internal delegate void ShowTreeViewDelegate();
        internal delegate void UpdateButtonsEnabled();
        internal delegate void AddItemsToListView(List<SSCMVSIPListViewItem> list);
        /// <summary>
        /// Same marshalling pattern as every Do* method here: off the UI thread it calls Invoke,
        /// which blocks until the UI thread has run the same method, and on the UI thread it does
        /// the work directly.
        /// </summary>
        internal void DoAssignImageListToListView(ImageList list)
        {
            if (this.InvokeRequired)
            {
                AssignImageListToListView d = new AssignImageListToListView(DoAssignImageListToListView);
                this.Invoke(d, new object[] { list });
            }
            else
            {
                // DoAddIconToListViewImageList adds to this list, so it must be assigned first.
                _listView.SmallImageList = list;
            }
        }

        /// <summary>
        /// Adds a single item; BeginUpdate and EndUpdate suppress repainting during the insert.
        /// </summary>
        private void DoAddItemToListView(SSCMVSIPListViewItem item)
        {
            if (this.InvokeRequired)
            {
                AddItemToListView d = new AddItemToListView(DoAddItemToListView);
                this.Invoke(d, new object[] { item });
            }
            else
            {
                _listView.BeginUpdate();
                _listView.Items.Add(item);
                _listView.EndUpdate();
            }
        }

        /// <summary>
        /// Not marshalled, so it must be called on the UI thread; it switches off every command and
        /// leaves a placeholder row in the list.
        /// </summary>
        public void AddUpdatingToListView()
        {
            DisableAll();
            _listView.BeginUpdate();
            // The placeholder has no TwinNode, so the command handlers, which dereference
            // TwinNode, expect the list to be replaced before use.
            SSCMVSIPListViewItem item = new SSCMVSIPListViewItem();
            item.Text = "Updating...";
            _listView.Items.Add(item);
            _listView.EndUpdate();
        }

        /// <summary>
        /// Requires Init to have created the model; the placeholder becomes an extra top-level node
        /// next to any existing ones.
        /// </summary>
        public void AddUpdatingToTreeView()
        {
            DisableAll();
            SSCMVSIPNode node = new SSCMVSIPNode("Updating...");
            _treeView.BeginUpdate();
            (_model.InnerModel as TreeModel).Nodes.Add(node);
            _treeView.EndUpdate();
            // Forces an immediate repaint so the placeholder shows even while the UI thread stays
            // busy.
            _treeView.Refresh();
        }

        /// <summary>
        /// Also disables the view toggles; DoUpdateButtonsEnabled is what turns them back on.
        /// </summary>
        private void DisableAll()
        {
            buttonCommitChanges.Enabled = false;
            buttonDifferences.Enabled = false;
            buttonUndoCheckOut.Enabled = false;
            toolStripMenuItemDifferences.Enabled = false;
            toolStripMenuItemUndoCheckOut.Enabled = false;
            toolStripMenuItemOpen.Enabled = false;
            buttonShowFlatView.Enabled = false;
            buttonShowTreeView.Enabled = false;
        }

        /// <summary>
        /// Adds the node as a new top-level entry of the inner model, not under the existing root.
        /// </summary>
        private void DoAddNodeToTreeView(SSCMVSIPNode node)
        {
            if (this.InvokeRequired)
            {
                AddNodeToTreeView d = new AddNodeToTreeView(DoAddNodeToTreeView);
                this.Invoke(d, new object[] { node });
            }
            else
            {
                _treeView.BeginUpdate();

                (_model.InnerModel as TreeModel).Nodes.Add(node);
                
                _treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Replaces the list contents: existing items are cleared first, then every item in the
        /// list is added in order.
        /// </summary>
        internal void DoAddItemsToListView(List<SSCMVSIPListViewItem> list)
        {
            if (this.InvokeRequired)
            {
                AddItemsToListView d = new AddItemsToListView(DoAddItemsToListView);
                this.Invoke(d, new object[] { list });
            }
            else
            {
                _listView.BeginUpdate();

                _listView.Items.Clear();
                // Restored each time because AddUpdatingToListView can leave a plain placeholder
                // row in the list.
                _listView.CheckBoxes = true;                

                _listView.SuspendLayout();
                // The list is hidden while it is filled and this method does not show it again.
                _listView.Visible = false;

                foreach (SSCMVSIPListViewItem item in list)
                {
                    _listView.Items.Add(item);
                }

                _listView.PerformLayout();

                _listView.EndUpdate();
            }
        }

        /// <summary>
        /// Requires SmallImageList to be set, normally by DoAssignImageListToListView, since it
        /// adds straight into that list.
        /// </summary>
        private void DoAddIconToListViewImageList(Icon icon)
        {
            if (this.InvokeRequired)
            {
                AddIconToListViewImageList d = new AddIconToListViewImageList(DoAddIconToListViewImageList);
                this.Invoke(d, new object[] { icon });
            }
            else
            {
                _listView.SmallImageList.Images.Add(icon);
            }
        }

        internal void DoClearListView()
        {
            if (this.InvokeRequired)
            {
                ClearListView d = new ClearListView(DoClearListView);
                this.Invoke(d, new object[] {});
            }
            else
            {
                _listView.BeginUpdate();
                _listView.Items.Clear();
                _listView.EndUpdate();
            }
        }

        /// <summary>
        /// Empties the tree by clearing the inner model's top-level nodes; requires Init.
        /// </summary>
        internal void DoClearTreeView()
        {
            if (this.InvokeRequired)
            {
                ClearTreeView d = new ClearTreeView(DoClearTreeView);
                this.Invoke(d, new object[] { });
            }
            else
            {
                _treeView.BeginUpdate();
                (_model.InnerModel as TreeModel).Nodes.Clear();
                _treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Builds a single-rooted tree from groups of nodes: the first node of the first group
        /// becomes the root, and every node in each later group is attached under that root only if
        /// it has leaf children. For example, with groups [R], [A, B], [C] where A and C contain
        /// files and B does not, R ends up with children A and C, both marked checked and given the
        /// folder image. The new root then replaces the whole model and every level is expanded.
        /// </summary>
        internal void DoBuildTreeView(List<List<SSCMVSIPNode>> list)
        {
            if (this.InvokeRequired)
            {
                BuildTreeView d = new BuildTreeView(DoBuildTreeView);
                this.Invoke(d, new object[] { list });
            }
            else
            {
                int count = 0;
                SSCMVSIPNode tempRootNode = null;
                foreach (List<SSCMVSIPNode> pfl in list)
                {
                    if (count == 0)
                    {
                        // Only the first element of the first group is read; the rest of that
                        // group is ignored.
                        tempRootNode = pfl[0]; // path root
                    }
                    else
                    {
                        for (int i = 0; i < pfl.Count; i++ )
                        {
                            SSCMVSIPNode node = pfl[i];
                            // Groups whose nodes hold no files are skipped so empty folders never
                            // appear.
                            if (node.HasChildLeafs())
                            {
                                // Starts every kept folder checked, so by default all pending
                                // files are selected for check-in.
                                node.IsChecked = true;
                                node.Image = VSPackage.Folder.ToBitmap();
                                tempRootNode.Nodes.Add(node);
                            }
                        }
                    }
                    count++;
                }
                // Clear and add are done inside one BeginUpdate/EndUpdate so the view repaints
                // once with the finished tree.
                _treeView.BeginUpdate();
                (_model.InnerModel as TreeModel).Nodes.Clear();
                (_model.InnerModel as TreeModel).Nodes.Add(tempRootNode);
                _treeView.ExpandAll();
                _treeView.EndUpdate();
            }
        }

        /// <summary>
        /// UI-thread entry point for switching to the tree; the private ShowTreeView does the work.
        /// </summary>
        internal void DoShowTreeView()
        {
            if (this.InvokeRequired)
            {
                ShowTreeViewDelegate d = new ShowTreeViewDelegate(DoShowTreeView);
                this.Invoke(d);
            }
            else
            {
                ShowTreeView();
            }
        }

        internal void DoShowFlatView()
        {
            if (this.InvokeRequired)
            {
                ShowTreeViewDelegate d = new ShowTreeViewDelegate(DoShowFlatView);
                this.Invoke(d);
            }
            else
            {
                ShowFlatView();
            }
        }

        /// <summary>
        /// Recomputes the enabled state of every command from the visible view, its check boxes and
        /// its selection; the view toggles are always re-enabled. Tree and flat branches use
        /// different tests: the tree looks at node Property and Type, the list at FileIsNew.
        /// </summary>
        internal void DoUpdateButtonsEnabled()
        {
            if (this.InvokeRequired)
            {
                UpdateButtonsEnabled d = new UpdateButtonsEnabled(DoUpdateButtonsEnabled);
                this.Invoke(d);
            }
            else
            {
                buttonShowFlatView.Enabled = true;
                buttonShowTreeView.Enabled = true;

                // The toggle state, not actual control visibility, decides which view's selection
                // is used.
                if (buttonShowTreeView.Checked)
                {
                    if ((_model.InnerModel as TreeModel).Nodes.Count > 0)
                    {
                        // Must check all nodes to determine if an item has been checked
                        buttonCommitChanges.Enabled = false;
                        SSCMVSIPNode rootNode =
                            (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
                        // Commit is on only when the root has at least one checked descendant,
                        // found by HasCheckedChildren.
                        if (rootNode != null)
                        {
                            if (rootNode.HasCheckedChildren())
                            {
                                buttonCommitChanges.Enabled = true;
                            }
                        }

                        buttonUndoCheckOut.Enabled = false;
                        toolStripMenuItemUndoCheckOut.Enabled = false;
                        // Undo is on if any selected node is checked out; the loop stops at the
                        // first such node.
                        if (_treeView.SelectedNodes.Count > 0)
                        {
                            for (int i = 0; i < _treeView.SelectedNodes.Count; i++)
                            {
                                SSCMVSIPNode node =
                                    (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[i])) as SSCMVSIPNode;
                                if (node != null)
                                {
                                    if (node.Property == NodeProperty.CheckedOut)
                                    {
                                        buttonUndoCheckOut.Enabled = true;
                                        toolStripMenuItemUndoCheckOut.Enabled = true;
                                        break;
                                    }
                                }
                            }
                        }

                        buttonDifferences.Enabled = false;
                        toolStripMenuItemDifferences.Enabled = false;
                        toolStripMenuItemOpen.Enabled = false;
                        // The first test is implied by the second, so this holds only for exactly
                        // one selected node.
                        if ((_treeView.SelectedNodes.Count > 0) && (_treeView.SelectedNodes.Count == 1))
                        {
                            SSCMVSIPNode node =
                                (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
                            if (node != null)
                            {
                                // Open needs a file, not a folder; Differences additionally needs
                                // the file to be checked out, so a leaf waiting to be added can be
                                // opened but not compared.
                                if (node.Type == SSCMVSIPNode.NodeType.Leaf)
                                {
                                    if (node.Property == NodeProperty.CheckedOut)
                                    {
                                        buttonDifferences.Enabled = true;
                                        toolStripMenuItemDifferences.Enabled = true;
                                    }
                                    toolStripMenuItemOpen.Enabled = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no nodes at all, Differences and Open are switched on, while Commit
                        // and Undo keep whatever state they already had.
                        buttonDifferences.Enabled = true;
                        toolStripMenuItemDifferences.Enabled = true;
                        toolStripMenuItemOpen.Enabled = true;
                    }
                }
                else
                {
                    // Must check all nodes to determine if an item has been checked
                    bool someonechecked = false;

                    // Commit is enabled if any list item is checked, regardless of selection.
                    foreach (SSCMVSIPListViewItem item in _listView.Items)
                    {
                        if (item.Checked)
                        {
                            someonechecked = true;
                            break;
                        }
                    }

                    buttonCommitChanges.Enabled = someonechecked;
                    buttonUndoCheckOut.Enabled = false;
                    toolStripMenuItemUndoCheckOut.Enabled = false;
                    if (_listView.SelectedItems.Count > 0)
                    {
                        // Undo is on if any selected item is an existing file rather than a new
                        // one.
                        foreach (SSCMVSIPListViewItem item in _listView.SelectedItems)
                        {
                            if (!item.FileIsNew)
                            {
                                buttonUndoCheckOut.Enabled = true;
                                toolStripMenuItemUndoCheckOut.Enabled = true;
                                break;
                            }
                        }
                    }

                    buttonDifferences.Enabled = false;
                    toolStripMenuItemDifferences.Enabled = false;
                    // Differences needs exactly one selected existing file; Open is only switched
                    // on here and otherwise keeps its previous state in the flat branch.
                    if (_listView.SelectedItems.Count == 1)
                    {
                        SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
                        if (item != null)
                        {
                            if (!item.FileIsNew)
                            {
                                buttonDifferences.Enabled = true;
                                toolStripMenuItemDifferences.Enabled = true;
                                toolStripMenuItemOpen.Enabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before the first refresh; the update object is built with the provider
        /// value current at that moment, and a later call does not change what that object holds.
        /// </summary>
        public void SetProvider(SSCMVSIPProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Creates the tree model, hides the comment area, disables the commit-related buttons and
        /// shows the tree view; call once before using any tree method.
        /// </summary>
        public void Init()
        {
            _model = new SortedTreeModel(new TreeModel());
            _treeView.Model = _model;

            // Set the comment toggle button to false since we always hide on launch
            toolStripButtonComments.Checked = false;
            labelComments.Hide();
            textBoxComments.Hide();

            // Disable buttons since we don't have files
            buttonCommitChanges.Enabled = false;
            buttonDifferences.Enabled = false;
            buttonUndoCheckOut.Enabled = false;

            ShowTreeView();
        }

        /// <summary>
        /// Empties both views and then refreshes the buttons, which, with an empty tree in tree
        /// view, enables Differences and Open.
        /// </summary>
        public void ResetControl()
        {
            DoClearTreeView();
            DoClearListView();
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Creates the update object on demand and passes it the request with the final flag true;
        /// RefreshThreadPartial is identical except for passing false.
        /// </summary>
        public void RefreshThread(IVsSolution sol, Hashtable prj, SSCMVSIPCache cache)
        {
            if (_updateThread == null)
            {
                CreateBackgroundUpdateThread();
            }
            // Guards the call in case creation did not produce an object.
            if (_updateThread != null)
            {
                _updateThread.QueuePendingChangesUpdate(sol, prj, cache, true);
            }
        }

        public void RefreshThreadPartial(IVsSolution sol, Hashtable prj, SSCMVSIPCache cache)
        {
            if (_updateThread == null)
            {
                CreateBackgroundUpdateThread();
            }
            if (_updateThread != null)
            {
                _updateThread.QueuePendingChangesUpdate(sol, prj, cache, false);
            }
        }

        private void CreateBackgroundUpdateThread()
        {
            _updateThread = new SSCMVSIPUpdatePendingChangesThread(_provider, this);
        }

        /// <summary>
        /// Reports the toggle button, which ShowTreeView and ShowFlatView keep in step with the
        /// visible view.
        /// </summary>
        public bool IsShowingTreeView()
        {
            return buttonShowTreeView.Checked;
        }

        /// <summary>
        /// Both views sit in the same panel; docking the hidden one to None and the shown one to
        /// Fill lets the visible view take the whole panel. Setting both toggles makes them act as
        /// a pair, since CheckOnClick alone would let a click uncheck the current button.
        /// </summary>
        private void ShowTreeView()
        {            
            _listView.Hide();
            _treeView.Visible = true;
            _listView.Dock = DockStyle.None;
            _treeView.Dock = DockStyle.Fill;
            buttonShowTreeView.Checked = true;
            buttonShowFlatView.Checked = false;
        }

        private void ShowFlatView()
        {            
            _treeView.Hide();
            _listView.Visible = true;
            _treeView.Dock = DockStyle.None;
            _listView.Dock = DockStyle.Fill;
            buttonShowFlatView.Checked = true;
            buttonShowTreeView.Checked = false;
        }
        
        /// <summary>
        /// Applies the state to the node and every descendant. Only childless nodes copy it into
        /// their twin list item, so for a folder F with files a and b, checking F sets F, a and b
        /// to Checked and ticks the list items of a and b. Writing TwinItem.Checked raises the
        /// list's ItemChecked event, which is why both callers detach _listView_ItemChecked first.
        /// </summary>
        private void SetCheckBoxStateOfNodeRecursively(SSCMVSIPNode node, CheckState state)
        {
            if (node.Nodes.Count < 1)
            {                
                node.CheckState = state;

                if (node.TwinItem != null)
                {
                    node.TwinItem.Checked = (node.CheckState == CheckState.Checked);
                }
            }
            else
            {
                node.CheckState = state;

                foreach (SSCMVSIPNode child in node.Nodes)
                {
                    SetCheckBoxStateOfNodeRecursively(child, state);
                }
            }
        }

        /// <summary>
        /// Walks from the node's parent to the top; each ancestor becomes Checked when nothing
        /// below it is unchecked and Indeterminate otherwise. An ancestor is never set to Unchecked
        /// here, so unchecking every file in a folder leaves the folder Indeterminate. The state
        /// argument is not consulted.
        /// </summary>
        private void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state)
        {
            SSCMVSIPNode parent = node.Parent as SSCMVSIPNode;
            while (parent != null)
            {
                if (DoesParentHaveUnCheckedChildren(parent))
                    parent.CheckState = CheckState.Indeterminate;
                else
                    parent.CheckState = CheckState.Checked;

                parent = parent.Parent as SSCMVSIPNode;
            }
        }

        /// <summary>
        /// Returns true if any direct child is Unchecked, or if a Folder or PathFolderRoot child
        /// has an unchecked descendant; Indeterminate children only count through that recursion. A
        /// node with no children returns false.
        /// </summary>
        private bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
        {
            bool UnCheckedChildren = false;

            if (parent.Nodes.Count < 1)
                return false;

            foreach (SSCMVSIPNode child in parent.Nodes)
            {
                if (child.CheckState == CheckState.Unchecked)
                    return true;
                else if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.PathFolderRoot)
                {
                    UnCheckedChildren = DoesParentHaveUnCheckedChildren(child);
                    if (UnCheckedChildren)
                        return true;
                }
            }

            return UnCheckedChildren;
        }

        /// <summary>
        /// Collects the full paths of checked leaves under rootNode: checked-out files go to
        /// listOfCheckins and all others to listOfAdds. Non-leaf or unchecked nodes are only
        /// descended into. For example, a checked leaf with Path C:\src and Text a.cs that is
        /// checked out adds C:\src\a.cs to listOfCheckins. A null root adds nothing.
        /// </summary>
        public void GetListOfSelectedFiles(SSCMVSIPNode rootNode, ref List<string> listOfCheckins, ref List<string> listOfAdds)
        {
            if (rootNode == null)
                return;

            if ((rootNode.Nodes.Count < 1) && (rootNode.Type == SSCMVSIPNode.NodeType.Leaf) && (rootNode.CheckState == CheckState.Checked))
            {
                if(rootNode.Property == NodeProperty.CheckedOut)
                    listOfCheckins.Add(rootNode.Path + "\\" + rootNode.Text);
                else
                    listOfAdds.Add(rootNode.Path + "\\" + rootNode.Text);
            }
            else
            {
                foreach (SSCMVSIPNode child in rootNode.Nodes)
                {
                    GetListOfSelectedFiles(child, ref listOfCheckins, ref listOfAdds);
                }
            }
        }

        /// <summary>
        /// The switch runs synchronously, so the flag is raised only while ShowTreeView executes.
        /// </summary>
        private void buttonShowTreeView_Click(object sender, EventArgs e)
        {
            _updatingTreeView = true;
            ShowTreeView();            
            _updatingTreeView = false;
        }

        private void buttonShowFlatView_Click(object sender, EventArgs e)
        {
            _updatingListView = true;
            ShowFlatView();            
            _updatingListView = false;
        }


        /// <summary>
        /// Builds two project-keyed tables from the checked list items: tbl1 holds files to add and
        /// tbl2 files to check in, each value a list of paths. The list's checked items are the
        /// source in both views, because tree checks are mirrored into twin items. For an existing
        /// file, its binary child files go to the add table and other children to the check-in
        /// table; new files take all their existing children into the add table.
        /// </summary>
        private void buttonCheckIn_Click(object sender, EventArgs e)
        {
            Hashtable tbl1 = new Hashtable();
            Hashtable tbl2 = new Hashtable();

            bool notexist = false;

            foreach (SSCMVSIPListViewItem item in _listView.CheckedItems)
            {
                SSCMVSIPNode twinNode = item.TwinNode;
                // The path comes from the twin node, so every checked item must have a TwinNode.
                String filename = twinNode.Path + "\\" + twinNode.Text;
                FileInfo f1 = new FileInfo(filename);

                // check to make sure file exists
                if (!f1.Exists)
                {
                    notexist = true;
                    continue;
                }

                if (item.FileIsNew)
                {
                    List<string> n1 = null;

                    // Hashtable keys are the item's Project objects, so files from the same
                    // project share one list.
                    if (tbl1.Contains(item.Project))
                        n1 = tbl1[item.Project] as List<string>;
                    else
                    {
                        n1 = new List<string>();
                        tbl1.Add(item.Project, n1);
                    }

                    n1.Add(filename);

                    if (item.ChildFiles != null)
                    {
                        foreach (string s in item.ChildFiles)
                        {
                            FileInfo fc = new FileInfo(s);

                            // Child files that do not exist are dropped without raising the
                            // missing-file message.
                            if (fc.Exists)
                            {
                                n1.Add(s);
                            }
                        }
                    }
                }
                else
                {
                    List<string> n1 = null;

                    if (tbl2.Contains(item.Project))
                        n1 = tbl2[item.Project] as List<string>;
                    else
                    {
                        n1 = new List<string>();
                        tbl2.Add(item.Project, n1);
                    }

                    List<string> n2 = null;

                    // An add list is created for the project even when no child ends up in it, so
                    // tbl1 can contain empty lists.
                    if (tbl1.Contains(item.Project))
                        n2 = tbl1[item.Project] as List<string>;
                    else
                    {
                        n2 = new List<string>();
                        tbl1.Add(item.Project, n2);
                    }

                    n1.Add(filename);

                    if (item.ChildFiles != null)
                    {
                        foreach (string s in item.ChildFiles)
                        {
                            FileInfo fc = new FileInfo(s);

                            if (fc.Exists)
                            {
                                // The solution cache decides per child: binary children go to the
                                // add list and all others join the check-in list.
                                if (_provider.ProviderService.SolutionCache.GetControlStatusForFile(s) == SSCM_control_status.scc_cs_binary)
                                {
                                    n2.Add(s);
                                }
                                else
                                {
                                    n1.Add(s);
                                }
                            }
                        }
                    }
                }
            }

            // display error if some files did not exist on disk
            if (notexist)
                MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.", "Surround SCM", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // 1. check in our checked out items
            if (tbl2.Count > 0 || tbl1.Count > 0)
            {
                // Check-ins are passed before adds; the control's window handle, the
                // keep-checked-out option and the comment text go along with them.
                _provider.ExecCommitChanges(this.Handle, tbl2, tbl1, KeepAllCheckedOut, textBoxComments.Text, true);
            }
            
            // The comment box is cleared whether or not anything was committed.
            textBoxComments.Clear();
            tbl2.Clear();
            tbl1.Clear();

            // Re-applies the current view's layout after the commit.
            if (buttonShowTreeView.Checked)
            {
                ShowTreeView();
            }
            else
            {
                ShowFlatView();            
            }
        }

        /// <summary>
        /// Collects paths of selected existing files plus their child files and passes them to the
        /// provider, even when none were found. In tree view any selected node whose twin is an
        /// existing file counts; in flat view the item must also be checked.
        /// </summary>
        private void buttonUndoCheckOut_Click(object sender, EventArgs e)
        {
            List<string> itemstoback = new List<string>();

            if (buttonShowTreeView.Checked)
            {
                for (int i = 0; i < _treeView.SelectedNodes.Count; i++)
                {
                    SSCMVSIPNode node =
                        (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[i])) as SSCMVSIPNode;
                    if (node != null)
                    {
                        SSCMVSIPListViewItem item = node.TwinItem;
                        if (item != null)
                        {
                            if(!item.FileIsNew)
                            {
                                itemstoback.Add(node.Path + "\\" + node.Text);
                                // Child files are added without checking that they exist on disk.
                                if (item.ChildFiles != null)
                                {
                                    foreach (string s in item.ChildFiles)
                                    {
                                        itemstoback.Add(s);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (SSCMVSIPListViewItem item in _listView.SelectedItems)
                {
                    // Unlike the tree branch, a selected but unchecked list item is left out.
                    if (!item.FileIsNew && item.Checked)
                    {
                        SSCMVSIPNode twinNode = item.TwinNode as SSCMVSIPNode;
                        itemstoback.Add(twinNode.Path + "\\" + twinNode.Text);
                        if (item.ChildFiles != null)
                        {
                            foreach (string s in item.ChildFiles)
                            {
                                itemstoback.Add(s);
                            }
                        }
                    }
                }
            }

            _provider.ExecUndoCheckOut(this.Handle, itemstoback);

            itemstoback.Clear();
        }

        /// <summary>
        /// Compares one file only: nothing happens unless exactly one existing, non-new file is
        /// selected.
        /// </summary>
        private void buttonDifferences_Click(object sender, EventArgs e)
        {
            if (buttonShowTreeView.Checked)
            {
                if (_treeView.SelectedNodes.Count == 1)
                {
                    SSCMVSIPNode node =
                        (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
                    if (node != null)
                    {
                        if (node.TwinItem != null)
                        {
                            if (!node.TwinItem.FileIsNew)
                            {
                                _provider.ExecDifferences(node.Path + "\\" + node.Text);
                            }
                        }
                    }
                }
            }
            else
            {
                if (_listView.SelectedItems.Count == 1)
                {
                    SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
                    if (item != null)
                    {
                        SSCMVSIPNode twinNode = item.TwinNode;
                        if (twinNode != null)
                        {
                            if (!item.FileIsNew)
                            {
                                _provider.ExecDifferences(twinNode.Path + "\\" + twinNode.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the single selected file through the shell's OpenDocumentViaProject with the
        /// primary logical view and brings its frame to the front. Also runs on double-click and
        /// from the context menu. Any exception is caught and only reported as a line in the
        /// provider's output window.
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            try
            {
                IVsUIShellOpenDocument ishlldoc = _provider.GetUIShellOpenDocument();
                IVsWindowFrame wndFrm;
                Guid logView = VSConstants.LOGVIEWID_Primary;
                Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP;
                IVsUIHierarchy ppHier;
                UInt32 itemId;

                if (buttonShowTreeView.Checked)
                {
                    if (_treeView.SelectedNodes.Count == 1)
                    {
                        SSCMVSIPNode node =
                            (_model.InnerModel as TreeModel).FindNode(_treeView.GetPath(_treeView.SelectedNodes[0])) as SSCMVSIPNode;
                        if (node != null)
                        {
                            // In the tree any node with a twin list item qualifies; the node type
                            // is not checked here.
                            if (node.TwinItem != null)
                            {
                                StringBuilder path = new StringBuilder(node.Path);
                                path.Append("\\");
                                path.Append(node.Text);

                                ishlldoc.OpenDocumentViaProject(path.ToString(), ref logView, out ppSP, out ppHier, out itemId, out wndFrm);
                                if (wndFrm != null)
                                {
                                    wndFrm.Show();
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_listView.SelectedItems.Count == 1)
                    {
                        SSCMVSIPListViewItem item = _listView.SelectedItems[0] as SSCMVSIPListViewItem;
                        if (item != null)
                        {
                            SSCMVSIPNode twinNode = item.TwinNode;
                            if (twinNode != null)
                            {
                                StringBuilder path = new StringBuilder(twinNode.Path);
                                path.Append("\\");
                                path.Append(twinNode.Text);

                                ishlldoc.OpenDocumentViaProject(path.ToString(), ref logView, out ppSP, out ppHier, out itemId, out wndFrm);
                                if (wndFrm != null)
                                {
                                    wndFrm.Show();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                SSCMVSIPOutputToolWindow owin = _provider.OutputWindow;
                owin.AppendMessage("Unable to open file in editor: unknown error");
                owin.AppendNewLine();
            }
        }

        /// <summary>
        /// CheckOnClick flips Checked before Click fires, so Checked already holds the new state.
        /// </summary>
        private void toolStripButtonComments_Click(object sender, EventArgs e)
        {
            if (toolStripButtonComments.Checked)
            {
                labelComments.Show();
                textBoxComments.Show();
            }
            else
            {
                labelComments.Hide();
                textBoxComments.Hide();
            }
        }

        /// <summary>
        /// Reads the node's state after the check box changed it and normalises it: Indeterminate
        /// becomes Unchecked, Unchecked becomes Checked, and Checked stays Checked. That state is
        /// then pushed to the subtree, the twin list items and the ancestors.
        /// </summary>
        private void _treeView_NodeChecked(object sender, TreePathEventArgs e)
        {
            SSCMVSIPNode node = (_model.InnerModel as TreeModel).FindNode(e.Path) as SSCMVSIPNode;

            if (node != null)
            {
                CheckState state = node.CheckState;
                if (state == CheckState.Indeterminate)
                    state = CheckState.Unchecked;
                else if (state == CheckState.Unchecked)
                    state = CheckState.Checked;

                _treeView.BeginUpdate();
                _listView.BeginUpdate();

                // Detached so that ticking twin list items inside
                // SetCheckBoxStateOfNodeRecursively does not run _listView_ItemChecked and write
                // back into the tree mid-update.
                _listView.ItemChecked -= _listView_ItemChecked;

                SetCheckBoxStateOfNodeRecursively(node, state);
                SetCheckBoxStateOfParentNodes(node, state);

                _listView.ItemChecked += _listView_ItemChecked;

                _listView.EndUpdate();
                _treeView.EndUpdate();

            }

            // Runs even if the path matched no node, so the buttons always reflect the new checks.
            DoUpdateButtonsEnabled();

            _listView.EndUpdate();
        }

        /// <summary>
        /// Copies a list check into the twin node and its subtree, then fixes the ancestors;
        /// skipped while UpdatingListView is set. Buttons are refreshed in every case.
        /// </summary>
        private void _listView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!UpdatingListView)
            {
                SSCMVSIPListViewItem item = e.Item as SSCMVSIPListViewItem;

                if (item != null)
                {
                    // Checked list items map to Checked and unchecked ones to Unchecked; the list
                    // never yields Indeterminate.
                    CheckState state = CheckState.Checked;

                    if (!item.Checked)
                    {
                        state = CheckState.Unchecked;
                    }

                    SSCMVSIPNode twinNode = item.TwinNode;

                    if (twinNode != null)
                    {
                        _treeView.BeginUpdate();
                        _listView.BeginUpdate();

                        // Detached for the same reason as in _treeView_NodeChecked: the recursive
                        // update sets the twin item's Checked again.
                        _listView.ItemChecked -= _listView_ItemChecked;

                        SetCheckBoxStateOfNodeRecursively(twinNode, state);
                        SetCheckBoxStateOfParentNodes(twinNode, state);
                        
                        _listView.ItemChecked += _listView_ItemChecked;

                        _listView.EndUpdate();
                        _treeView.EndUpdate();
                    }
                }
            }

            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// The menu item's own CheckOnClick flips its check mark while this flips the field; both
        /// start false, so they move together.
        /// </summary>
        private void keepAllCheckedOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            KeepAllCheckedOut = !KeepAllCheckedOut;
        }

        private void _listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        private void _treeView_SelectionChanged(object sender, EventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Does nothing until SetProvider has supplied a provider.
        /// </summary>
        private void advancedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_provider != null)
            {
                _provider.ExecDisplayAdvancedDialog(this.Handle, SSCMVSIPCommandType.cmdCheckIn);
            }
        }

        /// <summary>
        /// Toggles the clicked column between Descending and Ascending, where an unsorted column
        /// becomes Ascending. A fresh comparer built from the header text and order is then handed
        /// to the SortedTreeModel, which uses it to order the nodes.
        /// </summary>
        protected void _treeViewColumn_Click(object sender, TreeColumnEventArgs e)
        {
            TreeColumn col = e.Column;

            if (col.SortOrder == SortOrder.Ascending)
            {
                col.SortOrder = SortOrder.Descending;
            }
            else
            {
                col.SortOrder = SortOrder.Ascending;
            }

            (_treeView.Model as SortedTreeModel).Comparer = new SSCMVSIPTreeViewColumnSorter(col.Header, col.SortOrder);
        }

        /// <summary>
        /// Clicking the current sort column reverses the order; clicking another column makes it
        /// the sort column in ascending order.
        /// </summary>
        protected void _listViewColumn_Click(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == _columnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (_columnSorter.Order == SortOrder.Ascending)
                {
                    _columnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    _columnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                _columnSorter.SortColumn = e.Column;
                _columnSorter.Order = SortOrder.Ascending;
            }

            if (_columnSorter.Order == SortOrder.Ascending)
            {
                // The header whose DisplayIndex equals the sort column shows the up arrow and
                // every other header gets -1, meaning no image.
                foreach (ColumnHeader col in _listView.Columns)
                {
                    if (col.DisplayIndex == _columnSorter.SortColumn)
                        col.ImageIndex = _upArrowImageIndex;
                    else
                        col.ImageIndex = -1;
                }
            }
            else if (_columnSorter.Order == SortOrder.Descending)
            {
                foreach (ColumnHeader col in _listView.Columns)
                {
                    if (col.DisplayIndex == _columnSorter.SortColumn)
                        col.ImageIndex = _downArrowImageIndex;
                    else
                        col.ImageIndex = -1;
                }
            }

            // Re-orders the items with the updated sorter.
            _listView.Sort();
        }

        /// <summary>
        /// Double-clicking a row in either view opens the selected file.
        /// </summary>
        private void DoubleClickedItem(Object sender, EventArgs e)
        {
            buttonOpen_Click(sender, e);
        }

        private void toolStripMenuItemDifferences_Click(object sender, EventArgs e)
        {
            buttonDifferences_Click(sender, e);
        }

        private void toolStripMenuItemUndoCheckOut_Click(object sender, EventArgs e)
        {
            buttonUndoCheckOut_Click(sender, e);
        }

        private void toolStripMenuItemOpen_Click(object sender, EventArgs e)
        {
            buttonOpen_Click(sender, e);
        }

        /// <summary>
        /// Refreshes enablement when the menu opens so its items match the current selection.
        /// </summary>
        private void _contextMenu_Opened(object sender, EventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Looks only at the direct children of the first top-level node for a PathFolderRoot whose
        /// Path equals projectRoot and whose Text equals projectText. If several match, the last
        /// one wins; with no match, an empty model or a non-SSCMVSIPNode first node it returns
        /// null. The hierarchy argument is not used in the search.
        /// </summary>
        public SSCMVSIPNode FindNodeForProject(IVsHierarchy project, string projectText, string projectRoot)
        {
            SSCMVSIPNode projNode = null;

            if ((_model.InnerModel as TreeModel).Nodes != null && (_model.InnerModel as TreeModel).Nodes.Count > 0)
            {
                SSCMVSIPNode node = (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
                if (node != null)
                {
                    foreach (SSCMVSIPNode child in node.Nodes)
                    {
                        if (child.Type == SSCMVSIPNode.NodeType.PathFolderRoot && child.Path.Equals(projectRoot) && child.Text.Equals(projectText))
                        {
                            projNode = child;
                        }
                    }
                }
            }

            return projNode;
        }

        /// <summary>
        /// Returns the first top-level node, or null when the model is empty or that node is not an
        /// SSCMVSIPNode.
        /// </summary>
        public SSCMVSIPNode GetRootNode()
        {
            SSCMVSIPNode rootNode = null;

            if ((_model.InnerModel as TreeModel).Nodes != null && (_model.InnerModel as TreeModel).Nodes.Count > 0)
            {
                // Search for project root node
                rootNode = (_model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
            }
            return rootNode;
        }

        /// <summary>
        /// Removes from the list the twin items of every childless node under the given node; the
        /// tree nodes themselves stay in place.
        /// </summary>
        private void RemoveListViewItemsForNodeRecursively(SSCMVSIPNode node)
        {
            if (node == null || node.Nodes == null)
                return;

            if (node.Nodes.Count < 1)
            {
                SSCMVSIPListViewItem item = node.TwinItem;
                _listView.Items.Remove(item);
            }
            else
            {
                foreach (SSCMVSIPNode child in node.Nodes)
                {
                    RemoveListViewItemsForNodeRecursively(child);
                }
            }
        }

        /// <summary>
        /// UI-thread wrapper around the recursive removal.
        /// </summary>
        internal void DoRemoveListViewItemsForNode(SSCMVSIPNode rootNode)
        {
            if (this.InvokeRequired)
            {
                RemoveListViewItemsForNode d = new RemoveListViewItemsForNode(DoRemoveListViewItemsForNode);
                this.Invoke(d, new object[] { rootNode });
            }
            else
            {
                RemoveListViewItemsForNodeRecursively(rootNode);
            }
        }

        /// <summary>
        /// Adds items after the existing ones instead of replacing them and shows the list again
        /// when done; the image list argument is not used here.
        /// </summary>
        internal void DoAppendItemsToListView(List<SSCMVSIPListViewItem> list, ImageList imageList)
        {
            if (this.InvokeRequired)
            {
                AppendItemsToListView d = new AppendItemsToListView(DoAppendItemsToListView);
                this.Invoke(d, new object[] { list, imageList });
            }
            else
            {
                _listView.BeginUpdate();

                _listView.CheckBoxes = true;

                _listView.SuspendLayout();
                // Hidden while items are added so the control does not redraw for each one.
                _listView.Visible = false;
              
                foreach (SSCMVSIPListViewItem item in list)
                {
                    _listView.Items.Add(item);
                }

                _listView.PerformLayout();

                _listView.EndUpdate();

                _listView.Visible = true;
            }
        }

        /// <summary>
        /// With true, saves which of the two views and the comment box are visible, hides them and
        /// the toolbar, and shows "Updating..." in the update box; with false, restores the saved
        /// visibility and always shows the toolbar. Calls must alternate true then false, since a
        /// second true would save the already hidden state.
        /// </summary>
        internal void DoMarkAsUpdating(bool flag)
        {
            if (this.InvokeRequired)
            {
                MarkAsUpdating d = new MarkAsUpdating(DoMarkAsUpdating);
                this.Invoke(d, new object[] { flag });
            }
            else
            {
                if (flag)
                {
                    _treeViewShowing = _treeView.Visible;
                    _listViewShowing = _listView.Visible;
                    _commentShowing = textBoxComments.Visible;

                    _listView.Visible = false;
                    _treeView.Visible = false;
                    textBoxComments.Visible = false;
                    toolStripCommands.Visible = false;

                    textBoxUpdate.Text = "Updating...";
                    textBoxUpdate.Visible = true;
                }
                else
                {
                    _listView.Visible = _listViewShowing;
                    _treeView.Visible = _treeViewShowing;
                    textBoxComments.Visible = _commentShowing;
                    toolStripCommands.Visible = true;

                    // The update box is emptied and hidden again so its text does not reappear on
                    // the next update.
                    textBoxUpdate.Text = "";
                    textBoxUpdate.Visible = false;
                }
            }
        }

        /// <summary>
        /// Replaces the update box text; the box is visible only between DoMarkAsUpdating(true) and
        /// DoMarkAsUpdating(false).
        /// </summary>
        internal void DoSetUpdateText(string text)
        {
            if (this.InvokeRequired)
            {
                SetUpdateText d = new SetUpdateText(DoSetUpdateText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                textBoxUpdate.Text = text;
            }
        }

        /// <summary>
        /// Expands every node of the tree inside one update block.
        /// </summary>
        internal void DoExpandTreeView()
        {
            if (this.InvokeRequired)
            {
                ExpandTreeView d = new ExpandTreeView(DoExpandTreeView);
                this.Invoke(d, new object[] { });
            }
            else
            {
                _treeView.BeginUpdate();
                _treeView.ExpandAll();
                _treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Returns whatever small image list the list view currently has, which is null until one
        /// is assigned.
        /// </summary>
        public ImageList GetImageListForListView()
        {
            return _listView.SmallImageList;
        }

        #region Component Designer generated code

        /// <summary>
        /// Owns the components created with it, the state image list and the context menu, and is
        /// disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStripCommands;
        private System.Windows.Forms.ToolStripButton buttonCommitChanges;
        private System.Windows.Forms.ToolStripButton buttonUndoCheckOut;
        private System.Windows.Forms.ToolStripButton buttonDifferences;
        private System.Windows.Forms.ToolStripButton buttonShowTreeView;
        private System.Windows.Forms.ToolStripButton buttonShowFlatView;
        private Aga.Controls.Tree.TreeColumn treeColumn1;
        private Aga.Controls.Tree.TreeColumn treeColumn2;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
        private Aga.Controls.Tree.NodeControls.NodeIcon nodeIcon1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeCheckBox1;
        private System.Windows.Forms.ToolStripButton toolStripButtonComments;
        private System.Windows.Forms.ToolStripSplitButton toolStripOptionsButton;
        private System.Windows.Forms.ToolStripMenuItem keepAllCheckedOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.Label labelComments;
        private System.Windows.Forms.TextBox textBoxComments;
        private Aga.Controls.Tree.TreeViewAdv _treeView;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Shares the panel with _treeView; only one of the two is docked and visible at a time.
        /// </summary>
        private SSCMVSIPListView _listView;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnChangeType;
        private System.Windows.Forms.ColumnHeader columnFolder;
        private System.Windows.Forms.ColumnHeader columnModifyTime;
        private System.Windows.Forms.Panel panel1;
        private Aga.Controls.Tree.TreeColumn treeColumn3;
        private Aga.Controls.Tree.TreeColumn treeColumn4;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox3;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox4;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDifferences;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemUndoCheckOut;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpen;
        /// <summary>
        /// Check box images for the list view rows.
        /// </summary>
        private System.Windows.Forms.ImageList stateImageList;
        /// <summary>
        /// Read-only box in the second layout row that shows progress text during an update.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxUpdate;

        /// <summary>
        /// Disposes the component container when called from Dispose, then lets the base class
        /// release the control and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the toolbar on top and a four-row table below holding the comments
        /// label, the update box, the comment box and a panel with both views. Tree columns bind to
        /// node properties by name, CheckState, Image, Text, Text2, Text3 and Text4, so the node
        /// class must expose them. The three-state check box raises _treeView_NodeChecked and the
        /// tree allows multiple selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SSCMVSIPPendingCheckinsAddsToolWindowControl));
            this.toolStripCommands = new System.Windows.Forms.ToolStrip();
            this.buttonCommitChanges = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonComments = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripOptionsButton = new System.Windows.Forms.ToolStripSplitButton();
            this.keepAllCheckedOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonShowTreeView = new System.Windows.Forms.ToolStripButton();
            this.buttonShowFlatView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonDifferences = new System.Windows.Forms.ToolStripButton();
            this.buttonUndoCheckOut = new System.Windows.Forms.ToolStripButton();
            this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
            this.nodeCheckBox1 = new Aga.Controls.Tree.NodeControls.NodeCheckBox();
            this.nodeIcon1 = new Aga.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.labelComments = new System.Windows.Forms.Label();
            this.textBoxComments = new System.Windows.Forms.TextBox();
            this._treeView = new Aga.Controls.Tree.TreeViewAdv();
            this.treeColumn3 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn4 = new Aga.Controls.Tree.TreeColumn();
            this.nodeTextBox3 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox4 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this._listView = new SSCMVSIPListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnChangeType = new System.Windows.Forms.ColumnHeader();
            this.columnFolder = new System.Windows.Forms.ColumnHeader();
            this.columnModifyTime = new System.Windows.Forms.ColumnHeader();
            this.stateImageList = new System.Windows.Forms.ImageList(this.components);
            this.textBoxUpdate = new System.Windows.Forms.TextBox();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDifferences = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemUndoCheckOut = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripCommands.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripCommands
            // 
            this.toolStripCommands.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripCommands.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonCommitChanges,
            this.toolStripButtonComments,
            this.toolStripSeparator1,
            this.toolStripOptionsButton,
            this.toolStripSeparator2,
            this.buttonShowTreeView,
            this.buttonShowFlatView,
            this.toolStripSeparator4,
            this.buttonDifferences,
            this.buttonUndoCheckOut});
            this.toolStripCommands.Location = new System.Drawing.Point(0, 0);
            this.toolStripCommands.Name = "toolStripCommands";
            this.toolStripCommands.Size = new System.Drawing.Size(667, 25);
            this.toolStripCommands.TabIndex = 1;
            this.toolStripCommands.Text = "toolStrip1";
            // 
            // buttonCommitChanges
            // 
            this.buttonCommitChanges.Image = ((System.Drawing.Image)(resources.GetObject("buttonCommitChanges.Image")));
            this.buttonCommitChanges.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonCommitChanges.Name = "buttonCommitChanges";
            this.buttonCommitChanges.Size = new System.Drawing.Size(73, 22);
            this.buttonCommitChanges.Text = "Check In";
            this.buttonCommitChanges.Click += new System.EventHandler(this.buttonCheckIn_Click);
            // 
            // toolStripButtonComments
            // 
            this.toolStripButtonComments.CheckOnClick = true;
            this.toolStripButtonComments.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonComments.Image")));
            this.toolStripButtonComments.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonComments.Name = "toolStripButtonComments";
            this.toolStripButtonComments.Size = new System.Drawing.Size(86, 22);
            this.toolStripButtonComments.Text = "Comments";
            this.toolStripButtonComments.Click += new System.EventHandler(this.toolStripButtonComments_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripOptionsButton
            // 
            this.toolStripOptionsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripOptionsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepAllCheckedOutToolStripMenuItem,
            this.toolStripSeparator3,
            this.advancedToolStripMenuItem});
            this.toolStripOptionsButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripOptionsButton.Image")));
            this.toolStripOptionsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripOptionsButton.Name = "toolStripOptionsButton";
            this.toolStripOptionsButton.Size = new System.Drawing.Size(32, 22);
            this.toolStripOptionsButton.Text = "Options";
            // 
            // keepAllCheckedOutToolStripMenuItem
            // 
            this.keepAllCheckedOutToolStripMenuItem.AutoToolTip = true;
            this.keepAllCheckedOutToolStripMenuItem.CheckOnClick = true;
            this.keepAllCheckedOutToolStripMenuItem.Name = "keepAllCheckedOutToolStripMenuItem";
            this.keepAllCheckedOutToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.keepAllCheckedOutToolStripMenuItem.Text = "Keep all checked out";
            this.keepAllCheckedOutToolStripMenuItem.Click += new System.EventHandler(this.keepAllCheckedOutToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(180, 6);
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            this.advancedToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.advancedToolStripMenuItem.Text = "Advanced...";
            this.advancedToolStripMenuItem.Click += new System.EventHandler(this.advancedToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonShowTreeView
            // 
            this.buttonShowTreeView.CheckOnClick = true;
            this.buttonShowTreeView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonShowTreeView.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowTreeView.Image")));
            this.buttonShowTreeView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonShowTreeView.Name = "buttonShowTreeView";
            this.buttonShowTreeView.Size = new System.Drawing.Size(23, 22);
            this.buttonShowTreeView.Text = "Tree View";
            this.buttonShowTreeView.Click += new System.EventHandler(this.buttonShowTreeView_Click);
            // 
            // buttonShowFlatView
            // 
            this.buttonShowFlatView.CheckOnClick = true;
            this.buttonShowFlatView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonShowFlatView.Image = ((System.Drawing.Image)(resources.GetObject("buttonShowFlatView.Image")));
            this.buttonShowFlatView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonShowFlatView.Name = "buttonShowFlatView";
            this.buttonShowFlatView.Size = new System.Drawing.Size(23, 22);
            this.buttonShowFlatView.Text = "Flat View";
            this.buttonShowFlatView.Click += new System.EventHandler(this.buttonShowFlatView_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonDifferences
            // 
            this.buttonDifferences.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDifferences.Image = ((System.Drawing.Image)(resources.GetObject("buttonDifferences.Image")));
            this.buttonDifferences.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDifferences.Name = "buttonDifferences";
            this.buttonDifferences.Size = new System.Drawing.Size(23, 22);
            this.buttonDifferences.Text = "Differences";
            this.buttonDifferences.Click += new System.EventHandler(this.buttonDifferences_Click);
            // 
            // buttonUndoCheckOut
            // 
            this.buttonUndoCheckOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonUndoCheckOut.Image = ((System.Drawing.Image)(resources.GetObject("buttonUndoCheckOut.Image")));
            this.buttonUndoCheckOut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonUndoCheckOut.Name = "buttonUndoCheckOut";
            this.buttonUndoCheckOut.Size = new System.Drawing.Size(23, 22);
            this.buttonUndoCheckOut.Text = "Undo Check Out";
            this.buttonUndoCheckOut.Click += new System.EventHandler(this.buttonUndoCheckOut_Click);
            // 
            // treeColumn1
            // 
            this.treeColumn1.Header = "Name";
            this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn1.TooltipText = null;
            this.treeColumn1.Width = 300;
            // 
            // treeColumn2
            // 
            this.treeColumn2.Header = "Change type";
            this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn2.TooltipText = null;
            this.treeColumn2.Width = 150;
            // 
            // nodeCheckBox1
            // 
            this.nodeCheckBox1.DataPropertyName = "CheckState";
            this.nodeCheckBox1.LeftMargin = 0;
            this.nodeCheckBox1.ParentColumn = this.treeColumn1;
            this.nodeCheckBox1.ThreeState = true;
            this.nodeCheckBox1.CheckStateChanged += new System.EventHandler<Aga.Controls.Tree.TreePathEventArgs>(this._treeView_NodeChecked);
            // 
            // nodeIcon1
            // 
            this.nodeIcon1.DataPropertyName = "Image";
            this.nodeIcon1.LeftMargin = 1;
            this.nodeIcon1.ParentColumn = this.treeColumn1;
            // 
            // nodeTextBox1
            // 
            this.nodeTextBox1.DataPropertyName = "Text";
            this.nodeTextBox1.EditEnabled = false;
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.treeColumn1;
            // 
            // nodeTextBox2
            // 
            this.nodeTextBox2.DataPropertyName = "Text2";
            this.nodeTextBox2.EditEnabled = false;
            this.nodeTextBox2.IncrementalSearchEnabled = true;
            this.nodeTextBox2.LeftMargin = 3;
            this.nodeTextBox2.ParentColumn = this.treeColumn2;
            // 
            // labelComments
            // 
            this.labelComments.AutoSize = true;
            this.labelComments.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelComments.Location = new System.Drawing.Point(3, 0);
            this.labelComments.Name = "labelComments";
            this.labelComments.Size = new System.Drawing.Size(59, 13);
            this.labelComments.TabIndex = 2;
            this.labelComments.Text = "Comments:";
            // 
            // textBoxComments
            // 
            this.textBoxComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxComments.Location = new System.Drawing.Point(3, 86);
            this.textBoxComments.Multiline = true;
            this.textBoxComments.Name = "textBoxComments";
            this.textBoxComments.Size = new System.Drawing.Size(662, 54);
            this.textBoxComments.TabIndex = 3;
            // 
            // _treeView
            // 
            this._treeView.BackColor = System.Drawing.SystemColors.Window;
            this._treeView.Columns.Add(this.treeColumn1);
            this._treeView.Columns.Add(this.treeColumn2);
            this._treeView.Columns.Add(this.treeColumn3);
            this._treeView.Columns.Add(this.treeColumn4);
            this._treeView.DefaultToolTipProvider = null;
            this._treeView.DragDropMarkColor = System.Drawing.Color.Black;
            this._treeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this._treeView.Location = new System.Drawing.Point(1, 3);
            this._treeView.Model = null;
            this._treeView.Name = "_treeView";
            this._treeView.NodeControls.Add(this.nodeCheckBox1);
            this._treeView.NodeControls.Add(this.nodeIcon1);
            this._treeView.NodeControls.Add(this.nodeTextBox1);
            this._treeView.NodeControls.Add(this.nodeTextBox2);
            this._treeView.NodeControls.Add(this.nodeTextBox3);
            this._treeView.NodeControls.Add(this.nodeTextBox4);
            this._treeView.SelectedNode = null;
            this._treeView.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
            this._treeView.Size = new System.Drawing.Size(658, 145);
            this._treeView.TabIndex = 6;
            this._treeView.Text = "treeViewAdv1";
            this._treeView.UseColumns = true;
            this._treeView.SelectionChanged += new System.EventHandler(this._treeView_SelectionChanged);
            // 
            // treeColumn3
            // 
            this.treeColumn3.Header = "Folder";
            this.treeColumn3.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn3.TooltipText = null;
            this.treeColumn3.Width = 500;
            // 
            // treeColumn4
            // 
            this.treeColumn4.Header = "Modified Time";
            this.treeColumn4.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn4.TooltipText = null;
            this.treeColumn4.Width = 150;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "Text3";
            this.nodeTextBox3.EditEnabled = false;
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.treeColumn3;
            // 
            // nodeTextBox4
            // 
            this.nodeTextBox4.DataPropertyName = "Text4";
            this.nodeTextBox4.EditEnabled = false;
            this.nodeTextBox4.IncrementalSearchEnabled = true;
            this.nodeTextBox4.LeftMargin = 3;
            this.nodeTextBox4.ParentColumn = this.treeColumn4;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelComments, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxComments, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.textBoxUpdate, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(667, 399);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Controls.Add(this._listView);
            this.panel1.Controls.Add(this._treeView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 146);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(662, 318);
            this.panel1.TabIndex = 4;
            // 
            // _listView
            // 
            this._listView.AllowColumnReorder = true;
            this._listView.CheckBoxes = true;
            this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnChangeType,
            this.columnFolder,
            this.columnModifyTime});
            this._listView.FullRowSelect = true;
            this._listView.Location = new System.Drawing.Point(0, 154);
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(659, 161);
            this._listView.StateImageList = this.stateImageList;
            this._listView.TabIndex = 8;
            this._listView.UseCompatibleStateImageBehavior = false;
            this._listView.View = System.Windows.Forms.View.Details;
            this._listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._listView_ItemChecked);
            this._listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this._listView_ItemSelectionChanged);
            // 
            // columnName
            // 
            this.columnName.Tag = "";
            this.columnName.Text = "Name";
            this.columnName.Width = 250;
            // 
            // columnChangeType
            // 
            this.columnChangeType.Text = "Change Type";
            this.columnChangeType.Width = 120;
            // 
            // columnFolder
            // 
            this.columnFolder.Text = "Folder";
            this.columnFolder.Width = 280;
            // 
            // columnModifyTime
            // 
            this.columnModifyTime.Text = "Modified Time";
            this.columnModifyTime.Width = 150;
            // 
            // stateImageList
            // 
            this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImageList.Images.SetKeyName(0, "uncheck.bmp");
            this.stateImageList.Images.SetKeyName(1, "check.bmp");
            // 
            // textBoxUpdate
            // 
            this.textBoxUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxUpdate.Location = new System.Drawing.Point(3, 16);
            this.textBoxUpdate.Multiline = true;
            this.textBoxUpdate.Name = "textBoxUpdate";
            this.textBoxUpdate.ReadOnly = true;
            this.textBoxUpdate.Size = new System.Drawing.Size(662, 64);
            this.textBoxUpdate.TabIndex = 5;
            this.textBoxUpdate.Visible = false;
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDifferences,
            this.toolStripMenuItemUndoCheckOut,
            this.toolStripMenuItemOpen});
            this.contextMenu.Name = "contextMenuStrip1";
            this.contextMenu.Size = new System.Drawing.Size(163, 70);
            this.contextMenu.Opened += new System.EventHandler(this._contextMenu_Opened);
            // 
            // toolStripMenuItemDifferences
            // 
            this.toolStripMenuItemDifferences.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemDifferences.Image")));
            this.toolStripMenuItemDifferences.Name = "toolStripMenuItemDifferences";
            this.toolStripMenuItemDifferences.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemDifferences.Text = "Differences";
            this.toolStripMenuItemDifferences.Click += new System.EventHandler(this.toolStripMenuItemDifferences_Click);
            // 
            // toolStripMenuItemUndoCheckOut
            // 
            this.toolStripMenuItemUndoCheckOut.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemUndoCheckOut.Image")));
            this.toolStripMenuItemUndoCheckOut.Name = "toolStripMenuItemUndoCheckOut";
            this.toolStripMenuItemUndoCheckOut.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemUndoCheckOut.Text = "Undo Check Out";
            this.toolStripMenuItemUndoCheckOut.Click += new System.EventHandler(this.toolStripMenuItemUndoCheckOut_Click);
            // 
            // toolStripMenuItemOpen
            // 
            this.toolStripMenuItemOpen.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemOpen.Image")));
            this.toolStripMenuItemOpen.Name = "toolStripMenuItemOpen";
            this.toolStripMenuItemOpen.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemOpen.Text = "Open";
            this.toolStripMenuItemOpen.Click += new System.EventHandler(this.toolStripMenuItemOpen_Click);
            // 
            // SSCMVSIPPendingCheckinsAddsToolWindowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.toolStripCommands);
            this.Name = "SSCMVSIPPendingCheckinsAddsToolWindowControl";
            this.Size = new System.Drawing.Size(667, 424);
            this.toolStripCommands.ResumeLayout(false);
            this.toolStripCommands.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
