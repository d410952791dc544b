using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The package's pane in Visual Studio's Output window. It is made with the package and gets
	/// its pane in InitializePane; the cache and the batch manager write to it from any thread.
	/// </summary>
	public class SSCMVSIPOutputToolWindow
	{
		private static Guid _paneGuid = new Guid("0e7f3902-aaef-4500-b20a-c922fe4e1e8e");
		private SSCMVSIPProvider _provider;
		private IVsOutputWindowPane _pane = null;

		public SSCMVSIPOutputToolWindow(SSCMVSIPProvider provider)
		{
			_provider = provider;
		}

		public void InitializePane()
		{
			IVsOutputWindow outputWindow = _provider.GetOutputWindowInterface();
			outputWindow.CreatePane(ref _paneGuid, VSPackage.ProviderName, 1, 0);
			outputWindow.GetPane(ref _paneGuid, out _pane);
		}

		/// <summary>
		/// Writes the text as it is; before InitializePane it goes nowhere.
		/// </summary>
		public void AppendMessage(string message)
		{
			if (_pane != null)
				_pane.OutputStringThreadSafe(message);
		}

		public void AppendErrorMessage(string message)
		{
			AppendMessage("Error: " + message);
		}

		public void AppendNewLine()
		{
			AppendMessage("\n");
		}

		/// <summary>
		/// One line for one operation, such as "Check in - OK: Checked in a.cs successfully."
		/// </summary>
		public void AppendStatusMessage(string operation, string status, string message)
		{
			AppendMessage(operation + " - " + status + ": " + message + "\n");
		}

		public void ForceFlush()
		{
			if (_pane != null)
				_pane.FlushToTaskList();
		}
	}
}
