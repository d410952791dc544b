/*
 * Builds a fixed-size modal box with an error or warning icon, the message and a row of buttons
 * picked by the button group. Each button carries its result in its Tag, and its click handler
 * stores that result in _result and closes the form. ShowMessageBox returns whatever _result holds
 * once ShowDialog ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// The package's own message box: it has a Yes to All button, which a Windows message box lacks.
	/// ShowMessageBox gives the button pressed (OK counts as Yes); closing the box counts as its
	/// last button.
	/// </summary>
	public class SSCMVSIPErrorWarningDialog : Form
	{
		private SSCMButtonID2 _result;

		public SSCMVSIPErrorWarningDialog(string message, SSCMButtonGroup buttons, SSCMMessageIcon icon)
		{
			Text = "Surround SCM";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			TableLayoutPanel layout = new TableLayoutPanel();
			layout.AutoSize = true;
			layout.ColumnCount = 2;
			layout.Padding = new Padding(10);

			PictureBox picture = new PictureBox();
			// Any icon value other than Error gets the warning icon.
			picture.Image = (icon == SSCMMessageIcon.Error ? SystemIcons.Error : SystemIcons.Warning).ToBitmap();
			picture.SizeMode = PictureBoxSizeMode.AutoSize;
			layout.Controls.Add(picture, 0, 0);

			Label label = new Label();
			label.Text = message;
			label.AutoSize = true;
			// A maximum height of 0 sets no height limit, so a long message wraps at 400 pixels
			// and grows downward.
			label.MaximumSize = new Size(400, 0);
			layout.Controls.Add(label, 1, 0);

			FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
			buttonPanel.AutoSize = true;
			buttonPanel.Anchor = AnchorStyles.Right;
			switch (buttons)
			{
				case SSCMButtonGroup.OK:
					AddButton(buttonPanel, "OK", SSCMButtonID2.Yes);
					break;
				case SSCMButtonGroup.YesNo:
					AddButton(buttonPanel, "Yes", SSCMButtonID2.Yes);
					AddButton(buttonPanel, "No", SSCMButtonID2.No);
					break;
				case SSCMButtonGroup.YesYesAllNoCancel:
					AddButton(buttonPanel, "Yes", SSCMButtonID2.Yes);
					AddButton(buttonPanel, "Yes to All", SSCMButtonID2.YesAll);
					AddButton(buttonPanel, "No", SSCMButtonID2.No);
					AddButton(buttonPanel, "Cancel", SSCMButtonID2.Cancel);
					break;
			}
			layout.Controls.Add(buttonPanel, 1, 1);
			Controls.Add(layout);

			// Enter presses the first button and Esc the last. Starting _result at the last
			// button's id makes the title-bar close and Alt+F4 give that button too, since neither
			// runs a click handler.
			AcceptButton = (IButtonControl)buttonPanel.Controls[0];
			CancelButton = (IButtonControl)buttonPanel.Controls[buttonPanel.Controls.Count - 1];
			_result = (SSCMButtonID2)((Button)CancelButton).Tag;
		}

		private void AddButton(FlowLayoutPanel panel, string text, SSCMButtonID2 id)
		{
			Button button = new Button();
			button.Text = text;
			button.Tag = id;
			// Each call captures its own id, so each button reports its own value, whatever
			// buttons are added after it.
			button.Click += delegate (object sender, EventArgs e)
			{
				_result = id;
				Close();
			};
			panel.Controls.Add(button);
		}

		public SSCMButtonID2 ShowMessageBox()
		{
			ShowDialog();
			return _result;
		}
	}
}
