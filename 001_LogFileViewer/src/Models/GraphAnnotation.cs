using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// A text marked on the graphs at a time of the run, e.g. the new value of a text parameter.
    /// </summary>
    public class GraphAnnotation
    {
        public DateTime Time { get; private set; }
        public string Text { get; private set; }

        public GraphAnnotation(DateTime time, string text)
        {
            Time = time;
            Text = text;
        }
    }
}
