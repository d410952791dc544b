using System.Threading;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Keeps the solution from closing while a command talks to the server: each command starts
	/// a block before its native call and releases it after. A close asked for meanwhile is
	/// refused and remembered, and the user is told once the last block is released.
	/// </summary>
	public class SSCMVSIPSolutionCloseManager
	{
		private SSCMVSIPProviderService _providerService;
		private int _blockCount = 0;
		private bool _closeCanceled = false;

		public SSCMVSIPSolutionCloseManager(SSCMVSIPProviderService providerService)
		{
			_providerService = providerService;
		}

		public void StartBlocking()
		{
			Interlocked.Increment(ref _blockCount);
		}

		public void ReleaseBlock()
		{
			if (Interlocked.Decrement(ref _blockCount) <= 0)
			{
				ResetBlocking();
			}
		}

		/// <summary>
		/// Ends every block; called when a command failed, and by the last release.
		/// </summary>
		public void ResetBlocking()
		{
			Interlocked.Exchange(ref _blockCount, 0);
			if (_closeCanceled)
			{
				_closeCanceled = false;
				SSCMVSIPOutputToolWindow outputWindow = _providerService.Provider.OutputWindow;
				outputWindow.AppendMessage("The solution was not closed because a source control command was running. Close it again.");
				outputWindow.AppendNewLine();
			}
		}

		public bool ClosingBlocked()
		{
			return _blockCount > 0;
		}

		public void SetCanceled()
		{
			_closeCanceled = true;
		}
	}
}
