/*
 * Pairs a Sleep call with an OnSleep event, so code can request sleep and observe it.
 */
using System;

namespace ValsaNix.Helpers
{
    public interface ISleepNotifier
    {
        event EventHandler OnSleep;

        void Sleep();
    }
}
