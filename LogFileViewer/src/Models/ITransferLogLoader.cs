/*
 * Declares loading transfer log entries between two times and checking whether any records exist.
 */
using System;
using System.Collections.Generic;

namespace LogFileViewer.Models
{
    public interface ITransferLogLoader
    {
        IEnumerable<TransferLogEntry> Load(DateTime start, DateTime end);

        bool AnyRecords();
    }
}
