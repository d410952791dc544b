// Visual Studio host stand-in (see Program.cs): the task scheduler service that the Visual Studio
// SDK runs its asynchronous work through, with tasks backed by .NET tasks.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace VSHost
{
    public class HostTaskSchedulerService : HostObject
    {
        private readonly JoinableTaskContext _context;
        private readonly TaskScheduler _uiScheduler;

        /// <summary>
        /// Made on the UI thread, whose scheduler runs the UI contexts.
        /// </summary>
        public HostTaskSchedulerService(JoinableTaskContext context)
            : base(typeof(IVsTaskSchedulerService), typeof(IVsTaskSchedulerService2))
        {
            _context = context;
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        public object GetAsyncTaskContext() { return _context; }

        public object GetTaskScheduler(uint context) { return Scheduler(context); }

        internal TaskScheduler Scheduler(uint context)
        {
            switch ((__VSTASKRUNCONTEXT)context)
            {
                case __VSTASKRUNCONTEXT.VSTC_BACKGROUNDTHREAD:
                case __VSTASKRUNCONTEXT.VSTC_BACKGROUNDTHREAD_LOW_IO_PRIORITY:
                    return TaskScheduler.Default;
                case __VSTASKRUNCONTEXT.VSTC_CURRENTCONTEXT:
                    return SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
                default:
                    // Every other context, whatever its priority, gets the one UI scheduler; the
                    // UI priorities that Visual Studio tells apart are not distinguished here.
                    return _uiScheduler;
            }
        }

        public IVsTaskCompletionSource CreateTaskCompletionSource()
        {
            return new HostTaskCompletionSource(this, null).As<IVsTaskCompletionSource>();
        }

        public IVsTaskCompletionSource CreateTaskCompletionSourceEx(uint options, object asyncState)
        {
            return new HostTaskCompletionSource(this, asyncState).As<IVsTaskCompletionSource>();
        }

        public IVsTask CreateTask(uint context, IVsTaskBody body)
        {
            return CreateTaskEx(context, 0, body, null);
        }

        public IVsTask CreateTaskEx(uint context, uint options, IVsTaskBody body, object asyncState)
        {
            HostTask task = new HostTask(this, asyncState);
            task.Starter = () => task.RunBody(context, body, new IVsTask[0]);
            return task.As<IVsTask>();
        }

        public IVsTask ContinueWhenAllCompleted(uint context, uint count, IVsTask[] tasks, IVsTaskBody body)
        {
            return ContinueWhenAllCompletedEx(context, count, tasks, 0, body, null);
        }

        public IVsTask ContinueWhenAllCompletedEx(uint context, uint count, IVsTask[] tasks, uint options, IVsTaskBody body, object asyncState)
        {
            HostTask task = new HostTask(this, asyncState);
            Task.WhenAll(Array.ConvertAll(tasks, t => HostTask.Of(t))).ContinueWith(
                all => task.RunBody(context, body, tasks), TaskScheduler.Default);
            return task.As<IVsTask>();
        }
    }

    public class HostTaskCompletionSource : HostObject
    {
        private readonly HostTask _task;

        public HostTaskCompletionSource(HostTaskSchedulerService scheduler, object asyncState)
            : base(typeof(IVsTaskCompletionSource))
        {
            _task = new HostTask(scheduler, asyncState);
        }

        public IVsTask get_Task() { return _task.As<IVsTask>(); }
        public void SetResult(object result) { _task.Source.TrySetResult(result); }
        public void SetFaulted(int hr) { _task.Source.TrySetException(new System.Runtime.InteropServices.COMException("Task failed", hr)); }
        public void SetCanceled() { _task.Source.TrySetCanceled(); }
        /// <summary>
        /// Empty: the dependent task is neither joined nor tracked.
        /// </summary>
        public void AddDependentTask(IVsTask task) { }
    }

    /// <summary>
    /// A Visual Studio task: completes when its source does.
    /// </summary>
    public class HostTask : HostObject
    {
        private readonly HostTaskSchedulerService _scheduler;
        private readonly object _asyncState;
        public readonly TaskCompletionSource<object> Source = new TaskCompletionSource<object>();
        internal Action Starter;

        public HostTask(HostTaskSchedulerService scheduler, object asyncState)
            : base(typeof(IVsTask), typeof(IVsTaskJoinableTask), typeof(IVsTaskEvents))
        {
            _scheduler = scheduler;
            _asyncState = asyncState;
        }

        internal static Task<object> Of(IVsTask task)
        {
            HostTask host = System.Runtime.Remoting.RemotingServices.GetRealProxy(task) as HostTask;
            return host.Source.Task;
        }

        internal void RunBody(uint context, IVsTaskBody body, IVsTask[] parents)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    object result;
                    body.DoWork(As<IVsTask>(), (uint)parents.Length, parents, out result);
                    Source.TrySetResult(result);
                }
                catch (Exception e)
                {
                    Source.TrySetException(e);
                }
            }, CancellationToken.None, TaskCreationOptions.None, _scheduler.Scheduler(context));
        }

        /// <summary>
        /// Runs a task made by CreateTask; other tasks are running already.
        /// </summary>
        public void Start()
        {
            if (Starter != null)
                Starter();
            Starter = null;
        }

        public bool get_IsCompleted() { return Source.Task.IsCompleted; }
        public bool get_IsFaulted() { return Source.Task.IsFaulted; }
        public bool get_IsCanceled() { return Source.Task.IsCanceled; }
        public object get_AsyncState() { return _asyncState; }
        /// <summary>
        /// The description is always empty and setting it is ignored.
        /// </summary>
        public string get_Description() { return ""; }
        public void set_Description(string value) { }
        /// <summary>
        /// The token never signals and Cancel marks the task canceled at once, so a running body is
        /// not told to stop and its later result is dropped; in Visual Studio Cancel signals this
        /// token.
        /// </summary>
        public CancellationToken get_CancellationToken() { return CancellationToken.None; }
        public void AssociateJoinableTask(object joinableTask) { }
        public void Cancel() { Source.TrySetCanceled(); }
        public void AbortIfCanceled() { if (Source.Task.IsCanceled) throw new OperationCanceledException(); }

        public object GetResult()
        {
            Wait();
            return Source.Task.Result;
        }

        /// <summary>
        /// Waits while the UI thread's messages keep running, so that work the task waits for on
        /// that thread can finish.
        /// </summary>
        public void Wait()
        {
            while (!Source.Task.IsCompleted)
                Program.Pump();
            if (Source.Task.IsFaulted)
                throw Source.Task.Exception.InnerException;
        }

        public bool WaitEx(int millisecondsTimeout, uint options)
        {
            DateTime end = DateTime.Now.AddMilliseconds(millisecondsTimeout < 0 ? int.MaxValue : millisecondsTimeout);
            while (!Source.Task.IsCompleted && DateTime.Now < end)
                Program.Pump();
            return Source.Task.IsCompleted;
        }

        public IVsTask ContinueWith(uint context, IVsTaskBody body)
        {
            return ContinueWithEx(context, 0, body, null);
        }

        public IVsTask ContinueWithEx(uint context, uint options, IVsTaskBody body, object asyncState)
        {
            HostTask next = new HostTask(_scheduler, asyncState);
            IVsTask self = As<IVsTask>();
            Source.Task.ContinueWith(t => next.RunBody(context, body, new[] { self }), TaskScheduler.Default);
            return next.As<IVsTask>();
        }
    }
}
