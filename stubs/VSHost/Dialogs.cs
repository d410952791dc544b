// Visual Studio host stand-in (see Program.cs): answers the message boxes and dialogs that the
// package shows, so that a run can go unattended. Each one is printed with its text, then its
// button is pressed: the next --answer given, else its default button. A dialog with a comment
// box gets the --comment given; --check=TEXT checks the check box or menu item of that text in
// the next dialog that has one, --click=TEXT clicks such a menu item, --select=TEXT selects the
// list row whose first cell is TEXT. An answer may name several buttons: --answer=Bind...,OK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace VSHost
{
    public static class Dialogs
    {
        private static readonly Queue<string> _answers = new Queue<string>();
        private static readonly List<string> _checks = new List<string>();
        private static readonly List<string> _clicks = new List<string>();
        private static readonly List<string> _selects = new List<string>();
        private static readonly HashSet<Form> _handled = new HashSet<Form>();
        private static readonly List<Form> _answered = new List<Form>();
        private static Timer _timer;

        public static string Comment { get; set; }

        public static void Answer(string button) { _answers.Enqueue(button); }

        /// <summary>
        /// A check box or menu item (by its text) to check in the next dialog that has it.
        /// </summary>
        public static void Check(string text) { _checks.Add(text); }

        /// <summary>
        /// A menu item (by its text) to click in the next dialog that has it.
        /// </summary>
        public static void Click(string text) { _clicks.Add(text); }

        /// <summary>
        /// A list row (by its first cell) to select in the next dialog that has it.
        /// </summary>
        public static void Select(string text) { _selects.Add(text); }

        public static void Start()
        {
            _timer = new Timer();
            _timer.Interval = 100;
            _timer.Tick += delegate { Scan(); };
            _timer.Start();
        }

        private static void Scan()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Modal || !form.Visible || _handled.Contains(form))
                    continue;
                _handled.Add(form);
                _answered.Add(form);
                Handle(form);
            }
            _handled.RemoveWhere(f => f.IsDisposed || !f.Visible);
        }

        /// <summary>
        /// Closes the windows of the dialogs answered, as the shell does when it ends, so that
        /// none is left to the finalizer.
        /// </summary>
        public static void DisposeAll()
        {
            foreach (Form form in _answered)
                form.Dispose();
        }

        private static void Handle(Form form)
        {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            List<Control> controls = All(form).ToList();
            string text = message != null ? (string)message.GetValue(form)
                : string.Join(" ", controls.OfType<Label>().Where(l => l.Visible).Select(l => l.Text));
            Program.Print(message != null ? "[message box] " : "[dialog] ", form.Text + ": " + text);
            foreach (Control choice in controls.Where(c => c.Visible && (c is CheckBox || c is ComboBox)))
                Program.Print("[dialog]   ", choice is CheckBox ? (((CheckBox)choice).Checked ? "[x] " : "[ ] ") + choice.Text
                    : choice.Name + ": " + choice.Text);
            foreach (ListView list in controls.OfType<ListView>().Where(l => l.Visible))
                foreach (ListViewItem item in list.Items)
                    Program.Print("[dialog]   ", Row(item));
            foreach (string check in _checks.ToList())
            {
                CheckBox box = controls.OfType<CheckBox>().FirstOrDefault(c => c.Text == check);
                ToolStripMenuItem item = controls.OfType<ToolStrip>().SelectMany(t => MenuItems(t.Items)).FirstOrDefault(i => i.Text == check);
                if (box != null)
                    box.Checked = true;
                if (item != null)
                    item.Checked = true;
                if (box != null || item != null)
                {
                    Program.Print("[dialog] ", "checked " + check);
                    _checks.Remove(check);
                }
            }
            foreach (string select in _selects.ToList())
                foreach (ListViewItem row in controls.OfType<ListView>().SelectMany(l => l.Items.Cast<ListViewItem>()).Where(r => r.Text == select))
                {
                    row.Selected = true;
                    Program.Print("[dialog] ", "selected " + select);
                    _selects.Remove(select);
                }
            TextBox comment = controls.OfType<TextBox>().FirstOrDefault(t => t.Name == "_textBoxComments");
            if (comment != null && comment.Visible && Comment != null)
                comment.Text = Comment;

            foreach (string click in _clicks.ToList())
            {
                ToolStripMenuItem item = controls.OfType<ToolStrip>().SelectMany(t => MenuItems(t.Items)).FirstOrDefault(i => i.Text == click);
                if (item != null)
                {
                    Program.Print("[dialog] ", "clicked " + click);
                    _clicks.Remove(click);
                    form.BeginInvoke((MethodInvoker)item.PerformClick);
                }
            }

            // An answer may name several buttons, pressed in turn: "Bind...,OK".
            string answer = _answers.Count > 0 ? _answers.Dequeue() : null;
            foreach (string name in answer != null ? answer.Split(',') : new string[] { null })
            {
                IButtonControl button = name == null ? form.AcceptButton
                    : controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "").Equals(name, StringComparison.OrdinalIgnoreCase));
                if (button == null && name != null && name.Equals("Cancel", StringComparison.OrdinalIgnoreCase))
                    button = form.CancelButton;
                if (button == null)
                    button = controls.OfType<Button>().FirstOrDefault();
                Program.Print("[dialog] ", "pressed " + (button != null ? ((Control)button).Text.Replace("&", "") : "nothing"));
                if (button != null)
                    form.BeginInvoke((MethodInvoker)button.PerformClick);
            }
        }

        /// <summary>
        /// A list row as the user sees it: its check box, then its cells.
        /// </summary>
        public static string Row(ListViewItem row)
        {
            return (row.ListView.CheckBoxes ? (row.Checked ? "[x] " : "[ ] ") : "")
                + string.Join("  ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text));
        }

        private static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
        {
            return Items(items).OfType<ToolStripMenuItem>();
        }

        /// <summary>
        /// The items of a tool strip, with those of its drop-downs.
        /// </summary>
        public static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripDropDownItem)
                    foreach (ToolStripItem child in Items(((ToolStripDropDownItem)item).DropDownItems))
                        yield return child;
            }
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                    yield return grandchild;
            }
        }
    }
}
