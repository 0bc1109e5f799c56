// Stand-in for Xamarin.Mac: the application's main run loop (what NSApplication runs on the main thread).
// Work posted from any thread (InvokeOnMainThread, DispatchQueue.MainQueue, timers, await continuations) runs here in
// order. NSApplication.Init makes the calling thread the main thread; code that posts work without it gets a main
// thread of its own, started on first use.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AppKit
{
    internal static class MainLoop
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Work = new Queue<Action>();
        private static Thread _mainThread;
        private static bool _running;
        private static bool _stopRequested;
        private static int _modalSessions;

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        public static bool HasMainThread => _mainThread != null;

        public static void MakeCurrentThreadMain()
        {
            lock (Gate)
            {
                if (_mainThread != null && _mainThread != Thread.CurrentThread && _running)
                    throw new InvalidOperationException("The main loop already runs on another thread.");
                _mainThread = Thread.CurrentThread;
            }
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
        }

        public static void Post(Action action)
        {
            if (action == null) return;
            lock (Gate)
            {
                Work.Enqueue(action);
                Monitor.PulseAll(Gate);
                if (_mainThread == null) StartOwnThread();
            }
        }

        // Runs the action on the main thread and waits for it; on the main thread it runs at once.
        public static void Send(Action action)
        {
            if (action == null) return;
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        // A person's input: like Send, but it also returns once the input has opened a modal session (an alert),
        // so the caller can answer it.
        public static void SendInput(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            var waiting = true;
            var sessions = Volatile.Read(ref _modalSessions);
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception e) when (Volatile.Read(ref waiting)) { error = e; }
                finally { done.Set(); }
            });
            while (!done.Wait(20))
                if (Volatile.Read(ref _modalSessions) > sessions) break;
            Volatile.Write(ref waiting, false);
            if (done.IsSet && error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void StartOwnThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
                Run(() => false);
            }) { IsBackground = true, Name = "main" };
            _mainThread = thread;
            thread.Start();
        }

        // Runs posted work until Stop is called or (for a nested modal loop) until done() says so.
        public static void Run(Func<bool> done)
        {
            var outer = false;
            lock (Gate)
            {
                if (!_running)
                {
                    _running = true;
                    _stopRequested = false;
                    outer = true;
                }
            }
            if (!outer) Interlocked.Increment(ref _modalSessions);
            try
            {
                while (true)
                {
                    Action next;
                    lock (Gate)
                    {
                        while (Work.Count == 0 && !_stopRequested && !done())
                            Monitor.Wait(Gate, 50);
                        if (_stopRequested || done()) return;
                        next = Work.Dequeue();
                    }
                    try
                    {
                        next();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("[main loop] unhandled exception: " + e);
                    }
                }
            }
            finally
            {
                if (outer)
                    lock (Gate) _running = false;
            }
        }

        public static void Stop()
        {
            lock (Gate)
            {
                _stopRequested = true;
                Monitor.PulseAll(Gate);
            }
        }

        public static void Wake()
        {
            lock (Gate) Monitor.PulseAll(Gate);
        }
    }

    internal sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
}
