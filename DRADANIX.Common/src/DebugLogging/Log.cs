namespace DRADANIX.DebugLogging
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The program's debug log. Each entry is one line of time, source and text, written through
    /// System.Diagnostics.Trace, so the program's configuration decides where it goes. Callers on
    /// any thread share one lock, so lines never interleave.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// With no args the format is written as it is, so a message holding braces is safe.
        /// </summary>
        public static void AddEntry(string source, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (_lock)
            {
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}", DateTime.Now, source, text));
            }
        }

        public static void AddException(Exception exception)
        {
            AddEntry(exception.Source, exception.ToString());
        }
    }
}
