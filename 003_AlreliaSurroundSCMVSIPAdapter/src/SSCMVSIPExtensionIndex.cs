namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// An index into the table of solution and project file extensions
	/// (SSCMVSIPExtensions); the table has 23 entries, the solution first.
	/// </summary>
	public enum SSCMVSIPExtensionIndex
	{
		eSolution = 0
	}
}
