namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// A tool window frame's state, as IVsWindowFrame.GetProperty(VSFPROPID_WindowState) answers
	/// it.
	/// </summary>
	public enum __WindowFrameState
	{
		WFS_Docked = 0,
		WFS_Float = 1,
		WFS_FloatOwned = 2,
		WFS_FloatMinimized = 3
	}
}
