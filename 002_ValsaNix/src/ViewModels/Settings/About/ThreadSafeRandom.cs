/*
 * Gives each thread its own lazily created Random, seeded from the tick count and thread id so
 * threads started together get different seeds.
 */
using System;

namespace ValsaNix.ViewModels.Settings.About
{
    public static class ThreadSafeRandom
    {
        [ThreadStatic]
        private static Random local;

        public static Random ThisThreadsRandom
        {
            get { return local ?? (local = new Random(Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId)); }
        }
    }
}
