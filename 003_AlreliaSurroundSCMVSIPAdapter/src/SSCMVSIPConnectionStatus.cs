namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The state of the package's connection to the SCM server.
	/// </summary>
	public enum SSCMVSIPConnectionStatus
	{
		invalidConnection,
		validConnection,
		idleConnection,
		workingDisconnected
	}
}
