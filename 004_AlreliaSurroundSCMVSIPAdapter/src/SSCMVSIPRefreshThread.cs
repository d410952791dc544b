/*
 * Refreshes source-control status in the solution cache in the background, one queued request per
 * pass. Each queue key is a list of file paths, and its value holds the hierarchy items to redraw.
 * OnDoWork takes one entry, queries the cache and returns both lists. OnRunWorkerCompleted then
 * redraws the glyphs and the pending changes window, and the base class starts the next pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPRefreshThread : SSCMVSIPQueuedBackgroundThread
    {
        // member vars
        private SSCMVSIPCache _solutionCache;

        // constructors
        public SSCMVSIPRefreshThread(SSCMVSIPCache solutionCache)
            : base()
        {
            // save cache to local member var
            _solutionCache = solutionCache;
        }


        protected override void OnDoWork(DoWorkEventArgs e)
        {
            IList<VSITEMSELECTION> vnodesToRefresh = null;
            List<string> listToRefresh = new List<string>();

            if (_hashQueuedData.Count > 0) 
            {
                // try doing partial refresh
                foreach (object key in _hashQueuedData.Keys)
                {
                    // Only the first key is handled in each pass. If that key is not a
                    // List<string>, nothing is taken, the entry stays queued, and this pass
                    // refreshes everything.
                    List<string> vkey = key as List<string>;

                    if (vkey == null)
                    {
                        break;
                    }

                    listToRefresh.AddRange(vkey);
                    vnodesToRefresh = _hashQueuedData[vkey] as IList<VSITEMSELECTION>;
                    // Removing the entry lets the chain of runs reach an empty queue. The loop
                    // breaks right after, so it does not keep enumerating the changed collection.
                    _hashQueuedData.Remove(vkey);
                    break;
                }
            }


            // empty list means all files are getting refreshed
            _solutionCache.QueryInfo(listToRefresh);
            _solutionCache.QueryStateInfo(listToRefresh);

            List<object> refreshInfo = new List<object>();

            if (vnodesToRefresh == null)
            {
                vnodesToRefresh = new List<VSITEMSELECTION>();
            }

            // The result is a two-element list, with the files first and the nodes second, and
            // OnRunWorkerCompleted unpacks it by index.
            refreshInfo.Add(listToRefresh);
            refreshInfo.Add(vnodesToRefresh);

            e.Result = refreshInfo;
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == false)
            {
                // don't update nodes and the pending changes window if this thread was cancelled
                List<string> listToRefresh = null;
                IList<VSITEMSELECTION> vnodesToRefresh = null;

                if (e.Error == null && e.Result != null)
                {
                    List<object> refreshInfo = (List<object>) e.Result;
                    listToRefresh = refreshInfo[0] as List<string>;
                    vnodesToRefresh = refreshInfo[1] as IList<VSITEMSELECTION>; 
                }

                // On error or with no result, both lists stay null; that null is passed here and
                // then leads to the full pending changes update.
                _solutionCache.RefreshNodesGlyphs(vnodesToRefresh);

                if ((listToRefresh == null || listToRefresh.Count < 1) &&
                    (vnodesToRefresh == null || vnodesToRefresh.Count < 1))
                {
                    _solutionCache.UpdatePendingChangesToolWindow();
                }
                else
                {
                    _solutionCache.UpdatePendingChangesToolWindow(listToRefresh, ref vnodesToRefresh);
                }
            }

            // Calling the base class starts the next queued pass, even after a cancelled one.
            base.OnRunWorkerCompleted(e);
        }

        public void QueueFullRefresh() 
        {
            if (IsBusy)
            {
                CancelAsync();
            }

            // Dropping the queued partial requests leaves only the full-refresh entry. If a pass
            // is still running, that entry is picked up when the pass completes.
            _hashQueuedData.Clear();

            List<string> listToRefresh = new List<string>();
            IList<VSITEMSELECTION> vnodesToRefresh = new List<VSITEMSELECTION>();

            QueueRunWorkerAsync(listToRefresh, vnodesToRefresh);
        }

        public void QueuePartialRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> nodesToRefresh, bool bFullRefresh)
        {
            // Unlike QueueFullRefresh, this path neither cancels running work nor clears the
            // queue, so earlier partial requests still run.
            if (bFullRefresh == true)
            {
                // do full refresh
                List<string> listToRefresh = new List<string>();
                IList<VSITEMSELECTION> vnodesToRefresh = new List<VSITEMSELECTION>();

                QueueRunWorkerAsync(listToRefresh, vnodesToRefresh);
            }
            else
            {
                QueueRunWorkerAsync(filesToRefresh, nodesToRefresh);
            }
        }
    }
}
