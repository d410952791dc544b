namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// A file's status bits as the native package library reports them (VsipQueryInfo).
	/// INVALID is a whole value, never a bit; EXCLUDED is the package's own and never set by the
	/// native side.
	/// </summary>
	[System.Flags]
	public enum SSCMVSIPFileStatus
	{
		VSIP_STATUS_INVALID = -1,
		VSIP_STATUS_NOTCONTROLLED = 0,
		VSIP_STATUS_CONTROLLED = 0x1,
		VSIP_STATUS_CHECKEDOUT = 0x2,
		VSIP_STATUS_OUTOTHER = 0x4,
		VSIP_STATUS_OUTEXCLUSIVE = 0x8,
		VSIP_STATUS_MODIFIED = 0x800,
		VSIP_STATUS_ADDED = 0x1000,
		VSIP_STATUS_EXCLUDED = 0x10000
	}
}
