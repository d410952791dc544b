// Stand-in for the TreeViewAdv control library (Aga.Controls), which no package registry serves
// here: the tree model half. Nodes form a tree under a model; a sorted model shows the same
// nodes ordered by a comparer. Only the types and members the plug-in uses are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Aga.Controls.Tree
{
    public class Node
    {
        private string _text;
        private Image _image;
        private CheckState _checkState = CheckState.Unchecked;

        public Node() : this("") { }

        public Node(string text)
        {
            _text = text;
            Nodes = new NodeCollection(this);
        }

        public Node Parent { get; internal set; }
        public Collection<Node> Nodes { get; private set; }
        internal TreeModel Model { get; set; }

        public string Text { get { return _text; } set { _text = value; NotifyChanged(); } }
        public Image Image { get { return _image; } set { _image = value; NotifyChanged(); } }
        public CheckState CheckState { get { return _checkState; } set { _checkState = value; NotifyChanged(); } }

        public bool IsChecked
        {
            get { return CheckState != CheckState.Unchecked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        /// <summary>
        /// Tells the model that holds this node (if any) that the tree changed.
        /// </summary>
        internal void NotifyChanged()
        {
            Node root = this;
            while (root.Parent != null)
                root = root.Parent;
            if (root.Model != null)
                root.Model.OnStructureChanged();
        }

        private class NodeCollection : Collection<Node>
        {
            private Node _owner;

            public NodeCollection(Node owner) { _owner = owner; }

            /// <summary>
            /// A node has one parent: adding it here takes it from the one it had.
            /// </summary>
            protected override void InsertItem(int index, Node item)
            {
                if (item.Parent != null)
                {
                    int old = item.Parent.Nodes.IndexOf(item);
                    if (item.Parent == _owner && old < index)
                        index--;
                    item.Parent.Nodes.Remove(item);
                }
                item.Parent = _owner;
                base.InsertItem(index, item);
                _owner.NotifyChanged();
            }

            protected override void SetItem(int index, Node item)
            {
                this[index].Parent = null;
                item.Parent = _owner;
                base.SetItem(index, item);
                _owner.NotifyChanged();
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
                _owner.NotifyChanged();
            }

            protected override void ClearItems()
            {
                foreach (Node node in this)
                    node.Parent = null;
                base.ClearItems();
                _owner.NotifyChanged();
            }
        }
    }

    /// <summary>
    /// A node's place in the tree: the nodes from the top level down to it.
    /// </summary>
    public class TreePath
    {
        public TreePath(object[] fullPath) { FullPath = fullPath; }
        public object[] FullPath { get; private set; }
        public object LastNode { get { return FullPath.Length > 0 ? FullPath[FullPath.Length - 1] : null; } }
    }

    public interface ITreeModel
    {
        /// <summary>
        /// The children of a node (of the top level for null), in the order they are shown.
        /// </summary>
        IEnumerable<Node> GetChildren(Node parent);
        event EventHandler StructureChanged;
    }

    public class TreeModel : ITreeModel
    {
        private Node _root = new Node();

        public TreeModel()
        {
            _root.Model = this;
        }

        public Collection<Node> Nodes { get { return _root.Nodes; } }
        public event EventHandler StructureChanged;

        internal void OnStructureChanged()
        {
            if (StructureChanged != null)
                StructureChanged(this, EventArgs.Empty);
        }

        public IEnumerable<Node> GetChildren(Node parent)
        {
            return (parent ?? _root).Nodes;
        }

        /// <summary>
        /// The node the path leads to, or null when the path no longer leads through this tree.
        /// </summary>
        public Node FindNode(TreePath path)
        {
            Node node = _root;
            foreach (object step in path.FullPath)
            {
                Node next = step as Node;
                if (next == null || !node.Nodes.Contains(next))
                    return null;
                node = next;
            }
            return node == _root ? null : node;
        }
    }

    /// <summary>
    /// Shows the inner model's nodes with each node's children ordered by Comparer (a stable
    /// order: equal nodes keep theirs).
    /// </summary>
    public class SortedTreeModel : ITreeModel
    {
        private IComparer _comparer;

        public SortedTreeModel(ITreeModel innerModel)
        {
            InnerModel = innerModel;
            InnerModel.StructureChanged += delegate (object sender, EventArgs e) { OnStructureChanged(); };
        }

        public ITreeModel InnerModel { get; private set; }
        public event EventHandler StructureChanged;

        public IComparer Comparer
        {
            get { return _comparer; }
            set { _comparer = value; OnStructureChanged(); }
        }

        private void OnStructureChanged()
        {
            if (StructureChanged != null)
                StructureChanged(this, EventArgs.Empty);
        }

        public IEnumerable<Node> GetChildren(Node parent)
        {
            IEnumerable<Node> children = InnerModel.GetChildren(parent);
            if (_comparer == null)
                return children;
            return children.OrderBy(node => (object)node, Comparer<object>.Create(_comparer.Compare)).ToList();
        }
    }

    public class TreePathEventArgs : EventArgs
    {
        public TreePathEventArgs(TreePath path) { Path = path; }
        public TreePath Path { get; private set; }
    }

    public class TreeColumnEventArgs : EventArgs
    {
        public TreeColumnEventArgs(TreeColumn column) { Column = column; }
        public TreeColumn Column { get; private set; }
    }

    public enum TreeSelectionMode
    {
        Single,
        Multi
    }

    /// <summary>
    /// Gives the tool tips of the nodes; the plug-in sets none.
    /// </summary>
    public interface IToolTipProvider
    {
    }
}

namespace Aga.Controls
{
    /// <summary>
    /// Times a piece of work: Finish gives the seconds since Start.
    /// </summary>
    public static class TimeCounter
    {
        private static System.Diagnostics.Stopwatch _watch = new System.Diagnostics.Stopwatch();

        public static void Start()
        {
            _watch.Restart();
        }

        public static double Finish()
        {
            _watch.Stop();
            return _watch.Elapsed.TotalSeconds;
        }
    }
}
