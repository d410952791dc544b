/*
 * Builds a Windows Forms dialog that lists the files affected by a source-control command (check
 * in, check out, get, undo check out) both as a flat checkable ListView and as a checkable,
 * sortable tree. Initialize walks the solution file and every project hierarchy in Nodes and asks
 * the cache for each file's control status. It drops items that do not fit the dialog type, then
 * creates a list item and a tree node for each remaining file and links the two through TwinItem
 * and TwinNode. A check change in either view is pushed down to children and up to ancestors by
 * the check-state helpers, with the ListView ItemChecked handler detached while they run so the
 * views do not feed back into each other. SetProvider and DialogType must be set before
 * Initialize, which calls the provider and branches on the type; derived dialogs fill in
 * DoUpdateButtonsEnabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter {
	/// <summary>
	/// Base form that the command dialogs build on; it owns the state shared by Initialize, the
	/// check handlers and the view switches.
	/// </summary>
	public class SSCMVSIPBaseDialog : Form {
		#region Class Members

		/// <summary>
		/// Installed as the ListView sorter in the constructor; _listViewColumn_Click changes its
		/// SortColumn and Order and then calls Sort.
		/// </summary>
		protected SSCMVSIPListViewColumnSorter _columnSorter;
		/// <summary>
		/// Its InnerModel is cast to TreeModel by DoBuildTreeView and _treeView_NodeChecked, and
		/// nothing in this class assigns it, so it must be set before Initialize builds the tree.
		/// </summary>
		protected SortedTreeModel _model;
		/// <summary>
		/// Set through SetProvider; Initialize calls it without a null check, so it has to be set
		/// first.
		/// </summary>
		protected SSCMVSIPProvider _provider;
		/// <summary>
		/// cmdInvalid matches none of the filter or description branches in Initialize, so a dialog
		/// left at this value lists items without a change type.
		/// </summary>
		protected SSCMVSIPCommandType _dialogType = SSCMVSIPCommandType.cmdInvalid;
		protected SSCMVSIPCache _solutionCache;
		protected IVsSolution _solution;
		/// <summary>
		/// Keys are IVsHierarchy projects and values are List&lt;VSITEMSELECTION&gt; of the items
		/// selected in each; Initialize iterates the keys and casts the values.
		/// </summary>
		protected Hashtable _nodes;
		/// <summary>
		/// Raised around programmatic rebuilds and view switches.
		/// </summary>
		protected bool _updatingTreeView;
		/// <summary>
		/// While true, _listView_ItemChecked does not mirror list checks into the tree, so item
		/// checks set during a rebuild are not echoed.
		/// </summary>
		protected bool _updatingListView;
		protected bool _isSolutionSelected;
		protected List<String> _filenames = new List<string>();
		/// <summary>
		/// Indices of the two sort arrows, which Initialize appends last to the item image list;
		/// column headers use them because that same list is the ListView's SmallImageList.
		/// </summary>
		protected int _upArrowImageIndex;
		protected int _downArrowImageIndex;

		private System.ComponentModel.IContainer components = null;
		protected Label _labelSelectItems;
		protected ToolStrip _toolStripCommands;
		protected Label _labelComments;
		protected TextBox _textBoxComments;
		protected Button _buttonCancel;
		protected Button _buttonOK;
		protected ToolStripMenuItem _menuAdvanced;
		protected ToolStripSeparator toolStripSeparator1;
		protected ToolStripSeparator toolStripSeparator2;
		protected ToolStripButton _toolstripButtonShowTreeView;
		protected ToolStripButton _toolstripButtonShowFlatView;
		protected ToolStripButton _toolstripButtonDifferences;
		protected ListView _listView;
		protected ColumnHeader _listColumnName;
		protected ColumnHeader _listColumnChangeType;
		protected ColumnHeader _listColumnFolder;
		protected TreeViewAdv _treeView;
		protected ToolStripDropDownButton _toolstripButtonOptions;
		protected TreeColumn treeColumn1;
		protected TreeColumn treeColumn2;
		protected TreeColumn treeColumn3;
		protected TreeColumn treeColumn4;
		protected CheckBox _checkBoxSilent;
		protected ColumnHeader _listColumnModifiedTime;
		protected ToolStripButton _toolstripButtonRefresh;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem _toolStripMenuItemExtra;
		private NodeIcon nodeIcon1;
		private NodeTextBox nodeTextBox1;
		private NodeTextBox nodeTextBox2;
		private NodeTextBox nodeTextBox3;
		private NodeTextBox nodeTextBox4;
		private NodeCheckBox nodeCheckBox1;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		protected ContextMenuStrip contextMenu;
		protected ToolStripMenuItem contextMenuItemDifferences;
		protected ToolStripMenuItem contextMenuItemRefresh;
		protected ImageList columnImageList;
		private ImageList stateImageList;
		private Panel panel2;

		#endregion


		#region Constructor/Destructor

		/// <summary>
		/// Adds the column-click handlers, which InitializeComponent does not wire, and installs
		/// the sorter so every later ListView.Sort uses it.
		/// </summary>
		public SSCMVSIPBaseDialog() {
			InitializeComponent();

			_listView.ColumnClick += _listViewColumn_Click;
			_treeView.ColumnClicked += _treeViewColumn_Click;

			// Create an instance of a ListView column sorter and assign it
			// to the ListView control.
			_columnSorter = new SSCMVSIPListViewColumnSorter();
			this._listView.ListViewItemSorter = _columnSorter;
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Rebuilds both views from the cache. With bRefresh true, the cache, solution, node table
		/// and selection flag stored by an earlier call are reused and only the lists are
		/// regenerated. It lists the solution file first if it is selected and its status fits the
		/// command, then one entry per surviving project item, then fixes parent check states,
		/// appends the sort arrows and fills the controls.
		/// </summary>
		public void Initialize(SSCMVSIPCache cache, IVsSolution solution, Hashtable nodes, bool isSolutionSelected, bool bRefresh) {
			// Only set up caches if this file is not being refreshed
			if (!bRefresh) {
				SolutionCache = cache;
				Solution = solution;
				Nodes = nodes;
				IsSolutionSelected = isSolutionSelected;
			}

			// Stop updating the GUI
			UpdatingListView = true;
			// Both flags go up before any item is created so that checks set during the build are
			// not treated as user clicks.
			UpdatingTreeView = true;

			// final lists
			List<SSCMVSIPListViewItem> items = new List<SSCMVSIPListViewItem>();
			// Only one inner list is ever added here, the one holding solutionNode;
			// DoBuildTreeView treats the first node of the first list as the tree root.
			List<List<SSCMVSIPNode>> nodesList = new List<List<SSCMVSIPNode>>();

			// Assign item images
			ImageList itemImageList = new ImageList();

			string solutionPath = "";
			string solutionDirectory = "";
			string solutionName = "";
			string solutionFullName = _provider.GetSolutionName(false);
			// Per IVsSolution.GetSolutionInfo the outputs are the solution directory, the solution
			// file and the user-options file. That puts the directory in solutionPath and the .sln
			// path in solutionDirectory, which is why the latter is the one used for the icon, the
			// status lookup and FileInfo.
			Solution.GetSolutionInfo(out solutionPath, out solutionDirectory, out solutionName);

			// The .sln icon becomes image 0 of the item list because nothing has been added before
			// it.
			Icon fileIcon = SystemIconManager.GetFileIcon(solutionDirectory, SystemIconManager.IconSize.Small, false);

			// Add solution icon to image list first.
			itemImageList.Images.Add(fileIcon);

			// Root of the whole tree; the solution-file node and every project node are hung
			// beneath it.
			SSCMVSIPNode solutionNode = new SSCMVSIPNode("Items below solution '" + solutionFullName + "'");
			solutionNode.Image = fileIcon.ToBitmap();
			solutionNode.IsChecked = true;

			SSCMVSIPControlStatus status = SolutionCache.GetControlStatusForFile(solutionDirectory);
			if (IsSolutionSelected) {
				// The solution file is listed for check-in when it is not in the plain controlled
				// state, for check-out when not already checked out, for get when it is under
				// control and for undo only when checked out.
				if ((DialogType == SSCMVSIPCommandType.cmdCheckIn && status != SSCMVSIPControlStatus.scsControlled) ||
					(DialogType == SSCMVSIPCommandType.cmdCheckOut && status != SSCMVSIPControlStatus.scsCheckedOut) ||
					(DialogType == SSCMVSIPCommandType.cmdGet && status != SSCMVSIPControlStatus.scsUncontrolled) ||
					(DialogType == SSCMVSIPCommandType.cmdUndoCheckOut && status == SSCMVSIPControlStatus.scsCheckedOut)
					) {

						string directoryOfSolution = "";
						string filenameOfSolution = "";
						_provider.GetDirectoryAndFileFromFilePathString(solutionDirectory, out directoryOfSolution, out filenameOfSolution);
						SSCMVSIPListViewItem solutionFileItem = new SSCMVSIPListViewItem();
						solutionFileItem.Checked = true;
						solutionFileItem.Text = filenameOfSolution;
						// Count - 1 is 0 here, the solution icon just added.
						solutionFileItem.ImageIndex = itemImageList.Images.Count - 1;
						solutionFileItem.Project = Solution as IVsHierarchy;

						// add change descriptionn
						ListViewItem.ListViewSubItem subitemChangeDesc = new ListViewItem.ListViewSubItem();
						// Check-out items get no change-type subitem, so for them the directory
						// subitem comes directly after the name.
						if (DialogType != SSCMVSIPCommandType.cmdCheckOut) {
							switch (DialogType) {
								case SSCMVSIPCommandType.cmdCheckIn:
								//fall through
								case SSCMVSIPCommandType.cmdUndoCheckOut:
									// An uncontrolled file in a check-in or undo dialog is treated
									// as newly added and flagged through FileIsNew.
									if (status == SSCMVSIPControlStatus.scsUncontrolled) {
										subitemChangeDesc.Text = "Newly added file";
										solutionFileItem.FileIsNew = true;
									}
									else {
										subitemChangeDesc.Text = "Content";
									}
									break;
								case SSCMVSIPCommandType.cmdGet:
									subitemChangeDesc.Text = "Get latest version of file";
									break;
							}
							solutionFileItem.SubItems.Add(subitemChangeDesc);
						}

						// add directory
						ListViewItem.ListViewSubItem subitemDirectory = new ListViewItem.ListViewSubItem();
						// solutionPath holds the solution directory, shown in the folder column.
						subitemDirectory.Text = solutionPath;

						// add modified time
						ListViewItem.ListViewSubItem subitemLastWriteTime = new ListViewItem.ListViewSubItem();
						FileInfo fInfo = new FileInfo(solutionDirectory);
						subitemLastWriteTime.Text = fInfo.LastWriteTime.ToString();
						solutionFileItem.SubItems.Add(subitemDirectory);
						solutionFileItem.SubItems.Add(subitemLastWriteTime);
						items.Add(solutionFileItem);

						// Intermediate folder node that groups the .sln leaf under the tree root.
						SSCMVSIPNode solutionFileNode = new SSCMVSIPNode("Solution File");
						solutionFileNode.Image = VSPackage.Folder.ToBitmap();
						solutionFileNode.IsChecked = true;

						SSCMVSIPNode rootNode = new SSCMVSIPNode(solutionFullName + ".sln");
						rootNode.IsChecked = true;
						// Index 0 is the solution icon added at the start.
						rootNode.Image = itemImageList.Images[0];

						// add change descriptionn
						switch (DialogType) {
							case SSCMVSIPCommandType.cmdCheckIn:
							//fall through
							case SSCMVSIPCommandType.cmdUndoCheckOut:
								if (status == SSCMVSIPControlStatus.scsUncontrolled) {
									rootNode.Text2 = "Newly added file";
								}
								else {
									rootNode.Text2 = "Content";
								}
								break;
							case SSCMVSIPCommandType.cmdGet:
								rootNode.Text2 = "Get latest version of file";
								break;
						}
						// Path is the directory part split off by
						// GetDirectoryAndFileFromFilePathString and Text3 the directory from
						// GetSolutionInfo.
						rootNode.Path = directoryOfSolution;
						rootNode.Text3 = solutionPath;
						rootNode.Text4 = subitemLastWriteTime.Text;

						solutionNode.Nodes.Add(solutionFileNode);
						solutionFileNode.Nodes.Add(rootNode);

						// hook up our items to each other
						solutionFileItem.TwinNode = rootNode;
						rootNode.TwinItem = solutionFileItem;

						// A new solution file that no longer exists on disk keeps its entry but
						// shows it cannot be used, with a blank time.
						if ((DialogType == SSCMVSIPCommandType.cmdCheckIn) && solutionFileItem.FileIsNew && !fInfo.Exists) {
							subitemChangeDesc.Text = "File not available";
							rootNode.Text2 = "File not available";
							subitemLastWriteTime.Text = "";
						}
				}
			}

			List<SSCMVSIPNode> firstProjectNodeList = new List<SSCMVSIPNode>();
			firstProjectNodeList.Add(solutionNode);
			nodesList.Add(firstProjectNodeList);

			int countNonSolutionProjects = 0;
			// Reset after each project, so each project's node is configured by the first of its
			// items that survives filtering, even if the project root itself was not selected.
			bool hasAddedProjectRootNode = false;
			// Set when the project node was attached early because its Root selection had no
			// files; it stops the attach further down.
			bool createdSolutionNode = false;
			// Unchecked nodes for ignored new files; their ancestors' states are recomputed once
			// the whole tree exists.
			List<SSCMVSIPNode> lateCreatedNodes = new List<SSCMVSIPNode>();
			// The ignore session is set up at most once per call, and only when the solution
			// directory is known.
			bool doneSetupOfIgnoredFilesSession = false;

			foreach (IVsHierarchy projectK in Nodes.Keys) {
				createdSolutionNode = false;

				// Projects missing from the cache are skipped.
				SSCMVSIPCachedProjectObject projObj = SolutionCache.ProjectObjects[projectK] as SSCMVSIPCachedProjectObject;
				if (projObj == null) {
					continue;
				}
				bool isWebProject = projObj.IsWebProject;
				bool isLocalWebProject = projObj.IsLocalWebProject;
				// Web projects that are not local are skipped entirely.
				if (true == isWebProject && false == isLocalWebProject) {
					continue;
				}
				// Used as the project node's path and as the base when folder nodes have to be
				// created for deeper files.
				string projectRoot = _provider.DetermineRelativeProjectRoot(projectK);

				SSCMVSIPNode projectNode = new SSCMVSIPNode("");
				object pVar = null;
				object pIntSccProjectName = null;
				object pRenderedIcon = null;

				List<VSITEMSELECTION> vsItemSelections = Nodes[projectK] as List<VSITEMSELECTION>;

				bool hasRootType = false;
				// Sets hasRootType when the project root itself is among the selected items; the
				// loop stops at the first match.
				for (int currVsItemIndex=0; currVsItemIndex < vsItemSelections.Count && hasRootType == false; ++currVsItemIndex) {
					if (vsItemSelections[currVsItemIndex].itemid == (uint)VSConstants.VSITEMID.Root) {
						hasRootType = true;
					}
				}

				// Get Project Icon
				int numberOfImagesAdded = itemImageList.Images.Count;
				// The project's image list is appended to itemImageList, so hierarchy icon indices
				// must be offset by the count taken before the append. For example, with 3 images
				// already present, a reported index of 2 becomes 5.
				if (projectK.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_IconImgList, out pVar) == VSConstants.S_OK) {
					SSCMVSIPUtils.GetImageListFromHandle(pVar, itemImageList);
				}

				if (projectK.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_IconIndex, out pRenderedIcon) == VSConstants.S_OK) {
					pRenderedIcon = ((int)pRenderedIcon) + numberOfImagesAdded;
				}

				for (int currentSelectedItem = 0; currentSelectedItem < vsItemSelections.Count; currentSelectedItem++) {
					bool needsChildNode = false;
					// Index 0 is the item's own file; later entries become child files of the same
					// entry.
					IList<string> files = _provider.GetNodeFiles(projectK, vsItemSelections[currentSelectedItem].itemid);

					// Make sure file is being counted
					if (files.Count > 0 || vsItemSelections[currentSelectedItem].itemid == (uint)VSConstants.VSITEMID.Root) {
						// These defaults apply to a root with no files, which skips every status
						// filter below.
						SSCMVSIPControlStatus currentControlStatus = SSCMVSIPControlStatus.scsUncontrolled;
						SSCMVSIPFileStatus currentFileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

						if (files.Count > 0) {
							currentControlStatus = SolutionCache.GetControlStatusForFile(files[0]);
							currentFileStatus = SolutionCache.GetFileStatusForFile(files[0]);

							// Make sure that in the mixed initial state the project does not show up
							if (DialogType == SSCMVSIPCommandType.cmdCheckIn) {
								// For check-in, a controlled file has nothing to send when the
								// solution or project root is selected or lazy locking is off, and
								// with lazy locking on it must also be unmodified. Such non-root
								// items are dropped, while the root is kept only to build the
								// project node, with needsChildNode suppressing its file entry.
								if ((IsSolutionSelected || hasRootType || !SolutionCache.AllowLazyLocking) &&
									currentControlStatus == SSCMVSIPControlStatus.scsControlled &&
									(!SolutionCache.AllowLazyLocking || ((currentFileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0))
									) {
										// If this is being called as a result of a project selection command, do not show the root node
										// if nothing is different since there is nothing to work with
										if (vsItemSelections[currentSelectedItem].itemid != (uint)VSConstants.VSITEMID.Root) {
											continue;
										}
										else {
											// Tag node to ignore file index
											needsChildNode = true;
										}
								}
							}
							else if (DialogType == SSCMVSIPCommandType.cmdCheckOut) {
								// Check-out skips files already checked out or not under control.
								if (currentControlStatus == SSCMVSIPControlStatus.scsCheckedOut || currentControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
									continue;
								}
							}
							else if (DialogType == SSCMVSIPCommandType.cmdGet) {
								// Get needs the file to be under control.
								if (currentControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
									continue;
								}
							}
							else if (DialogType == SSCMVSIPCommandType.cmdUndoCheckOut) {
								// Undo check out lists only checked-out files.
								if (currentControlStatus != SSCMVSIPControlStatus.scsCheckedOut) {
									continue;
								}
							}
						}

						// Get icon for item from the same file as files[0]
						if (projectK.GetProperty(
							vsItemSelections[currentSelectedItem].itemid,
							(int)__VSHPROPID.VSHPROPID_IconIndex,
							out pIntSccProjectName) != VSConstants.S_OK) {
								// no icon file and no localized icon index -> get icon from associated file

								// Create a new icon to match this file and add it to the list of images
								Icon newFileIcon = null;
								// Items without files fall back to a 16x16 copy of the system
								// Information icon.
								if (files == null || files.Count < 1) {
									newFileIcon = new Icon(SystemIcons.Information, 16, 16);
								}
								else {
									newFileIcon = SystemIconManager.GetFileIcon(files[0], SystemIconManager.IconSize.Small, false);
								}

								itemImageList.Images.Add(newFileIcon);
								// The variable is reused to hold an index into itemImageList, here
								// the icon just added.
								pIntSccProjectName = itemImageList.Images.Count - 1;
						}
						else {
							// Hierarchy icon indices are shifted by the images that were present
							// before the project's list was appended.
							pIntSccProjectName = ((int)pIntSccProjectName) + numberOfImagesAdded;
						}

						// create projectRootNode
						if (vsItemSelections[currentSelectedItem].itemid == (uint)VSConstants.VSITEMID.Root || hasAddedProjectRootNode == false) {
							// The project node is configured when the root item is reached or for
							// the first surviving item of the project; its caption stays empty if
							// the name lookup fails.
							object pVarName = null;
							if (projectK.GetProperty(
								(uint)VSConstants.VSITEMID.Root,
								(int)__VSHPROPID.VSHPROPID_Name,
								out pVarName) == VSConstants.S_OK) {
									// Get the name of the project from the hierarchy
									projectNode.Text = "Files below '" + (string)pVarName + "'";
							}

							// Assign node type
							projectNode.Type = SSCMVSIPNode.NodeType.Root;
							projectNode.IsChecked = true;
							projectNode.Path = projectRoot;

							try {
								// A bad icon index is traced instead of stopping the dialog.
								if (pRenderedIcon != null) {
									projectNode.Image = itemImageList.Images[(int)pRenderedIcon];
								}
							}
							catch (Exception exception) {
								Trace.WriteLine(exception.ToString());
							}
							hasAddedProjectRootNode = true;
							// A selected root with no files is attached at once and marked so that
							// it is not attached again with its first file.
							if (files.Count == 0 && vsItemSelections[currentSelectedItem].itemid == (uint)VSConstants.VSITEMID.Root) {
								solutionNode.Nodes.Add(projectNode);
								createdSolutionNode = true;
							}
						}

						// needsChildNode means only the project node was wanted, so no list entry
						// or leaf is built.
						if (!needsChildNode) {
							SSCMVSIPListViewItem listViewItem = new SSCMVSIPListViewItem();
							SSCMVSIPNode finalNode = new SSCMVSIPNode("");

							// build list of cpwfilenodes using item index
							for (int currentFileIndex = 0; currentFileIndex < files.Count; currentFileIndex++) {
								string filename = files[currentFileIndex];

								// Make sure we do not include the Solution user options file
								if (filename.EndsWith(".MySCMServerInfo") || _provider.isFileExcluded(filename)) {
									continue;
								}
								// Make sure do not add all child items since we are only showing the project itself not subfolders/files
								if (currentFileIndex > 0) {
									// Files after index 0 are recorded on the same list entry and
									// leaf rather than shown separately.
									listViewItem.AddChildFile(filename);
									finalNode.AddChildFile(filename);
									continue;
								}

								string currentItemPath = "";
								string currentItemName = "";
								_provider.GetDirectoryAndFileFromFilePathString(filename, out currentItemPath, out currentItemName);

								listViewItem.Checked = true;
								listViewItem.Text = currentItemName;
								listViewItem.ImageIndex = (int)pIntSccProjectName;

								//create the subitems for check boxes, change description, folder
								bool bNotAvailable = false;

								// add change descriptionn
								ListViewItem.ListViewSubItem subitemChangeDesc = new ListViewItem.ListViewSubItem();
								if (DialogType != SSCMVSIPCommandType.cmdCheckOut) {
									switch (DialogType) {
										case SSCMVSIPCommandType.cmdCheckIn:
										// fall through
										case SSCMVSIPCommandType.cmdUndoCheckOut:
										{
											if (currentControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
												subitemChangeDesc.Text = "Newly added file";
												listViewItem.FileIsNew = true;

												// New files that match an ignore rule stay listed
												// but start unchecked.
												if (null != SolutionCache) {
													if (!doneSetupOfIgnoredFilesSession) {
														// Without a solution directory no session is set up,
														// and only the IgnoredFileManager name and path
														// tests apply.
														if (!solutionPath.Equals("")) {
															SolutionCache.SetupIgnoreFileSession(solutionPath);
															doneSetupOfIgnoredFilesSession = true;
														}
													}
													if (SolutionCache.IgnoredFileManager.IsIgnoredName(currentItemName) ||
														SolutionCache.IgnoredFileManager.IsIgnoredPath(currentItemPath, projectRoot) ||
														(doneSetupOfIgnoredFilesSession && (SolutionCache.ShouldIgnorePath(filename) ||
														SolutionCache.ShouldIgnorePath(currentItemPath)))
														)
													{
														listViewItem.Checked = false;
														bNotAvailable = true;
													}
												}
											}
											else {
												subitemChangeDesc.Text = "Content";
											}
											break;
										}
										case SSCMVSIPCommandType.cmdGet:
											subitemChangeDesc.Text = "Get latest version of file";
											break;
									}
									listViewItem.SubItems.Add(subitemChangeDesc);
								}

								// add directory
								ListViewItem.ListViewSubItem subitemDirectory = new ListViewItem.ListViewSubItem();
								subitemDirectory.Text = currentItemPath;

								// add modified time
								ListViewItem.ListViewSubItem subitemLastWriteTime = new ListViewItem.ListViewSubItem();
								// Exists is checked further down to mark files that have vanished
								// from disk.
								FileInfo fInfo = new FileInfo(filename);
								subitemLastWriteTime.Text = fInfo.LastWriteTime.ToString();
								listViewItem.SubItems.Add(subitemDirectory);
								listViewItem.SubItems.Add(subitemLastWriteTime);

								// Relate this list item to the project
								listViewItem.Project = projectK;
								// CheckIfEqual acts as the predicate, so a file reached through
								// two selected items is listed once and gets no second tree node.
								if (!items.Exists(listViewItem.CheckIfEqual)) {
									// Add item to list; solution is first item
									items.Add(listViewItem);

									finalNode.CheckState = CheckState.Checked;
									finalNode.Text = currentItemName;
									finalNode.Path = currentItemPath;
									finalNode.Type = SSCMVSIPNode.NodeType.Leaf;
									// Add is the default; controlled check-in and undo files
									// switch to CheckedOut below.
									finalNode.Property = NodeProperty.Add;

									// add check boxes
									switch (DialogType) {
										case SSCMVSIPCommandType.cmdCheckIn:
										// fall through
										case SSCMVSIPCommandType.cmdUndoCheckOut:
											if (currentControlStatus == SSCMVSIPControlStatus.scsUncontrolled) {
												finalNode.Text2 = "Newly added file";
												finalNode.Property = NodeProperty.Add;

												if (bNotAvailable) {
													finalNode.CheckState = CheckState.Unchecked;
													// Parent states cannot be fixed yet because later
													// files may still add siblings, so the node is
													// queued for the pass after the loop.
													lateCreatedNodes.Add(finalNode);
												}
											}
											else {
												finalNode.Text2 = "Content";
												finalNode.Property = NodeProperty.CheckedOut;
											}
											break;
										case SSCMVSIPCommandType.cmdGet:
											finalNode.Text2 = "Get latest version of file";
											break;
									}

									finalNode.Text3 = currentItemPath;
									finalNode.Text4 = fInfo.LastWriteTime.ToString();

									try {
										// The index is checked against the list before use so that
										// an out-of-range icon is simply left off.
										if ((int)pIntSccProjectName < itemImageList.Images.Count) {
											finalNode.Image = itemImageList.Images[(int)pIntSccProjectName];
										}
									}
									catch (Exception exception) {
										Trace.WriteLine(exception.ToString());
									}

									listViewItem.TwinNode = finalNode;
									finalNode.TwinItem = listViewItem;

									// Only CheckedOut leaves whose file is gone are relabelled;
									// new files were handled by the check earlier.
									if (finalNode.Property == NodeProperty.CheckedOut && !fInfo.Exists) {
										finalNode.Text2 = "File not available";
										subitemChangeDesc.Text = "File not available";
										finalNode.Text4 = "";
										subitemLastWriteTime.Text = "";
									}

									// Make sure that there is not a project/solution node with the same path already
									if (!createdSolutionNode) {
										solutionNode.Nodes.Add(projectNode);
									}
									// When no parent is found, folder nodes are created for each
									// path segment below projectRoot and the add is tried again.
									if (!projectNode.AddNodeIfParentExists(ref finalNode)) {
										// need to add missing nodes
										string[] parentTokens = projectRoot.Split(new [] { '\\' });
										string[] childTokens = finalNode.Path.Split(new [] { '\\' });
										int parentCount = parentTokens.Length;
										int childCount = childTokens.Length;
										string parentPath = projectRoot;
										for(int i = childCount-(childCount-parentCount); i < childCount; ++i) {
											SSCMVSIPNode currNode = new SSCMVSIPNode(childTokens[i]);
											currNode.Path = parentPath;
											parentPath = parentPath + "\\" + currNode.Text;
											currNode.Type = SSCMVSIPNode.NodeType.Folder;
											currNode.Image = VSPackage.Folder.ToBitmap();
											currNode.IsChecked = true;
											projectNode.AddNodeIfParentExists(ref currNode);
										}
										if (!projectNode.AddNodeIfParentExists(ref finalNode)) {
											// A leaf that still has no parent is traced and left
											// out of the tree, though its list entry stays.
											Trace.WriteLine("Unable to find parent for " + finalNode.Path + "\\" + finalNode.Text);
										}
									}
								}
							}
						}
					}
				}
				// Add the node arrays to our array list of all nodes
				countNonSolutionProjects++;
				hasAddedProjectRootNode = false;
			}

			// Recomputes the ancestors of each ignored, unchecked leaf so that its folders show
			// Indeterminate or Unchecked.
			foreach (SSCMVSIPNode lateProcessedNode in lateCreatedNodes) {
				SetCheckBoxStateOfParentNodes(lateProcessedNode, lateProcessedNode.CheckState);
			}

			// Load arrow image list
			itemImageList.Images.Add(VSPackage.sortascend);
			// Appended last, so the arrow indices are Count - 2 and Count - 1; with 8 images
			// before this, up is 8 and down is 9.
			itemImageList.Images.Add(VSPackage.sortdescend);
			_upArrowImageIndex = itemImageList.Images.Count - 2;
			_downArrowImageIndex = itemImageList.Images.Count - 1;

			// Build the GUI lists
			if (solutionNode.Nodes.Count > 0) {
				// The tree model is only replaced when something was placed under the root;
				// otherwise it keeps whatever it already held.
				DoBuildTreeView(nodesList);
			}
			DoAssignImageListToListView(itemImageList);
			DoAddItemsToListView(items);

			// Re-Enable list view update
			UpdatingListView = false;
			UpdatingTreeView = false;

			// Update buttons
			DoUpdateButtonsEnabled();
		}

		/// <summary>
		/// Replaces the ListView contents. The control is hidden during the bulk add and its
		/// visibility then follows the flat-view button, so the hidden view stays hidden.
		/// </summary>
		protected void DoAddItemsToListView(List<SSCMVSIPListViewItem> list) {
			// Add the items to the ListView
			_listView.BeginUpdate();
			_listView.Items.Clear();
			this._listView.CheckBoxes = true;
			_listView.SuspendLayout();
			_listView.Visible = false;

			// Actual add
			foreach (SSCMVSIPListViewItem item in list) {
				_listView.Items.Add(item);
			}

			// Display ListView
			_listView.Visible = _toolstripButtonShowFlatView.Checked;
			_listView.ResumeLayout(false);
			_listView.PerformLayout();
			_listView.EndUpdate();
		}

		protected void DoAssignImageListToListView(ImageList list) {
			// The same list serves item icons and the column sort arrows, so its order must match
			// the indices stored during Initialize.
			_listView.SmallImageList = list;
		}

		/// <summary>
		/// Takes the first node of the first inner list as the root. Nodes in later lists are
		/// attached under it only when HasChildLeafs is true, with a folder image and a checked
		/// box. The inner TreeModel is then cleared, given that root and fully expanded.
		/// </summary>
		protected void DoBuildTreeView(List<List<SSCMVSIPNode>> list) {
			int count = 0;
			SSCMVSIPNode rootNode = null;

			// Create remaining nodes
			foreach (List<SSCMVSIPNode> array in list) {
				if (count == 0) {
					rootNode = array[0];
				}
				else {
					for (int currNodeIndex = 0; currNodeIndex < array.Count; currNodeIndex++) {
						// Walk the children of this node and create projects which have leafs
						SSCMVSIPNode currNode = array[currNodeIndex];
						if (currNode.HasChildLeafs()) {
							currNode.IsChecked = true;
							currNode.Image = VSPackage.Folder.ToBitmap();
							rootNode.Nodes.Add(currNode);
						}
					}
				}

				count++;
			}

			// Attach each nodes to each other accordingly
			_treeView.BeginUpdate();
			{
				TreeModel innerModel = (_model.InnerModel as TreeModel);
				innerModel.Nodes.Clear();
				innerModel.Nodes.Add(rootNode);
				_treeView.ExpandAll();
				_treeView.EndUpdate();
			}
		}

		#endregion

		#region UI Utilities

		/// <summary>
		/// Gives the node and every descendant the same state. At leaves it also sets the twin list
		/// item's Checked, so Indeterminate on a leaf unchecks the item; those changes raise
		/// ItemChecked unless the caller detached the handler.
		/// </summary>
		protected void SetCheckBoxStateOfNodeRecursively(SSCMVSIPNode node, CheckState state) {
			// Check if we have reached no more chilren
			if (node.Nodes.Count < 1) {
				node.CheckState = (CheckState)state;

				// Set associated list item value
				if (node.TwinItem != null) {
					node.TwinItem.Checked = (node.CheckState == CheckState.Checked);
				}

				return;
			}
			node.CheckState = (CheckState)state;

			// Recurse thru all child nodes
			foreach (SSCMVSIPNode childNode in node.Nodes) {
				SetCheckBoxStateOfNodeRecursively(childNode, state);
			}

		}

		/// <summary>
		/// Walks up from the node's parent to the top, deriving each ancestor's state from the
		/// whole subtree below it, so one changed leaf can update every level.
		/// </summary>
		protected void SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state) {
			// Walk the parents of the current node, setting state appropriately
			SSCMVSIPNode currentParent = (node.Parent as SSCMVSIPNode);

			while (currentParent != null) {
				bool hasUnCheckedChildNodes = DoesParentHaveUnCheckedChildren(currentParent);
				bool hasCheckedChildNodes = DoesParentHaveCheckedChildren(currentParent);

				// Checked and unchecked descendants together give Indeterminate.
				if (hasUnCheckedChildNodes && hasCheckedChildNodes != false) {
					currentParent.CheckState = CheckState.Indeterminate;
				}
				else if (hasUnCheckedChildNodes && !hasCheckedChildNodes) {
					currentParent.CheckState = CheckState.Unchecked;
				}
				else if (!hasUnCheckedChildNodes) {
					if (hasCheckedChildNodes) {
						currentParent.CheckState = CheckState.Checked;
					}
				}

				currentParent = (currentParent.Parent as SSCMVSIPNode);
			}
		}

		/// <summary>
		/// Depth-first search that stops at the first Checked node at any depth. It only descends
		/// into Folder and Root nodes, and a node with no children yields false.
		/// </summary>
		protected bool DoesParentHaveCheckedChildren(SSCMVSIPNode parent) {
			bool hasCheckedChild = false;

			if (parent.Nodes.Count < 1) {
				// Stop walker, no parents
				return false;
			}

			// Check each child node
			foreach (SSCMVSIPNode child in parent.Nodes) {
				if (child.CheckState == CheckState.Checked) {
					// We have at least one branch checked, stop checking
					return true;
				}

				if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.Root) {
					hasCheckedChild = DoesParentHaveCheckedChildren(child);
				}

				if (hasCheckedChild == true) {
					// Cascade result
					return hasCheckedChild;
				}
			}
			return hasCheckedChild;
		}

		/// <summary>
		/// Mirror of the checked search: true at the first Unchecked node at any depth, descending
		/// only into Folder and Root nodes; Indeterminate nodes count only through their
		/// descendants.
		/// </summary>
		protected bool DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent) {
			bool hasUnCheckedChild = false;

			if (parent.Nodes.Count < 1) {
				// Stop walker, no parents
				return false;
			}

			// Check each child node
			foreach (SSCMVSIPNode child in parent.Nodes) {
				if (child.CheckState == CheckState.Unchecked) {
					// We have at least one branch unchecked, stop checking
					return true;
				}

				// Go one level lower if this item can have children
				if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.Root) {
					hasUnCheckedChild = DoesParentHaveUnCheckedChildren(child);
				}

				if (hasUnCheckedChild == true) {
					// Cascade result
					return hasUnCheckedChild;
				}
			}

			return hasUnCheckedChild;
		}

		/// <summary>
		/// Hook for derived dialogs, called after Initialize, after each check change and on
		/// selection changes in either view.
		/// </summary>
		protected virtual void DoUpdateButtonsEnabled() {
		}

		#endregion

		#region Pointer to the data in the .NET treeview
		/// <summary>
		/// Anything not Ascending, including None, becomes Ascending. A new comparer built from the
		/// header text and order is given to the model, which re-sorts the tree.
		/// </summary>
		protected void _treeViewColumn_Click(object sender, TreeColumnEventArgs e) {
			TreeColumn column = e.Column;
			if (column.SortOrder == SortOrder.Ascending) {
				column.SortOrder = SortOrder.Descending;
			}
			else {
				column.SortOrder = SortOrder.Ascending;
			}
			(_treeView.Model as SortedTreeModel).Comparer = new SSCMVSIPTreeViewColumnSorter(column.Header, column.SortOrder);
		}

		/// <summary>
		/// Clicking the sorted column flips its direction, and clicking another column starts it
		/// ascending.
		/// </summary>
		protected void _listViewColumn_Click(Object sender, ColumnClickEventArgs e) {
			// Determine if clicked column is already the column that is being sorted.
			if (e.Column == _columnSorter.SortColumn) {
				// Reverse the current sort direction for this column.
				if (_columnSorter.Order == SortOrder.Ascending) {
					_columnSorter.Order = SortOrder.Descending;
				}
				else {
					_columnSorter.Order = SortOrder.Ascending;
				}
			}
			else {
				// Set the column number that is to be sorted; default to ascending.
				_columnSorter.SortColumn = e.Column;
				_columnSorter.Order = SortOrder.Ascending;
			}

			// Set the right arrow icon
			if (_columnSorter.Order == SortOrder.Ascending) {
				// Assign the ascending arrow image to the current column
				foreach (ColumnHeader column in _listView.Columns) {
					// The arrow goes on the header whose DisplayIndex equals SortColumn;
					// ImageIndex -1 removes it from the others.
					if (column.DisplayIndex == _columnSorter.SortColumn) {
						column.ImageIndex = _upArrowImageIndex;
					}
					else {
						column.ImageIndex = -1;
					}
				}
			}
			else if (_columnSorter.Order == SortOrder.Descending) {
				// Assign the descending arrow image to the current column
				foreach (ColumnHeader column in _listView.Columns) {
					if (column.DisplayIndex == _columnSorter.SortColumn) {
						column.ImageIndex = _downArrowImageIndex;
					}
					else {
						column.ImageIndex = -1;
					}
				}
			}

			// Perform the sort with these new sort options.
			_listView.Sort();
		}

		/// <summary>
		/// The flag is held only for the switch itself.
		/// </summary>
		protected void _buttonShowTreeView_Click(object sender, EventArgs e) {
			UpdatingTreeView = true;
			ShowTreeView();
			UpdatingTreeView = false;
		}

		protected void _buttonShowFlatView_Click(object sender, EventArgs e) {
			UpdatingListView = true;
			ShowFlatView();
			UpdatingListView = false;
		}

		/// <summary>
		/// Reads the state the node now has and maps Indeterminate to Unchecked and Unchecked to
		/// Checked, leaving Checked as is. That state is pushed down to descendants and their list
		/// twins, then up to ancestors, with ItemChecked detached so the list changes do not call
		/// back into the tree.
		/// </summary>
		protected void _treeView_NodeChecked(object sender, TreePathEventArgs e) {
			// Get the node for this path
			TreeModel model = (_model.InnerModel as TreeModel);
			SSCMVSIPNode node = (model.FindNode(e.Path) as SSCMVSIPNode);

			if (node != null) {
				CheckState currentState = node.CheckState;

				// This is left to right
				if (currentState == CheckState.Indeterminate) {
					currentState = CheckState.Unchecked;
				}
				else if (currentState == CheckState.Unchecked) {
					currentState = CheckState.Checked;
				}

				_treeView.BeginUpdate();

				_listView.BeginUpdate();
				_listView.ItemChecked -= _listView_ItemChecked;

				SetCheckBoxStateOfNodeRecursively(node, currentState);
				SetCheckBoxStateOfParentNodes(node, currentState);

				_listView.ItemChecked += _listView_ItemChecked;
				_listView.EndUpdate();


				_treeView.EndUpdate();
			}

			DoUpdateButtonsEnabled();
			_listView.EndUpdate();
		}
		#endregion

		#region Pointer to the data in the .NET ListView
		/// <summary>
		/// Mirrors a user's list check into the twin node, its descendants and its ancestors. The
		/// handler is detached while SetCheckBoxStateOfNodeRecursively sets list items, so it does
		/// not run again for its own changes.
		/// </summary>
		protected void _listView_ItemChecked(object sender, ItemCheckedEventArgs e) {
			// Skip the tree update while changing programmatically
			if (!UpdatingListView) {
				// Get selected nodes
				SSCMVSIPListViewItem checkedItem = (e.Item as SSCMVSIPListViewItem);

				if (checkedItem != null) {
					CheckState currentState = CheckState.Checked;
					if (!checkedItem.Checked) {
						currentState = CheckState.Unchecked;
					}

					SSCMVSIPNode smTagNode = checkedItem.TwinNode;
					if (smTagNode != null) {
						_treeView.BeginUpdate();

						_listView.BeginUpdate();
						_listView.ItemChecked -= _listView_ItemChecked;

						SetCheckBoxStateOfNodeRecursively(smTagNode, currentState);
						SetCheckBoxStateOfParentNodes(smTagNode, currentState);

						_listView.ItemChecked += _listView_ItemChecked;
						_listView.EndUpdate();


						_treeView.EndUpdate();
					}
				}
			}

			DoUpdateButtonsEnabled();
		}

		protected void _listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
			// Update buttons
			DoUpdateButtonsEnabled();
		}

		protected void _treeView_SelectionChanged(object sender, EventArgs e) {
			// Update buttons
			DoUpdateButtonsEnabled();
		}
		#endregion

		#region Class Properties / Convenience Functions

		/// <summary>
		/// Needed before Initialize, which calls the provider directly.
		/// </summary>
		public void SetProvider(SSCMVSIPProvider provider) {
			_provider = provider;
		}

		/// <summary>
		/// Backed by the Keep all checked out menu item, which toggles on click.
		/// </summary>
		public bool KeepCheckedOut {
			get { return _toolStripMenuItemExtra.Checked; }
			set { _toolStripMenuItemExtra.Checked = value; }
		}

		/// <summary>
		/// Both views sit in the same panel, so the shown one is docked to fill it and the hidden
		/// one is undocked.
		/// </summary>
		protected void ShowTreeView() {
			// Prepare GUI
			_listView.Hide();
			_treeView.Show();
			_listView.Dock = DockStyle.None;
			_treeView.Dock = DockStyle.Fill;

			_toolstripButtonShowTreeView.Checked = true;
			_toolstripButtonShowFlatView.Checked = false;
		}

		protected void ShowFlatView() {
			// Prepare GUI
			_treeView.Hide();
			_listView.Show();

			_treeView.Dock = DockStyle.None;
			_listView.Dock = DockStyle.Fill;

			_toolstripButtonShowFlatView.Checked = true;
			_toolstripButtonShowTreeView.Checked = false;
		}

		/// <summary>
		/// Mirrors the checkbox at the bottom left of the dialog.
		/// </summary>
		public bool SilentOption {
			set { _checkBoxSilent.Checked = value; }
			get { return _checkBoxSilent.Checked; }
		}

		public string Comments {
			set { _textBoxComments.Text = value; }
			get { return _textBoxComments.Text; }
		}

		/// <summary>
		/// Plain backing field; only _listView_ItemChecked reads the list flag, and nothing here
		/// reads the tree flag.
		/// </summary>
		public bool UpdatingTreeView {
			set { _updatingTreeView = value; }
			get { return _updatingTreeView; }
		}

		public bool UpdatingListView {
			set { _updatingListView = value; }
			get { return _updatingListView; }
		}

		public SSCMVSIPCommandType DialogType {
			set { _dialogType = value; }
			get { return _dialogType; }
		}

		public SSCMVSIPCache SolutionCache {
			set { _solutionCache = value; }
			get { return _solutionCache; }
		}

		public IVsSolution Solution {
			set { _solution = value; }
			get { return _solution; }
		}

		public Hashtable Nodes {
			set { _nodes = value; }
			get { return _nodes; }
		}

		public bool IsSolutionSelected {
			set { _isSolutionSelected = value; }
			get { return _isSolutionSelected; }
		}
		#endregion

		#region Delete Accessors
		/// <summary>
		/// Clears the list items before the designer components are released.
		/// </summary>
		protected override void Dispose(bool disposing) {
			_listView.Clear();
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: a six-row table holding the label, toolbar, a panel with the list and
		/// tree stacked, the comments label, the comments box and the button panel. The tree's four
		/// columns get their checkbox, icon and text from each node's CheckState, Image, Text,
		/// Text2, Text3 and Text4. It also wires the item-checked, selection, node-checked and
		/// view-button handlers.
		/// </summary>
		protected void InitializeComponent() {
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SSCMVSIPBaseDialog));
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
		#endregion
	}
}
