using System;
using DRADANIX.ParameterModels.Models;

namespace LogFileViewer.Models
{
    /// <summary>
    /// One configured tool entry: a name and a log directory, each wrapped in a parameter model so
    /// the values can be edited. The properties are set once in the constructor and never replaced.
    /// </summary>
    public class ToolEntry
    {
        /// <summary>
        /// Gets or sets a value indicating whether [editable].
        /// </summary>
        /// <value><c>true</c> if [editable]; otherwise, <c>false</c>.</value>
        public BooleanParameterModel Editable { get; private set; }

        /// <summary>
        /// Gets or sets the name of the tool.
        /// </summary>
        /// <value>The name of the tool.</value>
        public StringParameterModel ToolName { get; private set; }

        /// <summary>
        /// Gets or sets the name of the directory.
        /// </summary>
        /// <value>The name of the directory.</value>
        public StringParameterModel DirectoryName { get; private set; }

        public ToolEntry(String name, String directory)
        {
            this.ToolName = new StringParameterModel(name, false);
            this.DirectoryName = new StringParameterModel(directory, false);
            // Every new entry starts as editable.
            this.Editable = new BooleanParameterModel(true, false);
        }


        public override string ToString()
        {
            // The display text is the tool name.
            return this.ToolName.Value;
        }
    }
}
