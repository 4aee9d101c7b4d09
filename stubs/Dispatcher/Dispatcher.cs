// Stand-in for System.Windows.Threading.Dispatcher: runs work on the thread that created it,
// through that thread's SynchronizationContext (the WinForms message loop of Excel's window).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly Dictionary<Thread, Dispatcher> Dispatchers = new Dictionary<Thread, Dispatcher>();
        private readonly SynchronizationContext _context;

        private Dispatcher()
        {
            Thread = Thread.CurrentThread;
            _context = SynchronizationContext.Current;
        }

        /// <summary>The dispatcher of the calling thread, created on first use.</summary>
        public static Dispatcher CurrentDispatcher
        {
            get
            {
                lock (Dispatchers)
                {
                    if (!Dispatchers.TryGetValue(Thread.CurrentThread, out var dispatcher))
                    {
                        Dispatchers[Thread.CurrentThread] = dispatcher = new Dispatcher();
                    }
                    return dispatcher;
                }
            }
        }

        public Thread Thread { get; }

        public bool CheckAccess() => Thread == Thread.CurrentThread;

        public void Invoke(Action callback) => Invoke<object>(() => { callback(); return null; });

        /// <summary>Runs the callback on the dispatcher's thread and waits; its exception is rethrown here.</summary>
        public TResult Invoke<TResult>(Func<TResult> callback)
        {
            if (CheckAccess() || _context == null)
            {
                return callback();
            }
            TResult result = default(TResult);
            ExceptionDispatchInfo error = null;
            _context.Send(_ =>
            {
                try { result = callback(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            }, null);
            error?.Throw();
            return result;
        }
    }
}
