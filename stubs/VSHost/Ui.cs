// Visual Studio host stand-in (see Program.cs): the user interface services. Tool windows show
// in windows of their own; documents "open" by being named on standard output; the selection
// is the Solution Explorer's, set by each step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VSHost
{
    public class HostUIShell : HostObject
    {
        private readonly Form _mainWindow;
        private readonly Dictionary<Guid, object> _toolWindows = new Dictionary<Guid, object>();

        public HostUIShell(Form mainWindow) : base(typeof(IVsUIShell)) { _mainWindow = mainWindow; }

        public int FindToolWindow(uint flags, ref Guid persistenceSlot, out IVsWindowFrame frame)
        {
            object found;
            _toolWindows.TryGetValue(persistenceSlot, out found);
            frame = found as IVsWindowFrame;
            return frame != null ? S_OK : E_FAIL;
        }

        public int CreateToolWindow(uint flags, uint id, object tool, ref Guid clsid, ref Guid persistenceSlot, ref Guid autoActivate,
                                    IOleServiceProvider site, string caption, int[] defaultPosition, out IVsWindowFrame frame)
        {
            IVsWindowPane pane = tool as IVsWindowPane;
            if (pane != null)
                pane.SetSite(site);
            HostWindowFrame created = new HostWindowFrame(tool, caption);
            created.CreateWindow();
            _toolWindows[persistenceSlot] = created.Proxy;
            frame = created.As<IVsWindowFrame>();
            return S_OK;
        }

        public int GetDialogOwnerHwnd(out IntPtr window)
        {
            window = _mainWindow.Handle;
            return S_OK;
        }

        public int EnableModeless(int enable) { return S_OK; }
        /// <summary>
        /// Does nothing in this stub and returns S_OK, while Visual Studio shows the wait cursor.
        /// </summary>
        public int SetWaitCursor() { return S_OK; }
        public int UpdateCommandUI(int immediate) { return S_OK; }
    }

    /// <summary>
    /// A tool window's frame: Show puts the pane's Windows Forms window in a window of its own.
    /// </summary>
    public class HostWindowFrame : HostObject
    {
        /// <summary>
        /// The tool windows made so far.
        /// </summary>
        public static readonly List<HostWindowFrame> All = new List<HostWindowFrame>();

        private readonly object _tool;
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        private Form _form;

        public HostWindowFrame(object tool, string caption) : base(typeof(IVsWindowFrame), typeof(IVsWindowFrame2))
        {
            _tool = tool;
            _properties[(int)__VSFPROPID.VSFPROPID_Caption] = caption;
            _properties[(int)__VSFPROPID.VSFPROPID_DocView] = tool;
            _properties[(int)__VSFPROPID.VSFPROPID_WindowState] = 0;
            All.Add(this);
        }

        /// <summary>
        /// The window is made with the frame, hidden, as Visual Studio makes a tool window's
        /// window when it creates the frame; Show shows it.
        /// </summary>
        public void CreateWindow()
        {
            _form = new Form();
            _form.Text = Convert.ToString(_properties[(int)__VSFPROPID.VSFPROPID_Caption]);
            _form.Size = new System.Drawing.Size(800, 400);
            Control window = _tool is Microsoft.VisualStudio.Shell.WindowPane
                ? ((Microsoft.VisualStudio.Shell.WindowPane)_tool).Window as Control : null;
            if (window != null)
            {
                window.Dock = DockStyle.Fill;
                _form.Controls.Add(window);
                IntPtr handle = window.Handle;
            }
            _form.FormClosing += delegate (object sender, FormClosingEventArgs e) { e.Cancel = true; _form.Hide(); };
        }

        public Form Form { get { return _form; } }

        public int GetProperty(int propid, out object value)
        {
            return _properties.TryGetValue(propid, out value) ? S_OK : E_NOTIMPL;
        }

        public int SetProperty(int propid, object value)
        {
            _properties[propid] = value;
            if (propid == (int)__VSFPROPID.VSFPROPID_Caption && _form != null)
                _form.Text = (string)value;
            return S_OK;
        }

        public int Show()
        {
            if (!_form.Visible)
                Program.Print("[window] ", "shown: " + _form.Text);
            _form.Show();
            return S_OK;
        }

        public int ShowNoActivate() { return Show(); }

        public int Hide()
        {
            if (_form.Visible)
            {
                _form.Hide();
                Program.Print("[window] ", "hidden: " + _form.Text);
            }
            return S_OK;
        }

        public int IsVisible() { return _form.Visible ? S_OK : S_FALSE; }

        public int IsOnScreen(out int onScreen)
        {
            onScreen = IsVisible() == S_OK ? 1 : 0;
            return S_OK;
        }

        public int CloseFrame(uint options) { return Hide(); }

        /// <summary>
        /// The notify sink is dropped and a fixed cookie of 1 is returned, so the package never
        /// hears of this frame being shown or closed, unlike Visual Studio, which calls the sink.
        /// </summary>
        public int Advise(IVsWindowFrameNotify notify, out uint cookie)
        {
            cookie = 1;
            return S_OK;
        }

        public int Unadvise(uint cookie) { return S_OK; }
    }

    /// <summary>
    /// A document window: opening one names the document.
    /// </summary>
    public class HostOpenDocument : HostObject
    {
        public HostOpenDocument() : base(typeof(IVsUIShellOpenDocument)) { }

        /// <summary>
        /// In this stub no site, hierarchy or item id comes back, and the frame's Show only prints
        /// the document's name, while Visual Studio opens an editor and returns the hierarchy that
        /// owns the document.
        /// </summary>
        public int OpenDocumentViaProject(string document, ref Guid logicalView, out IOleServiceProvider site,
                                          out IVsUIHierarchy hierarchy, out uint itemid, out IVsWindowFrame frame)
        {
            site = null;
            hierarchy = null;
            itemid = HostSolution.NIL;
            frame = new DocumentFrame(document).As<IVsWindowFrame>();
            return S_OK;
        }

        private class DocumentFrame : HostObject
        {
            private readonly string _document;
            public DocumentFrame(string document) : base(typeof(IVsWindowFrame)) { _document = document; }

            public int Show()
            {
                Program.Print("[editor] ", "opened " + Program.Display(Program.FromVs(_document)));
                return S_OK;
            }
        }
    }

    public class HostMonitorSelection : HostObject
    {
        public readonly List<IVsSelectionEvents> Sinks = new List<IVsSelectionEvents>();

        public HostMonitorSelection() : base(typeof(IVsMonitorSelection)) { }

        public int AdviseSelectionEvents(IVsSelectionEvents sink, out uint cookie)
        {
            Sinks.Add(sink);
            cookie = (uint)Sinks.Count;
            return S_OK;
        }

        /// <summary>
        /// The cookie is ignored and the sink stays in Sinks, so it keeps receiving Select calls;
        /// Visual Studio stops calling an unadvised sink.
        /// </summary>
        public int UnadviseSelectionEvents(uint cookie) { return S_OK; }

        public int GetCmdUIContextCookie(ref Guid context, out uint cookie)
        {
            cookie = 1;
            return S_OK;
        }

        /// <summary>
        /// Every context reads as inactive here, and GetCmdUIContextCookie gives every context
        /// cookie 1, whereas Visual Studio gives each context its own cookie and reports whether
        /// that context is active.
        /// </summary>
        public int IsCmdUIContextActive(uint cookie, out int active)
        {
            active = 0;
            return S_OK;
        }

        public int SetCmdUIContext(uint cookie, int active) { return S_OK; }

        /// <summary>
        /// Tells the package what the Solution Explorer selection now is.
        /// </summary>
        public void Select(List<VSITEMSELECTION> items)
        {
            IVsHierarchy hierarchy = items.Count == 1 ? items[0].pHier : null;
            uint itemid = items.Count == 1 ? items[0].itemid : items.Count == 0 ? HostSolution.NIL : unchecked((uint)-3);
            IVsMultiItemSelect multi = items.Count > 1 ? new HostMultiItemSelect(items).As<IVsMultiItemSelect>() : null;
            foreach (IVsSelectionEvents sink in Sinks)
                Program.Call("OnSelectionChanged", () => sink.OnSelectionChanged(null, HostSolution.NIL, null, null, hierarchy, itemid, multi, null));
        }
    }

    public class HostMultiItemSelect : HostObject
    {
        private readonly List<VSITEMSELECTION> _items;

        public HostMultiItemSelect(List<VSITEMSELECTION> items) : base(typeof(IVsMultiItemSelect)) { _items = items; }

        public int GetSelectionInfo(out uint count, out int singleHierarchy)
        {
            count = (uint)_items.Count;
            singleHierarchy = _items.Select(i => i.pHier).Distinct().Count() == 1 ? 1 : 0;
            return S_OK;
        }

        public int GetSelectedItems(uint flags, uint count, VSITEMSELECTION[] items)
        {
            for (int i = 0; i < count && i < _items.Count; i++)
                items[i] = _items[i];
            return S_OK;
        }
    }

    public class HostTrackProjectDocuments : HostObject
    {
        public readonly List<IVsTrackProjectDocumentsEvents2> Sinks = new List<IVsTrackProjectDocumentsEvents2>();

        public HostTrackProjectDocuments() : base(typeof(IVsTrackProjectDocuments2)) { }

        public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 sink, out uint cookie)
        {
            Sinks.Add(sink);
            cookie = (uint)Sinks.Count;
            return S_OK;
        }

        public int UnadviseTrackProjectDocumentsEvents(uint cookie) { return S_OK; }
    }
}
