// Stands in for the phone's UI (main) thread: one thread that runs a queue of work with its own
// SynchronizationContext, so BeginInvokeOnMainThread, timers, the animation ticker, awaited
// continuations and typed commands all run on it, one at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ZenteTo.Host
{
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        long _lastActivity;
        int _running;
        int _httpInFlight;

        /// <summary>Exceptions that reached the UI thread unhandled (a phone would crash on them).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>Run after each piece of work (the screen uses it to send Appearing/Disappearing).</summary>
        public Action AfterWork { get; set; }

        /// <summary>True while something keeps the UI busy besides queued work (a running animation); called off the UI thread.</summary>
        public Func<bool> Busy { get; set; }

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _thread.Start();
            HttpTracker.Start(this);
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Touch();
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            InvokeAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        public Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);
            return tcs.Task;
        }

        /// <summary>Runs func on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func) => IsCurrent ? func() : InvokeAsync(func).GetAwaiter().GetResult();

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        void Touch() => Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);

        internal void HttpStarted() { Interlocked.Increment(ref _httpInFlight); Touch(); }

        internal void HttpStopped() { Interlocked.Decrement(ref _httpInFlight); Touch(); }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _running, 1);
                try
                {
                    callback(state);
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Errors.Add(ex);
                    Console.Error.WriteLine("[unhandled on UI thread] " + ex);
                }
                Touch();
                Interlocked.Exchange(ref _running, 0);
            }
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do, no HTTP request was open and no animation
        /// ran for <paramref name="quietMs"/> milliseconds, or until maxMs passed. True when idle. The
        /// quiet time also covers the pages' short Task.Delay pauses, which nothing here can see.
        /// </summary>
        public bool WaitIdle(int quietMs = 500, int maxMs = 30000)
        {
            if (IsCurrent)
                throw new InvalidOperationException("WaitIdle cannot run on the UI thread");
            var end = _clock.ElapsedMilliseconds + maxMs;
            while (_clock.ElapsedMilliseconds < end)
            {
                bool busy = _queue.Count > 0 || Volatile.Read(ref _running) == 1 || Volatile.Read(ref _httpInFlight) > 0;
                if (!busy && Busy != null)
                    busy = Busy();
                if (busy)
                    Touch();
                else if (_clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivity) >= quietMs)
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>Device.StartTimer: calls back on this thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Counts HTTP requests in flight from this process, so waiting for idle also waits for the network.</summary>
    sealed class HttpTracker : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly object Gate = new object();
        static HttpTracker _instance;
        readonly List<UiThread> _threads = new List<UiThread>();

        internal static void Start(UiThread ui)
        {
            lock (Gate)
            {
                if (_instance == null)
                {
                    _instance = new HttpTracker();
                    DiagnosticListener.AllListeners.Subscribe(_instance);
                }
                _instance._threads.Add(ui);
            }
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                foreach (var t in _threads) t.HttpStarted();
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                foreach (var t in _threads) t.HttpStopped();
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
