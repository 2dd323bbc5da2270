/*
 * Reports whether another process holds a named system mutex. The static constructor tries to open
 * it once, and IsRunning retries the open if that failed. It then waits with a zero timeout: if it
 * gets the mutex it releases it at once and reports not running; if not, the holder is running.
 */
using System;
using System.Threading;

namespace DRADANIX.Common.Utilities
{
    public static class FrontEnd
    {
        private const string FrontEndMutex = @"AutoMatchUtilHostOK";
        private static Mutex _hostMutex;

        static FrontEnd()
        {
            GetMutex();
        }

        private static bool GetMutex()
        {
            // Once opened, the handle is kept for the life of the process.
            if (_hostMutex != null) return true;
            try
            {
                _hostMutex = Mutex.OpenExisting(FrontEndMutex);
            } catch (Exception) 
            {
                // Any failure to open, such as the mutex not existing, means not running.
                return false;
            }
            return true;
        }

        public static bool IsRunning()
        {
            bool res = GetMutex();
            if (res)
            {
                try
                {
                    // A zero timeout makes this a poll that never blocks.
                    res = _hostMutex.WaitOne(0, false);
                    if (res) _hostMutex.ReleaseMutex();
                    res = !res;
                }
                catch (AbandonedMutexException)
                {
                    // The host ended without releasing it, so this wait now owns it: not running.
                    _hostMutex.ReleaseMutex();
                    res = false;
                }
                catch // don't really care at this point, could be already released
                {
                    res = false;
                }
            }
            return res;
        }
    }
}
