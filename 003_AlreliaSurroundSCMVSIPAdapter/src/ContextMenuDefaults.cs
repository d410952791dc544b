namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The context menu items that the native library names as defaults
	/// (VsipGetContextMenuDefaults, a list ending with 0). They are looked up as boxed ints.
	/// </summary>
	public static class ContextMenuDefaults
	{
		public const int getVersion = 1;
		public const int check_out = 2;
		public const int check_in = 3;
		public const int undoCheckout = 4;
		public const int label = 5;
		public const int history = 6;
		public const int differences = 7;
		public const int mergeMenu = 8;
		public const int itemProperties = 9;
		public const int annotateMenu = 10;
		public const int attach_to_issue = 11;
	}
}
