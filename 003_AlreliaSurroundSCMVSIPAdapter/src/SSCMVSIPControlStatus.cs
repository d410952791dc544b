namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// What the package makes of an item's status bits; Controlled and CheckedOut equal
	/// the Visual Studio source-control status bits of the same names. New is the older name of
	/// Uncontrolled (a file not yet on the server), which the 004 files use.
	/// </summary>
	public enum SSCMVSIPControlStatus
	{
		scsUncontrolled = 0,
		scsControlled = 1,
		scsCheckedOut = 2,
		scsExcluded,
		scsNew = scsUncontrolled
	}
}
