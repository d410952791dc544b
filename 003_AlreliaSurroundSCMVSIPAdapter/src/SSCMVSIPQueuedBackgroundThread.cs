/*
 * Runs queued work items one at a time on a BackgroundWorker: each completion starts another run
 * while the table still holds entries, and a key already queued is not added again.
 */
using System.ComponentModel;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPQueuedBackgroundThread : BackgroundWorker
	{
		protected SSCMVSIPLockableHashtable _hashQueuedData = new SSCMVSIPLockableHashtable();

		public SSCMVSIPQueuedBackgroundThread()
			: base()
		{
		}

		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			AttemptNextQueuedAction();
		}

		protected void AttemptNextQueuedAction()
		{
			if (!IsBusy && _hashQueuedData.Count > 0)
				RunWorkerAsync();
		}

		protected void QueueRunWorkerAsync(object key/*datakey*/, object value/*data*/)
		{
			// A duplicate key keeps its first value.
			if (!_hashQueuedData.ContainsKey(key))
			{
				_hashQueuedData.Add(key, value);
			}

			if (!IsBusy)
				AttemptNextQueuedAction();
		}
	} 
}
