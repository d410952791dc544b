// Visual Studio host stand-in (see Program.cs): the Tools Options dialog with the package's page.
// Each NAME=VALUE given sets the page's control of that name (a check box to true or false, a
// list to the position of its choice) before the dialog is answered; OK applies the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alrelia.SurroundSCM.VSIPAdapter;
using Microsoft.VisualStudio.Shell;

namespace VSHost
{
    public static class Options
    {
        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        public static void Show(Package package, List<string> settings)
        {
            DialogPage page = package.GetDialogPage(typeof(SSCMVSIPToolsOptions));
            Control window = (Control)typeof(DialogPage).GetProperty("Window", Hidden).GetValue(page, null);
            foreach (string setting in settings)
            {
                string[] parts = setting.Split(new[] { '=' }, 2);
                Control control = window.Controls.Find(parts[0], true).FirstOrDefault();
                if (control is CheckBox)
                    ((CheckBox)control).Checked = bool.Parse(parts[1]);
                else if (control is ComboBox)
                    ((ComboBox)control).SelectedIndex = int.Parse(parts[1]);
                else
                    Program.Print("[host] ", "no option " + parts[0]);
            }

            Form dialog = new Form();
            dialog.Text = "Options - Source Control - Environment Settings";
            dialog.ClientSize = new System.Drawing.Size(window.Width, window.Height + 40);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Top = window.Height + 8, Left = window.Width - 170 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Top = window.Height + 8, Left = window.Width - 85 };
            dialog.Controls.AddRange(new Control[] { window, ok, cancel });
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            if (dialog.ShowDialog() == DialogResult.OK)
                typeof(DialogPage).GetMethod("OnApply", Hidden).Invoke(page, new[] { Activator.CreateInstance(typeof(DialogPage).GetNestedType("PageApplyEventArgs", BindingFlags.NonPublic)) });
            dialog.Controls.Remove(window);
        }
    }
}
