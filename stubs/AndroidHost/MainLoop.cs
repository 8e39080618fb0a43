// Stand-in for the Android device (not an Android type): the app's one main thread. A dedicated thread runs queued
// work in order (its SynchronizationContext is this, so awaits in UI code come back to it); delayed posts wait on a
// timer. Tests and the console wait until it is idle: nothing queued or running, no async void handler in flight,
// no delayed post due soon, no HTTP request of the app waiting on the server. An exception escaping main-thread work is what crashes the app on a device: it is
// recorded, and WaitUntilIdle throws it.
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Android.Net;

namespace AndroidHost
{
    public sealed class MainLoop : SynchronizationContext
    {
        /// <summary>Delayed posts due within this many milliseconds keep the thread from being idle.</summary>
        public const long IdleHorizonMillis = 3000;

        private readonly object _gate = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<Exception> _crashes = new List<Exception>();
        private readonly Thread _thread;
        private int _running;
        private int _operations;
        private int _delayedSoon;
        private long _lastBusyTicks;

        /// <summary>Pool threads the process keeps busy before the app starts (a test runner's channel, a server's
        /// accept loop): they never end, so only threads above this count are the app's background work.</summary>
        private readonly int _busyPoolThreadsBefore;

        public MainLoop()
        {
            _busyPoolThreadsBefore = BusyPoolThreads();
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Called with each crash as it happens (the console prints it).</summary>
        public event Action<Exception> Crashed;

        public void Enqueue(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                _lastBusyTicks = Environment.TickCount64;
                Monitor.Pulse(_gate);
            }
        }

        public void EnqueueDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
            {
                Enqueue(action);
                return;
            }

            var soon = delayMillis <= IdleHorizonMillis;
            if (soon)
            {
                Interlocked.Increment(ref _delayedSoon);
            }

            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Enqueue(action);
                if (soon)
                {
                    Interlocked.Decrement(ref _delayedSoon);
                }
            }, null, delayMillis, Timeout.Infinite);
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception comes back to the caller.</summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }

            return result;
        }

        public bool IsIdle
        {
            get
            {
                lock (_gate)
                {
                    return _queue.Count == 0 && _running == 0 && Volatile.Read(ref _operations) == 0 && Volatile.Read(ref _delayedSoon) == 0;
                }
            }
        }

        /// <summary>Waits until the main thread has been idle, and no pool thread busy nor HTTP request of the app in
        /// flight, for a short quiet spell (background work may still post back in it); throws a recorded crash, or
        /// TimeoutException.</summary>
        public void WaitUntilIdle(int timeoutMillis = 30000)
        {
            if (IsCurrent)
            {
                throw new InvalidOperationException("WaitUntilIdle on the main thread would wait forever.");
            }

            var end = Environment.TickCount64 + timeoutMillis;
            while (true)
            {
                ThrowCrash();
                if (IsIdle && NoBackgroundWork() && Environment.TickCount64 - Interlocked.Read(ref _lastBusyTicks) >= 60)
                {
                    Thread.Sleep(20);
                    if (IsIdle && NoBackgroundWork())
                    {
                        ThrowCrash();
                        return;
                    }
                }

                if (Environment.TickCount64 > end)
                {
                    throw new TimeoutException("The main thread did not become idle within " + timeoutMillis + " ms (queued " + _queue.Count + ", running " + _running + ", async operations " + _operations + ", delayed posts due soon " + _delayedSoon + ", busy pool threads " + BusyPoolThreads() + " of " + _busyPoolThreadsBefore + " before the start, HTTP requests " + AndroidClientHandler.RequestsInFlight + ").");
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>Waits until the condition, checked on the main thread whenever it is idle, holds (for work that
        /// waits on a timer or the network without holding a thread); throws TimeoutException.</summary>
        public void WaitFor(Func<bool> condition, int timeoutMillis = 30000)
        {
            var end = Environment.TickCount64 + timeoutMillis;
            while (true)
            {
                WaitUntilIdle((int)Math.Max(1, end - Environment.TickCount64));
                if (Invoke(condition))
                {
                    return;
                }

                if (Environment.TickCount64 > end)
                {
                    throw new TimeoutException("The condition did not come true within " + timeoutMillis + " ms.");
                }

                Thread.Sleep(25);
            }
        }

        private bool NoBackgroundWork()
        {
            return BusyPoolThreads() <= _busyPoolThreadsBefore && AndroidClientHandler.RequestsInFlight == 0;
        }

        private static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0) + (int)Math.Min(ThreadPool.PendingWorkItemCount, int.MaxValue);
        }

        /// <summary>Takes the crashes recorded so far.</summary>
        public IReadOnlyList<Exception> TakeCrashes()
        {
            lock (_crashes)
            {
                var list = _crashes.ToArray();
                _crashes.Clear();
                return list;
            }
        }

        private void ThrowCrash()
        {
            var crashes = TakeCrashes();
            if (crashes.Count > 0)
            {
                throw new AggregateException("The app crashed on the main thread.", crashes);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            Interlocked.Exchange(ref _lastBusyTicks, Environment.TickCount64);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (_gate)
                {
                    while (_queue.Count == 0)
                    {
                        Monitor.Wait(_gate);
                    }

                    action = _queue.Dequeue();
                    _running = 1;
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (_crashes)
                    {
                        _crashes.Add(e);
                    }

                    Crashed?.Invoke(e);
                }
                finally
                {
                    lock (_gate)
                    {
                        _running = 0;
                        _lastBusyTicks = Environment.TickCount64;
                    }
                }
            }
        }
    }
}
