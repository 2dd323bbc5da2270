using System;
using System.Collections.Generic;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The parameters of a run, in field order, so index i is column i of every ProcessRow.
    /// </summary>
    public class ProcessParameterList : List<ProcessParameter>
    {
        /// <summary>
        /// The first parameter with the field name, ignoring case, or null.
        /// </summary>
        public ProcessParameter GetParameter(string name)
        {
            return Find(p => string.Compare(p.Field.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
