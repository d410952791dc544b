namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The button an SSCMVSIPErrorWarningDialog was closed with.
	/// </summary>
	public enum SSCMButtonID2
	{
		Yes = 1,
		YesAll = 2,
		No = 4,
		Cancel = 5
	}
}
