namespace Alrelia.SurroundSCM.VSIPAdapter
{
    partial class SSCMVSIPBaseDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Label _labelSelectItems;
        protected System.Windows.Forms.ToolStrip _toolStripCommands;
        protected System.Windows.Forms.Label _labelComments;
        protected System.Windows.Forms.TextBox _textBoxComments;
        protected System.Windows.Forms.Button _buttonCancel;
        protected System.Windows.Forms.Button _buttonOK;
        protected System.Windows.Forms.ToolStripMenuItem _menuAdvanced;
        protected System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        protected System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonShowTreeView;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonShowFlatView;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonDifferences;
        protected System.Windows.Forms.ListView _listView;
        protected System.Windows.Forms.ColumnHeader _listColumnName;
        protected System.Windows.Forms.ColumnHeader _listColumnChangeType;
        protected System.Windows.Forms.ColumnHeader _listColumnFolder;
        protected Aga.Controls.Tree.TreeViewAdv _treeView;
        protected System.Windows.Forms.ToolStripDropDownButton _toolstripButtonOptions;
        protected Aga.Controls.Tree.TreeColumn treeColumn1;
        protected Aga.Controls.Tree.TreeColumn treeColumn2;
        protected Aga.Controls.Tree.TreeColumn treeColumn3;
        protected Aga.Controls.Tree.TreeColumn treeColumn4;
        protected System.Windows.Forms.CheckBox _checkBoxSilent;
        protected System.Windows.Forms.ColumnHeader _listColumnModifiedTime;
        protected System.Windows.Forms.ToolStripButton _toolstripButtonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItemExtra;
        private Aga.Controls.Tree.NodeControls.NodeIcon nodeIcon1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox3;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox4;
        private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeCheckBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.ContextMenuStrip contextMenu;
        protected System.Windows.Forms.ToolStripMenuItem contextMenuItemDifferences;
        protected System.Windows.Forms.ToolStripMenuItem contextMenuItemRefresh;
        protected System.Windows.Forms.ImageList columnImageList;
        private System.Windows.Forms.ImageList stateImageList;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _listView.Clear();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SSCMVSIPBaseDialog));
            this._labelSelectItems = new System.Windows.Forms.Label();
            this._listView = new System.Windows.Forms.ListView();
            this._listColumnName = new System.Windows.Forms.ColumnHeader();
            this._listColumnChangeType = new System.Windows.Forms.ColumnHeader();
            this._listColumnFolder = new System.Windows.Forms.ColumnHeader();
            this._listColumnModifiedTime = new System.Windows.Forms.ColumnHeader();
            this.stateImageList = new System.Windows.Forms.ImageList(this.components);
            this._toolStripCommands = new System.Windows.Forms.ToolStrip();
            this._toolstripButtonOptions = new System.Windows.Forms.ToolStripDropDownButton();
            this._toolStripMenuItemExtra = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._menuAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripButtonShowTreeView = new System.Windows.Forms.ToolStripButton();
            this._toolstripButtonShowFlatView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripButtonDifferences = new System.Windows.Forms.ToolStripButton();
            this._toolstripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this._labelComments = new System.Windows.Forms.Label();
            this._textBoxComments = new System.Windows.Forms.TextBox();
            this._buttonCancel = new System.Windows.Forms.Button();
            this._buttonOK = new System.Windows.Forms.Button();
            this._checkBoxSilent = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuItemDifferences = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.columnImageList = new System.Windows.Forms.ImageList(this.components);
            this._treeView = new Aga.Controls.Tree.TreeViewAdv();
            this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn3 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn4 = new Aga.Controls.Tree.TreeColumn();
            this.nodeCheckBox1 = new Aga.Controls.Tree.NodeControls.NodeCheckBox();
            this.nodeIcon1 = new Aga.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox3 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox4 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this._toolStripCommands.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _labelSelectItems
            // 
            this._labelSelectItems.AutoSize = true;
            this._labelSelectItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelSelectItems.Location = new System.Drawing.Point(6, 0);
            this._labelSelectItems.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this._labelSelectItems.Name = "_labelSelectItems";
            this._labelSelectItems.Size = new System.Drawing.Size(1243, 25);
            this._labelSelectItems.TabIndex = 0;
            this._labelSelectItems.Text = "<Some Label>:";
            // 
            // _listView
            // 
            this._listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this._listView.AllowColumnReorder = true;
            this._listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listView.CheckBoxes = true;
            this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._listColumnName,
            this._listColumnChangeType,
            this._listColumnFolder,
            this._listColumnModifiedTime});
            this._listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listView.FullRowSelect = true;
            this._listView.Location = new System.Drawing.Point(0, 0);
            this._listView.Margin = new System.Windows.Forms.Padding(6);
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(1243, 541);
            this._listView.StateImageList = this.stateImageList;
            this._listView.TabIndex = 5;
            this._listView.UseCompatibleStateImageBehavior = false;
            this._listView.View = System.Windows.Forms.View.Details;
            this._listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._listView_ItemChecked);
            this._listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this._listView_ItemSelectionChanged);
            // 
            // _listColumnName
            // 
            this._listColumnName.Tag = "";
            this._listColumnName.Text = "Name";
            this._listColumnName.Width = 250;
            // 
            // _listColumnChangeType
            // 
            this._listColumnChangeType.Text = "Change Type";
            this._listColumnChangeType.Width = 100;
            // 
            // _listColumnFolder
            // 
            this._listColumnFolder.Text = "Folder";
            this._listColumnFolder.Width = 250;
            // 
            // _listColumnModifiedTime
            // 
            this._listColumnModifiedTime.Text = "Modified Time";
            this._listColumnModifiedTime.Width = 100;
            // 
            // stateImageList
            // 
            this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImageList.Images.SetKeyName(0, "uncheck.bmp");
            this.stateImageList.Images.SetKeyName(1, "check.bmp");
            // 
            // _toolStripCommands
            // 
            this._toolStripCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolStripCommands.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._toolStripCommands.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolstripButtonOptions,
            this.toolStripSeparator1,
            this._toolstripButtonShowTreeView,
            this._toolstripButtonShowFlatView,
            this.toolStripSeparator2,
            this._toolstripButtonDifferences,
            this._toolstripButtonRefresh});
            this._toolStripCommands.Location = new System.Drawing.Point(0, 25);
            this._toolStripCommands.Name = "_toolStripCommands";
            this._toolStripCommands.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this._toolStripCommands.Size = new System.Drawing.Size(1255, 48);
            this._toolStripCommands.Stretch = true;
            this._toolStripCommands.TabIndex = 0;
            // 
            // _toolstripButtonOptions
            // 
            this._toolstripButtonOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripMenuItemExtra,
            this.toolStripSeparator3,
            this._menuAdvanced});
            this._toolstripButtonOptions.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonOptions.Image")));
            this._toolstripButtonOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonOptions.Name = "_toolstripButtonOptions";
            this._toolstripButtonOptions.Size = new System.Drawing.Size(54, 45);
            this._toolstripButtonOptions.Text = "Options";
            this._toolstripButtonOptions.ToolTipText = "Options";
            // 
            // _toolStripMenuItemExtra
            // 
            this._toolStripMenuItemExtra.AutoToolTip = true;
            this._toolStripMenuItemExtra.CheckOnClick = true;
            this._toolStripMenuItemExtra.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._toolStripMenuItemExtra.Name = "_toolStripMenuItemExtra";
            this._toolStripMenuItemExtra.Size = new System.Drawing.Size(338, 38);
            this._toolStripMenuItemExtra.Text = "Keep all checked out";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(335, 6);
            // 
            // _menuAdvanced
            // 
            this._menuAdvanced.Name = "_menuAdvanced";
            this._menuAdvanced.Size = new System.Drawing.Size(338, 38);
            this._menuAdvanced.Text = "Advanced...";
            this._menuAdvanced.ToolTipText = "Advanced Options";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 48);
            // 
            // _toolstripButtonShowTreeView
            // 
            this._toolstripButtonShowTreeView.CheckOnClick = true;
            this._toolstripButtonShowTreeView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonShowTreeView.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonShowTreeView.Image")));
            this._toolstripButtonShowTreeView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonShowTreeView.Name = "_toolstripButtonShowTreeView";
            this._toolstripButtonShowTreeView.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonShowTreeView.Text = "Tree View";
            this._toolstripButtonShowTreeView.Click += new System.EventHandler(this._buttonShowTreeView_Click);
            // 
            // _toolstripButtonShowFlatView
            // 
            this._toolstripButtonShowFlatView.CheckOnClick = true;
            this._toolstripButtonShowFlatView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonShowFlatView.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonShowFlatView.Image")));
            this._toolstripButtonShowFlatView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonShowFlatView.Name = "_toolstripButtonShowFlatView";
            this._toolstripButtonShowFlatView.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonShowFlatView.Text = "Flat View";
            this._toolstripButtonShowFlatView.Click += new System.EventHandler(this._buttonShowFlatView_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 48);
            // 
            // _toolstripButtonDifferences
            // 
            this._toolstripButtonDifferences.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonDifferences.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonDifferences.Image")));
            this._toolstripButtonDifferences.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonDifferences.Name = "_toolstripButtonDifferences";
            this._toolstripButtonDifferences.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonDifferences.Text = "Differences";
            // 
            // _toolstripButtonRefresh
            // 
            this._toolstripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._toolstripButtonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("_toolstripButtonRefresh.Image")));
            this._toolstripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._toolstripButtonRefresh.Name = "_toolstripButtonRefresh";
            this._toolstripButtonRefresh.Size = new System.Drawing.Size(36, 45);
            this._toolstripButtonRefresh.Text = "Refresh";
            // 
            // _labelComments
            // 
            this._labelComments.AutoSize = true;
            this._labelComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelComments.Location = new System.Drawing.Point(6, 626);
            this._labelComments.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this._labelComments.Name = "_labelComments";
            this._labelComments.Size = new System.Drawing.Size(1243, 25);
            this._labelComments.TabIndex = 0;
            this._labelComments.Text = "Comments:";
            // 
            // _textBoxComments
            // 
            this._textBoxComments.AcceptsReturn = true;
            this._textBoxComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxComments.Location = new System.Drawing.Point(6, 657);
            this._textBoxComments.Margin = new System.Windows.Forms.Padding(6);
            this._textBoxComments.Multiline = true;
            this._textBoxComments.Name = "_textBoxComments";
            this._textBoxComments.Size = new System.Drawing.Size(1243, 223);
            this._textBoxComments.TabIndex = 2;
            // 
            // _buttonCancel
            // 
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this._buttonCancel.Location = new System.Drawing.Point(1069, 0);
            this._buttonCancel.Margin = new System.Windows.Forms.Padding(6);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new System.Drawing.Size(180, 54);
            this._buttonCancel.TabIndex = 1;
            this._buttonCancel.Text = "Cancel";
            this._buttonCancel.UseVisualStyleBackColor = true;
            // 
            // _buttonOK
            // 
            this._buttonOK.AutoSize = true;
            this._buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._buttonOK.Dock = System.Windows.Forms.DockStyle.Right;
            this._buttonOK.Location = new System.Drawing.Point(884, 0);
            this._buttonOK.Margin = new System.Windows.Forms.Padding(6);
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.Size = new System.Drawing.Size(185, 54);
            this._buttonOK.TabIndex = 0;
            this._buttonOK.Text = "OK";
            this._buttonOK.UseVisualStyleBackColor = true;
            // 
            // _checkBoxSilent
            // 
            this._checkBoxSilent.AutoSize = true;
            this._checkBoxSilent.Dock = System.Windows.Forms.DockStyle.Left;
            this._checkBoxSilent.Location = new System.Drawing.Point(0, 0);
            this._checkBoxSilent.Margin = new System.Windows.Forms.Padding(6);
            this._checkBoxSilent.Name = "_checkBoxSilent";
            this._checkBoxSilent.Size = new System.Drawing.Size(202, 54);
            this._checkBoxSilent.TabIndex = 3;
            this._checkBoxSilent.Text = "<Another Label>";
            this._checkBoxSilent.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._toolStripCommands, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._labelSelectItems, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._labelComments, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this._textBoxComments, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1255, 946);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this._listView);
            this.panel1.Controls.Add(this._treeView);
            this.panel1.Location = new System.Drawing.Point(6, 79);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1243, 541);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._buttonOK);
            this.panel2.Controls.Add(this._checkBoxSilent);
            this.panel2.Controls.Add(this._buttonCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 889);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1249, 54);
            this.panel2.TabIndex = 3;
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuItemDifferences,
            this.contextMenuItemRefresh});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(237, 80);
            // 
            // contextMenuItemDifferences
            // 
            this.contextMenuItemDifferences.Image = ((System.Drawing.Image)(resources.GetObject("contextMenuItemDifferences.Image")));
            this.contextMenuItemDifferences.Name = "contextMenuItemDifferences";
            this.contextMenuItemDifferences.Size = new System.Drawing.Size(236, 38);
            this.contextMenuItemDifferences.Text = "Differences";
            // 
            // contextMenuItemRefresh
            // 
            this.contextMenuItemRefresh.Image = ((System.Drawing.Image)(resources.GetObject("contextMenuItemRefresh.Image")));
            this.contextMenuItemRefresh.Name = "contextMenuItemRefresh";
            this.contextMenuItemRefresh.Size = new System.Drawing.Size(236, 38);
            this.contextMenuItemRefresh.Text = "Refresh";
            // 
            // columnImageList
            // 
            this.columnImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("columnImageList.ImageStream")));
            this.columnImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.columnImageList.Images.SetKeyName(0, "sortdescend.png");
            this.columnImageList.Images.SetKeyName(1, "sortascend.png");
            // 
            // _treeView
            // 
            this._treeView.BackColor = System.Drawing.SystemColors.Window;
            this._treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._treeView.Columns.Add(this.treeColumn1);
            this._treeView.Columns.Add(this.treeColumn2);
            this._treeView.Columns.Add(this.treeColumn3);
            this._treeView.Columns.Add(this.treeColumn4);
            this._treeView.DefaultToolTipProvider = null;
            this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._treeView.DragDropMarkColor = System.Drawing.Color.Black;
            this._treeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._treeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this._treeView.Location = new System.Drawing.Point(0, 0);
            this._treeView.Margin = new System.Windows.Forms.Padding(6);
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
            this._treeView.Size = new System.Drawing.Size(1243, 541);
            this._treeView.TabIndex = 4;
            this._treeView.Text = "treeViewAdv1";
            this._treeView.UseColumns = true;
            this._treeView.SelectionChanged += new System.EventHandler(this._treeView_SelectionChanged);
            // 
            // treeColumn1
            // 
            this.treeColumn1.Header = "Name";
            this.treeColumn1.Sortable = true;
            this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.treeColumn1.TooltipText = null;
            this.treeColumn1.Width = 300;
            // 
            // treeColumn2
            // 
            this.treeColumn2.Header = "Change Type";
            this.treeColumn2.Sortable = true;
            this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn2.TooltipText = null;
            this.treeColumn2.Width = 150;
            // 
            // treeColumn3
            // 
            this.treeColumn3.Header = "Folder";
            this.treeColumn3.Sortable = true;
            this.treeColumn3.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn3.TooltipText = null;
            this.treeColumn3.Width = 250;
            // 
            // treeColumn4
            // 
            this.treeColumn4.Header = "Modified Time";
            this.treeColumn4.Sortable = true;
            this.treeColumn4.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn4.TooltipText = null;
            this.treeColumn4.Width = 100;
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
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.treeColumn1;
            // 
            // nodeTextBox2
            // 
            this.nodeTextBox2.DataPropertyName = "Text2";
            this.nodeTextBox2.IncrementalSearchEnabled = true;
            this.nodeTextBox2.LeftMargin = 3;
            this.nodeTextBox2.ParentColumn = this.treeColumn2;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "Text3";
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.treeColumn3;
            // 
            // nodeTextBox4
            // 
            this.nodeTextBox4.DataPropertyName = "Text4";
            this.nodeTextBox4.IncrementalSearchEnabled = true;
            this.nodeTextBox4.LeftMargin = 3;
            this.nodeTextBox4.ParentColumn = this.treeColumn4;
            // 
            // SSCMVSIPBaseDialog
            // 
            this.AcceptButton = this._buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this._buttonCancel;
            this.ClientSize = new System.Drawing.Size(1255, 946);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(1174, 704);
            this.Name = "SSCMVSIPBaseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<Base Dialog>";
            this._toolStripCommands.ResumeLayout(false);
            this._toolStripCommands.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
