// Stand-in for the phone: the app's one UI thread, and how the phone knows the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StubDevice
{
    /// <summary>One UI thread that runs posted work in order, as the phone's main looper does.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> m_queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread m_thread;
        int m_busy;

        public UiThread()
        {
            m_thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            m_thread.Start();
        }

        public bool IsBusy => m_queue.Count > 0 || Volatile.Read(ref m_busy) > 0;

        public event Action<Exception> Crashed;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in m_queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref m_busy);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    Interlocked.Decrement(ref m_busy);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // once the phone is off, the app's late work has nowhere to run
            if (!m_queue.IsAddingCompleted)
            {
                try { m_queue.Add((d, state)); }
                catch (InvalidOperationException) { }
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == m_thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Returns this same instance, where the base SynchronizationContext returns a new plain
        /// context.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public void Stop() => m_queue.CompleteAdding();
    }

    /// <summary>Counts the app's HTTP requests in flight, from the HTTP handler's diagnostic events.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int s_inFlight;
        static IDisposable s_subscription;

        public static int InFlight => Volatile.Read(ref s_inFlight);

        public static void Start()
        {
            if (s_subscription == null)
                s_subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref s_inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref s_inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
