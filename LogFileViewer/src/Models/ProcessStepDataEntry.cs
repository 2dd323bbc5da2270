/*
 * Represents one process step line of a log file, built either by parsing the raw line text or by
 * copying a stored step record. The parsing constructor hands the text to DecodeMS, which reads
 * fixed positions and space-separated fields to set the entry type, step name, step number and
 * step duration, and hashes part of the line. CreateStep fills the same state directly from a
 * ProcessLogStep without parsing, keeping only the hash string it is given. The MD5 property turns
 * a computed hash into text on first read and caches it, so copies and stored steps can carry just
 * the string.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Data;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using DRADANIX.DebugLogging;
using System.Data.SQLite;

namespace LogFileViewer.Models
{
    public class ProcessStepDataEntry : ProcessLogEntry
    {
        /// <summary>
        /// Used by CreateStep's object initializer, which assigns every field itself instead of
        /// parsing a line.
        /// </summary>
        protected ProcessStepDataEntry() { }

        public ProcessStepDataEntry(ProcessLogEntry parent, ProcessLogFields fields, DateTime startDate, string filename, int line, long position, string data) : base(fields, startDate, filename, line, position, data, parent)
        {
            // When no field configuration is given, bare durations are read as whole seconds.
            DecodeMS(data, fields == null ? StepTimeUnit.Secs : fields.TimeUnit);
        }

        public ProcessStepDataEntry(ProcessStepDataEntry toCopy) : base(toCopy)
        {
            StepName = toCopy.StepName;
            _stepNumber = toCopy._stepNumber;
            _stepSeconds = toCopy._stepSeconds;
            // Read through the MD5 property so a hash computed but not yet formatted is carried
            // over as text; the raw bytes are not copied.
            _md5AsString = toCopy.MD5;
        }

        public static ProcessStepDataEntry CreateStep(ProcessLogStep step, ProcessLogFields configuration, ProcessLogEntry parent)
        {
            TimeSpan actualLength = TimeSpan.FromSeconds(step.ActualLength);
            TimeSpan stepSeconds = TimeSpan.FromSeconds(step.StepSeconds);
            
            // StartDate is the calendar day of LogTime and EndTime adds the recorded length; for
            // example a 90-second step logged at 10:00:00 ends at 10:01:30.
            var s = new ProcessStepDataEntry()
            {
                StartLine = (int)step.Line,
                Position = step.Position,
                EntryType = (LogEntryType)step.EntryType,
                LogTime = step.LogTime,
                StartDate = step.LogTime.Date,
                EndTime = step.LogTime + actualLength,
                ActualLength = actualLength,
                Text = step.Text,
                SearchText = step.Text,
                Filename = step.Filename,
                Fields = configuration,
                StepName = step.Text,
                _stepNumber = step.StepNumber,
                _stepSeconds = stepSeconds,
                _md5AsString = step.MD5
            };
            // Parent is set after the initializer, on the fully built entry.
            s.SetParent(parent);
            return s;
        }

        int _stepNumber;
        TimeSpan _stepSeconds;
        /// <summary>
        /// Filled only by DecodeMS; entries from CreateStep keep it null and rely on _md5AsString.
        /// </summary>
        byte[] _md5;

        string _md5AsString = null;

        /// <summary>
        /// Scales the value to milliseconds, then splits it into hours, minutes, seconds and
        /// milliseconds. Example for HundredthsSec with 372550: 3725500 ms gives 1 h, leaving
        /// 125500, which gives 2 min, leaving 5500, which gives 5 s and 500 ms, so 01:02:05.500.
        /// </summary>
        TimeSpan DecodeTimeSpan(StepTimeUnit unit, long value)
        {
            long tsUnits = value;

            switch (unit)
            {
                case StepTimeUnit.Milliseconds:
                    break;
                case StepTimeUnit.HundredthsSec:
                    tsUnits *= 10;
                    break;
                // Seconds and any other unit are treated as seconds.
                default:
                    tsUnits *= 1000;
                    break;
            }

            long tsHours = tsUnits / 3600000;
            tsUnits -= (tsHours * 3600000);

            long tsMinutes = tsUnits / 60000;
            tsUnits -= (tsMinutes * 60000);

            long tsSeconds = tsUnits / 1000;
            tsUnits -= (tsSeconds * 1000);

            TimeSpan ts = new TimeSpan(0, (int)tsHours, (int)tsMinutes, (int)tsSeconds, (int)tsUnits);
            return ts;
        }

        /// <summary>
        /// Any exception from the index arithmetic or number conversions is published and
        /// swallowed, leaving whichever fields were set before it.
        /// </summary>
        private void DecodeMS(string data, StepTimeUnit unit)
        {
            try
            {
                bool bMultiStep = false;
                int nSecondBreak;
                int nLastBreak;
                string stepmilli;
                long l_step;
                TimeSpan ts_out;
                byte[] array;
                int i;
                string stepInfo;
                string[] parts;
                int mode_field = -1;

                if (data.Length < 5)
                {
                    Log.AddEntry("Process Step Log Entry", "Data too short to contain type - {0}", data);
                    return;
                }

                // A lowercase letter at index 5 selects the type only when index 4 is not 'E';
                // both branches below then take the step name from index 11.
                if (data[4] == 'E')
                {
                    // run end (multiple step)
                    EntryType = LogEntryType.Endpoint;
                    bMultiStep = true;
                }
                else if (data.Length < 6)
                {
                    Log.AddEntry("Process Step Log Entry", "Data too short to contain type 2 - {0}", data);
                }
                else
                {
                    switch (data[5])
                    {
                        // leak check
                        case 'l':
                            EntryType = LogEntryType.LeakCheck;
                            break;

                        // mass flow test
                        case 'f':
                            EntryType = LogEntryType.MassFlow;
                            break;

                        // automatic
                        case 'a':
                            EntryType = LogEntryType.Automatic;
                            bMultiStep = true;
                            break;

                        // manual
                        case 'm':
                            EntryType = LogEntryType.ProcessStep;
                            bMultiStep = true;
                            break;

                        // clean
                        case 'c':
                            EntryType = LogEntryType.Clean;
                            bMultiStep = true;
                            break;

                        // general step

                        case 'g':
                            EntryType = LogEntryType.GeneralStep;
                            bMultiStep = true;
                            break;

                        case 'z':
                            EntryType = LogEntryType.PumpTest;
                            break;
                        case 'v':
                            EntryType = LogEntryType.MFVTest;
                            break;

                        default:
                            break;
                    }
                }

                // Types marked multi-step here look for the end of the name starting at index 6;
                // the other branch starts at index 11.
                if (bMultiStep)
                {
                    nSecondBreak = data.IndexOf(' ', 6);
                    StepName = data.Substring(11, nSecondBreak - 11);
                    nLastBreak = data.IndexOf(' ', nSecondBreak + 1);
                    // The substring keeps its leading space, which the integer conversion accepts
                    // as whitespace.
                    _stepNumber = Convert.ToInt32(data.Substring(nSecondBreak, nLastBreak - nSecondBreak));

                    // get the step_seconds
                    nSecondBreak = data.IndexOf(' ', nLastBreak + 1);
                    stepmilli = data.Substring(nLastBreak, nSecondBreak - nLastBreak);

                    // A value with a colon is read as a time of day style span and a parse failure
                    // leaves zero; otherwise it is a count in the configured unit.
                    if (stepmilli.Contains(":"))
                    {
                        TimeSpan.TryParse(stepmilli, out ts_out);
                        _stepSeconds = ts_out;
                        l_step = (long)_stepSeconds.TotalSeconds;
                    }
                    else
                    {
                        l_step = Convert.ToInt64(stepmilli);
                        _stepSeconds = DecodeTimeSpan(unit, l_step);
                    }

                    this.Text = StepName.Replace('_', ' ');
                    // Automatic, Manual and Clean end up as ProcessStep; only Endpoint and
                    // GeneralStep keep their decoded type.
                    if (this.EntryType != LogEntryType.Endpoint && this.EntryType != LogEntryType.GeneralStep)
                        this.EntryType = LogEntryType.ProcessStep;
                }
                else
                {
                    nSecondBreak = data.IndexOf(' ', 11);
                    StepName = data.Substring(11, nSecondBreak - 11).Replace("_", " ").Trim();
                    nLastBreak = data.IndexOf(' ', nSecondBreak + 1);
                    _stepNumber = Convert.ToInt32(data.Substring(nSecondBreak, nLastBreak - nSecondBreak));

                    // get the step_seconds
                    nSecondBreak = data.IndexOf(' ', nLastBreak + 1);
                    stepmilli = data.Substring(nLastBreak, nSecondBreak - nLastBreak);

                    if (stepmilli.Contains(":"))
                    {
                        TimeSpan.TryParse(stepmilli, out ts_out);
                        _stepSeconds = ts_out;
                        l_step = (long)_stepSeconds.TotalSeconds;
                    }
                    else
                    {
                        l_step = Convert.ToInt64(stepmilli);
                        _stepSeconds = DecodeTimeSpan(unit, l_step);
                    }

                    // Text is chosen before the type is overwritten below, so a step named Manual
                    // shows the description of the type decoded from index 5, such as LeakCheck.
                    if (String.Compare(StepName, "Manual", true) == 0)
                        this.Text = EnumHumanifier.GetEnumValueDescription(EntryType);
                    else
                        this.Text = StepName.Replace('_', ' ');

                    if (this.EntryType != LogEntryType.PumpTest)
                        this.EntryType = LogEntryType.ProcessStep;
                }

                // Skips the step name and step number, then hashes the remaining fields without
                // the last space-separated one.
                nSecondBreak = data.IndexOf(' ', 11);
                nSecondBreak = data.IndexOf(' ', nSecondBreak + 1);
                stepInfo = data.Substring(nSecondBreak).Trim();
                nLastBreak = stepInfo.LastIndexOf(' ');
                array = new UTF8Encoding().GetBytes(stepInfo.Substring(0, nLastBreak));
                _md5 = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(array);

                // maybe append the mode to the text
                if (EntryType == LogEntryType.PumpTest)
                {
                    // parts[0] is the step name and the configured field index is offset by five
                    // tokens, so the field at position 2 is read from parts[7].
                    parts = data.Substring(11).Split(' ');

                    for (i = 0; Fields != null && i < Fields.Fields.Count; i++)
                    {
                        if (String.Compare(Fields.Fields[i].Name, "Process Mode", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            mode_field = i;
                            break;
                        }
                    }

                    if (mode_field != -1)
                        this.Text = String.Format("{0} - {1}", this.Text, parts[5 + mode_field].Replace('_', ' ').Trim());
                }

                // Search matches the final display text, including any mode suffix.
                this.SearchText = Text;
            }
            catch (Exception E)
            {
                ExceptionManager.Publish(E);
            }
        }

        #region Public properties
        public string StepName { get; private set; }
        public override string StepNumber { get { return _stepNumber.ToString(); } }
        public override string StepSeconds { get { return _stepSeconds.ToString(); } }
        /// <summary>
        /// Formats as dash-separated hex pairs on first read and caches the result.
        /// </summary>
        public string MD5
        {
            get
            {
                if (_md5AsString == null && _md5 != null)
                    _md5AsString = BitConverter.ToString(_md5);

                return _md5AsString;
            }
        }
        #endregion

        #region Public methods
        public int GetStepNumber()
        {
            return _stepNumber;
        }
        public long GetStepSeconds()
        {
            // Fractions of a second are dropped by the cast, so 01:02:05.500 returns 3725.
            return (long)_stepSeconds.TotalSeconds;
        }
        #endregion
    }
}
