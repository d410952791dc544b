/*
 * Represents one entry of a tree view, holding a node type, up to three extra detail texts, a
 * source path, numeric IDs, an optional list of child file names and a linked list-view item. New
 * nodes are placed by path. AddNodeIfParentExists, called on the top node, searches its subtree
 * for the node whose full path equals the new node's Path, ignoring case. A node's full path is
 * its Path plus a backslash and its Text, except for the top node, which uses its Path alone.
 * Folders are inserted first among their siblings and skipped when a sibling has the same name,
 * while leaves are appended without that check.
 */
using System;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPNode : Aga.Controls.Tree.Node
    {
        public enum NodeType
        {
            Root,
            Folder,
            Leaf,
            /// <summary>
            /// Project has the same value as Root, so comparisons cannot tell the two apart.
            /// </summary>
            Project = Root
        }

        private NodeType _type;
        private NodeProperty _property;

        /// <summary>
        /// Stays null until AddChildFile is first called, so ChildFiles returns null for a node
        /// with no files.
        /// </summary>
        private List<string> _childFiles = null;

        // twin item to update the quick look
        private SSCMVSIPListViewItem _listViewItem = null;

        //optional detail text
        private string _text2 = "";
        private string _text3 = "";
        private string _text4 = "";

        private string _path = "";

        private UInt32 _id = 0;
        private UInt32 _parentID = 0;

        public SSCMVSIPNode(string text) : base(text) { }

        public string Text2
        {
            get { return _text2; }
            set { _text2 = value; }
        }

        public string Text3
        {
            get { return _text3; }
            set { _text3 = value; }
        }

        public string Text4
        {
            get { return _text4; }
            set { _text4 = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public UInt32 ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public UInt32 ParentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }

        public NodeType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public NodeProperty Property
        {
            get { return _property; }
            set { _property = value; }
        }

        public List<string> ChildFiles
        {
            get { return _childFiles; }
        }

        public void AddChildFile(string file)
        {
            if (_childFiles == null) _childFiles = new List<string>();
            _childFiles.Add(file);
        }

        public SSCMVSIPListViewItem TwinItem
        {
            get { return _listViewItem; }
            set { _listViewItem = value; }
        }

        /// <summary>
        /// Looks only at direct children, not deeper descendants.
        /// </summary>
        public bool HasChildLeafs()
        {
            bool hasLeafs = false;

            foreach (SSCMVSIPNode node in Nodes)
            {
                if (node.Type == SSCMVSIPNode.NodeType.Leaf)
                {
                    hasLeafs = true;
                    break;
                }
            }

            return hasLeafs;
        }

        /// <summary>
        /// True when any descendant at any depth is checked; the node's own IsChecked is not
        /// considered.
        /// </summary>
        public bool HasCheckedChildren()
        {
            bool hasCheckedNodes = false;

            foreach (SSCMVSIPNode node in Nodes)
            {
                hasCheckedNodes = DoesNodeHaveCheckedNodes(node);
                if (hasCheckedNodes)
                {
                    break;
                }
            }

            return hasCheckedNodes;
        }

        /// <summary>
        /// Depth-first search that returns true as soon as it reaches a checked node, including the
        /// given node itself.
        /// </summary>
        private bool DoesNodeHaveCheckedNodes(SSCMVSIPNode node)
        {
            bool hasNodes = false;

            if (node.IsChecked)
                return true;

            foreach (SSCMVSIPNode childNode in node.Nodes)
            {
                hasNodes = DoesNodeHaveCheckedNodes(childNode);
                if (hasNodes)
                {
                    break;
                }
            }
            return hasNodes;
        }

        /// <summary>
        /// Example: the top node has Path "$/P" and a folder child "Src" with Path "$/P", giving
        /// "$/P\Src". A new folder with Path "$/P\Src" and Text "Lib" resolves to Src. If Src
        /// already has a child named "lib", duplicate is set and null is returned.
        /// </summary>
        public SSCMVSIPNode FindTargetParentNode(SSCMVSIPNode root, SSCMVSIPNode node, out bool duplicate)
        {
            duplicate = false;

            // Leaves are never parents of folders, so their subtrees are not searched.
            if (root.Type == NodeType.Leaf)
                return null;

            string path = "";
            // This is a reference comparison, so only the node the search was called on uses its
            // bare Path.
            if (root == this)
                path = root.Path;
            else
                path = root.Path + "\\" + root.Text;

            if (path.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (SSCMVSIPNode search in root.Nodes)
                {
                    if (search.Text.Equals(node.Text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        duplicate = true;
                        return null;
                    }
                }
                return root;
            }
            else
            {
                SSCMVSIPNode foundNode = null;

                foreach (SSCMVSIPNode child in root.Nodes)
                {
                    // The search stops at the first branch that finds the folder or a duplicate.
                    foundNode = FindTargetParentNode(child, node, out duplicate);
                    if (foundNode != null || duplicate)
                        return foundNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the folder search, this descends into leaves and does no duplicate check.
        /// </summary>
        public SSCMVSIPNode FindTargetParentNodeForLeaf(SSCMVSIPNode root, SSCMVSIPNode node)
        {
            string path = "";
            if (root == this)
                path = root.Path;
            else
                path = root.Path + "\\" + root.Text;

            if (path.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                return root;
            }
            else
            {
                SSCMVSIPNode foundNode = null;

                foreach (SSCMVSIPNode child in root.Nodes)
                {
                    foundNode = FindTargetParentNodeForLeaf(child, node);
                    if (foundNode != null)
                        return foundNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when no parent path matches or when the type is neither Folder nor Leaf.
        /// It returns true for a duplicate folder even though nothing is inserted.
        /// </summary>
        public bool AddNodeIfParentExists(ref SSCMVSIPNode newNode)
        {
            bool added = false;

            if (newNode.Type == NodeType.Folder)
            {
                bool duplicate = false;
                SSCMVSIPNode parentNode = FindTargetParentNode(this, newNode, out duplicate);
                if (parentNode == null && !duplicate)
                    return false;

                // Inserting at index 0 puts the new folder ahead of existing children, and so
                // ahead of leaves already added.
                if (!duplicate)
                    parentNode.Nodes.Insert(0, newNode);

                added = true;
            }
            else if (newNode.Type == NodeType.Leaf)
            {
                SSCMVSIPNode parentNode = FindTargetParentNodeForLeaf(this, newNode);

                if (parentNode == null)
                    return false;

                // Leaves go at the end, so two leaves with the same name can coexist.
                parentNode.Nodes.Add(newNode);

                added = true;
            }

            return added;
        }
    }
}
