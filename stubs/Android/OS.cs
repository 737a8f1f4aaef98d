// Stand-in for Android (Mono.Android): Android.OS, with a main-thread queue that is pumped deterministically.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The API level of the stand-in device; settable so that older devices can be played.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.O;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int GetInt(string key)
        {
            return this.values.TryGetValue(key, out var value) && value is int number ? number : 0;
        }

        public float GetFloat(string key)
        {
            return this.values.TryGetValue(key, out var value) && value is float number ? number : 0f;
        }

        public string GetString(string key)
        {
            return this.values.TryGetValue(key, out var value) ? value as string : null;
        }

        public void PutInt(string key, int value)
        {
            this.values[key] = value;
        }

        public void PutFloat(string key, float value)
        {
            this.values[key] = value;
        }

        public void PutString(string key, string value)
        {
            this.values[key] = value;
        }
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>
        /// The shared storage of the stand-in device: a folder under the local application data.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "sdcard"));
    }

    /// <summary>
    /// Milliseconds since the process started; the source can be replaced to drive time-based code.
    /// </summary>
    public static class SystemClock
    {
        private static readonly Stopwatch Watch = Stopwatch.StartNew();

        public static Func<long> Source { get; set; } = () => Watch.ElapsedMilliseconds;

        public static long UptimeMillis()
        {
            return Source();
        }
    }

    /// <summary>
    /// The message queue of a thread. Only the main looper exists; nothing runs it by itself: the
    /// host pumps it with <see cref="RunPending"/> or <see cref="RunUntil"/>.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly List<(long Due, long Order, Action Action)> queue = new List<(long, long, Action)>();
        private long order;

        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// The thread that pumps the queue; null until <see cref="PrepareMainLooper"/> is called.
        /// </summary>
        public System.Threading.Thread Thread { get; private set; }

        /// <summary>
        /// Raised each time the queue has no due work left after a pump.
        /// </summary>
        public event EventHandler Idle;

        public static void PrepareMainLooper()
        {
            MainLooper.Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        public bool IsCurrentThread => this.Thread == null || this.Thread == System.Threading.Thread.CurrentThread;

        public void Post(Action action, long delayMillis = 0)
        {
            lock (this.queue)
            {
                this.queue.Add((SystemClock.UptimeMillis() + delayMillis, this.order++, action));
                Monitor.PulseAll(this.queue);
            }
        }

        /// <summary>
        /// Runs the messages that are due and were posted before this call, in order, then raises
        /// <see cref="Idle"/>; messages they post wait for the next call. Returns the number run.
        /// </summary>
        public int RunPending()
        {
            long last;
            lock (this.queue)
            {
                last = this.order;
            }

            var count = 0;
            while (this.TakeDue(last, out var action))
            {
                action();
                count++;
            }

            this.Idle?.Invoke(this, EventArgs.Empty);
            return count;
        }

        /// <summary>
        /// Pumps the queue until the condition holds or the timeout passes; returns the condition.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                this.RunPending();
                if (condition())
                {
                    return true;
                }

                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }

                lock (this.queue)
                {
                    if (!this.HasDue())
                    {
                        Monitor.Wait(this.queue, left < TimeSpan.FromMilliseconds(10) ? left : TimeSpan.FromMilliseconds(10));
                    }
                }
            }
        }

        private bool HasDue()
        {
            var now = SystemClock.UptimeMillis();
            return this.queue.Exists(message => message.Due <= now);
        }

        private bool TakeDue(long before, out Action action)
        {
            lock (this.queue)
            {
                var now = SystemClock.UptimeMillis();
                var index = -1;
                for (var i = 0; i < this.queue.Count; i++)
                {
                    var message = this.queue[i];
                    if (message.Due <= now && message.Order < before && (index < 0 || message.Due < this.queue[index].Due
                        || (message.Due == this.queue[index].Due && message.Order < this.queue[index].Order)))
                    {
                        index = i;
                    }
                }

                action = index < 0 ? null : this.queue[index].Action;
                if (index >= 0)
                {
                    this.queue.RemoveAt(index);
                }

                return index >= 0;
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                this.looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (this.looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    this.looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Delivers messages to its callback on the main looper.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Action<Message> handler;

        /// <summary>
        /// A handler of the current (main) looper without a callback: messages sent to it are dropped.
        /// </summary>
        public Handler()
            : this(message => { })
        {
        }

        public Handler(Action<Message> handler)
        {
            this.handler = handler;
        }

        internal void Dispatch(Message message)
        {
            Looper.MainLooper.Post(() => this.handler(message));
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        internal Message(Handler target)
        {
            this.Target = target;
        }

        public Handler Target { get; }

        public Bundle Data { get; set; } = new Bundle();

        public Java.Lang.Object Obj { get; set; }

        public void SendToTarget()
        {
            this.Target.Dispatch(this);
        }
    }

    /// <summary>
    /// Results sent to it reach <see cref="OnReceiveResult"/>: on the main looper when it has a handler, else at once.
    /// </summary>
    public class ResultReceiver : Java.Lang.Object, IParcelable
    {
        public ResultReceiver(Handler handler)
        {
            this.Handler = handler;
        }

        public Handler Handler { get; }

        public void Send(int resultCode, Bundle resultData)
        {
            if (this.Handler == null)
            {
                this.OnReceiveResult(resultCode, resultData);
                return;
            }

            Looper.MainLooper.Post(() => this.OnReceiveResult(resultCode, resultData));
        }

        protected virtual void OnReceiveResult(int resultCode, Bundle resultData)
        {
        }
    }
}
