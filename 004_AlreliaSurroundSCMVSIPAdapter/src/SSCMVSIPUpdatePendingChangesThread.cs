using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Aga.Controls;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	// handles building and updating the pending changes window
	public class SSCMVSIPUpdatePendingChangesThread : SSCMVSIPQueuedBackgroundThread
	{
		// our queue for jobs
		private static readonly SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob> _queue =
			new SSCMVSIPBlockingQueue<SSCMVSIPUpdatePendingChangeJob>();

		// our delegates
		internal delegate void MarkPendingChangesToolWindowAsUpdatingAsync();
		internal delegate void MarkPendingChangesToolWindowDoneUpdatingAsync();

		// our member variables
		private SSCMVSIPProvider _provider;
		private SSCMVSIPCache _solutionCache;
		private Icon _solutionIcon;
        private SSCMVSIPPendingCheckinsAddsToolWindowControl _pendingWindow;

		// is the thread running?
		private bool _running;

		// our properties
		private SSCMVSIPCache SolutionCache
		{
			get
			{
				return _solutionCache;
			}
		}

		// our constructor
		public
		SSCMVSIPUpdatePendingChangesThread(SSCMVSIPProvider provider,
            SSCMVSIPPendingCheckinsAddsToolWindowControl pendingWindow)
		{
			_provider = provider;
			_pendingWindow = pendingWindow;
		}

		// mark the window as being updated
		internal void
		DoMarkPendingChangesToolWindowAsUpdatingAsync()
		{
            // Invoke blocks the worker until the UI thread runs the re-entrant call, where
            // InvokeRequired is false and the provider is reached only on the UI thread.
            if (_pendingWindow.InvokeRequired)
			{
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
				return;
			}

			_provider.MarkPendingChangesToolWindowAsUpdating();
		}

		// mark the window as done being updated
		internal void
		DoMarkPendingChangesToolWindowDoneUpdatingAsync()
		{
            // Same marshalling as the "updating" mark, so the provider's done-updating call only
            // ever runs on the window's own thread.
            if (_pendingWindow.InvokeRequired)
			{
                _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
				return;
			}

			_provider.MarkPendingChangesToolWindowDoneUpdating();
		}

		// are we working?
		protected override void
		OnDoWork(DoWorkEventArgs e)
		{
			// Set before the first dequeue so QueuePendingChangesUpdate will not start a second
			// run while this loop drains the shared queue.
			_running = true;
			SSCMVSIPUpdatePendingChangeJob theJob = null;

			// dequeue and process items until there are no more
			while ((theJob = _queue.Dequeue()) != null)
			{
                // The worker runs off the UI thread, so the mark is pushed through Invoke; if
                // InvokeRequired is false nothing is marked for this job.
                if (_pendingWindow.InvokeRequired)
				{
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowAsUpdatingAsync(DoMarkPendingChangesToolWindowAsUpdatingAsync));
				}

				// update the pending changes window
                if (theJob.FullRefresh)
					PerformFullRefresh(theJob);
				else
					PerformPartialRefresh(theJob);

                // Paired with the "updating" mark above; it runs after each job, so the window is
                // marked done between queued jobs as well as at the end.
                if (_pendingWindow.InvokeRequired)
				{
                    _pendingWindow.Invoke(new MarkPendingChangesToolWindowDoneUpdatingAsync(DoMarkPendingChangesToolWindowDoneUpdatingAsync));
				}
			}
		}

		// perform a partial refresh of the window
		protected void
		PerformPartialRefresh(SSCMVSIPUpdatePendingChangeJob job)
		{
			// A partial refresh keeps the existing tree and rebuilds only the project nodes named
			// in the job, adding the solution node when it is missing.
			IVsSolution solution = job.Solution;
			Hashtable projects = job.Projects;

			// The window's current image list is reused, so new images are appended and existing
			// list item indices stay valid.
			ImageList icons = _pendingWindow.GetImageListForListView();
			List<SSCMVSIPListViewItem> newItems = new List<SSCMVSIPListViewItem>();

			// track all files indexed by path and node in a list
			List<List<SSCMVSIPNode>> masterNodes = new List<List<SSCMVSIPNode>>();

			// turn off event handlers
			_pendingWindow.UpdatingListView = true;
			_pendingWindow.UpdatingTreeView = true;

			// Set only when the root is created here; only then is the whole tree view rebuilt at
			// the end, otherwise the nodes are edited in place.
			bool rebuild = false;
			int count = 0;

			// make sure we have a valid image list
			if (icons == null)
				icons = new ImageList();

			// get the root node in the tree view if available
			SSCMVSIPNode root = _pendingWindow.GetRootNode();

			// check the solution's pending items first
			if (root == null)
			{
				// No root yet means a first build, so the solution file entry is created along
				// with the root.
				rebuild = true;
				string solutionDir = "", solutionFile = "", solutionOptions = "";
				string tmpSolutionName = _provider.GetSolutionName(false);

				// create our root node
				root = new SSCMVSIPNode("Items below solution '" + tmpSolutionName + "'");

				solution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionOptions);

				// create the solution's info
				icons.Images.Add(_solutionIcon);
				root.Image = _solutionIcon.ToBitmap();
				root.IsChecked = true;

				// get the file control status for the solution
				SSCMVSIPControlStatus solutionStatus = _solutionCache.GetControlStatusForFile(solutionFile);

				// only show if checked out or is a new file
				if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut ||
					solutionStatus == SSCMVSIPControlStatus.scsNew)
				{
					string solutionDirectory = "";
					string solutionFileName = "";

					// create the solution we found
					_provider.GetDirectoryAndFileFromFilePathString(solutionFile, out solutionDirectory, out solutionFileName);

					SSCMVSIPListViewItem solutionListItem = new SSCMVSIPListViewItem();
					ListViewItem.ListViewSubItem solutionAction = new ListViewItem.ListViewSubItem();
					ListViewItem.ListViewSubItem solutionPath = new ListViewItem.ListViewSubItem();

					// update the list view
					solutionListItem.Checked = true;
					solutionListItem.Text = solutionFileName;
					solutionListItem.ImageIndex = icons.Images.Count - 1;
					solutionListItem.Project = solution as IVsHierarchy;

					solutionAction.Text = "Content";
					if (solutionStatus == SSCMVSIPControlStatus.scsNew)
					{
						solutionAction.Text = "Newly added file";
						solutionListItem.FileIsNew = true;
					}
					solutionPath.Text = solutionDir;

					System.IO.FileInfo solutionFileInfo = new System.IO.FileInfo(solutionFile);
					ListViewItem.ListViewSubItem solutionLastModified = new System.Windows.Forms.ListViewItem.ListViewSubItem();
					solutionLastModified.Text = solutionFileInfo.LastWriteTime.ToString();

					solutionListItem.SubItems.Add(solutionAction);
					solutionListItem.SubItems.Add(solutionPath);
					solutionListItem.SubItems.Add(solutionLastModified);
					newItems.Add(solutionListItem);

					// update the tree view
					// "Solution Files" node
					SSCMVSIPNode solutionFilesNode = new SSCMVSIPNode("Solution File");
					solutionFilesNode.Image = VSPackage.Folder.ToBitmap();
					solutionFilesNode.IsChecked = true;

					// solution file node (.sln)
					SSCMVSIPNode solutionFileNode = new SSCMVSIPNode(tmpSolutionName + ".sln");
					solutionFileNode.IsChecked = true;
					solutionFileNode.Image = icons.Images[0];
					if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut)
					{
						solutionFileNode.Text2 = "Content";
						solutionFileNode.Property = NodeProperty.CheckedOut;
					}
					if (solutionStatus == SSCMVSIPControlStatus.scsNew)
					{
						solutionFileNode.Text2 = "Newly added file";
						solutionFileNode.Property = NodeProperty.Add;
					}

					// if we are an add and the file doesn't exist...
					if (solutionListItem.FileIsNew && !solutionFileInfo.Exists)
					{
						solutionAction.Text = "File not available";
						solutionFileNode.Text2 = "File not available";
						solutionLastModified.Text = "";
					}

					// Path is the solution directory without its trailing backslash, so Path +
					// "\\" + Text later gives the full .sln path for the status lookup.
					solutionFileNode.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
					solutionFileNode.Path = solutionFileNode.Text3;
					solutionFileNode.Text4 = solutionLastModified.Text;
					
					// build the node structure
					root.Nodes.Add(solutionFilesNode);
					solutionFilesNode.Nodes.Add(solutionFileNode);

					// associate twins
					solutionListItem.TwinNode = solutionFileNode;
					solutionFileNode.TwinItem = solutionListItem;
				}
			}
			else
			{
				// our root node (IVsSolution) already exists, does the file still exist in source control?
				if (root.Nodes != null && root.Nodes.Count > 0 && root.Nodes[0] != null)
				{
					// root.Nodes[0] is taken to be the "Solution File" group when present; that
					// group is checked first, and a project group found there instead means the
					// solution entry is missing.
					SSCMVSIPNode solutionNode = root.Nodes[0] as SSCMVSIPNode;
					if (solutionNode.Nodes != null && solutionNode.Nodes.Count > 0 && solutionNode.Nodes[0] != null)
					{
						if (solutionNode.Text.Equals("Solution File"))
						{
							// get the file name
							SSCMVSIPNode slnFile = solutionNode.Nodes[0] as SSCMVSIPNode;

							// get the control status
							SSCMVSIPControlStatus rootNodeStatus =
								_solutionCache.GetControlStatusForFile(slnFile.Path + "\\" + slnFile.Text);

							// remove if no longer checked out or added but not modified
							if (rootNodeStatus == SSCMVSIPControlStatus.scsControlled)
							{
								_pendingWindow.DoRemoveListViewItemsForNode(solutionNode);
								root.Nodes.Remove(solutionNode);
								// With the solution entry gone and nothing else under the root,
								// both views are cleared rather than left with an empty root.
								if (root.Nodes.Count == 0)
								{
									_pendingWindow.DoClearListView();
									_pendingWindow.DoClearTreeView();
								}
							}
						}

						// if we don't have the solution files, add them...
						else
						{
							string solutionDir = "", solutionFile = "", solutionOptions = "";
							string tmpSolutionName = _provider.GetSolutionName(false);

							// create our root node
							solutionNode = new SSCMVSIPNode("Items below solution '" + tmpSolutionName + "'");

							solution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionOptions);

							// create the solution's info
							icons.Images.Add(_solutionIcon);
							solutionNode.Image = _solutionIcon.ToBitmap();
							solutionNode.IsChecked = true;

							// get the file control status for the solution
							SSCMVSIPControlStatus solutionStatus = _solutionCache.GetControlStatusForFile(solutionFile);

							// only show if checked out or is a new file
							if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut ||
								solutionStatus == SSCMVSIPControlStatus.scsNew)
							{
								string solutionDirectory = "";
								string solutionFileName = "";

								// create the solution we found
								_provider.GetDirectoryAndFileFromFilePathString(solutionFile, out solutionDirectory, out solutionFileName);

								SSCMVSIPListViewItem solutionListItem = new SSCMVSIPListViewItem();
								ListViewItem.ListViewSubItem solutionAction = new ListViewItem.ListViewSubItem();
								ListViewItem.ListViewSubItem solutionPath = new ListViewItem.ListViewSubItem();

								// update the list view
								solutionListItem.Checked = true;
								solutionListItem.Text = solutionFileName;
								solutionListItem.ImageIndex = icons.Images.Count - 1;
								solutionListItem.Project = solution as IVsHierarchy;

								solutionAction.Text = "Content";
								if (solutionStatus == SSCMVSIPControlStatus.scsNew)
								{
									solutionAction.Text = "Newly added file";
									solutionListItem.FileIsNew = true;
								}
								solutionPath.Text = solutionDir;

								System.IO.FileInfo solutionFileInfo = new System.IO.FileInfo(solutionFile);
								ListViewItem.ListViewSubItem solutionLastModified = new System.Windows.Forms.ListViewItem.ListViewSubItem();
								solutionLastModified.Text = solutionFileInfo.LastWriteTime.ToString();

								solutionListItem.SubItems.Add(solutionAction);
								solutionListItem.SubItems.Add(solutionPath);
								solutionListItem.SubItems.Add(solutionLastModified);
								newItems.Add(solutionListItem);

								// update the tree view
								// "Solution Files" node
								SSCMVSIPNode solutionFilesNode = new SSCMVSIPNode("Solution File");
								solutionFilesNode.Image = VSPackage.Folder.ToBitmap();
								solutionFilesNode.IsChecked = true;

								// solution file node (.sln)
								SSCMVSIPNode solutionFileNode = new SSCMVSIPNode(tmpSolutionName + ".sln");
								solutionFileNode.IsChecked = true;
								solutionFileNode.Image = icons.Images[0];

								if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut)
								{
									solutionFileNode.Text2 = "Content";
									solutionFileNode.Property = NodeProperty.CheckedOut;
								}
								if (solutionStatus == SSCMVSIPControlStatus.scsNew)
								{
									solutionFileNode.Text2 = "Newly added file";
									solutionFileNode.Property = NodeProperty.Add;
								}

								// if we are an add and the file doesn't exist...
								if (solutionListItem.FileIsNew && !solutionFileInfo.Exists)
								{
									solutionAction.Text = "File not available";
									solutionFileNode.Text2 = "File not available";
									solutionLastModified.Text = "";
								}
								solutionFileNode.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
								solutionFileNode.Path = solutionFileNode.Text3;
								solutionFileNode.Text4 = solutionLastModified.Text;

								// build the node structure
								root.Nodes.Insert(0, solutionFilesNode);
								solutionFilesNode.Nodes.Add(solutionFileNode);

								// associate twins
								solutionListItem.TwinNode = solutionFileNode;
								solutionFileNode.TwinItem = solutionListItem;
							}
						}
					}
				}
			}

			// setup a master list of files indexed by path - this will serve as the data source for the list view
			List<SSCMVSIPNode> uncheckedNodes = new List<SSCMVSIPNode>();

			// initialize our master list
			List<SSCMVSIPNode> initial = new List<SSCMVSIPNode>();
			initial.Add(root);
			masterNodes.Add(initial);

			// loop through each project
			foreach (IVsHierarchy project in projects.Keys)
			{
				// update status text
				string txt = "Updating project " + (count + 1) + "/" + projects.Count + " .";
				// Adds 1 to 6 trailing dots that change with each project, so the text visibly
				// moves even when the count barely changes.
				for (int i = 0; i < ((count + 1) % 7); i++)
				{
					txt += ".";
				}
				_pendingWindow.DoSetUpdateText(txt);
				count++;

				bool newSession = false;

				// do we have all of them already cached?  if not, we need a new session
				if (!_solutionCache.ProjectObjects.Contains(project))
				{
					// this project isn't cached so we need a new session
					newSession = true;
				}

				IList<uint> items = null;
				string projectText = "";
				string projectRoot = null;
				object nameObject = null;

				// if we don't need a new session, then just repopulate our list
				if (!newSession)
				{
					// setup the project
					items = _provider.GetProjectItems(project);
					// items[0] is used as the project's root item id for the name lookup; this
					// needs GetProjectItems to return at least one id.
					if (project.GetProperty(items[0], (int)__VSHPROPID.VSHPROPID_Name, out nameObject) ==
							VSConstants.S_OK)
					{
						projectText = "Files below '" + (string)nameObject + "'";
					}

					projectRoot = _provider.DetermineRelativeProjectRoot(project);
					SolutionCache.SetupIgnoreFileSession(projectRoot);
				}
				else
				{
					// For uncached projects the job stores either a two-element list [name,
					// project root] or the string "solution".
					List<string> values = projects[project] as List<string>;
					if (values != null)
					{
						nameObject = (string)values[0];	// passed in name of the item
						projectRoot = (string)values[1];	// passed in project root
						projectText = "Files below '" + (string)nameObject + "'";
					}
					// if the project isn't cached we need to check the solution settings
					else
					{
						string projectName = projects[project] as string;
						if (projectName != null && projectName.Equals("solution"))
						{
							// we aren't showing solution files, so skip ahead
							continue;
						}

						// Without data the project gets empty texts, and items stays null, so the
						// item loop below runs zero times.
						nameObject = "";
						projectRoot = "";
						projectText = "";
					}

					// setup the cache's ignored file, etc.
					SolutionCache.SetupIgnoreFileSession(_provider.DetermineSolutionRootDirectory());
				}

				// do we have that project in the nodes list already?
				SSCMVSIPNode projectNode = _pendingWindow.FindNodeForProject(project, projectText, projectRoot);
				if (projectNode == null)
				{
					// we didn't find the node, create it
					projectNode = new SSCMVSIPNode("");
					projectNode.Text = projectText;
					projectNode.Type = SSCMVSIPNode.NodeType.Root;
					projectNode.IsChecked = true;
					projectNode.Path = projectRoot;
				}

				// do this IF we have a node to work on
				if (projectNode != null)
				{
					// initially, let this project need to be refreshed...
					bool nodeNeedsToBeRemoved = false;
					bool nodeUpdated = false;

					// clear all the items below this node from the list view
					_pendingWindow.DoRemoveListViewItemsForNode(projectNode);

					// clear the nodes
					projectNode.Nodes.Clear();

					object iconHandle = null, iconIndexObject = null;
					// Indices returned by VSHPROPID_IconIndex are relative to the project's own
					// image list, which is appended from this point, so this offset turns them
					// into indices into the shared list.
					int tmpListViewIconIndex = icons.Images.Count;

					// loop through each node in this project
					for (int index = 0; items != null && index < items.Count; index++)
					{
						// reset for each file we work on
						nodeNeedsToBeRemoved = false;

						// get the files
						IList<string> files = _provider.GetNodeFiles(project, items[index]);
						// The project root item is always examined, even without files, because
						// its first file is the project file and decides nodeNeedsToBeRemoved.
						if (files.Count > 0 || items[index] == VSConstants.VSITEMID_ROOT)
						{
							// track the file status & control
							SSCMVSIPControlStatus status = SSCMVSIPControlStatus.scsUncontrolled;
							SSCMVSIPFileStatus fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

							// loop through each file, removing uncontrolled files
							for (int fileIndex = files.Count - 1; fileIndex >= 0; fileIndex--)
							{
								// get the control status of the file
								status = _solutionCache.GetControlStatusForFile(files[fileIndex]);
								fileStatus = _solutionCache.GetFileStatusForFile(files[fileIndex]);

								// check for the differencies that will affect the pending window's display of pending changes
								// At this point in the edit/lock/check-in story, all locks are explicit, so we don't need this
								// This saves ~1-1.5 secs per node in the opened project.  Since we can't explicitly lock files
								// here (this is a query function!) at this point, the number of nodes displayed in the edit view
								// will be unchanged in Bug#9069.
								if (status == SSCMVSIPControlStatus.scsControlled && (!_solutionCache.AllowLazyLocking || ((fileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0)))
								{
									// For non-root items the file is dropped at once; for the root
									// item the project file is kept in the list and only the flag
									// is set.
									if (items[index] != VSConstants.VSITEMID_ROOT)
									{
										files.RemoveAt(fileIndex);
										continue;
									}
									else
									{
										// if its a project root node and the main project file
										// is controlled, remove it as well
										if (fileIndex == 0)
										{
											// Index 0 of the root item is the project file; when
											// it is controlled, no list entry is made for the root
											// item, though the project node is still added.
											nodeNeedsToBeRemoved = true;
										}
									}
								}

								// check to see if we should ignore the file based on its status
								if (status == SSCMVSIPControlStatus.scsExcluded)
								{
									files.RemoveAt(fileIndex);
								}
							}

							// we have files in our project we are interested in
							if (files.Count > 0)
							{
								// set the item image
								if ((items[index] == VSConstants.VSITEMID_ROOT) &&
									project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_IconImgList, out iconHandle) == VSConstants.S_OK)
								{
									// we found the standard image, use it and save its id
									// add the images to our image list
									SSCMVSIPUtils.GetImageListFromHandle(iconHandle, icons);
								}

								// if we can't get the icon for this item, try to pull it from the file
								if (project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_IconIndex, out iconIndexObject) != VSConstants.S_OK)
								{
									// pull the icon from the first file in the project
									if (files != null && files.Count > 0)
									{
										Icon fileIcon = SystemIconManager.GetFileIcon(files[0],
											SystemIconManager.IconSize.Small, false);
										icons.Images.Add(fileIcon);
										iconIndexObject = icons.Images.Count - 1;
									}
								}
								else
								{
									// Moved by tmpListViewIconIndex so it points into the shared
									// list and not into the project's own image list.
									if (iconIndexObject != null)
										iconIndexObject = ((int)iconIndexObject) + tmpListViewIconIndex;
								}

								if (items[index] == VSConstants.VSITEMID_ROOT)
								{
									object rootName = null;
									if (project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_Name, out rootName) == VSConstants.S_OK)
									{
										projectNode.Text = "Files below '" + (string)rootName + "'";
									}

									projectNode.Type = SSCMVSIPNode.NodeType.Root;
									projectNode.IsChecked = true;
									projectNode.Path = projectRoot;
									try
									{
										// iconIndexObject can be null or out of range here; a
										// failure is only traced and leaves the node without an
										// image.
										projectNode.Image = icons.Images[(int)iconIndexObject];
									}
									catch (Exception e)
									{
										System.Diagnostics.Trace.WriteLine(e.ToString());
									}

                                    // This condition is always true, so the project node is always
                                    // attached when the root item has files.
                                    if (files.Count == 0 || files.Count > 0) 
                                    {
                                        root.Nodes.Add(projectNode);
                                        nodeUpdated = true;
                                    }
								}

								if (!nodeNeedsToBeRemoved)
								{
									// create the listview item
									SSCMVSIPListViewItem tmpItem = new SSCMVSIPListViewItem();
									SSCMVSIPNode tmpNode = new SSCMVSIPNode("");

									// Only the first file becomes the visible item and node;
									// further files are attached as child files of that same
									// entry.
									for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
									{
										// using our already cached files, skip the project root folder as well
										string currentFile = files[fileIndex];

										// skip files from subsequent projects (in the case of web projects)
										status = _solutionCache.GetControlStatusForFile(currentFile);
										fileStatus = _solutionCache.GetFileStatusForFile(currentFile);
										// URL-based files from web projects are skipped; no local
										// FileInfo or path split is done for them.
										if (!currentFile.StartsWith("http://") && !currentFile.StartsWith("ftp://"))
										{
											// determine whether we're dealing with a solution folder
											if (_provider.IsSolutionFolderProject(project))
											{
												// get the project file name for the current project
												string projectFile = "";
												bool isValidProject = false;
												foreach (IVsHierarchy tmpProject in projects.Keys)
												{
													projectFile = _provider.GetProjectFileName((IVsSccProject2)tmpProject, false);
													if (projectFile.Equals(currentFile))
													{
														isValidProject = true;
														break;
													}
												}
												if (isValidProject)
												{
													continue;
												}
											}
											if (fileIndex > 0)
											{
												tmpItem.AddChildFile(currentFile);
												tmpNode.AddChildFile(currentFile);
											}
											else
											{
												string pathOnly = "";
												string fileOnly = "";

												// get the path for the file - breaking everything into directory/file pieces when they are available
												_provider.GetDirectoryAndFileFromFilePathString(currentFile, out pathOnly, out fileOnly);

												bool forceDeleteStatus = false;

												tmpItem.Checked = true;
												tmpItem.Text = fileOnly;
												tmpItem.ImageIndex = (int)iconIndexObject;

												ListViewItem.ListViewSubItem action = new ListViewItem.ListViewSubItem();

												if (status == SSCMVSIPControlStatus.scsNew)
												{
													action.Text = "Newly added file";
													tmpItem.FileIsNew = true;
													// New files that match an ignore rule are still
													// listed but start unchecked; such a node is
													// recorded so its parents' check state is recomputed
													// after the loop.
													if (SolutionCache != null && (SolutionCache.IgnoredFileManager.IsIgnoredName(fileOnly)
														|| SolutionCache.IgnoredFileManager.IsIgnoredPath(pathOnly, projectRoot)
														|| SolutionCache.ShouldIgnorePath(currentFile)
														|| SolutionCache.ShouldIgnorePath(pathOnly)))
													{
														tmpItem.Checked = false;
														forceDeleteStatus = true;
													}
												}
												else
												{
													action.Text = "Content";
												}

												ListViewItem.ListViewSubItem path = new ListViewItem.ListViewSubItem();
												path.Text = pathOnly;

												System.IO.FileInfo info = new System.IO.FileInfo(currentFile);
												ListViewItem.ListViewSubItem lastModified =
													new System.Windows.Forms.ListViewItem.ListViewSubItem();
												lastModified.Text = info.LastWriteTime.ToString();

												tmpItem.SubItems.Add(action);
												tmpItem.SubItems.Add(path);
												tmpItem.SubItems.Add(lastModified);

												tmpItem.Project = project;

												// CheckIfEqual stops the same file from being added
												// twice when it shows up under more than one project
												// or item.
												if (!newItems.Exists(tmpItem.CheckIfEqual))
												{
													newItems.Add(tmpItem);

													tmpNode.CheckState = CheckState.Checked;
													tmpNode.Text = fileOnly;
													tmpNode.Path = pathOnly;
													tmpNode.Type = SSCMVSIPNode.NodeType.Leaf;

													if (status == SSCMVSIPControlStatus.scsNew)
													{
														tmpNode.Text2 = "Newly added file";
														tmpNode.Property = NodeProperty.Add;
														if (forceDeleteStatus)
														{
															tmpNode.CheckState = CheckState.Unchecked;
															uncheckedNodes.Add(tmpNode);
														}
													}
													else
													{
														tmpNode.Text2 = "Content";
														tmpNode.Property = NodeProperty.CheckedOut;
													}
													tmpNode.Text3 = pathOnly;
													tmpNode.Text4 = info.LastWriteTime.ToString();

													// if we are an add and the file doesn't exist...
													if (tmpNode.Property == NodeProperty.Add && !info.Exists)
													{
														tmpNode.Text2 = "File not available";
														action.Text = "File not available";
														tmpNode.Text4 = "";
														lastModified.Text = "";
													}

													try
													{
														tmpNode.Image = icons.Images[(int)iconIndexObject];
													}
													catch (Exception e)
													{
														System.Diagnostics.Trace.WriteLine(e.ToString());
													}
													tmpItem.TwinNode = tmpNode;
													tmpNode.TwinItem = tmpItem;

													// it would be preferred to create your nodes from the project
													// folder/path to the file, but we cannot do that in this case

													// add our new node if we haven't done so already
													if (!nodeUpdated)
													{
														root.Nodes.Add(projectNode);
													}

													// find the parent
													if (!projectNode.AddNodeIfParentExists(ref tmpNode))
													{
														// not all folders will be counted because our relative path
														// can be above the actual project path
														string[] projectRootFolders = projectRoot.Split('\\');
														string[] itemPathFolders = tmpNode.Path.Split('\\');
														int projectFolderCount = projectRootFolders.Length;
														int itemPathFolderCount = itemPathFolders.Length;

														// we start at the project folder path but don't include partial matching path values
														int itemPathFolderIndex = itemPathFolderCount - (itemPathFolderCount - (projectFolderCount));

														// build the paths
														string folderPath = projectRoot;
														for (int i = itemPathFolderIndex; i < itemPathFolderCount; i++)
														{
															// each folder node needs to be created and built in the structure
															SSCMVSIPNode folderNode = new SSCMVSIPNode("");

															// the item path folders holds just the item's path, we build our relative structure
															// from the roots on down
															folderNode.Text = itemPathFolders[i];
															// Each folder's Path is its parent's path, which is
															// how AddNodeIfParentExists finds where to hang it.
															folderNode.Path = folderPath;
															folderPath += "\\" + folderNode.Text;
															folderNode.Type = SSCMVSIPNode.NodeType.Folder;
															folderNode.Image = VSPackage.Folder.ToBitmap();
															folderNode.IsChecked = true;

															// now add it to the node structure
															projectNode.AddNodeIfParentExists(ref folderNode);
														}

														// now try to add the node
														if (!projectNode.AddNodeIfParentExists(ref tmpNode))
														{
															Trace.WriteLine("Unable to find parent for " + tmpNode.Path + "\\" + tmpNode.Text);
														}
													}

													// drop the project node again if nothing ended up below it
													if (projectNode.Nodes == null || projectNode.Nodes.Count < 1)
													{
														root.Nodes.Remove(projectNode);
													}
													else
													{
														_pendingWindow.DoExpandTreeView();
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// update node checked status
					foreach (SSCMVSIPNode node in uncheckedNodes)
					{
						SetCheckBoxStateOfParentNodes(node, node.CheckState);
					}

					// if the root node has no children, remove it from our list...
					if (root.Nodes != null)
					{
						// Walks backwards while removing; any top-level group left empty, the
						// solution group included, is removed from the tree and its list items are
						// dropped.
						for (int i = root.Nodes.Count - 1; i >= 0; i--)
						{
							SSCMVSIPNode tmpNode = root.Nodes[i] as SSCMVSIPNode;
							if (tmpNode.Nodes == null || tmpNode.Nodes.Count == 0)
							{
								root.Nodes.Remove(tmpNode);
								_pendingWindow.DoRemoveListViewItemsForNode(tmpNode);
							}
						}

						// if there are not nodes left at all, clear the combo box and trees
						if (root.Nodes.Count < 1)
						{
							_pendingWindow.ResetControl();
						}
					}
				}
			}

			// create our tree view
			if (rebuild && root != null && root.Nodes != null && root.Nodes.Count > 0)
			{
				_pendingWindow.DoBuildTreeView(masterNodes);
			}

			// now that we have all the folder nodes and child nodes from all the projects, go ahead and add them
			if (newItems.Count > 0)
			{
				_pendingWindow.DoAppendItemsToListView(newItems, icons);
			}

			// Turned back on only after every node and item change, so the check handlers do not
			// fire on half-built state.
			_pendingWindow.UpdatingListView = false;
			_pendingWindow.UpdatingTreeView = false;
		}

		// perform a full refresh of the window
		protected void
		PerformFullRefresh(SSCMVSIPUpdatePendingChangeJob job)
		{
			// A full refresh builds a new tree and image list from scratch and replaces everything
			// shown in the window.
			IVsSolution solution = job.Solution;
			Hashtable projects = job.Projects;
            
            _pendingWindow.UpdatingListView = true;
            _pendingWindow.UpdatingTreeView = true;

			string x = "start: ";
			DateTime dtx = DateTime.Now;
			Trace.WriteLine(x + dtx.ToLongTimeString());

			List<SSCMVSIPListViewItem> newItems = new List<SSCMVSIPListViewItem>();

			// track all files indexed by path and node in a list
			List<List<SSCMVSIPNode>> masterNodes = new List<List<SSCMVSIPNode>>();
            ImageList icons = new ImageList();

            string solutionDir = "", solutionFile = "", solutionOptions = "";
            string tmpSolutionName = _provider.GetSolutionName(true);
			solution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionOptions);

			// A fresh list, so the solution icon is image 0; both the list item's Count - 1 and
			// the node's Images[0] point to it.
			icons.Images.Add(_solutionIcon);
            SSCMVSIPNode rootNode = new SSCMVSIPNode("Items below solution '" + tmpSolutionName + "'");
			rootNode.Image = _solutionIcon.ToBitmap();
			rootNode.IsChecked = true;
			SSCMVSIPControlStatus solutionStatus = _solutionCache.GetControlStatusForFile(solutionFile);
			if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut ||
				solutionStatus == SSCMVSIPControlStatus.scsNew)
			{
				string solutionDirectory = "";
				string solutionFileName = "";
				_provider.GetDirectoryAndFileFromFilePathString(solutionFile, out solutionDirectory, out solutionFileName);

				SSCMVSIPListViewItem solutionListItem = new SSCMVSIPListViewItem();
				solutionListItem.Checked = true;
				solutionListItem.Text = solutionFileName;
				solutionListItem.ImageIndex = icons.Images.Count - 1;
				solutionListItem.Project = solution as IVsHierarchy;

				ListViewItem.ListViewSubItem solutionAction = new ListViewItem.ListViewSubItem();
				solutionAction.Text = "Content";
				if (solutionStatus == SSCMVSIPControlStatus.scsNew)
				{
					solutionAction.Text = "Newly added file";
					solutionListItem.FileIsNew = true;
				}

				ListViewItem.ListViewSubItem solutionPath = new ListViewItem.ListViewSubItem();
				solutionPath.Text = solutionDir;

				System.IO.FileInfo solutionFileInfo = new System.IO.FileInfo(solutionFile);
				ListViewItem.ListViewSubItem solutionLastModified = new System.Windows.Forms.ListViewItem.ListViewSubItem();
				solutionLastModified.Text = solutionFileInfo.LastWriteTime.ToString();

				solutionListItem.SubItems.Add(solutionAction);
				solutionListItem.SubItems.Add(solutionPath);
				solutionListItem.SubItems.Add(solutionLastModified);
				newItems.Add(solutionListItem);

				// update the tree view
				// "Solution Files" node
				SSCMVSIPNode solutionFilesNode = new SSCMVSIPNode("Solution File");
				solutionFilesNode.Image = VSPackage.Folder.ToBitmap();
				solutionFilesNode.IsChecked = true;

				// solution file node (.sln)
                SSCMVSIPNode solutionFileNode = new SSCMVSIPNode(tmpSolutionName + ".sln");
				solutionFileNode.IsChecked = true;
				solutionFileNode.Image = icons.Images[0];
				if (solutionStatus == SSCMVSIPControlStatus.scsCheckedOut)
				{
					solutionFileNode.Text2 = "Content";
					solutionFileNode.Property = NodeProperty.CheckedOut;
				}
				if (solutionStatus == SSCMVSIPControlStatus.scsNew)
				{
					solutionFileNode.Text2 = "Newly added file";
					solutionFileNode.Property = NodeProperty.Add;
				}

				// if we are an add and the file doesn't exist...
				if (solutionListItem.FileIsNew && !solutionFileInfo.Exists)
				{
					solutionAction.Text = "File not available";
					solutionFileNode.Text2 = "File not available";
					solutionLastModified.Text = "";
				}

				solutionFileNode.Text3 = solutionDir.TrimEnd("\\".ToCharArray());
				solutionFileNode.Path = solutionFileNode.Text3;
				solutionFileNode.Text4 = solutionLastModified.Text;

                // build the node structure
                rootNode.Nodes.Add(solutionFilesNode);
				solutionFilesNode.Nodes.Add(solutionFileNode);

				// associate twins
				solutionListItem.TwinNode = solutionFileNode;
				solutionFileNode.TwinItem = solutionListItem;
			}

			// setup a master list of files indexed by path - this will serve as the data source for the list view
			List<SSCMVSIPNode> initial = new List<SSCMVSIPNode>();
			initial.Add(rootNode);
			masterNodes.Add(initial);

			int count = 0;
			// Declared outside the project loop and reset for each project, so a project without a
			// root item still has its node added in the file loop.
			bool addEntriesUnder = false;
			bool addAllNodes = false;

            List<SSCMVSIPNode> uncheckedNodes = new List<SSCMVSIPNode>();

			// loop through each project
			foreach (IVsHierarchy project in projects.Keys)
			{
				// update status text
				string txt = "Updating project " + (count + 1) + "/" + projects.Count + " .";
				for (int i = 0; i < ((count + 1) % 7); i++)
				{
					txt += ".";
				}
				_pendingWindow.DoSetUpdateText(txt);

				// do we have all of them already cached?
				if (!_solutionCache.ProjectObjects.Contains(project))
				{
					//  we don't pass in root anymore, so skip folders not under the solution
					continue;
				}
				else
				{
					// begin acquiring files - get the item id's
					string projectRoot = _provider.DetermineRelativeProjectRoot(project);
					addEntriesUnder = false;

					SSCMVSIPNode projectNode = new SSCMVSIPNode("");

					SolutionCache.SetupIgnoreFileSession(projectRoot);

					object iconHandle = null, iconIndexObject = null;

					IList<uint> items = _provider.GetProjectItems(project);

					// The base offset for this project's icon indices, taken before its image list
					// is appended.
					int tmpListViewIconIndex = icons.Images.Count;

					// loop through each node in this project
					for (int index = 0; index < items.Count; index++)
					{
						// reset for each file we work on
						addAllNodes = false;

						// get the files
						IList<string> files = _provider.GetNodeFiles(project, items[index]);
						if (files.Count > 0 || items[index] == VSConstants.VSITEMID_ROOT)
						{
							// track the file status & control
							SSCMVSIPControlStatus status = SSCMVSIPControlStatus.scsUncontrolled;
							SSCMVSIPFileStatus fileStatus = SSCMVSIPFileStatus.VSIP_STATUS_NOTCONTROLLED;

							// loop through each file, removing uncontrolled files
							for (int fileIndex = files.Count - 1; fileIndex >= 0; fileIndex--)
							{
								// get the control status of the file
								status = _solutionCache.GetControlStatusForFile(files[fileIndex]);
								fileStatus = _solutionCache.GetFileStatusForFile(files[fileIndex]);

								// check for the differencies that will affect the pending window's display of pending changes
								// At this point in the edit/lock/check-in story, all locks are explicit, so we don't need this
								// This saves ~1-1.5 secs per node in the opened project.  Since we can't explicitly lock files
								// here (this is a query function!) at this point, the number of nodes displayed in the edit view
								// will be unchanged in Bug#9069.
								if (status == SSCMVSIPControlStatus.scsControlled && (!_solutionCache.AllowLazyLocking || ((fileStatus & SSCMVSIPFileStatus.VSIP_STATUS_MODIFIED) == 0)))
								{
									if (items[index] != VSConstants.VSITEMID_ROOT)
									{
										files.RemoveAt(fileIndex);
										continue;
									}
									else
									{
										// if its a project root node and the main project file
										// is controlled, remove it as well
										if (fileIndex == 0)
										{
											addAllNodes = true;
										}
									}
								}

								// check to see if we should ignore the file based on its status
								if (status == SSCMVSIPControlStatus.scsExcluded)
								{
									files.RemoveAt(fileIndex);
								}
							}

							// we have files in our project we are interested in
							if (files.Count > 0)
							{
								// set the item image
								if ((items[index] == VSConstants.VSITEMID_ROOT) &&
									project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_IconImgList, out iconHandle) == VSConstants.S_OK)
								{
									// we found the standard image, use it and save its id
									// add the images to our image list
									SSCMVSIPUtils.GetImageListFromHandle(iconHandle, icons);
								}

								// if we can't get the icon for this item, try to pull it from the file
								if (project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_IconIndex, out iconIndexObject) != VSConstants.S_OK)
								{
									Icon fileIcon = null;

									// pull the icon from the first file in the project
									if (files == null || files.Count < 1)
									{
										fileIcon = new Icon(SystemIcons.Information, 16, 16);
									}
									else
									{
										fileIcon = SystemIconManager.GetFileIcon(files[0],
										SystemIconManager.IconSize.Small, false);
									}
									icons.Images.Add(fileIcon);
									iconIndexObject = icons.Images.Count - 1;
								}
								else
								{
									// Unlike the partial path there is no null check; a null index
									// here throws when unboxed.
									iconIndexObject = ((int)iconIndexObject) + tmpListViewIconIndex;
								}

								if (items[index] == VSConstants.VSITEMID_ROOT)
								{
									object rootName = null;
									if (project.GetProperty(items[index], (int)__VSHPROPID.VSHPROPID_Name, out rootName) == VSConstants.S_OK)
									{
										projectNode.Text = "Files below '" + (string)rootName + "'";
									}

                                    projectNode.Type = SSCMVSIPNode.NodeType.Root;
                                    projectNode.IsChecked = true;
                                    projectNode.Path = projectRoot;
                                    try
                                    {
                                        projectNode.Image = icons.Images[(int)iconIndexObject];
                                    }
                                    catch (Exception e)
                                    {
                                        System.Diagnostics.Trace.WriteLine(e.ToString());
                                    }

                                    // should we create our root even if no items exist under it?
                                    if (files.Count == 0 || files.Count > 0)
                                    {
                                        rootNode.Nodes.Add(projectNode);
                                        addEntriesUnder = true;
                                    }
								}

								if (!addAllNodes)
								{
									// create the listview item
									SSCMVSIPListViewItem tmpItem = new SSCMVSIPListViewItem();
									SSCMVSIPNode tmpNode = new SSCMVSIPNode("");

									for (int fileIndex = 0; fileIndex < files.Count; fileIndex++)
									{
										// using our already cached files, skip the project root folder as well
										string currentFile = files[fileIndex];

										// skip files from subsequent projects (in the case of web projects)
										status = _solutionCache.GetControlStatusForFile(currentFile);
										fileStatus = _solutionCache.GetFileStatusForFile(currentFile);

										if (!currentFile.StartsWith("http://") && !currentFile.StartsWith("ftp://"))
										{
											// determine whether we're dealing with a solution folder
											if (_provider.IsSolutionFolderProject(project))
											{
												// get the project file name for the current project
												string projectFile = "";
												bool isValidProject = false;
												foreach (IVsHierarchy tmpProject in projects.Keys)
												{
													// Unlike the partial refresh, this passes true to
													// GetProjectFileName.
													projectFile = _provider.GetProjectFileName((IVsSccProject2)tmpProject, true);
													if (projectFile.Equals(currentFile))
													{
														isValidProject = true;
														break;
													}
												}
												if (isValidProject)
												{
													continue;
												}
											}
											if (fileIndex > 0)
											{
												tmpItem.AddChildFile(currentFile);
												tmpNode.AddChildFile(currentFile);
											}
											else
											{
												string pathOnly = "";
												string fileOnly = "";

												// get the path for the file - breaking everything into directory/file pieces when they are available
												_provider.GetDirectoryAndFileFromFilePathString(currentFile, out pathOnly, out fileOnly);

												bool forceDeleteStatus = false;

												tmpItem.Checked = true;
												tmpItem.Text = fileOnly;
												tmpItem.ImageIndex = (int)iconIndexObject;

												ListViewItem.ListViewSubItem action = new ListViewItem.ListViewSubItem();

												if (status == SSCMVSIPControlStatus.scsNew)
												{
													action.Text = "Newly added file";
													tmpItem.FileIsNew = true;
													if (SolutionCache != null && (SolutionCache.IgnoredFileManager.IsIgnoredName(fileOnly)
														|| SolutionCache.IgnoredFileManager.IsIgnoredPath(pathOnly, projectRoot)
														|| SolutionCache.ShouldIgnorePath(currentFile)
														|| SolutionCache.ShouldIgnorePath(pathOnly)))
													{
														tmpItem.Checked = false;
														forceDeleteStatus = true;
													}
												}
												else
												{
													action.Text = "Content";
												}

												ListViewItem.ListViewSubItem path = new ListViewItem.ListViewSubItem();
												path.Text = pathOnly;

												System.IO.FileInfo info = new System.IO.FileInfo(currentFile);
												ListViewItem.ListViewSubItem lastModified =
													new System.Windows.Forms.ListViewItem.ListViewSubItem();
												lastModified.Text = info.LastWriteTime.ToString();

												tmpItem.SubItems.Add(action);
												tmpItem.SubItems.Add(path);
												tmpItem.SubItems.Add(lastModified);

												tmpItem.Project = project;

												if (!newItems.Exists(tmpItem.CheckIfEqual))
												{
													newItems.Add(tmpItem);

													tmpNode.CheckState = CheckState.Checked;
													tmpNode.Text = fileOnly;
													tmpNode.Path = pathOnly;
													tmpNode.Type = SSCMVSIPNode.NodeType.Leaf;

													if (status == SSCMVSIPControlStatus.scsNew)
													{
														tmpNode.Text2 = "Newly added file";
														tmpNode.Property = NodeProperty.Add;
														if (forceDeleteStatus)
														{
															tmpNode.CheckState = CheckState.Unchecked;
															uncheckedNodes.Add(tmpNode);
														}
													}
													else
													{
														tmpNode.Text2 = "Content";
														tmpNode.Property = NodeProperty.CheckedOut;
													}
													tmpNode.Text3 = pathOnly;
													tmpNode.Text4 = info.LastWriteTime.ToString();

													// if we are an add and the file doesn't exist...
													if (tmpNode.Property == NodeProperty.Add && !info.Exists)
													{
														tmpNode.Text2 = "File not available";
														action.Text = "File not available";
														tmpNode.Text4 = "";
														lastModified.Text = "";
													}

													try
													{
														tmpNode.Image = icons.Images[(int)iconIndexObject];
													}
													catch (Exception e)
													{
														System.Diagnostics.Trace.WriteLine(e.ToString());
													}
													tmpItem.TwinNode = tmpNode;
													tmpNode.TwinItem = tmpItem;

													// it would be preferred to create your nodes from the project
													// folder/path to the file, but we cannot do that in this case

                                                    // add our new node if we haven't done so already
                                                    if (!addEntriesUnder)
                                                    {
                                                        rootNode.Nodes.Add(projectNode);
                                                    }

													// find the parent
													if (!projectNode.AddNodeIfParentExists(ref tmpNode))
													{
														// not all folders will be counted because our relative path
														// can be above the actual project path
														string[] projectRootFolders = projectRoot.Split('\\');
														string[] itemPathFolders = tmpNode.Path.Split('\\');
														int projectFolderCount = projectRootFolders.Length;
														int itemPathFolderCount = itemPathFolders.Length;

														// we start at the project folder path but don't include partial matching path values
														int itemPathFolderIndex = itemPathFolderCount - (itemPathFolderCount - (projectFolderCount));

														// build the paths
														string folderPath = projectRoot;
														for (int i = itemPathFolderIndex; i < itemPathFolderCount; i++)
														{
															// each folder node needs to be created and built in the structure
															SSCMVSIPNode folderNode = new SSCMVSIPNode("");

															// the item path folders holds just the item's path, we build our relative structure
															// from the roots on down
															folderNode.Text = itemPathFolders[i];
															folderNode.Path = folderPath;
															folderPath += "\\" + folderNode.Text;
															folderNode.Type = SSCMVSIPNode.NodeType.Folder;
															folderNode.Image = VSPackage.Folder.ToBitmap();
															folderNode.IsChecked = true;

															// now add it to the node structure
															projectNode.AddNodeIfParentExists(ref folderNode);
														}

														// now try to add the node
														if (!projectNode.AddNodeIfParentExists(ref tmpNode))
														{
															Trace.WriteLine("Unable to find parent for " + tmpNode.Path + "\\" + tmpNode.Text);
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// next project
					count++;
				}
			}

			// update node checked status
			foreach (SSCMVSIPNode node in uncheckedNodes)
			{
				SetCheckBoxStateOfParentNodes(node, node.CheckState);
			}

			// if the root node has no children, remove it from our list...
			if (rootNode != null && rootNode.Nodes != null && rootNode.Nodes.Count > 0)
			{
				for (int i = rootNode.Nodes.Count - 1; i >= 0; i--)
				{
					SSCMVSIPNode tmpNode = rootNode.Nodes[i] as SSCMVSIPNode;
					if (tmpNode != null && tmpNode.Nodes != null && tmpNode.Nodes.Count <= 0)
					{
						rootNode.Nodes.RemoveAt(i);
					}
				}
			}

			// now that we have all the folder nodes and child nodes from all the projects, go ahead and add them
			if (newItems.Count > 0)
			{
				// add the images for the ascending/descending arrows
				icons.Images.Add(VSPackage.sortascend);
				icons.Images.Add(VSPackage.sortdescend);
				_pendingWindow.UpArrowImageIndex = icons.Images.Count - 2;
				_pendingWindow.DownArrowImageIndex = icons.Images.Count - 1;

				// create our tree view
				if (rootNode.Nodes.Count > 0)
				{
					_pendingWindow.DoBuildTreeView(masterNodes);
				}

				x = "stop: ";
				DateTime dtx1 = DateTime.Now;
				Trace.WriteLine(x + dtx1.ToLongTimeString());

				TimeCounter.Start();
				// The image list is assigned before the items are added, so their ImageIndex
				// values resolve against the new list.
				_pendingWindow.DoAssignImageListToListView(icons);
				_pendingWindow.DoAddItemsToListView(newItems);
				Trace.WriteLine("stop list view: " + TimeCounter.Finish());
                // building the tree is TERRIBLY expensive
                if (_pendingWindow.IsShowingTreeView())
                {
                    _pendingWindow.DoShowTreeView();
                }
                else
                {
                    _pendingWindow.DoShowFlatView();
                }
			}

			// update the appropriate buttons
			_pendingWindow.DoUpdateButtonsEnabled();
			_pendingWindow.DoSetUpdateText("");
		}

		// override the abstract method from base method to perform when the object is finishing up
		protected override void
		OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			// turn event handlers back on
			_pendingWindow.UpdatingListView = false;
			// Run-level reset of the suspend flags in addition to the per-job reset, so the
			// handlers stay off until the worker is done.
			_pendingWindow.UpdatingTreeView = false;

			_provider.MarkPendingChangesToolWindowDoneUpdating();
			_running = false;
			base.OnRunWorkerCompleted(e);
		}

		// perform an update
		public void
		QueuePendingChangesUpdate(IVsSolution solution, Hashtable projects, SSCMVSIPCache cache, bool fullRefresh)
		{
            // The solution icon is loaded once from the first solution file seen and reused for
            // every later job.
            if (_solutionIcon == null)
            {
                string solutionDir = "", solutionFile = "", solutionOptions = "";
                solution.GetSolutionInfo(out solutionDir, out solutionFile, out solutionOptions);

                _solutionIcon = SystemIconManager.GetFileIcon(solutionFile,
                    SystemIconManager.IconSize.Small, false);
            }

            SSCMVSIPUpdatePendingChangeJob theJob =
                new SSCMVSIPUpdatePendingChangeJob(solution, projects, cache, fullRefresh);

            // update our cache reference needed for certain updates
            _solutionCache = cache;

            // queue up the job
            _queue.Enqueue(theJob);

            // is there a job pending
            if (_provider.ProviderService.Active && _solutionCache.ConnectionStatus ==
                    SSCMVSIPConnectionStatus.validConnection &&
                    _running == false)
            {
                QueueRunWorkerAsync(solution, projects);
            }
		}

		// set the chechbox state of all parent nodes (the one below root)
		protected void
		SetCheckBoxStateOfParentNodes(SSCMVSIPNode node, CheckState state)
		{
			// Walks up to the top of the tree and recomputes each ancestor from all of its
			// descendants; the state argument is not used.
			SSCMVSIPNode parent = node.Parent as SSCMVSIPNode;
			while (parent != null)
			{
				bool hasUnChecks = DoesParentHaveUnCheckedChildren(parent);
				bool hasChecks = DoesParentHaveCheckedChildren(parent);
				// Mixed children give Indeterminate, all unchecked gives Unchecked and all checked
				// gives Checked; with no children at all the state stays as it was.
				if (hasUnChecks && hasChecks != false)
				{
					parent.CheckState = CheckState.Indeterminate;
				}
				if (hasUnChecks && !hasChecks)
				{
					parent.CheckState = CheckState.Unchecked;
				}
				if (!hasUnChecks)
				{
					if (hasChecks)
					{
						parent.CheckState = CheckState.Checked;
					}
				}
				parent = parent.Parent as SSCMVSIPNode;
			}
		}

		// determine if the directory has checked children
		protected bool
		DoesParentHaveCheckedChildren(SSCMVSIPNode parent)
		{
			bool hasCheckedChildren = false;
			if (parent.Nodes.Count < 1)
			{
				return false;
			}
			else
			{
				foreach (SSCMVSIPNode child in parent.Nodes)
				{
					if (child.CheckState == CheckState.Checked)
					{
						return true;
					}
					// Looks into folders and roots so a checked file deep below still counts; an
					// Indeterminate child is only counted through its own children.
					if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.Root)
					{
						hasCheckedChildren = DoesParentHaveCheckedChildren(child);
					}
					if (hasCheckedChildren)
					{
						return true;
					}
				}
			}
			return hasCheckedChildren;
		}
        
		// determine if the directory has unchecked children
		protected bool
		DoesParentHaveUnCheckedChildren(SSCMVSIPNode parent)
		{
			bool hasUnCheckedChildren = false;
			if (parent.Nodes.Count < 1)
			{
				return false;
			}
			else
			{
				foreach (SSCMVSIPNode child in parent.Nodes)
				{
					if (child.CheckState == CheckState.Unchecked)
					{
						return true;
					}
					// Mirror of the checked search: it stops at the first Unchecked descendant
					// found in folder or root children.
					if (child.Type == SSCMVSIPNode.NodeType.Folder || child.Type == SSCMVSIPNode.NodeType.Root)
					{
						hasUnCheckedChildren = DoesParentHaveUnCheckedChildren(child);
					}
					if (hasUnCheckedChildren)
					{
						return true;
					}
				}
			}
			return hasUnCheckedChildren;
		}
	}
}
