/*
 * Configures a dialog that lets the user pick items whose check out should be undone. The
 * constructor sizes the list, tree and window first, then Init relabels the dialog, hides the
 * silent, differences, refresh and comment controls and installs a sorted tree model. Clicking OK
 * gathers the checked list items into a path list, which callers read through FilesToUndoCheckOut.
 */
using System;
using System.Collections.Generic;
using Aga.Controls.Tree;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPUndoCheckOutDialog : SSCMVSIPBaseDialog
	{
		public SSCMVSIPUndoCheckOutDialog()
		{
			InitializeComponentLocal();

			Init();
		}

		private void Init()
		{
			Text = "Undo Check Out";
			_buttonOK.Text = "Undo Check Out";
			_labelSelectItems.Text = "Select items to undo check out:";

			_checkBoxSilent.Hide();
            toolStripSeparator2.Visible = false;
            _toolstripButtonDifferences.Visible = false;
            _toolstripButtonRefresh.Visible = false;

            // Each RemoveAt(0) takes whatever item is first at that moment, so the two calls drop
            // the first two Options entries; this throws if fewer than two exist.
            _toolstripButtonOptions.DropDownItems.RemoveAt(0);
            _toolstripButtonOptions.DropDownItems.RemoveAt(0);
            _labelComments.Hide();
            _textBoxComments.Hide();

			DialogType = SSCMVSIPCommandType.cmdUndoCheckOut;

			_menuAdvanced.Click += new EventHandler(_menuAdvanced_Click);
			_buttonOK.Click += new EventHandler(_buttonOK_Click);

			_model = new SortedTreeModel(new TreeModel());
			_treeView.Model = _model;

			ShowTreeView();
		}

        /// <summary>
        /// Left empty, so calls to it change no button states in this dialog.
        /// </summary>
        protected override void DoUpdateButtonsEnabled()
		{
		}

		protected void _menuAdvanced_Click(object sender, System.EventArgs e)
		{
			// Passes this window's handle and the undo-check-out command type to the provider.
			_provider.ExecDisplayAdvancedDialog(
				this.Handle, DialogType);
		}


		protected void _buttonOK_Click(object sender, System.EventArgs e)
		{
			// The list is not cleared here, so each OK click appends to the paths that earlier
			// clicks added.
			if( _filesToUndoCheckOut == null )
				_filesToUndoCheckOut = new List<string>();

            foreach (SSCMVSIPListViewItem item in _listView.CheckedItems )
			{
				SSCMVSIPNode node = item.TwinNode;
				// A node with Path "src\lib" and Text "a.cs" yields "src\lib\a.cs".
				string path = node.Path + "\\" + node.Text;

				_filesToUndoCheckOut.Add(path);

				// Child files are added as given, right after their parent's path, with no path
				// joining.
				if (item.ChildFiles != null) {
					foreach (string file in item.ChildFiles) {
						_filesToUndoCheckOut.Add(file);					
					}
				}
			}
		}


		public List<string> FilesToUndoCheckOut
		{
			get
			{
				return _filesToUndoCheckOut;
			}
		}

		private List<string> _filesToUndoCheckOut = new List<string>();

		#region Windows Form Designer generated code
		/// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Private Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected void InitializeComponentLocal()
        {
            this._listView.Size = new System.Drawing.Size(675, 130);
            this._treeView.Size = new System.Drawing.Size(675, 124);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(703, 432);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "SSCMVSIPCheckInDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        #endregion
	}
}
