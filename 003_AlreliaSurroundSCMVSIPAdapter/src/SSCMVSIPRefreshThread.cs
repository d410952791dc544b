using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPRefreshThread : SSCMVSIPQueuedBackgroundThread
	{
		SSCMVSIPCache _solutionCache = null;
		
		public SSCMVSIPRefreshThread(SSCMVSIPCache solutionCache) : base()
		{
			_solutionCache = solutionCache;
		}
		protected override void OnDoWork(DoWorkEventArgs e)
		{
			//get the info from the server 

			List<string> InfoPathsToRefresh = new List<string>();
			System.Collections.Generic.IList<VSITEMSELECTION> NodesToRefresh = null;

			if (_hashQueuedData.Count > 0)
			{
				foreach (object key in _hashQueuedData.Keys)
				{
					// Only one queued entry is taken per run; the loop breaks after the first key.
					// That entry is removed here, and the remaining entries run after completion
					// through the base class. An empty key list still queries with no paths, which
					// acts as a full refresh.
					List<string> keyAsPathNameList = key as List<string>;
					if (keyAsPathNameList != null)
					{
						InfoPathsToRefresh.AddRange(keyAsPathNameList);
						NodesToRefresh = (_hashQueuedData[keyAsPathNameList]) as IList<VSITEMSELECTION>;
						_hashQueuedData.Remove(keyAsPathNameList);
					}
					break;
				}
			}

			// Status must be queried before state, because the permissions update depends on the
			// status just fetched.
			_solutionCache.QueryInfo(InfoPathsToRefresh);
            // after querying the status we need to update the permissions
            _solutionCache.QueryStateInfo(InfoPathsToRefresh);

			List<Object> result = new List<object>();
			// An empty list stands in for missing nodes, so the completion handler always receives
			// two non-null entries in result[0] and result[1].
			if (NodesToRefresh == null)
				NodesToRefresh = new List<VSITEMSELECTION>();
			result.Add(InfoPathsToRefresh);
			result.Add(NodesToRefresh);

			e.Result = result;
		}
		
		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			if (!e.Cancelled)
			{
				List<string> InfoPathsToRefresh = null;
				System.Collections.Generic.IList<VSITEMSELECTION> NodesToRefresh = null;

				if (e.Error == null && e.Result != null)
				{
					List<Object> result = (List<Object>)e.Result;
					InfoPathsToRefresh = result[0] as List<string>;
					NodesToRefresh = result[1] as System.Collections.Generic.IList<VSITEMSELECTION>;
				}
				//change the nodes to have the right glyph, this fires the refresh of the UI
				_solutionCache.RefreshNodesGlyphs(NodesToRefresh);

				//update the pending changes tool window
				//update the existing paths only

				// If there's no file paths to refresh, mark as a full refresh.
				// Continue if NodesToRefresh has items. This dialog's event handler refreshes HPSolutionNodes directly and then this thread happens.
				if ((InfoPathsToRefresh == null || InfoPathsToRefresh.Count < 1) && (NodesToRefresh == null || NodesToRefresh.Count < 1))
					_solutionCache.UpdatePendingChangesToolWindow();
				else
					_solutionCache.UpdatePendingChangesToolWindow(InfoPathsToRefresh, ref NodesToRefresh);
			}
			// The base call must stay last because it starts the next queued run.
			base.OnRunWorkerCompleted(e);
		}

		/// <summary>
		/// A running refresh is cancelled and all pending requests are dropped, since a full
		/// refresh supersedes them. An empty path list marks a full refresh.
		/// </summary>
		public void QueueFullRefresh()
		{
			if (IsBusy)
				CancelAsync();

			_hashQueuedData.Clear();

			//the key is the whole list of info paths we are caching
			List<string> InfoPathsToRefresh = new List<string>();

			//the value is a list of nodes that already exist in the solution to check for new glypgs
			System.Collections.Generic.IList<VSITEMSELECTION> NodesToRefresh = new System.Collections.Generic.List<VSITEMSELECTION>();

			//Queue the refresh, the key is the path of the node
			QueueRunWorkerAsync(InfoPathsToRefresh, NodesToRefresh);
		}

		public void QueuePartialRefresh(List<string> filesToRefresh, ref System.Collections.Generic.IList<VSITEMSELECTION> nodesToRefresh, bool bFullRefresh)
		{
			if (bFullRefresh)
			{
				//the key is the whole list of info paths we are caching
				List<string> noInfoPathsToRefresh = new List<string>();

				System.Collections.Generic.IList<VSITEMSELECTION> noNodesToRefresh = new System.Collections.Generic.List<VSITEMSELECTION>();

				QueueRunWorkerAsync(noInfoPathsToRefresh, noNodesToRefresh);
			}
			else
			{
				// The caller's list instance is used as the key, so a partial refresh is
				// deduplicated only against that same list object, not against a list with equal
				// contents.
				QueueRunWorkerAsync(filesToRefresh, nodesToRefresh);
			}
		}

	}
}
