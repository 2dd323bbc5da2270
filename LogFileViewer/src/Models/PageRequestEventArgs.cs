using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Asks the main window to show one of its pages, with the entry the page should show.
    /// </summary>
    public class PageRequestEventArgs : EventArgs
    {
        public enum PageRequest
        {
            SystemLogs,
            ProcessLogs,
            DataPage,
            GraphPage,
            StatisticsPage
        }

        public PageRequest Request { get; private set; }

        /// <summary>
        /// The recipe or step to show, or null.
        /// </summary>
        public object Payload { get; private set; }

        public PageRequestEventArgs(PageRequest request, object payload)
        {
            Request = request;
            Payload = payload;
        }
    }
}
