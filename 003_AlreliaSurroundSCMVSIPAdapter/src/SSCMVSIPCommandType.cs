namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The commands that have a dialog of their own; passed to the native library as an int.
	/// </summary>
	public enum SSCMVSIPCommandType
	{
		cmdInvalid = 0,
		cmdGet = 1,
		cmdCheckOut = 2,
		cmdCheckIn = 3,
		cmdUndoCheckOut = 4
	}
}
