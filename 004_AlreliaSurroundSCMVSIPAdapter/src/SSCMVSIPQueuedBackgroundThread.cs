/*
 * Runs queued work items one at a time on a BackgroundWorker. Callers add a key and value, and an
 * idle worker starts at once. Each completion starts another run while entries remain, so OnDoWork
 * in a subclass has to remove an entry on each run for the chain to end.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPQueuedBackgroundThread : BackgroundWorker
    {
        // members

        protected SSCMVSIPLockableHashtable _hashQueuedData = new SSCMVSIPLockableHashtable();

        // events

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            AttemptNextQueuedAction();
        }

        // methods

        protected void AttemptNextQueuedAction()
        {
            if (IsBusy == false && _hashQueuedData.Count > 0)
            {
                RunWorkerAsync();  // Recursion until no more actions
            }
        }

        protected void QueueRunWorkerAsync(object key, object value)
        {
            // A key that is already queued is not added again, so its first value is kept.
            if (_hashQueuedData.ContainsKey(key) == false)
            {
                _hashQueuedData.Add(key, value);
            }

            if (IsBusy == false) 
            {
                // new action set, let's attempt to do a refresh
                AttemptNextQueuedAction();
            }
        }

    }
}
