/*
 * The constructor reads nine settings from the SurroundOptions key under the current user, and
 * WriteSettingsToRegistry writes them back. Booleans are stored as the DWORD 0 or 1, and OnSave
 * and OnEdit as plain ints. A missing value reads as 0, which is false or the first action. Either
 * method swallows any exception, so settings not yet read stay false or 0, and a failed write can
 * leave the key partly updated.
 */
using System;
using Microsoft.Win32;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The user's source control options (the Tools Options page), kept in the registry under
	/// the package's SurroundOptions key and read back when the package loads.
	/// </summary>
	public class SSCMVSIPOptions
	{
		/// <summary>
		/// The actions the On Edit and On Save settings choose, by their position in the page's
		/// lists.
		/// </summary>
		public class SSCMVSIPActionValues
		{
			public readonly int ACTION_PROMPT_WITH_COMMENTS = 0;
			public readonly int ACTION_PROMPT_WITHOUT_COMMENTS = 1;
			public readonly int ACTION_CHECKOUT = 2;
			public readonly int ACTION_FAIL = 2;
			public readonly int ACTION_ALLOW_IN_MEMORY_EDIT = 3;
		}

		private const string registryPath = @"Software\Microsoft\VisualStudio\8.0\SourceControl\SurroundOptions";

		public SSCMVSIPOptions()
		{
			try
			{
				// CreateSubKey opens the key and creates it when it is absent, so the first load
				// finds an empty key and gets the defaults.
				RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath);
				// Convert.ToBoolean gives false for a stored 0 and true for any other number.
				PerformBackground = Convert.ToBoolean(key.GetValue("PerformBackground", 0));
				GetEverythingOnOpen = Convert.ToBoolean(key.GetValue("GetEverythingOnOpen", 0));
				CheckInEverythingOnClose = Convert.ToBoolean(key.GetValue("CheckInEverythingOnClose", 0));
				NoShowCheckOut = Convert.ToBoolean(key.GetValue("NoShowCheckOut", 0));
				NoShowCheckIn = Convert.ToBoolean(key.GetValue("NoShowCheckIn", 0));
				KeepItemsCheckedOut = Convert.ToBoolean(key.GetValue("KeepItemsCheckedOut", 0));
				OnSave = Convert.ToInt32(key.GetValue("OnSave", 0));
				OnEdit = Convert.ToInt32(key.GetValue("OnEdit", 0));
				AllowItemsToBeEdited = Convert.ToBoolean(key.GetValue("AllowItemsToBeEdited", 0));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// AdvOnEdit and AdvOnSave are separate instances holding the same fixed index values, one
		/// under each setting's name.
		/// </summary>
		public SSCMVSIPActionValues AdvOnEdit { get; } = new SSCMVSIPActionValues();
		public SSCMVSIPActionValues AdvOnSave { get; } = new SSCMVSIPActionValues();

		public bool PerformBackground { get; set; }
		public bool GetEverythingOnOpen { get; set; }
		public bool CheckInEverythingOnClose { get; set; }
		public bool NoShowCheckOut { get; set; }
		public bool NoShowCheckIn { get; set; }
		public bool KeepItemsCheckedOut { get; set; }
		public int OnSave { get; set; }
		public int OnEdit { get; set; }
		public bool AllowItemsToBeEdited { get; set; }

		public void WriteSettingsToRegistry()
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath);
				key.SetValue("PerformBackground", Convert.ToInt32(PerformBackground));
				key.SetValue("GetEverythingOnOpen", Convert.ToInt32(GetEverythingOnOpen));
				key.SetValue("CheckInEverythingOnClose", Convert.ToInt32(CheckInEverythingOnClose));
				key.SetValue("NoShowCheckOut", Convert.ToInt32(NoShowCheckOut));
				key.SetValue("NoShowCheckIn", Convert.ToInt32(NoShowCheckIn));
				key.SetValue("KeepItemsCheckedOut", Convert.ToInt32(KeepItemsCheckedOut));
				// The ints are written without a check, so whatever index the page set is read
				// back unchanged on the next load.
				key.SetValue("OnSave", OnSave);
				key.SetValue("OnEdit", OnEdit);
				key.SetValue("AllowItemsToBeEdited", Convert.ToInt32(AllowItemsToBeEdited));
			}
			catch (Exception)
			{
			}
		}
	}
}
