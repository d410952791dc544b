/*
 * Sets up the base dialog for a get: it hides the silent box, the comments and the first Options
 * entries, marks the dialog as cmdGet and shows the tree over a sorted model. OK reads the checked
 * rows into FilesToGet, which is empty until then.
 */
using System;
using System.Collections.Generic;
using Aga.Controls.Tree;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The base dialog for getting the latest versions: the checked rows become the files to get.
	/// A get takes no comment.
	/// </summary>
	public class SSCMVSIPGetDialog : SSCMVSIPBaseDialog
	{
		public SSCMVSIPGetDialog()
		{
			Init();
		}

		private void Init()
		{
			Text = "Get";
			_buttonOK.Text = "Get";
			_labelSelectItems.Text = "Select items to get:";

			_checkBoxSilent.Hide();
			// Two RemoveAt(0) calls drop the first two entries, because each removal moves the
			// next entry to index 0.
			_toolstripButtonOptions.DropDownItems.RemoveAt(0);
			_toolstripButtonOptions.DropDownItems.RemoveAt(0);
			_labelComments.Hide();
			_textBoxComments.Hide();

			DialogType = SSCMVSIPCommandType.cmdGet;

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
			_filesToGet = SSCMVSIPCheckOutDialog.GetCheckedFiles(_listView);
		}

		public List<string> FilesToGet
		{
			get { return _filesToGet; }
		}

		private List<string> _filesToGet = new List<string>();
	}
}
