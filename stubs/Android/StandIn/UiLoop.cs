// Part of the Android stand-in: the UI thread (the main looper). One thread runs posted work in
// order under a SynchronizationContext, so RunOnUiThread, Handler messages and await continuations
// run there; it counts async operations so the device can tell when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.StandIn
{
    internal sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly Action<Exception> unhandled;
        private int operations, running;
        private long lastActivity;

        /// <summary>
        /// Marks the work each UI work item starts: the mark flows (ExecutionContext) into Task.Run,
        /// timers and continuations the app starts from the UI thread, so while some of that work is
        /// still pending the mark stays reachable. A mark whose flow has not run for PendingLimit counts
        /// as let go (a long-lived timer, say).
        /// </summary>
        private sealed class Flow { internal long LastActive = Stopwatch.GetTimestamp(); }
        private static readonly AsyncLocal<Flow> flow = new AsyncLocal<Flow>(e => { if (e.CurrentValue != null) e.CurrentValue.LastActive = Stopwatch.GetTimestamp(); });
        private readonly List<WeakReference<Flow>> flows = new List<WeakReference<Flow>>();
        internal static TimeSpan PendingLimit = TimeSpan.FromSeconds(3);
        internal static TimeSpan AnrTimeout = TimeSpan.FromSeconds(60);

        // Pool workers already busy at boot (a test host's own) are not the app's.
        private readonly int baseline = BusyWorkers();

        internal UiLoop(Action<Exception> unhandled)
        {
            this.unhandled = unhandled;
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                MarkFlow();
                try { work(); }
                catch (Exception e) { unhandled(e); }
                finally { flow.Value = null; Interlocked.Exchange(ref running, 0); Touch(); }
            }
        }

        // Not inlined, so no local of the caller keeps the mark reachable.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void MarkFlow()
        {
            var mark = new Flow();
            lock (flows) flows.Add(new WeakReference<Flow>(mark));
            flow.Value = mark;
        }

        private void Touch() => Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());

        internal void Post(Action work) { Touch(); queue.Add(work); }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() { Interlocked.Increment(ref operations); Touch(); }

        public override void OperationCompleted() { Interlocked.Decrement(ref operations); Touch(); }

        /// <summary>Runs the function on the UI thread and waits for its result (exceptions come back to the caller).</summary>
        internal T Invoke<T>(Func<T> f)
        {
            if (IsCurrent) return f();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(AnrTimeout)) throw new TimeoutException($"ANR: the UI thread has not answered for {AnrTimeout.TotalSeconds} s");
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>
        /// Nothing queued or running on the UI thread, no async operation pending, no thread-pool work
        /// queued or running, and so for a quiet period (no activity, no completed pool work).
        /// </summary>
        internal bool WaitQuiet(TimeSpan quiet, Stopwatch clock, TimeSpan timeout)
        {
            long quietSince = 0, lastCompleted = -1, seenActivity = -1;
            while (clock.Elapsed < timeout)
            {
                var busyWorkers = BusyWorkers();
                var completed = ThreadPool.CompletedWorkItemCount;
                var activity = Interlocked.Read(ref lastActivity);
                var calm = queue.Count == 0 && Volatile.Read(ref running) == 0 && Volatile.Read(ref operations) <= 0
                    && ThreadPool.PendingWorkItemCount == 0 && busyWorkers <= baseline;
                // Pool work that completes while none of the app's work is pending is a host's own
                // (a test host completes timer work all the time).
                if (!calm || activity != seenActivity || completed != lastCompleted && FlowsPending())
                {
                    quietSince = Stopwatch.GetTimestamp();
                    seenActivity = activity;
                    lastCompleted = completed;
                }
                else if (Stopwatch.GetElapsedTime(quietSince) >= quiet)
                {
                    if (!FlowsPending()) return true;
                    quietSince = Stopwatch.GetTimestamp();
                }
                Thread.Sleep(10);
            }
            return false;
        }

        private static int BusyWorkers()
        {
            ThreadPool.GetAvailableThreads(out var available, out _);
            ThreadPool.GetMaxThreads(out var max, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        /// <summary>Whether work started from the UI thread is still pending (its mark is reachable and recently ran).</summary>
        private bool FlowsPending()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            lock (flows)
            {
                flows.RemoveAll(w => !w.TryGetTarget(out var f) || Stopwatch.GetElapsedTime(f.LastActive) > PendingLimit);
                return flows.Count > 0;
            }
        }
    }
}
