/*
 * Models a tree of pending check-in items and hosts the tool window that shows them. SSCMVSIPNode
 * adds to a tree node a kind (root, folder or leaf), extra text columns, a path, numeric ids, a
 * lazily created list of file names and a linked list view item. AddNodeIfParentExists is called
 * on the node that serves as the search root. It walks the subtree depth-first, building each
 * node's full path as Path plus "\" plus Text, and compares that with the new node's Path,
 * ignoring case, to find where the new node belongs. The tool window class builds and initializes
 * its control in its constructor and hands it to the shell through Window.
 */
namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using EnvDTE;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class SSCMVSIPNode : Aga.Controls.Tree.Node
    {
        public SSCMVSIPNode(string text)
            : base(text)
        {
        }

        public string Text2
        {
            get
            {
                return this._text2;
            }
            set
            {
                this._text2 = value;
            }
        }

        public string Text3
        {
            get
            {
                return this._text3;
            }
            set
            {
                this._text3 = value;
            }
        }

        public string Text4
        {
            get
            {
                return this._text4;
            }
            set
            {
                this._text4 = value;
            }
        }

        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
            }
        }

        public uint ID
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public uint ParentID
        {
            get
            {
                return this._parentID;
            }
            set
            {
                this._parentID = value;
            }
        }

        public enum NodeType
        {
            Root,
            Folder,
            Leaf
        }

        /// <summary>
        /// The list is created on the first call, so ChildFiles stays null until a file has been
        /// added. Duplicate file names are added again without a check.
        /// </summary>
        public void AddChildFile(string file)
        {
            if (this._childFiles == null)
            {
                this._childFiles = new List<string>();
            }
            this._childFiles.Add(file);
        }

        private NodeType _type;
        private NodeProperty _property;
        private List<string> _childFiles;
        private SSCMVSIPListViewItem _listViewItem;

        private string _text2 = "";
        private string _text3 = "";
        private string _text4 = "";
        private string _path = "";
        private uint _id;
        private uint _parentID;


        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public NodeType Type
        {
          get { return (_type); }

          set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>The property.</value>
        public NodeProperty Property
        {
          get { return (_property); }

          set { _property = value; }
        }



        /// <summary>
        /// Returns the node's own list rather than a copy, or null if AddChildFile was never
        /// called.
        /// </summary>
        public List<string> ChildFiles
        {
            get{ return (_childFiles); }
        }

        public SSCMVSIPListViewItem TwinItem
        {
            get { return (_listViewItem); }

            set { _listViewItem = value; }
        }



        /// <summary>
        /// Determines whether [contains child leafs.
        /// </summary>
        /// <returns>a bool indicating if this node contains child
        /// leafs.
        /// </returns>
        public bool HasChildLeafs()
        {
            bool hasLeafs = false;

            // Only direct children are examined; a leaf two levels down does not count. The
            // foreach casts each child, so every child must be an SSCMVSIPNode or the loop throws
            // InvalidCastException.
            foreach (SSCMVSIPNode childNode in this.Nodes)
            {
                bool isLeaf = (childNode.Type == NodeType.Leaf);

                if (isLeaf == true)
                {
                    hasLeafs = true;
                    break;
                }
            }

            return (hasLeafs);
        }

        /// <summary>
        /// Determines whether any descendant node is checked.
        /// </summary>
        /// <returns>a bool indicating if this node contains checked
        /// children.
        /// </returns>
        public bool HasCheckedChildren()
        {
            bool hasCheckedChildren = false;

            // This node's own checked state is ignored; only descendants at any depth are tested.
            // A leaf with no children returns false.
            foreach (SSCMVSIPNode childNode in this.Nodes)
            {
                hasCheckedChildren = DoesNodeHaveCheckedNodes(childNode);

                if (hasCheckedChildren == true)
                {
                    break;
                }
            }

            return (hasCheckedChildren);
        }

        /// <summary>
        /// Returns true as soon as the node itself or any descendant is checked, stopping at the
        /// first hit.
        /// </summary>
        private bool DoesNodeHaveCheckedNodes(SSCMVSIPNode node)
        {
            bool hasCheckedChild = false;
            bool isChecked = node.IsChecked;

            if( isChecked == true )
                return (true);

            foreach (SSCMVSIPNode childNode in node.Nodes)
            {
                hasCheckedChild = DoesNodeHaveCheckedNodes(childNode);                

                if (hasCheckedChild == true)
                {
                    break;
                }
            }
            return hasCheckedChild;
        }

        /// <summary>
        /// Returns the folder whose full path equals node.Path, or null. For example, a folder with
        /// Path "C:\src" and Text "lib" has full path "C:\src\lib", so it is returned for a new
        /// node whose Path is "C:\src\lib". If that folder already holds a child with the same text
        /// (ignoring case), duplicate is set and null is returned. Leaf subtrees are skipped.
        /// </summary>
        public SSCMVSIPNode FindTargetParentNode(SSCMVSIPNode root, SSCMVSIPNode node, out bool duplicate)
        {
            duplicate = false;

            if (root.Type == NodeType.Leaf)
                return null;


            string nodePath = "";

            // The node the method is called on contributes only its Path, without its Text, so its
            // Path alone must equal the Path of nodes placed directly beneath it.
            if (root == this)
                nodePath = root.Path;
            else
                nodePath = root.Path + "\\" + root.Text;

            // The comparison ignores case under the current culture, so "C:\SRC" and "c:\src"
            // match.
            if (nodePath.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (SSCMVSIPNode childNode in root.Nodes)
                {
                    if (childNode.Text.Equals(node.Text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        duplicate = true;
                        return null;
                    }
                }
                return root;
            }

            SSCMVSIPNode parentNode = null;

            foreach (SSCMVSIPNode childNode in root.Nodes)
            {
                // Depth-first; the first matching subtree wins. The search also stops at the
                // first subtree that reports a duplicate.
                parentNode = FindTargetParentNode(childNode, node, out duplicate);

                if (parentNode != null || duplicate)
                    return parentNode;
            }

            return null;
        }

        /// <summary>
        /// Same path walk, but with no leaf check and no duplicate test. Any node whose full path
        /// matches is returned, and same-named leaves can be added more than once.
        /// </summary>
        public SSCMVSIPNode FindTargetParentNodeForLeaf(SSCMVSIPNode root, SSCMVSIPNode node)
        {
            string nodePath = "";

            if (root == this)
                nodePath = root.Path;
            else
                nodePath = root.Path + "\\" + root.Text;

            if (nodePath.Equals(node.Path, StringComparison.CurrentCultureIgnoreCase))
            {
                return root;
            }

            SSCMVSIPNode parentNode = null;

            foreach (SSCMVSIPNode childNode in root.Nodes)
            {
                parentNode = FindTargetParentNodeForLeaf(childNode, node);

                if (parentNode != null)
                    return parentNode;
            }
            return null;
        }

        /// <summary>
        /// add the newNode under correct target parent if available.
        /// </summary>
        /// <param name="newNode">The new node to insert.</param>
        /// <returns>bool on success/failure.</returns>
        public bool AddNodeIfParentExists(ref SSCMVSIPNode newNode)
        {
            bool retVal = false;

            // Folders go through the duplicate-aware search, so adding a folder that already
            // exists creates no second copy.
            if (newNode.Type == NodeType.Folder)
            {
                bool duplicate = false;

                SSCMVSIPNode parentNode = FindTargetParentNode(this, newNode, out duplicate);

                // False here means no folder in the tree has a full path equal to newNode.Path,
                // and the caller still owns the node.
                if (parentNode == null && duplicate == false)
                {
                    return false;
                }

                // A duplicate still yields true, so callers cannot tell a skipped folder from an
                // inserted one. Inserting at index 0 keeps new folders ahead of leaves, which are
                // appended below.
                if (duplicate == false)
                    parentNode.Nodes.Insert(0, newNode);

                retVal = true;
            }
            else if (newNode.Type == NodeType.Leaf)
            {
                // A node that is neither folder nor leaf (Root) takes neither branch and returns
                // false.
                SSCMVSIPNode parentNode = FindTargetParentNodeForLeaf(this, newNode);

                if (parentNode == null)
                {
                    return false;
                }

                parentNode.Nodes.Add(newNode);
                retVal = true;
            }

            return retVal;

        }
    }

    /// <summary>
    /// The fixed GUID is the identity the shell uses to create and find this tool window type.
    /// </summary>
    [Guid("0e7f3902-aaef-4600-b20a-c922fe4e1e8e")]
    public class SSCMVSIPPendingCheckinsAddsToolWindow : ToolWindowPane
    {
        public SSCMVSIPPendingCheckinsAddsToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = VSPackage.PendingChangesTitle;

            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 300;
            // Index 11 selects the twelfth 16x16 image in the strip, which starts 176 pixels from
            // its left edge.
            this.BitmapIndex = 11;

            // The control is created and initialized once per pane, before the shell asks for
            // Window, so the window is shown already set up.
            control = new SSCMVSIPPendingCheckinsAddsToolWindowControl();

            control.Init();
            
            control.Visible = true;
        }

        /// <summary>
        /// Always returns the same control instance created in the constructor.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return control;
            }
        }

         //control
        private SSCMVSIPPendingCheckinsAddsToolWindowControl control;
    }
}
