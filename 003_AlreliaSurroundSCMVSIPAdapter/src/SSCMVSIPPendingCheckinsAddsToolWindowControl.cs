/*
 * Hosts the pending check-ins and pending adds tool window. It shows the same set of pending files
 * two ways: a checkable tree (a SortedTreeModel wrapping a TreeModel of SSCMVSIPNode) and a flat
 * checkable list of SSCMVSIPListViewItem, each node and item linked through TwinItem and TwinNode
 * so that a check in one view reaches the other. A background SSCMVSIPUpdatePendingChangesThread,
 * created lazily from the provider, fills both views through the Do* methods, which marshal onto
 * the UI thread with Control.Invoke. Toolbar, menu and double-click handlers gather the checked or
 * selected files and pass them to the provider for check in, undo check out, differences or open.
 * Callers must run SetProvider and Init before refreshing, because the thread captures the
 * provider and every tree edit needs the model that Init creates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using Aga.Controls;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using System.Collections;
using System.IO;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /*
    ** Tool window start up control for both SSCM Pending Checkins and SSCM Pending Adds.
    */
    public class SSCMVSIPPendingCheckinsAddsToolWindowControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Designer-created controls. The three toolbar command buttons and the three context-menu
        /// items are switched off together by DisableAll and switched back on, case by case, by
        /// DoUpdateButtonsEnabled.
        /// </summary>
        private ToolStrip toolStripCommands;
        private ToolStripButton buttonCommitChanges;
        private ToolStripButton buttonUndoCheckOut;
        private ToolStripButton buttonDifferences;
        private ToolStripButton buttonShowTreeView;
        private ToolStripButton buttonShowFlatView;
        private Aga.Controls.Tree.TreeColumn treeColumn1;
        private Aga.Controls.Tree.TreeColumn treeColumn2;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
        private Aga.Controls.Tree.NodeControls.NodeIcon nodeIcon1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeCheckBox1;
        private ToolStripButton toolStripButtonComments;
        private ToolStripSplitButton toolStripOptionsButton;
        private ToolStripMenuItem keepAllCheckedOutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem advancedToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private Label labelComments;
        private TextBox textBoxComments;
        /// <summary>
        /// Only one of _treeView and _listView is visible at a time. Both sit in panel1, and
        /// ShowTreeView or ShowFlatView docks one to Fill and the other to None.
        /// </summary>
        private Aga.Controls.Tree.TreeViewAdv _treeView;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Each row is an SSCMVSIPListViewItem whose TwinNode points at the matching tree node.
        /// Commit, undo and differences use that link to build the file path from the node's Path
        /// and Text.
        /// </summary>
        private SSCMVSIPListView _listView;
        private ColumnHeader columnName;
        private ColumnHeader columnChangeType;
        private ColumnHeader columnFolder;
        private ColumnHeader columnModifyTime;
        private Panel panel1;
        private Aga.Controls.Tree.TreeColumn treeColumn3;
        private Aga.Controls.Tree.TreeColumn treeColumn4;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox3;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox4;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem toolStripMenuItemDifferences;
        private ToolStripMenuItem toolStripMenuItemUndoCheckOut;
        private ToolStripMenuItem toolStripMenuItemOpen;
        private ImageList stateImageList;
        /// <summary>
        /// Read-only box that DoMarkAsUpdating shows in place of both views while the background
        /// thread works. DoSetUpdateText replaces its text.
        /// </summary>
        private TextBox textBoxUpdate;

        /// <summary>
        /// Installed as the list's ListViewItemSorter in the constructor. _listViewColumn_Click
        /// changes its column and order before calling Sort.
        /// </summary>
        SSCMVSIPListViewColumnSorter _columnSorter = null;
        /// <summary>
        /// Null until Init runs. The tree view displays this sorted wrapper, but every add, clear
        /// and FindNode in this class goes through its InnerModel cast to TreeModel.
        /// </summary>
        SortedTreeModel _model = null;
        /// <summary>
        /// Set by SetProvider. It is captured by the update thread when that thread is first
        /// created, and every command handler calls through it.
        /// </summary>
        SSCMVSIPProvider _provider = null;
        /// <summary>
        /// Created on the first RefreshThread or RefreshThreadPartial call and reused after that.
        /// It is never recreated in this class.
        /// </summary>
        SSCMVSIPUpdatePendingChangesThread _updateThread = null;

        /// <summary>
        /// While _updatingListView is true, _listView_ItemChecked skips copying list checks into
        /// the tree. It is raised around the flat-view switch, and callers can set it through
        /// UpdatingListView during bulk list changes.
        /// </summary>
        bool _updatingTreeView = false;
        bool _updatingListView = false;

        /// <summary>
        /// Passed to ExecCommitChanges on every check in. The "Keep all checked out" menu item
        /// flips it on each click.
        /// </summary>
        bool _keepAllCheckedOut = false;
        /// <summary>
        /// Not read anywhere in this class. Callers set and read it through the Initialized
        /// property.
        /// </summary>
        bool _initialized = false;

        /// <summary>
        /// Indexes into the list's SmallImageList for the ascending and descending arrows shown on
        /// the sorted column header. Callers set them through the UpArrowImageIndex and
        /// DownArrowImageIndex properties once the images have been added.
        /// </summary>
        private int _upArrowImageIndex = 0;
        private int _downArrowImageIndex = 0;

        /// <summary>
        /// Visibility recorded by DoMarkAsUpdating(true) and put back by DoMarkAsUpdating(false).
        /// The values are meaningful only between such a pair of calls.
        /// </summary>
        private bool _treeViewShowing = false;
        private bool _listViewShowing = false;
        private bool _commentShowing = false;

        /// <summary>
        /// Each delegate matches the signature of one Do* method. The method wraps itself in that
        /// delegate so Control.Invoke can rerun it on the UI thread when called from the update
        /// thread.
        /// </summary>
        internal delegate void AssignImageListToListView(ImageList list);
        private delegate void AddItemToListView(SSCMVSIPListViewItem item);
        private delegate void AddNodeToTreeView(SSCMVSIPNode node);
        /*
        ** ListView building delegates
        */
        internal delegate void AddItemsToListView( List<SSCMVSIPListViewItem> list );
        private delegate void AddIconToListViewImageList(System.Drawing.Icon icon);
        internal delegate void ClearListView();
        /*
        ** TreeView building delegates
        */
        internal delegate void UpdateButtonsEnabled();
        internal delegate void ClearTreeView();
        internal delegate void BuildTreeView( List< List< SSCMVSIPNode > > list );
        internal delegate void ShowTreeViewDelegate();
        internal delegate void ShowFlatViewDelegate();
        /*
         * Removal of skipped files
         */
        internal delegate void RemoveListViewItemsForNode( SSCMVSIPNode rootNode );

        internal delegate void AppendItemsToListView(List<SSCMVSIPListViewItem> list, ImageList imageList);

        /*
         * Performing update operations
         */
        internal delegate void MarkAsUpdating(bool flag);

        /*
         * Set text of textbox indicating updating
         */
        internal delegate void SetUpdateText(String text);

        /*
         * Expand all nodes of the treeview
         */
        internal delegate void ExpandTreeView();

        /// <summary>
        /// Owns the designer components created with it: the state image list and the context menu.
        /// They are disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The designer wires most events. This constructor adds the column-click sorting for both
        /// views, installs the list sorter, and maps double-click in either view to the Open
        /// command.
        /// </summary>
        public SSCMVSIPPendingCheckinsAddsToolWindowControl()
        {
            this.InitializeComponent();

            this._listView.ColumnClick += new ColumnClickEventHandler(this._listViewColumn_Click);
            this._treeView.ColumnClicked += new EventHandler<Aga.Controls.Tree.TreeColumnEventArgs>(_treeViewColumn_Click);

            this._columnSorter = new SSCMVSIPListViewColumnSorter();
            this._listView.ListViewItemSorter = this._columnSorter;

            this._listView.DoubleClick += new EventHandler(DoubleClickedItem);
            this._treeView.DoubleClick += new EventHandler(DoubleClickedItem);
        }

        public bool KeepAllCheckedOut
        {
            get { return this._keepAllCheckedOut; }
            set { this._keepAllCheckedOut = value; }
        }

        public bool UpdatingTreeView
        {
            get { return this._updatingTreeView; }
            set { this._updatingTreeView = value; }
        }

        /// <summary>
        /// When true, list check changes are not copied into the tree. The check propagation itself
        /// detaches the ItemChecked handler instead of using this flag.
        /// </summary>
        public bool UpdatingListView
        {
            get { return this._updatingListView; }
            set { this._updatingListView = value; }
        }

        public bool Initialized
        {
            get { return this._initialized; }
            set { this._initialized = value; }
        }

        /// <summary>
        /// Exposes the concrete SSCMVSIPListView as a plain ListView so callers can reach its items
        /// and image lists.
        /// </summary>
        public ListView ListView
        {
            get { return this._listView; }
        }


        public int UpArrowImageIndex
        {
            get { return this._upArrowImageIndex; }
            set { this._upArrowImageIndex = value; }
        }

        public int DownArrowImageIndex
        {
            get { return this._downArrowImageIndex; }
            set { this._downArrowImageIndex = value; }
        }

        /// <summary>
        /// Every Do* method follows this pattern. Off the UI thread, it calls Control.Invoke with
        /// itself as the delegate, so the calling thread blocks until the UI thread has run the
        /// same method with InvokeRequired false.
        /// </summary>
        internal void DoAssignImageListToListView(ImageList list)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AssignImageListToListView(this.DoAssignImageListToListView), new object[] { list });
            }
            else
                this._listView.SmallImageList = list;
        }

        /// <summary>
        /// Adds one item inside a BeginUpdate/EndUpdate pair so the list repaints once.
        /// </summary>
        private void DoAddItemToListView(SSCMVSIPListViewItem item)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddItemToListView(this.DoAddItemToListView), new object[] { item });
            }
            else
            {
                this._listView.BeginUpdate();
                this._listView.Items.Add(item);
                this._listView.EndUpdate();
            }
        }

        /// <summary>
        /// Not marshalled, so it must be called on the UI thread. It disables all commands and
        /// appends a placeholder "Updating..." row that has no TwinNode. A later clear or rebuild
        /// removes it.
        /// </summary>
        public void AddUpdatingToListView()
        {
            DisableAll();

            this._listView.BeginUpdate();
            SSCMVSIPListViewItem updating = new SSCMVSIPListViewItem();
            updating.Text = "Updating...";
            this._listView.Items.Add(updating);
            this._listView.EndUpdate();
        }

        /// <summary>
        /// Requires Init to have created _model; otherwise the InnerModel access fails. Like the
        /// list version, it must run on the UI thread and disables all commands first.
        /// </summary>
        public void AddUpdatingToTreeView()
        {
            DisableAll();

            SSCMVSIPNode updating = new SSCMVSIPNode("Updating...");
            this._treeView.BeginUpdate();
            (this._model.InnerModel as TreeModel).Nodes.Add(updating);
            this._treeView.EndUpdate();
            this._treeView.Refresh();
        }

        /// <summary>
        /// Turns off every toolbar and context-menu command, including the view switches.
        /// DoUpdateButtonsEnabled re-enables the view switches unconditionally and the rest
        /// according to checks and selection.
        /// </summary>
        private void DisableAll()
        {
            this.buttonCommitChanges.Enabled = false;
            this.buttonDifferences.Enabled = false;
            this.buttonUndoCheckOut.Enabled = false;

            this.toolStripMenuItemDifferences.Enabled = false;
            this.toolStripMenuItemUndoCheckOut.Enabled = false;
            this.toolStripMenuItemOpen.Enabled = false;

            this.buttonShowFlatView.Enabled = false;
            this.buttonShowTreeView.Enabled = false;
        }

        /// <summary>
        /// Appends the node as another top-level node of the inner model rather than under the
        /// existing root.
        /// </summary>
        private void DoAddNodeToTreeView(SSCMVSIPNode node)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddNodeToTreeView(this.DoAddNodeToTreeView), new object[] { node });
            }
            else
            {
                this._treeView.BeginUpdate();
                (this._model.InnerModel as TreeModel).Nodes.Add(node);
                this._treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Replaces the whole list content, unlike DoAppendItemsToListView, which keeps the
        /// existing rows. Check boxes are forced on because commits read CheckedItems.
        /// </summary>
        internal void DoAddItemsToListView( List< SSCMVSIPListViewItem > list )
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddItemsToListView(this.DoAddItemsToListView), new object[] { list });
            }
            else
            {
                this._listView.BeginUpdate();
                this._listView.Items.Clear();
                this._listView.CheckBoxes = true;
                this._listView.SuspendLayout();
                // The list is hidden for the bulk add and is not made visible again here. It stays
                // hidden until ShowFlatView or DoMarkAsUpdating(false) restores it.
                this._listView.Visible = false;
                foreach (SSCMVSIPListViewItem item in list)
                {
                    this._listView.Items.Add(item);
                }
                this._listView.PerformLayout();
                this._listView.EndUpdate();
            }
        }

        /// <summary>
        /// Assumes SmallImageList has already been assigned, for example by
        /// DoAssignImageListToListView.
        /// </summary>
        private void DoAddIconToListViewImageList(System.Drawing.Icon icon)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddIconToListViewImageList(this.DoAddIconToListViewImageList), new object[] { icon });
            }
            else
                this._listView.SmallImageList.Images.Add(icon);
        }

        /// <summary>
        /// Clears only the list. Tree nodes that still point at these items through TwinItem are
        /// left unchanged.
        /// </summary>
        internal void DoClearListView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ClearListView(this.DoClearListView), new object[] { } );
            }
            else
            {
                this._listView.BeginUpdate();
                this._listView.Items.Clear();
                this._listView.EndUpdate();
            }
        }

        /// <summary>
        /// Removes every top-level node, and with it all descendants, from the inner model.
        /// </summary>
        internal void DoClearTreeView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ClearTreeView(this.DoClearTreeView), new object[] {  } );
            }
            else
            {
                this._treeView.BeginUpdate();
                (this._model.InnerModel as TreeModel).Nodes.Clear();
                this._treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Expects list[0][0] to be the root, and each later inner list to hold project or folder
        /// nodes to hang directly under it. For example, [[R],[P1,P2]] where only P1 has child
        /// leafs yields R with the single child P1. Any further entries in list[0] are ignored.
        /// </summary>
        internal void DoBuildTreeView(List<List<SSCMVSIPNode>> list)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new BuildTreeView(this.DoBuildTreeView), new object[] { list });
            }
            else
            {
                int index = 0;
                SSCMVSIPNode root = null;

                foreach (List<SSCMVSIPNode> nodeList in list)
                {
                    if (index == 0)
                    {
                        root = nodeList[0];
                    }
                    else
                    {
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            SSCMVSIPNode projFolder = nodeList[i];

                            // Containers without leaf files are dropped, so empty projects never
                            // appear. Those that stay start checked and get the folder bitmap from
                            // the package resources.
                            if (projFolder.HasChildLeafs() == true)
                            {
                                projFolder.IsChecked = true;
                                projFolder.Image = VSPackage.Folder.ToBitmap();
                                root.Nodes.Add(projFolder);
                            }
                        }
                    }

                    index += 1;
                }

                // The model is cleared and refilled in one update, and then everything is expanded
                // so every pending file is visible at once.
                this._treeView.BeginUpdate();
                (this._model.InnerModel as TreeModel).Nodes.Clear();
                (this._model.InnerModel as TreeModel).Nodes.Add(root);
                this._treeView.ExpandAll();
                this._treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Marshalled wrapper so the update thread can switch to the tree view. The visibility and
        /// docking work happens in ShowTreeView.
        /// </summary>
        internal void DoShowTreeView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowTreeViewDelegate(this.DoShowTreeView));
            }
            else
                ShowTreeView();

        }

        /// <summary>
        /// Marshalled wrapper for ShowFlatView, used in the same way as DoShowTreeView.
        /// </summary>
        internal void DoShowFlatView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowTreeViewDelegate(this.DoShowFlatView));
            }
            else
                ShowFlatView();
        }

        /// <summary>
        /// Recomputes which commands are available from the visible view's checks and selection. It
        /// runs after every check change, selection change and context-menu opening, and can be
        /// called from the update thread.
        /// </summary>
        internal void DoUpdateButtonsEnabled()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateButtonsEnabled(this.DoUpdateButtonsEnabled));
            }
            else
            {
                this.buttonShowFlatView.Enabled = true;
                this.buttonShowTreeView.Enabled = true;

                // The Tree View toggle's Checked state, not the controls' Visible flags, decides
                // which view's rules apply. ShowTreeView and ShowFlatView keep the two toggles
                // opposite.
                if (this.buttonShowTreeView.Checked == true)
                {
                    // With nodes present, commit needs at least one checked child under the root
                    // node, found by HasCheckedChildren on node 0.
                    if ((this._model.InnerModel as TreeModel).Nodes.Count > 0)
                    {
                        this.buttonCommitChanges.Enabled = false;

                        SSCMVSIPNode rootNode = (this._model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
                        if (rootNode != null && rootNode.HasCheckedChildren() == true)
                        {
                            this.buttonCommitChanges.Enabled = true;
                        }

                        this.buttonUndoCheckOut.Enabled = false;
                        this.toolStripMenuItemUndoCheckOut.Enabled = false;
                        // Multi-select is allowed. Undo is offered as soon as any one selected
                        // node has the CheckedOut property, and the loop stops at the first match.
                        if (this._treeView.SelectedNodes.Count > 0)
                        {
                            for (int i = 0; i < this._treeView.SelectedNodes.Count; i++)
                            {
                                SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(this._treeView.GetPath(this._treeView.SelectedNodes[i])) as SSCMVSIPNode;
                                if (node != null && node.Property == NodeProperty.CheckedOut)
                                {
                                    this.buttonUndoCheckOut.Enabled = true;
                                    this.toolStripMenuItemUndoCheckOut.Enabled = true;
                                    break;
                                }
                            }
                        }


                        this.buttonDifferences.Enabled = false;
                        this.toolStripMenuItemDifferences.Enabled = false;
                        this.toolStripMenuItemOpen.Enabled = false;
                        // Differences and Open need exactly one selection, and it must be a leaf.
                        // Differences additionally needs the CheckedOut property, so a leaf that
                        // is only pending add can be opened but not diffed.
                        if (this._treeView.SelectedNodes.Count == 1)
                        {
                            SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(this._treeView.GetPath(this._treeView.SelectedNodes[0])) as SSCMVSIPNode;
                            if (node != null && node.Type == SSCMVSIPNode.NodeType.Leaf)
                            {
                                if (node.Property == NodeProperty.CheckedOut)
                                {
                                    this.buttonDifferences.Enabled = true;
                                    this.toolStripMenuItemDifferences.Enabled = true;
                                }
                                this.toolStripMenuItemOpen.Enabled = true;
                            }
                        }
                    }
                    else
                    {
                        // With an empty tree model, this branch turns Differences and Open on and
                        // leaves the commit and undo states as they were.
                        this.buttonDifferences.Enabled = true;
                        this.toolStripMenuItemDifferences.Enabled = true;
                        this.toolStripMenuItemOpen.Enabled = true;
                    }
                }
                else
                {
                    // In the flat view, commit is available when any row is checked, found by
                    // scanning until the first checked item.
                    bool bEnable = false;
                    foreach (SSCMVSIPListViewItem item in this._listView.Items)
                    {
                        if (item.Checked == true)
                        {
                            bEnable = true;
                            break;
                        }
                    }

                    this.buttonCommitChanges.Enabled = bEnable;

                    this.buttonUndoCheckOut.Enabled = false;
                    this.toolStripMenuItemUndoCheckOut.Enabled = false;
                    // Only files that are not new (FileIsNew false) have a checkout to undo. One
                    // such selected row is enough to enable undo.
                    if (this._listView.SelectedItems.Count > 0)
                    {
                        foreach (SSCMVSIPListViewItem item in this._listView.SelectedItems)
                        {
                            if (item.FileIsNew == false)
                            {
                                this.buttonUndoCheckOut.Enabled = true;
                                this.toolStripMenuItemUndoCheckOut.Enabled = true;
                                break;
                            }
                        }
                    }

                    this.buttonDifferences.Enabled = false;
                    this.toolStripMenuItemDifferences.Enabled = false;
                    // Exactly one selected row that is not new enables Differences and Open
                    // together. This branch never turns Open off.
                    if (this._listView.SelectedItems.Count == 1)
                    {
                        SSCMVSIPListViewItem selectedItem = this._listView.SelectedItems[0] as SSCMVSIPListViewItem;
                        if (selectedItem != null && selectedItem.FileIsNew == false)
                        {
                            this.buttonDifferences.Enabled = true;
                            this.toolStripMenuItemDifferences.Enabled = true;
                            this.toolStripMenuItemOpen.Enabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before the first refresh, because CreateBackgroundUpdateThread passes the
        /// provider in at that moment.
        /// </summary>
        public void SetProvider(SSCMVSIPProvider provider)
        {
            this._provider = provider;
        }
        /// <summary>
        /// Creates the tree model. Nothing that touches _model may run before this, including the
        /// Do* tree methods, DoUpdateButtonsEnabled and FindNodeForProject. It also hides the
        /// comment box and disables the three command buttons.
        /// </summary>
        public void Init()
        {
            /*
            ** Populate treeview
            */
            this._model = new SortedTreeModel( new TreeModel() );
            this._treeView.Model = this._model;
            this.toolStripButtonComments.Checked = false;
            this.labelComments.Hide();
            this.textBoxComments.Hide();

            /*
            ** Enable/disable toolbar buttons
            */
            this.buttonCommitChanges.Enabled = false;
            this.buttonDifferences.Enabled = false;
            this.buttonUndoCheckOut.Enabled = false;

            // The tree view is the starting view. Its toggle state is what DoUpdateButtonsEnabled
            // and the command handlers test.
            ShowTreeView();
        }

        /// <summary>
        /// Empties both views and then recomputes the commands. With an empty tree and the tree
        /// view active, that takes the empty-model branch of DoUpdateButtonsEnabled.
        /// </summary>
        public void ResetControl()
        {
            DoClearTreeView();
            DoClearListView();
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Queues an update on the background thread with the last argument true, whereas
        /// RefreshThreadPartial passes false. Either call creates the thread on first use.
        /// </summary>
        public void RefreshThread( IVsSolution sol, Hashtable prj, SSCMVSIPCache cache )
        {
            // The thread is created at most once. Later calls only queue more work on the same
            // instance.
            if ((this._updateThread == null))
            {
                CreateBackgroundUpdateThread();
            }
            if (this._updateThread != null)
            {
                this._updateThread.QueuePendingChangesUpdate(sol, prj, cache, true);
            }
        }

        /// <summary>
        /// Same as RefreshThread except the last argument passed to QueuePendingChangesUpdate is
        /// false.
        /// </summary>
        public void RefreshThreadPartial(IVsSolution sol, Hashtable prj, SSCMVSIPCache cache)
        {
            if ((this._updateThread == null))
            {
                CreateBackgroundUpdateThread();
            }
            if (this._updateThread != null)
            {
                this._updateThread.QueuePendingChangesUpdate(sol, prj, cache, false);
            }
        }

        /// <summary>
        /// Hands the thread the current provider and this control, so the thread can call back into
        /// the Do* methods.
        /// </summary>
        private void CreateBackgroundUpdateThread()
        {
            this._updateThread = new SSCMVSIPUpdatePendingChangesThread(this._provider, this);
        }

        /// <summary>
        /// Reports the toolbar toggle state rather than the tree control's visibility. During
        /// DoMarkAsUpdating both views can be hidden while this still returns true.
        /// </summary>
        public bool IsShowingTreeView()
        {
            return this.buttonShowTreeView.Checked;
        }

        /// <summary>
        /// Shows the tree, docks it to Fill and undocks the list, so the hidden list does not take
        /// layout space in panel1. It then sets the two toggles so exactly one is checked.
        /// </summary>
        private void ShowTreeView()
        {
            this._listView.Hide();
            this._treeView.Visible = true;
            this._listView.Dock = DockStyle.None;
            this._treeView.Dock = DockStyle.Fill;
            this.buttonShowTreeView.Checked = true;
            this.buttonShowFlatView.Checked = false;

        }

        private void ShowFlatView()
        {
            this._treeView.Hide();
            this._listView.Visible = true;
            this._treeView.Dock = DockStyle.None;
            this._listView.Dock = DockStyle.Fill;
            this.buttonShowFlatView.Checked = true;
            this.buttonShowTreeView.Checked = false;
        }

        /*
        ** Recursive method to set the checkboxstate of an entire treenode subtree
        ** to the specified state
        */
        private void SetCheckBoxStateOfNodeRecursively(SSCMVSIPNode node, CheckState state)
        {
            // A node without children gets the state and passes it to its twin list item as a
            // boolean (Checked gives true; Unchecked or Indeterminate gives false). A node with
            // children takes the same state and recurses, so the whole subtree ends up uniform.
            if (node.Nodes.Count < 1)
            {
                node.CheckState = state;

                // Setting Checked on the twin raises the list's ItemChecked event. The callers
                // detach _listView_ItemChecked first so this does not loop back into the tree.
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

        /*
        ** Update all parent nodes state
        */
        private void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state)
        {
            // Walks from the node's parent up to the root. Each ancestor becomes Indeterminate if
            // any descendant is Unchecked, otherwise Checked; this loop never sets an ancestor to
            // Unchecked.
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
        /// Depth-first search for any Unchecked node below parent. It recurses only into Folder and
        /// Root children. For example, with Folder F holding a checked a.cs and an unchecked b.cs,
        /// a search from F's parent returns true. A node with no children returns false.
        /// </summary>
        private bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
        {
            bool childUnChecked = false;
            if (parent.Nodes.Count < 1)
                return false;
            foreach (SSCMVSIPNode child in parent.Nodes)
            {
                if (child.CheckState == CheckState.Unchecked)
                {
                    return true;
                }
                // A Project child is tested only for its own state. Its descendants are not
                // searched here.
                if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.Root)
                {
                    childUnChecked = DoesParentHaveUnCheckedChildren(child);
                }
                if (childUnChecked)
                    return childUnChecked;
            }
            return childUnChecked;
        }

        /// <summary>
        /// Collects checked leaves below rootNode. CheckedOut files go to listOfCheckins and all
        /// others to listOfAdds, as Path + "\" + Text; for example, Path "C:\src" and Text "a.cs"
        /// give "C:\src\a.cs". A null root leaves both lists untouched.
        /// </summary>
        public void GetListOfSelectedFiles(SSCMVSIPNode rootNode, ref List<string> listOfCheckins, ref List<string> listOfAdds)
        {
            if (rootNode == null)
                return;

            // Only a checked Leaf without children is collected. Every other node, checked or not,
            // is descended into, so unchecked leaves simply add nothing.
            if (rootNode.Nodes.Count < 1 &&
                    rootNode.Type == SSCMVSIPNode.NodeType.Leaf &&
                    rootNode.CheckState == CheckState.Checked)
            {
                if (rootNode.Property == NodeProperty.CheckedOut)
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
        /// Only ShowTreeView runs between setting and clearing the flag. The flag is false again
        /// once the handler returns.
        /// </summary>
        private void buttonShowTreeView_Click(object sender, EventArgs e)
        {
            this.UpdatingTreeView = true;
            ShowTreeView();
            this.UpdatingTreeView = false;

        }

        /// <summary>
        /// The flag is raised so that any ItemChecked events fired while the list changes
        /// visibility are not copied into the tree.
        /// </summary>
        private void buttonShowFlatView_Click(object sender, EventArgs e)
        {
            this.UpdatingListView = true;
            ShowFlatView();
            this.UpdatingListView = false;

        }

        /// <summary>
        /// Always reads the list's CheckedItems, even in tree view. This works because tree check
        /// changes are copied onto the twin list items. Files are grouped per project: new files go
        /// to addTable, and changed files go to checkInTable.
        /// </summary>
        private void buttonCheckIn_Click(object sender, EventArgs e)
        {
            Hashtable checkInTable = new Hashtable();
            Hashtable addTable = new Hashtable();
            bool bMessageAlert = false;

            // Each row must have a TwinNode, because the path is built from the node's Path and
            // Text with a backslash between them.
            foreach (SSCMVSIPListViewItem item in this._listView.CheckedItems)
            {
                SSCMVSIPNode node = item.TwinNode;
                string file = node.Path + "\\" + node.Text;
                FileInfo fileInfo = new FileInfo(file);
                // Files that no longer exist on disk are skipped individually. A single message
                // after the loop reports that at least one was skipped.
                if (fileInfo.Exists == false)
                {
                    bMessageAlert = true;
                    continue;
                }

                // A new file and its existing child files all go into the project's add list.
                // Child files that are missing are dropped silently.
                if (item.FileIsNew == true)
                {
                    List<string> li = null;

                    if (addTable.Contains(item.Project))
                    {
                        li = addTable[item.Project] as List<string>;
                    }
                    else
                    {
                        li = new List<string>();
                        addTable.Add(item.Project, li);
                    }

                    li.Add(file);

                    if (item.ChildFiles != null)
                    {
                        foreach (string childFile in item.ChildFiles)
                        {
                            FileInfo fileInfo1 = new FileInfo(childFile);
                            if (fileInfo1.Exists == true)
                                li.Add(childFile);
                        }
                    }

                }
                else
                {
                    List<string> li = null;
                    List<string> li2 = null;

                    if (checkInTable.Contains(item.Project))
                    {
                        li = checkInTable[item.Project] as List<string>;
                    }
                    else
                    {
                        li = new List<string>();
                        checkInTable.Add(item.Project, li);
                    }

                    // The project's add list is created even if nothing ends up in it, because
                    // child files of a changed file may be uncontrolled and need adding rather
                    // than checking in.
                    if (addTable.Contains(item.Project))
                    {
                        li2 = addTable[item.Project] as List<string>;
                    }
                    else
                    {
                        li2 = new List<string>();
                        addTable.Add(item.Project, li2);
                    }

                    li.Add(file);

                    if (item.ChildFiles != null)
                    {
                        foreach (string childFile in item.ChildFiles)
                        {
                            FileInfo fileInfo1 = new FileInfo(childFile);
                            if (fileInfo1.Exists == false)
                            {
                                continue;
                            }
                            else
                            {
                                // The solution cache decides where each child file goes:
                                // uncontrolled child files are added, and every other child file
                                // is checked in alongside its parent.
                                if (this._provider.ProviderService.SolutionCache.GetControlStatusForFile(childFile) == SSCMVSIPControlStatus.scsUncontrolled)
                                {
                                    li2.Add(childFile);
                                }
                                else
                                    li.Add(childFile);
                            }
                        }
                    }
                }
            }

            if (bMessageAlert)
            {
                // Tell the user that some files we attempted to check in do not exist on disk and could not be checked in
                System.Windows.Forms.MessageBox.Show("Some of the items you attempted to check into Surround SCM do not exist on disk and could not be checked in.",
                    "Surround SCM",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }

            // The provider is called only when at least one project list exists. If every checked
            // file was missing from disk, nothing is sent.
            if (addTable.Count > 0 || checkInTable.Count > 0)
            {
                // Passes the window handle, both per-project tables, the keep-checked-out option,
                // the comment text, and true.
                this._provider.ExecCommitChanges(this.Handle, checkInTable, addTable, KeepAllCheckedOut, this.textBoxComments.Text, true);
            }

            // The comment is cleared whether or not anything was committed.
            this.textBoxComments.Clear();

            addTable.Clear();
            checkInTable.Clear();

            // Re-applies the current view's visibility and docking, which also restores a list
            // left hidden by DoAddItemsToListView.
            if (buttonShowTreeView.Checked)
                ShowTreeView();
            else
                ShowFlatView();

        }

        /// <summary>
        /// Builds one flat list of paths from the selection in the visible view, including each
        /// entry's child files, and passes it to the provider in a single call.
        /// </summary>
        private void buttonUndoCheckOut_Click(object sender, EventArgs e)
        {
            List<string> undoCheckoutList = new List<string>();

            // In tree view, only selected nodes with a twin list item that is not new are
            // included. Folders without a twin are skipped.
            if (this.buttonShowTreeView.Checked)
            {
                for (int i = 0; i < this._treeView.SelectedNodes.Count; i++)
                {
                    SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(this._treeView.GetPath(this._treeView.SelectedNodes[i])) as SSCMVSIPNode;
                    if (node != null)
                    {
                        SSCMVSIPListViewItem nodeTwin = node.TwinItem;

                        if (nodeTwin != null)
                        {
                            if (nodeTwin.FileIsNew == false)
                            {
                                undoCheckoutList.Add(node.Path + "\\" + node.Text);
                                if (nodeTwin.ChildFiles != null)
                                {
                                    foreach( string childFile in nodeTwin.ChildFiles )
                                    {
                                        undoCheckoutList.Add(childFile);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            else
            {
                foreach (SSCMVSIPListViewItem listItem in this._listView.SelectedItems)
                {
                    // In the flat view, a row must be both selected and checked, and must not be
                    // new, to be included.
                    if (listItem.FileIsNew == false && listItem.Checked == true)
                    {

                        SSCMVSIPNode nodeTwin = listItem.TwinNode;
                        undoCheckoutList.Add(nodeTwin.Path + "\\" + nodeTwin.Text);

                        if (listItem.ChildFiles != null)
                        {
                            foreach (string childFile in listItem.ChildFiles)
                            {
                                undoCheckoutList.Add(childFile);
                            }
                        }

                    }
                }
            }

            // Called even when the list is empty, for example when every selected row is
            // unchecked.
            this._provider.ExecUndoCheckOut(this.Handle, undoCheckoutList);
            undoCheckoutList.Clear();

        }

        /// <summary>
        /// Runs only for a single selection whose file is not new, and passes the provider the path
        /// built as Path + "\" + Text. Any other selection does nothing.
        /// </summary>
        private void buttonDifferences_Click(object sender, EventArgs e)
        {
            if (this.buttonShowTreeView.Checked)
            {
                if (this._treeView.SelectedNodes.Count == 1)
                {
                    SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(this._treeView.GetPath(this._treeView.SelectedNodes[0])) as SSCMVSIPNode;

                    if (node != null && node.TwinItem != null && node.TwinItem.FileIsNew == false)
                    {
                        this._provider.ExecDifferences(node.Path + "\\" + node.Text);
                    }
                }
            }
            else
            {
                if (this._listView.SelectedItems.Count == 1)
                {
                    SSCMVSIPListViewItem item = this._listView.SelectedItems[0] as SSCMVSIPListViewItem;
                    if (item != null)
                    {
                        SSCMVSIPNode twin = item.TwinNode;
                        if (twin != null && item.FileIsNew == false)
                        {
                            this._provider.ExecDifferences(twin.Path + "\\" + twin.Text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the single selected file through the shell's OpenDocumentViaProject with the
        /// primary logical view, then shows the returned frame if there is one.
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            try
            {
                IVsUIShellOpenDocument osln = this._provider.GetUIShellOpenDocument();
                IVsWindowFrame frame;
                // Open the file in the editor
                Guid view = Microsoft.VisualStudio.VSConstants.LOGVIEWID_Primary;
                Microsoft.VisualStudio.OLE.Interop.IServiceProvider s;
                IVsUIHierarchy h;
                uint i;

                if (this.buttonShowTreeView.Checked)
                {
                    if (this._treeView.SelectedNodes.Count == 1)
                    {
                        SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(this._treeView.GetPath(this._treeView.SelectedNodes[0])) as SSCMVSIPNode;
                        if (node != null && node.TwinItem != null)
                        {

                            StringBuilder sb = new StringBuilder(node.Path);
                            sb.Append("\\");
                            sb.Append(node.Text);

                            // The out parameters for the hierarchy, item id and service provider
                            // are not used. Only the window frame is needed to bring the editor
                            // forward.
                            osln.OpenDocumentViaProject(sb.ToString(), ref view, out s, out h, out i, out frame);
                            if (frame != null)
                                frame.Show();
                        }
                    }
                }
                else
                {
                    if (this._listView.SelectedItems.Count == 1)
                    {
                        SSCMVSIPListViewItem selectedItem = this._listView.SelectedItems[0] as SSCMVSIPListViewItem;

                        if (selectedItem != null)
                        {
                            SSCMVSIPNode twin = selectedItem.TwinNode;

                            if (twin != null)
                            {
                                StringBuilder sb = new StringBuilder(twin.Path);
                                sb.Append("\\");
                                sb.Append(twin.Text);

                                osln.OpenDocumentViaProject(sb.ToString(), ref view, out s, out h, out i, out frame);
                                if (frame != null)
                                    frame.Show();
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception in the lookup or the open, including a missing shell service, ends
                // up here. The error is written as one line to the provider's output window
                // instead of propagating.
                SSCMVSIPOutputToolWindow provider = this._provider.OutputWindow;
                provider.AppendMessage("Unable to open file in editor: unknown error");
                provider.AppendNewLine();
            }
        }

        /// <summary>
        /// The button has CheckOnClick, so Checked already holds the new state when this runs. The
        /// label and text box follow it.
        /// </summary>
        private void toolStripButtonComments_Click(object sender, EventArgs e)
        {
            if (this.toolStripButtonComments.Checked == false)
            {
                this.labelComments.Hide();
                this.textBoxComments.Hide();
            }
            else
            {
                this.labelComments.Show();
                this.textBoxComments.Show();
            }
        }

        /// <summary>
        /// Raised by the tree's three-state check box after a click. The node's new state is
        /// normalised so a folder toggles between checked and unchecked.
        /// </summary>
        private void _treeView_NodeChecked(object sender, TreePathEventArgs e)
        {
            SSCMVSIPNode node = (this._model.InnerModel as TreeModel).FindNode(e.Path) as SSCMVSIPNode;
            if (node != null)
            {
                CheckState state = node.CheckState;
                // Indeterminate becomes Unchecked and Unchecked becomes Checked; Checked stays
                // Checked. The result is applied to the whole subtree and then the ancestors are
                // recomputed.
                if (state == CheckState.Indeterminate) state = CheckState.Unchecked;
                else
                    if (state == CheckState.Unchecked) state = CheckState.Checked;

                this._treeView.BeginUpdate();
                this._listView.BeginUpdate();
                
                // Detaching the list handler keeps twin-item updates from re-entering the tree
                // propagation. It is reattached immediately after.
                this._listView.ItemChecked -= new ItemCheckedEventHandler(this._listView_ItemChecked);

                this.SetCheckBoxStateOfNodeRecursively(node, state);
                this.SetCheckBoxStateOfParentNodes(node, state);

                this._listView.ItemChecked += new ItemCheckedEventHandler(this._listView_ItemChecked);


                this._listView.EndUpdate();
                this._treeView.EndUpdate();
            }

            // Buttons are recomputed even when the path matches no node.
            this.DoUpdateButtonsEnabled();

            this._listView.EndUpdate();
        }

        /// <summary>
        /// Copies a user check on a list row onto its twin tree node and that node's ancestors.
        /// Rows without a TwinNode, such as the "Updating..." placeholder, change nothing but still
        /// trigger a button refresh.
        /// </summary>
        private void _listView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Skipped while UpdatingListView is true, so only the button refresh runs during bulk
            // list changes.
            if (this.UpdatingListView == false)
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
                        this._treeView.BeginUpdate();
                        this._listView.BeginUpdate();

                        // The same detach and reattach as in _treeView_NodeChecked. Without it,
                        // setting the twin's Checked would raise this handler again.
                        this._listView.ItemChecked -= new ItemCheckedEventHandler(this._listView_ItemChecked);

                        this.SetCheckBoxStateOfNodeRecursively(node, state);
                        this.SetCheckBoxStateOfParentNodes(node, state);

                        this._listView.ItemChecked += new ItemCheckedEventHandler(this._listView_ItemChecked);

                        this._listView.EndUpdate();
                        this._treeView.EndUpdate();
                    }
                }
            }
            this.DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// The menu item has CheckOnClick, so its check mark and this flag flip together. Both
        /// start cleared.
        /// </summary>
        private void keepAllCheckedOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.KeepAllCheckedOut = !this.KeepAllCheckedOut;
        }

        /// <summary>
        /// Selection changes in either view only need the command states recomputed.
        /// </summary>
        private void _listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        private void _treeView_SelectionChanged(object sender, EventArgs e)
        {
            DoUpdateButtonsEnabled();
        }

        /// <summary>
        /// Does nothing until a provider has been set, and always opens the advanced dialog for the
        /// check-in command type.
        /// </summary>
        private void advancedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._provider != null)
                this._provider.ExecDisplayAdvancedDialog(this.Handle, SSCMVSIPCommandType.cmdCheckIn);
        }

        /// <summary>
        /// Each click flips the clicked column between ascending and descending; a column whose
        /// order is None starts at ascending. A new comparer built from the header text and order
        /// is then assigned to the sorted model.
        /// </summary>
        protected void _treeViewColumn_Click(object sender, Aga.Controls.Tree.TreeColumnEventArgs e)
        {
            Aga.Controls.Tree.TreeColumn column = e.Column;

            if (column.SortOrder == SortOrder.Ascending)
                column.SortOrder = SortOrder.Descending;
            else
                column.SortOrder = SortOrder.Ascending;

            SortedTreeModel model = this._treeView.Model as SortedTreeModel;
            // Assumes the tree's Model is the SortedTreeModel set in Init. A new comparer object
            // is created on every click.
            model.Comparer = new SSCMVSIPTreeViewColumnSorter(column.Header, column.SortOrder);

        }

        /// <summary>
        /// Clicking the current sort column reverses its order, and clicking any other column
        /// selects it in ascending order. The header arrows are then updated and the list is
        /// re-sorted.
        /// </summary>
        protected void _listViewColumn_Click(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            if (e.Column == this._columnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (this._columnSorter.Order == SortOrder.Ascending)
                {
                    this._columnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    this._columnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                this._columnSorter.SortColumn = e.Column;
                this._columnSorter.Order = SortOrder.Ascending;
            }
            // The arrow goes on the header whose DisplayIndex equals SortColumn, and every other
            // header loses its image (-1).
            if (this._columnSorter.Order == SortOrder.Ascending)
            {
                foreach (ColumnHeader header in this._listView.Columns)
                {
                    if (header.DisplayIndex == this._columnSorter.SortColumn)
                        header.ImageIndex = this._upArrowImageIndex;
                    else
                        header.ImageIndex = -1;
                }
            }
            else if (this._columnSorter.Order == SortOrder.Descending)
            {
                foreach (ColumnHeader header in this._listView.Columns)
                {
                    if (header.DisplayIndex == this._columnSorter.SortColumn)
                        header.ImageIndex = this._downArrowImageIndex;
                    else
                        header.ImageIndex = -1;
                }
            }

            // Perform the sort with these new sort options.

            this._listView.Sort();
        }

        /// <summary>
        /// Double-click in either view behaves as the Open command for the current single
        /// selection.
        /// </summary>
        private void DoubleClickedItem(object sender, EventArgs e)
        {
            buttonOpen_Click(sender, e);
        }

        /// <summary>
        /// The context-menu items reuse the toolbar handlers, so both paths share the same
        /// selection rules.
        /// </summary>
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

        /*
         * Update menu items when the context menu opens
         */
        private void _contextMenu_Opened(object sender, EventArgs e)
        {
            DoUpdateButtonsEnabled();
        }
        /*
         * Find SSCMVSIPNode matching project
         * Return null if not found
         */
        public SSCMVSIPNode FindNodeForProject(IVsHierarchy project, string projectText, string projectRoot)
        {
            // Searches only the direct children of the root node for a Project node with equal
            // Path and Text. The loop does not stop at a match, so the last match wins, and null
            // means none was found.
            SSCMVSIPNode matchingNode = null;

            if ( (this._model.InnerModel as TreeModel).Nodes != null 
                && (this._model.InnerModel as TreeModel).Nodes.Count > 0 )
            {
                SSCMVSIPNode rootNode = (this._model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;
                if (rootNode != null)
                {
                    foreach (SSCMVSIPNode node in rootNode.Nodes)
                    {
                        if (node.Type == SSCMVSIPNode.NodeType.Project
                            && node.Path.Equals(projectRoot)
                            && node.Text.Equals(projectText))
                        {
                            matchingNode = node;

                        }
                    }
                }
            }

            return matchingNode;
        }

        /// <summary>
        /// Returns the first top-level node of the inner model, or null when the model has none.
        /// </summary>
        public SSCMVSIPNode GetRootNode()
        {
            SSCMVSIPNode rootNode = null;
            if ((this._model.InnerModel as TreeModel).Nodes != null
                && (this._model.InnerModel as TreeModel).Nodes.Count > 0)
                rootNode = (this._model.InnerModel as TreeModel).Nodes[0] as SSCMVSIPNode;

            return rootNode;

        }

        /// <summary>
        /// Removes the twin list items of every childless node in the subtree. Interior nodes have
        /// no rows removed for themselves, and the tree nodes stay in place.
        /// </summary>
        private void RemoveListViewItemsForNodeRecursively( SSCMVSIPNode node )
        {
            if (node == null || node.Nodes == null)
                return;

            if (node.Nodes.Count < 1)
            {
                SSCMVSIPListViewItem item = node.TwinItem;
                this._listView.Items.Remove(item);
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
        /// Marshalled entry point for removing one subtree's rows from the list.
        /// </summary>
        internal void DoRemoveListViewItemsForNode(SSCMVSIPNode rootNode)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RemoveListViewItemsForNode(this.DoRemoveListViewItemsForNode), new object[] {rootNode });
            }
            else
                RemoveListViewItemsForNodeRecursively(rootNode);
        }

         /// <summary>
         /// Appends to the existing rows and, unlike DoAddItemsToListView, makes the list visible
         /// again afterwards. The imageList argument is not applied here.
         /// </summary>
         internal void DoAppendItemsToListView(List<SSCMVSIPListViewItem> list, ImageList imageList)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AppendItemsToListView(this.DoAppendItemsToListView), new object[] { list, imageList });
            }
            else
            {
                this._listView.BeginUpdate();
                this._listView.CheckBoxes = true;
                this._listView.SuspendLayout();
                this._listView.Visible = false;
                foreach (SSCMVSIPListViewItem item in list)
                {
                    this._listView.Items.Add(item);
                }
                this._listView.PerformLayout();
                this._listView.EndUpdate();
                this._listView.Visible = true;
            }
        }

        /// <summary>
        /// Calls must come in pairs, true and then false. True records which views and the comment
        /// box were visible, hides them and the toolbar, and shows the update box; false restores
        /// the recorded visibility.
        /// </summary>
        internal void DoMarkAsUpdating(Boolean flag)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MarkAsUpdating(this.DoMarkAsUpdating), new object[] { flag });
            }
            else
            {
                // A second true before a false would record the already hidden state, and the
                // following false would then leave the views hidden.
                if (flag == true)
                {
                    this._treeViewShowing = this._treeView.Visible;
                    this._listViewShowing = this._listView.Visible;
                    this._commentShowing = this.textBoxComments.Visible;
                    this._listView.Visible = false;
                    this._treeView.Visible = false;
                    this.textBoxComments.Visible = false;
                    this.toolStripCommands.Visible = false;
                    this.textBoxUpdate.Text = "Updating...";
                    this.textBoxUpdate.Visible = true;
                }
                else
                {
                    // The toolbar is shown again unconditionally, while the views and comment box
                    // return to whatever was recorded.
                    this._listView.Visible = _listViewShowing;
                    this._treeView.Visible = _treeViewShowing;
                    this.textBoxComments.Visible = _commentShowing;
                    this.toolStripCommands.Visible = true;
                    this.textBoxUpdate.Text = "";
                    this.textBoxUpdate.Visible = false;
                }
            }
        }

        /// <summary>
        /// Marshalled so the update thread can report progress in the update box shown by
        /// DoMarkAsUpdating.
        /// </summary>
        internal void DoSetUpdateText( String text )
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetUpdateText(this.DoSetUpdateText), new object[] { text  });
            }
            else
                this.textBoxUpdate.Text = text;
        }

        /// <summary>
        /// Expands every node in one update, for example after the thread has added nodes through
        /// DoAddNodeToTreeView.
        /// </summary>
        internal void DoExpandTreeView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ExpandTreeView(this.DoExpandTreeView), new object[] {  });
            }
            else
            {
                this._treeView.BeginUpdate();
                this._treeView.ExpandAll();
                this._treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the list's current small image list, which may be null until
        /// DoAssignImageListToListView has run.
        /// </summary>
        public ImageList GetImageListForListView()
        {
            return this._listView.SmallImageList;
        }

        /*
        ** Clean up any resources being used.
        */
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal; the base class then
            // releases the child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /*
        ** Designer generated code
        */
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
            this._listView = new Alrelia.SurroundSCM.VSIPAdapter.SSCMVSIPListView();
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
    }
}
