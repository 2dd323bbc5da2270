using System;
using System.Collections.Generic;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The field layout a 'C' line defines for the lines after it. Index 4 is 'C', 5 the step time
    /// unit ('m' milliseconds, 'h' hundredths of a second, anything else seconds), 6–10 the seconds
    /// after the file date (not read), and from 11 one space-separated definition per field, in the
    /// order the step and data lines carry their values. A definition is
    /// "Name,Format,ReadModes,SetModes": the name with '_' for spaces, a printf-style display
    /// format, and the run modes in which the value is read and set, as hexadecimal RunMode bits.
    /// For example, "0000Ch00000RF_Power,%.1f,3,3 Pressure,%.2f,3,0" gives hundredths of a
    /// second and the fields "RF Power" and "Pressure"; ProcessRun adds the step time itself.
    /// </summary>
    public class ProcessLogFields
    {
        /// <summary>
        /// The index database stores the 'C' line itself, so a layout from the cache is read the
        /// same way as one from the file.
        /// </summary>
        public ProcessLogFields(int line, string text, long position, bool fromCache)
        {
            Text = text;
            Position = position;
            Fields = new List<ProcessLogField>();

            if (text.Length > 5)
                TimeUnit = text[5] == 'm' ? StepTimeUnit.Milliseconds : text[5] == 'h' ? StepTimeUnit.HundredthsSec : StepTimeUnit.Secs;
            if (text.Length > 11)
            {
                foreach (string definition in text.Substring(11).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = definition.Split(',');
                    Fields.Add(new ProcessLogField(parts[0].Replace('_', ' '), parts.Length > 1 ? parts[1] : string.Empty, definition));
                }
            }
        }

        public string Text { get; private set; }
        public long Position { get; private set; }
        public StepTimeUnit TimeUnit { get; private set; }
        public List<ProcessLogField> Fields { get; private set; }
    }
}
