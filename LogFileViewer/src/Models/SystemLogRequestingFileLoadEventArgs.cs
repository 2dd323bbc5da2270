using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Asks for the process logs of a chamber around the time of a system log entry.
    /// </summary>
    public class SystemLogRequestingFileLoadEventArgs : EventArgs
    {
        public int Chamber { get; private set; }
        public DateTime Time { get; private set; }

        public SystemLogRequestingFileLoadEventArgs(int chamber, DateTime time)
        {
            Chamber = chamber;
            Time = time;
        }
    }
}
