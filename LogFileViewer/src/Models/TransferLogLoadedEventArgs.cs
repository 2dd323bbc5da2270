using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Raised after the transfer log is reloaded. ResetFilters is false when the plots kept their
    /// points.
    /// </summary>
    public class TransferLogLoadedEventArgs : EventArgs
    {
        public bool ResetFilters { get; private set; }

        public TransferLogLoadedEventArgs(bool resetFilters)
        {
            ResetFilters = resetFilters;
        }
    }
}
