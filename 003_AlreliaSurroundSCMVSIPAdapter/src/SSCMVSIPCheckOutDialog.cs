using System;
using System.Collections.Generic;
using Aga.Controls.Tree;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The base dialog for checking out: the checked rows become the files to check out.
	/// </summary>
	public class SSCMVSIPCheckOutDialog : SSCMVSIPBaseDialog
	{
		public SSCMVSIPCheckOutDialog()
		{
			Init();
		}

		private void Init()
		{
			Text = "Check Out";
			_buttonOK.Text = "Check Out";
			_labelSelectItems.Text = "Select items to check out:";
			_checkBoxSilent.Text = "Do not show this dialog again";

			// "Keep all checked out" and its separator belong to check in.
			_toolstripButtonOptions.DropDownItems.RemoveAt(0);
			_toolstripButtonOptions.DropDownItems.RemoveAt(0);

			DialogType = SSCMVSIPCommandType.cmdCheckOut;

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

		protected void _buttonOK_Click(object sender, System.EventArgs e)
		{
			_filesToCheckOut = GetCheckedFiles(_listView);
		}

		/// <summary>
		/// The files of the checked rows: each row's own file, then its child files.
		/// </summary>
		internal static List<string> GetCheckedFiles(ListView listView)
		{
			List<string> files = new List<string>();

			foreach (SSCMVSIPListViewItem item in listView.CheckedItems)
				files.AddRange(RowFiles(item));
			return files;
		}

		/// <summary>
		/// A row's own file, then its child files.
		/// </summary>
		internal static List<string> RowFiles(SSCMVSIPListViewItem item)
		{
			SSCMVSIPNode node = item.TwinNode;
			List<string> files = new List<string>();
			files.Add(node.Path + "\\" + node.Text);
			if (item.ChildFiles != null)
				files.AddRange(item.ChildFiles);
			return files;
		}

		public List<string> FilesToCheckOut
		{
			get { return _filesToCheckOut; }
		}

		private List<string> _filesToCheckOut = new List<string>();
	}
}
