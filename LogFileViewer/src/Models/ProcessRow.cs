/*
 * Holds one timestamped process log row of a given type, with its value list, an optional step and
 * a link to an earlier row. AddSetpoints builds a setpoint list with notifications suppressed and
 * then restarts notification, so the whole batch is flushed at once.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LogFileViewer.Models
{
    public class ProcessRow : INotifyPropertyChanged
    {
        public string Type { get; private set; }
        public List<object> Values { get; private set; }
        public DateTime Time { get; private set; }

        public ProcessRow PreviousSetpoints { get; set; }

        // This may contain fewer fields than the Values list
        public ObservableBindingList<KeyValuePair<ProcessLogField, string>> Setpoints { get; private set; }

        public ProcessStepDataEntry Step { get; private set; }

        public ProcessRow(string type, DateTime time, ProcessStepDataEntry step=null)
        {
            Type = type;
            Time = time;
            
            Values = new List<object>();
            Step = step;
        }
        public void AddSetpoints(IEnumerable<ProcessParameter> parameters)
        {
            // Each call replaces the list; with a null dispatcher it uses the application's
            // dispatcher when one exists.
            Setpoints = new ObservableBindingList<KeyValuePair<ProcessLogField, string>>(null, suppressNotifications:true) {DontLog = true};
            foreach (ProcessParameter processparameter in parameters)
            {
                // Only fields with a setpoint mode are kept, taking their last set value;
                // SetValues must not be empty.
                if (processparameter.Field.SetParType != RunMode.None)
                   Setpoints.Add(new KeyValuePair<ProcessLogField, string>(processparameter.Field, processparameter.SetValues[processparameter.SetValues.Count-1].Value), false);
            }
            // Moves the queued setpoints into the list and raises a single Reset if any were
            // queued.
            Setpoints.RestartNotification();
        }
        
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
