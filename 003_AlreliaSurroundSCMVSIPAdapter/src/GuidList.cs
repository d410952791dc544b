using System;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The package's GUID (the one its Guid attributes carry) and the GUIDs of its two command
	/// sets: the main menu commands and the context menu commands.
	/// </summary>
	public static class GuidList
	{
		public static readonly Guid guidSSCMVSIPAdapterPkg = new Guid("965dac25-0ce4-471a-94e6-74a9859e7e64");
		public static readonly Guid guidSSCMVSIPAdapterCmdSet = new Guid("8a188887-7ff5-4af7-8d91-a1665b934dfe");
		public static readonly Guid guidSSCMVSIPAdapterContextCmdSet = new Guid("139e53d9-a883-4e00-9f5a-4b07b1ebe545");
	}
}
