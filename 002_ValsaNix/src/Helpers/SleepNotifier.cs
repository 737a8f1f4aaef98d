using System;

namespace ValsaNix.Helpers
{
    /// <summary>
    /// Passes the app's sleep on to the listeners of <see cref="OnSleep"/>.
    /// </summary>
    public class SleepNotifier : ISleepNotifier
    {
        public event EventHandler OnSleep;

        public void Sleep()
        {
            OnSleep?.Invoke(this, EventArgs.Empty);
        }
    }
}
