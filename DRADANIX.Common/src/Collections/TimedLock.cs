namespace DRADANIX.Common.Collections
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// When used with using statement, uses <see cref="Monitor.TryEnter(object,TimeSpan)"/> to wait
    /// for the object lock and generates a LockTimeoutException exception if unable to acquire the lock.
    /// </summary>
    public class TimedLock : IDisposable
    {
        private object target;

        public static TimedLock Lock(object o)
        {
            // Waits 10 seconds by default.
            return Lock(o, TimeSpan.FromSeconds(10));
        }

        public static TimedLock Lock(object o, TimeSpan timeout)
        {
            TimedLock tl = new TimedLock(o);
            if (!Monitor.TryEnter(o, timeout))
            {
                // Prevent finalizer being promoted to Gen 1
                GC.SuppressFinalize(tl);
                throw new LockTimeoutException();
            }

            return tl;
        }

        private TimedLock(object o)
        {
            this.target = o;
        }

        public void Dispose()
        {
            // Must run on the thread that acquired the lock. A second Dispose throws because the
            // monitor is no longer held.
            Monitor.Exit(this.target);
            GC.SuppressFinalize(this);
        }

        ~TimedLock()
        {
            Debug.Fail("Undisposed lock");
        }
    }

    public class LockTimeoutException : Exception
    {
        public LockTimeoutException()
            : base("Timeout waiting for lock")
        {
        }
    }
}
