// Visual Studio host stand-in (see Program.cs): the shell's services that the SDK and the package
// ask for, other than the solution's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IAsyncServiceProvider = Microsoft.VisualStudio.Shell.IAsyncServiceProvider;
using IComAsyncServiceProvider = Microsoft.VisualStudio.Shell.Interop.COMAsyncServiceProvider.IAsyncServiceProvider;

namespace VSHost
{
    /// <summary>
    /// The shell's service provider: services by GUID, the shell's own and those proffered by
    /// packages. The same object is the asynchronous service provider and the proffer service.
    /// </summary>
    public class HostServiceProvider : HostObject
    {
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();
        private readonly Dictionary<Guid, IOleServiceProvider> _proffered = new Dictionary<Guid, IOleServiceProvider>();
        private readonly Dictionary<Guid, IComAsyncServiceProvider> _profferedAsync = new Dictionary<Guid, IComAsyncServiceProvider>();
        private readonly HostTaskSchedulerService _scheduler;

        public HostServiceProvider(HostTaskSchedulerService scheduler)
            : base(typeof(IOleServiceProvider), typeof(IAsyncServiceProvider), typeof(IComAsyncServiceProvider),
                   typeof(IProfferService), typeof(IProfferAsyncService))
        {
            _scheduler = scheduler;
        }

        public void Add(Type service, object implementation) { _services[service.GUID] = implementation; }

        /// <summary>
        /// The service itself, or null.
        /// </summary>
        public object Get(Guid service)
        {
            object found;
            if (_services.TryGetValue(service, out found))
                return found;
            IOleServiceProvider provider;
            if (_proffered.TryGetValue(service, out provider))
            {
                Guid iunknown = new Guid("00000000-0000-0000-C000-000000000046");
                IntPtr pointer;
                if (provider.QueryService(ref service, ref iunknown, out pointer) == S_OK && pointer != IntPtr.Zero)
                    return Marshal.GetObjectForIUnknown(pointer);
            }
            IComAsyncServiceProvider asyncProvider;
            if (_profferedAsync.TryGetValue(service, out asyncProvider))
            {
                IVsTask task = asyncProvider.QueryServiceAsync(ref service);
                task.Wait();
                return task.GetResult();
            }
            return null;
        }

        public int QueryService(ref Guid service, ref Guid riid, out IntPtr pointer)
        {
            object found = Get(service);
            pointer = found != null ? Marshal.GetIUnknownForObject(found) : IntPtr.Zero;
            return found != null ? S_OK : E_NOINTERFACE;
        }

        public Task<object> GetServiceAsync(Type serviceType)
        {
            return Task.FromResult(Get(serviceType.GUID));
        }

        public IVsTask QueryServiceAsync(ref Guid service)
        {
            IVsTaskCompletionSource source = _scheduler.CreateTaskCompletionSource();
            source.SetResult(Get(service));
            return source.Task;
        }

        public int ProfferService(ref Guid service, IOleServiceProvider provider, out uint cookie)
        {
            _proffered[service] = provider;
            cookie = (uint)_proffered.Count;
            return S_OK;
        }

        /// <summary>
        /// Revoking does nothing in this stub, so a proffered service can still be reached through
        /// Get. In Visual Studio, RevokeService removes the service that was proffered under that
        /// cookie.
        /// </summary>
        public int RevokeService(uint cookie) { return S_OK; }

        public uint ProfferAsyncService(ref Guid service, IComAsyncServiceProvider provider)
        {
            _profferedAsync[service] = provider;
            return (uint)_profferedAsync.Count;
        }
        /// <summary>
        /// Async services are likewise never removed in this stub.
        /// </summary>
        public void RevokeAsyncService(uint cookie) { }
        public IAsyncProgressCallback GetServiceProgressCallback() { return null; }
    }

    /// <summary>
    /// The profile data manager: no settings import is pending here.
    /// </summary>
    public class HostProfileLazyImportControl : HostObject
    {
        public HostProfileLazyImportControl()
            : base(typeof(Microsoft.Internal.VisualStudio.Shell.Interop.IVsProfileLazyImportControl)) { }

        public void CompletePendingLazyImportsForLoadedPackages() { }
    }

    public class HostActivityLog : HostObject
    {
        public HostActivityLog() : base(typeof(IVsActivityLog)) { }

        public int LogEntry(uint type, string source, string description)
        {
            if (type == (uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR)
                Console.Error.WriteLine("[activity log] " + source + ": " + description);
            return S_OK;
        }
    }

    public class HostAppCommandLine : HostObject
    {
        public HostAppCommandLine() : base(typeof(IVsAppCommandLine)) { }

        public int GetOption(string name, out int present, out string value)
        {
            // This stub reports every option as absent, whereas Visual Studio reports the switches
            // passed on its command line.
            present = 0;
            value = null;
            return S_OK;
        }
    }

    /// <summary>
    /// The registered source control provider, which the host makes the active one.
    /// </summary>
    public class HostRegisterScciProvider : HostObject
    {
        public HostRegisterScciProvider() : base(typeof(IVsRegisterScciProvider)) { }

        public Guid Registered { get; private set; }

        public int RegisterSourceControlProvider(Guid provider)
        {
            Registered = provider;
            return S_OK;
        }
    }

    /// <summary>
    /// The Output window: every pane's text goes to standard output.
    /// </summary>
    public class HostOutputWindow : HostObject
    {
        private readonly Dictionary<Guid, object> _panes = new Dictionary<Guid, object>();

        public HostOutputWindow() : base(typeof(IVsOutputWindow)) { }

        public int CreatePane(ref Guid pane, string name, int visible, int clearWithSolution)
        {
            _panes[pane] = new HostOutputWindowPane(name).Proxy;
            Program.Print("[host] ", "output pane created: " + name);
            return S_OK;
        }

        public int GetPane(ref Guid pane, out IVsOutputWindowPane found)
        {
            object value;
            _panes.TryGetValue(pane, out value);
            found = value as IVsOutputWindowPane;
            return found != null ? S_OK : E_FAIL;
        }
    }

    public class HostOutputWindowPane : HostObject
    {
        private readonly string _name;

        public HostOutputWindowPane(string name) : base(typeof(IVsOutputWindowPane)) { _name = name; }

        public int OutputString(string text) { return OutputStringThreadSafe(text); }

        public int OutputStringThreadSafe(string text)
        {
            Program.Print("[" + _name + "] ", text);
            Program.OnOutput(text);
            return S_OK;
        }

        public int Activate() { return S_OK; }
        public int FlushToTaskList() { return S_OK; }
        /// <summary>
        /// Clear has no effect in this stub, because the text has already gone to standard output.
        /// A Visual Studio pane erases its text.
        /// </summary>
        public int Clear() { return S_OK; }
    }

    /// <summary>
    /// The automation model: only the main window, whose handle is the host's window.
    /// </summary>
    public class HostDTE : HostObject
    {
        private readonly object _mainWindow;

        public HostDTE(Form mainWindow) : base(typeof(EnvDTE.DTE))
        {
            _mainWindow = new HostWindow(mainWindow).Proxy;
        }

        public EnvDTE.Window get_MainWindow() { return (EnvDTE.Window)_mainWindow; }

        private class HostWindow : HostObject
        {
            private readonly Form _form;
            public HostWindow(Form form) : base(typeof(EnvDTE.Window)) { _form = form; }
            public IntPtr get_HWnd() { return _form.Handle; }
        }
    }
}
