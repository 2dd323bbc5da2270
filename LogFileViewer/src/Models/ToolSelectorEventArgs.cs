using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Carries the tool entry that has just been selected; null when there is none.
    /// </summary>
    public class ToolSelectorEventArgs : EventArgs
    {
        public ToolSelectorEventArgs(ToolEntry selected)
        {
            Selected = selected;
        }

        public ToolEntry Selected { get; private set; }
    }
}
