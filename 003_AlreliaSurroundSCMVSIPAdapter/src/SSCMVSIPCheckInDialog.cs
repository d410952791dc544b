using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Aga.Controls.Tree;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The base dialog for checking in: the checked rows become the files to check in (checked
	/// out) and to add (new), each by project. Shown without Initialize it only asks for the
	/// comment.
	/// </summary>
	public class SSCMVSIPCheckInDialog : SSCMVSIPBaseDialog
	{
		public SSCMVSIPCheckInDialog()
		{
			Init();
		}

		private void Init()
		{
			Text = "Check In";
			_buttonOK.Text = "Check In";
			_labelSelectItems.Text = "Select items to check in:";
			_checkBoxSilent.Text = "Do not show this dialog again";

			DialogType = SSCMVSIPCommandType.cmdCheckIn;

			_menuAdvanced.Click += new EventHandler(_menuAdvanced_Click);
			_buttonOK.Click += new EventHandler(_buttonOK_Click);

			_model = new SortedTreeModel(new TreeModel());
			_treeView.Model = _model;

			ShowTreeView();
		}

		protected override void DoUpdateButtonsEnabled()
		{
		}

		protected void _menuAdvanced_Click(object sender, System.EventArgs e)
		{
			_provider.ExecDisplayAdvancedDialog(
				this.Handle, DialogType);
		}

		/// <summary>
		/// Files that are no longer on disk cannot be checked in: they are left out and
		/// MissingLocalFiles tells the caller.
		/// </summary>
		protected void _buttonOK_Click(object sender, System.EventArgs e)
		{
			_filesCheckedOut = new Hashtable();
			_filesAdded = new Hashtable();
			_missingLocalFiles = false;

			foreach (SSCMVSIPListViewItem item in _listView.CheckedItems)
			{
				List<string> files = SSCMVSIPCheckOutDialog.RowFiles(item);
				Hashtable table = item.FileIsNew ? _filesAdded : _filesCheckedOut;
				if (!table.ContainsKey(item.Project))
					table[item.Project] = new List<string>();
				foreach (string file in files)
				{
					if (File.Exists(file))
						(table[item.Project] as List<string>).Add(file);
					else
						_missingLocalFiles = true;
				}
			}
		}

		public Hashtable FilesCheckedOut
		{
			get { return _filesCheckedOut; }
		}

		public Hashtable FilesAdded
		{
			get { return _filesAdded; }
		}

		public bool MissingLocalFiles
		{
			get { return _missingLocalFiles; }
		}

		private Hashtable _filesCheckedOut = new Hashtable();
		private Hashtable _filesAdded = new Hashtable();
		private bool _missingLocalFiles = false;
	}
}
