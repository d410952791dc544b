namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The buttons an SSCMVSIPErrorWarningDialog shows.
	/// </summary>
	public enum SSCMButtonGroup
	{
		OK,
		YesNo,
		YesYesAllNoCancel
	}
}
