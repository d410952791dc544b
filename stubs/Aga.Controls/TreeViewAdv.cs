// Stand-in for the TreeViewAdv control library (Aga.Controls), which no package registry serves
// here: the view half. TreeViewAdv shows its model as a multi-column tree in a Windows Forms
// ListView: each shown node is a row, indented by its level, with a "+"/"-" mark where it has
// children (click the mark, or press Right/Left, to expand or collapse). Node controls bind the
// cells to the node's properties by name: text boxes to a column's text, the icon to the row's
// image, the check box to the row's check mark.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// A shown node: the model's node and whether its children are shown.
    /// </summary>
    public class TreeNodeAdv
    {
        internal TreeNodeAdv(Node node) { Node = node; }
        public Node Node { get; private set; }
        public bool IsExpanded { get; set; }
        internal int Level { get; set; }
    }

    public class TreeColumn
    {
        public string Header { get; set; } = "";
        /// <summary>
        /// SortOrder is only stored here; TreeViewAdv draws a sort arrow in the column header to
        /// match it.
        /// </summary>
        public SortOrder SortOrder { get; set; }
        public bool Sortable { get; set; }
        public string TooltipText { get; set; }
        public int Width { get; set; } = 50;
    }

    public class TreeViewAdv : Control
    {
        private const int IndentWidth = 4;
        private ListView _list = new ListView();
        private ImageList _images = new ImageList();
        private ITreeModel _model;
        private Dictionary<Node, TreeNodeAdv> _shown = new Dictionary<Node, TreeNodeAdv>();
        private int _updateCount = 0;
        private bool _rebuildPending = false;
        private bool _rebuilding = false;

        public TreeViewAdv()
        {
            Columns = new Collection<TreeColumn>();
            NodeControls = new Collection<NodeControl>();
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.HideSelection = false;
            _list.SmallImageList = _images;
            _list.ItemCheck += List_ItemCheck;
            _list.MouseClick += List_MouseClick;
            _list.KeyDown += List_KeyDown;
            _list.ColumnClick += delegate (object sender, ColumnClickEventArgs e)
            {
                if (ColumnClicked != null && e.Column < Columns.Count)
                    ColumnClicked(this, new TreeColumnEventArgs(Columns[e.Column]));
            };
            _list.SelectedIndexChanged += delegate (object sender, EventArgs e)
            {
                if (!_rebuilding && SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            };
            _list.DoubleClick += delegate (object sender, EventArgs e) { OnDoubleClick(e); };
            Controls.Add(_list);
        }

        public event EventHandler SelectionChanged;
        public event EventHandler<TreeColumnEventArgs> ColumnClicked;

        public Collection<TreeColumn> Columns { get; private set; }
        public Collection<NodeControl> NodeControls { get; private set; }
        public TreeSelectionMode SelectionMode
        {
            get { return _list.MultiSelect ? TreeSelectionMode.Multi : TreeSelectionMode.Single; }
            set { _list.MultiSelect = value == TreeSelectionMode.Multi; }
        }
        /// <summary>
        /// This value is stored but never read, and this stub always shows column headers;
        /// TreeViewAdv shows columns only when UseColumns is true.
        /// </summary>
        public bool UseColumns { get; set; }
        /// <summary>
        /// LineColor and DragDropMarkColor are only stored, because this stub draws no tree lines
        /// and has no drag and drop. TreeViewAdv paints those in these colors.
        /// </summary>
        public Color LineColor { get; set; }
        public Color DragDropMarkColor { get; set; }
        /// <summary>
        /// This provider is kept but never asked, because this stub shows no tool tips. TreeViewAdv
        /// gets node tool tips from it.
        /// </summary>
        public IToolTipProvider DefaultToolTipProvider { get; set; }
        public BorderStyle BorderStyle
        {
            get { return _list.BorderStyle; }
            set { _list.BorderStyle = value; }
        }

        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null)
                    _model.StructureChanged -= Model_StructureChanged;
                _model = value;
                if (_model != null)
                    _model.StructureChanged += Model_StructureChanged;
                _shown.Clear();
                ScheduleRebuild();
            }
        }

        public ReadOnlyCollection<TreeNodeAdv> SelectedNodes
        {
            get
            {
                return new ReadOnlyCollection<TreeNodeAdv>(
                    _list.SelectedItems.Cast<ListViewItem>().Select(item => (TreeNodeAdv)item.Tag).ToList());
            }
        }

        public TreeNodeAdv SelectedNode
        {
            get { return SelectedNodes.FirstOrDefault(); }
            set
            {
                foreach (ListViewItem item in _list.Items)
                    item.Selected = item.Tag == value;
            }
        }

        public TreePath GetPath(TreeNodeAdv node)
        {
            List<object> path = new List<object>();
            for (Node n = node.Node; n != null && n.Parent != null; n = n.Parent)
                path.Insert(0, n);
            return new TreePath(path.ToArray());
        }

        public void BeginUpdate()
        {
            _updateCount++;
        }

        public void EndUpdate()
        {
            if (_updateCount > 0 && --_updateCount == 0)
                ScheduleRebuild();
        }

        public void ExpandAll()
        {
            if (_model == null)
                return;
            Stack<Node> pending = new Stack<Node>(_model.GetChildren(null));
            while (pending.Count > 0)
            {
                Node node = pending.Pop();
                GetShown(node).IsExpanded = true;
                foreach (Node child in node.Nodes)
                    pending.Push(child);
            }
            ScheduleRebuild();
        }

        public override void Refresh()
        {
            ScheduleRebuild();
            base.Refresh();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Rebuild();
        }

        private void Model_StructureChanged(object sender, EventArgs e)
        {
            ScheduleRebuild();
        }

        /// <summary>
        /// Rows are built again once the updates in progress end, on the control's own thread.
        /// </summary>
        private void ScheduleRebuild()
        {
            if (_updateCount > 0 || _rebuildPending || !IsHandleCreated)
                return;
            _rebuildPending = true;
            BeginInvoke((MethodInvoker)Rebuild);
        }

        private TreeNodeAdv GetShown(Node node)
        {
            TreeNodeAdv shown;
            if (!_shown.TryGetValue(node, out shown))
            {
                shown = new TreeNodeAdv(node);
                _shown[node] = shown;
            }
            return shown;
        }

        private void Rebuild()
        {
            _rebuildPending = false;
            _rebuilding = true;
            HashSet<Node> selected = new HashSet<Node>(SelectedNodes.Select(n => n.Node));
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Columns.Clear();
            foreach (TreeColumn column in Columns)
                _list.Columns.Add(column.Header, column.Width);
            if (_list.Columns.Count == 0)
                _list.Columns.Add("", Width);
            _list.CheckBoxes = NodeControls.OfType<NodeCheckBox>().Any();
            _images.Images.Clear();
            if (_model != null)
                AddRows(null, 0, selected);
            _list.EndUpdate();
            _rebuilding = false;
        }

        private void AddRows(Node parent, int level, HashSet<Node> selected)
        {
            foreach (Node node in _model.GetChildren(parent))
            {
                TreeNodeAdv shown = GetShown(node);
                shown.Level = level;
                string mark = node.Nodes.Count == 0 ? "  " : (shown.IsExpanded ? "- " : "+ ");
                string[] cells = new string[_list.Columns.Count];
                for (int i = 0; i < cells.Length; i++)
                    cells[i] = CellText(node, i < Columns.Count ? Columns[i] : null);
                cells[0] = new string(' ', level * IndentWidth) + mark + cells[0];

                ListViewItem item = new ListViewItem(cells);
                item.Tag = shown;
                NodeCheckBox checkBox = NodeControls.OfType<NodeCheckBox>().FirstOrDefault();
                if (checkBox != null)
                    item.Checked = checkBox.GetCheckState(node) != CheckState.Unchecked;
                NodeIcon icon = NodeControls.OfType<NodeIcon>().FirstOrDefault();
                Image image = icon != null ? icon.GetValue(node) as Image : null;
                if (image != null)
                {
                    _images.Images.Add(image);
                    item.ImageIndex = _images.Images.Count - 1;
                }
                _list.Items.Add(item);
                item.Selected = selected.Contains(node);

                if (shown.IsExpanded)
                    AddRows(node, level + 1, selected);
            }
        }

        private string CellText(Node node, TreeColumn column)
        {
            return string.Join(" ", NodeControls.OfType<NodeTextBox>()
                .Where(box => box.ParentColumn == column || column == null)
                .Select(box => Convert.ToString(box.GetValue(node))));
        }

        /// <summary>
        /// A click on a check mark goes to the check box control, which sets the node's state;
        /// the list itself does not toggle it.
        /// </summary>
        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_rebuilding)
                return;
            e.NewValue = e.CurrentValue;
            NodeCheckBox checkBox = NodeControls.OfType<NodeCheckBox>().FirstOrDefault();
            TreeNodeAdv shown = (TreeNodeAdv)_list.Items[e.Index].Tag;
            if (checkBox != null)
                BeginInvoke((MethodInvoker)delegate { checkBox.Toggle(shown.Node, GetPath(shown)); });
        }

        private void List_MouseClick(object sender, MouseEventArgs e)
        {
            ListViewItem item = _list.GetItemAt(e.X, e.Y);
            if (item == null)
                return;
            TreeNodeAdv shown = (TreeNodeAdv)item.Tag;
            int labelLeft = item.GetBounds(ItemBoundsPortion.Label).Left;
            int markEnd = labelLeft + TextRenderer.MeasureText(new string(' ', shown.Level * IndentWidth) + "+ ", _list.Font).Width;
            if (e.X >= labelLeft && e.X < markEnd)
                SetExpanded(shown, !shown.IsExpanded);
        }

        private void List_KeyDown(object sender, KeyEventArgs e)
        {
            TreeNodeAdv shown = SelectedNode;
            if (shown != null && (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left))
            {
                SetExpanded(shown, e.KeyCode == Keys.Right);
                e.Handled = true;
            }
        }

        private void SetExpanded(TreeNodeAdv shown, bool expanded)
        {
            if (shown.Node.Nodes.Count > 0 && shown.IsExpanded != expanded)
            {
                shown.IsExpanded = expanded;
                ScheduleRebuild();
            }
        }
    }
}

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// Shows one property of each node (named by DataPropertyName) in its ParentColumn.
    /// </summary>
    public abstract class NodeControl
    {
        public TreeColumn ParentColumn { get; set; }
        /// <summary>
        /// This stub ignores LeftMargin and lays out cells with spaces; in TreeViewAdv it adds
        /// space to the left of the control's content.
        /// </summary>
        public int LeftMargin { get; set; }
        public string DataPropertyName { get; set; }

        internal object GetValue(Node node)
        {
            System.Reflection.PropertyInfo property = node.GetType().GetProperty(DataPropertyName);
            return property != null ? property.GetValue(node, null) : null;
        }

        internal void SetValue(Node node, object value)
        {
            System.Reflection.PropertyInfo property = node.GetType().GetProperty(DataPropertyName);
            if (property != null)
                property.SetValue(node, value, null);
        }
    }

    public class NodeTextBox : NodeControl
    {
        /// <summary>
        /// These are only stored, because this stub has no in-place editing or type-to-find search.
        /// NodeTextBox offers both when they are set.
        /// </summary>
        public bool EditEnabled { get; set; }
        public bool IncrementalSearchEnabled { get; set; }
    }

    public class NodeIcon : NodeControl
    {
    }

    public class NodeCheckBox : NodeControl
    {
        public bool ThreeState { get; set; }
        public event EventHandler<TreePathEventArgs> CheckStateChanged;

        internal CheckState GetCheckState(Node node)
        {
            object value = GetValue(node);
            return value is CheckState ? (CheckState)value : CheckState.Unchecked;
        }

        /// <summary>
        /// A click moves the state on: unchecked, checked, then (with ThreeState) indeterminate.
        /// </summary>
        internal void Toggle(Node node, TreePath path)
        {
            CheckState state = GetCheckState(node);
            if (state == CheckState.Unchecked)
                state = CheckState.Checked;
            else if (state == CheckState.Checked && ThreeState)
                state = CheckState.Indeterminate;
            else
                state = CheckState.Unchecked;
            SetValue(node, state);
            if (CheckStateChanged != null)
                CheckStateChanged(this, new TreePathEventArgs(path));
        }
    }
}
