namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The icon an SSCMVSIPErrorWarningDialog shows.
	/// </summary>
	public enum SSCMMessageIcon
	{
		Error,
		Warning
	}
}
