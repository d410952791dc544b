/*
 * The caller must set BindingInfo and Cache and then call RefreshView, because the constructor
 * only lays out the controls and an empty list. Bind and Unbind change the selected binding object
 * itself, then rebuild every row from BindingInfo. OK and Cancel only set DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// Lists the bindings of the solution and its projects (name, local path, branch, repository
	/// and the state of its file) and lets the user bind one to another branch and repository, or
	/// unbind it. The changes go back to the caller in BindingInfo when the user presses OK.
	/// </summary>
	public class SSCMVSIPBindUnbindDialog : Form
	{
		private SSCMVSIPBindingInfo _bindingInfo;
		private SSCMVSIPCache _cache;
		private ListView _listView = new ListView();
		private Button _buttonBind = new Button();
		private Button _buttonUnbind = new Button();

		public SSCMVSIPBindUnbindDialog()
		{
			Text = "Bind / Unbind";
			Size = new Size(800, 360);
			StartPosition = FormStartPosition.CenterParent;

			PictureBox picture = new PictureBox();
			picture.Image = VSPackage.bindunbind;
			picture.SizeMode = PictureBoxSizeMode.AutoSize;
			picture.Dock = DockStyle.Top;

			_listView.View = View.Details;
			_listView.FullRowSelect = true;
			_listView.MultiSelect = false;
			_listView.HideSelection = false;
			_listView.Dock = DockStyle.Fill;
			_listView.Columns.Add("Name", 150);
			_listView.Columns.Add("Local path", 250);
			_listView.Columns.Add("Branch", 100);
			_listView.Columns.Add("Repository", 150);
			_listView.Columns.Add("Status", 100);

			_buttonBind.Text = "Bind...";
			_buttonBind.Click += new EventHandler(_buttonBind_Click);
			_buttonUnbind.Text = "Unbind";
			_buttonUnbind.Click += new EventHandler(_buttonUnbind_Click);
			Button buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			Button buttonCancel = new Button();
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.AutoSize = true;
			// RightToLeft flow puts the first control at the right edge, so the row reads Bind,
			// Unbind, OK, Cancel from left to right.
			buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOK, _buttonUnbind, _buttonBind });

			// Docked controls are laid out from the last added back to the first, so the buttons
			// and picture take the bottom and top before the list fills the rest.
			Controls.Add(_listView);
			Controls.Add(picture);
			Controls.Add(buttons);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		/// <summary>
		/// RefreshView reads this with no null check, so it must be set before the first refresh.
		/// </summary>
		public SSCMVSIPBindingInfo BindingInfo
		{
			get { return _bindingInfo; }
			set { _bindingInfo = value; }
		}

		public SSCMVSIPCache Cache
		{
			set { _cache = value; }
		}

		/// <summary>
		/// Clears and refills every row between BeginUpdate and EndUpdate so the list repaints
		/// once; each row's Tag keeps its binding for SelectedBinding.
		/// </summary>
		public void RefreshView()
		{
			_listView.BeginUpdate();
			_listView.Items.Clear();
			foreach (SSCMVSIPProjectBinding binding in _bindingInfo.Bindings)
			{
				ListViewItem item = new ListViewItem(new string[] {
					binding.ShortName,
					binding.LocalPath,
					binding.Bound ? binding.Branch : "",
					binding.Bound ? binding.Repository : "",
					GetStatus(binding) });
				item.Tag = binding;
				_listView.Items.Add(item);
			}
			_listView.EndUpdate();
		}

		private string GetStatus(SSCMVSIPProjectBinding binding)
		{
			if (!binding.Bound)
				return "";
			// Three outcomes: checked out, uncontrolled shown as pending add, and any other status
			// shown as checked in.
			switch (_cache.GetControlStatusForFile(binding.LocalPath))
			{
				case SSCMVSIPControlStatus.scsCheckedOut:
					return VSPackage.Status_CheckedOut;
				case SSCMVSIPControlStatus.scsUncontrolled:
					return VSPackage.Status_PendingAdd;
				default:
					return VSPackage.Status_CheckedIn;
			}
		}

		private SSCMVSIPProjectBinding SelectedBinding
		{
			// MultiSelect is off, so this is the one selected row's binding, or null when nothing
			// is selected.
			get { return _listView.SelectedItems.Count > 0 ? _listView.SelectedItems[0].Tag as SSCMVSIPProjectBinding : null; }
		}

		/// <summary>
		/// Asks the server for the branch and repository; the binding keeps its old ones if the
		/// user cancels there.
		/// </summary>
		private void _buttonBind_Click(object sender, EventArgs e)
		{
			SSCMVSIPProjectBinding binding = SelectedBinding;
			if (binding == null)
				return;
			// Passed by ref, so the lines below act on whatever binding the call leaves in the
			// variable; the query runs through this window's handle.
			_cache.SetBranchRepositoryForBinding(Handle, ref binding);
			// A binding counts as bound only when it has a repository, so one whose Repository is
			// still empty after the query stays unbound.
			binding.Bound = binding.Repository.Length > 0;
			RefreshView();
		}

		private void _buttonUnbind_Click(object sender, EventArgs e)
		{
			SSCMVSIPProjectBinding binding = SelectedBinding;
			if (binding == null)
				return;
			// Branch and Repository stay on the object; RefreshView just blanks them while Bound
			// is false.
			binding.Bound = false;
			RefreshView();
		}
	}
}
