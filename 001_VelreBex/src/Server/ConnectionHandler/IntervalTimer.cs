/*
 * Raises OnFire repeatedly at Interval, one minute by default, using System.Timers.Timer, until
 * Stop or Dispose drops the timer.
 */
using System;
using System.Timers;

namespace VelreBex.Server.ConnectionHandler
{
    public sealed class IntervalTimer : IFireEvent, IDisposable
    {
        public event EventHandler<FireEventArgs> OnFire;

        public TimeSpan Interval
        {
            get => interval;
            // A running timer picks up the new interval at once; otherwise it takes effect at the
            // next Start.
            set
            {
                interval = value;
                if (timer != null)
                {
                    timer.Interval = interval.TotalMilliseconds;
                }
            }
        }

        private TimeSpan interval = new TimeSpan(minutes: 1, seconds: 0, hours: 0);

        private Timer timer;

        public void Start()
        {
            // Restarting replaces any existing timer, which resets the countdown.
            timer?.Stop();
            // The default one-minute interval gives 60000 ms here.
            timer = new Timer(Interval.TotalMilliseconds);
            timer.Elapsed += TimerElapsed;
            timer.Start();
        }

        public void Stop()
        {
            timer?.Stop();
            timer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void TimerElapsed(object sender, ElapsedEventArgs args)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so OnFire handlers run
            // off the UI thread.
            OnFire?.Invoke(this, new FireEventArgs());
        }
    }
}
