using System;
using System.ComponentModel;
using LogFileViewer.Helpers;

namespace LogFileViewer.Models
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the application's UI thread and waits until it finishes. If there is
        /// no current Application or no action, nothing runs.
        /// </summary>
        public static void Invoke(this object sender, Action perform)
        {
            if (System.Windows.Application.Current == null || perform == null)
            {
                return;
            }

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            // When already on the UI thread, the action runs directly, because a blocking Invoke
            // is not needed there.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(perform);
                return;
            }
            perform();
        }

        /// <summary>
        /// Raises the event on the UI thread, so bindings are updated from the thread that owns
        /// them.
        /// </summary>
        public static void NotifyPropertyChanged(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (System.Windows.Application.Current == null || handler == null)
            {
                return;
            }

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => handler(sender, new PropertyChangedEventArgs(propertyName))));
                return;
            }
            handler(sender, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One request to load a recipe step, with its read options.
    /// </summary>
    public class LoadRecord
    {
        public ProcessLogEntry Recipe { get; private set; }

        public ProcessStepDataEntry Step { get; private set; }

        public bool MultiStep { get; private set;}

        public bool ContinuousRead { get; private set;  }

        public LoadRecord(ProcessLogEntry recipe, ProcessStepDataEntry step, bool multiStep, bool continuousRead)
        {
            Recipe = recipe;
            Step = step;
            MultiStep = multiStep;
            ContinuousRead = continuousRead;
        }

        /// <summary>
        /// Recipe and Step are compared by reference, not by content. Two records are equal only if
        /// they point to the same objects and both flags match.
        /// </summary>
        public override bool Equals(object obj)
        {
            LoadRecord record = obj as LoadRecord;

            if (record == null ||
                record.Recipe != this.Recipe ||
                record.Step != this.Step ||
                record.MultiStep     != this.MultiStep ||
                record.ContinuousRead != this.ContinuousRead)
            {
                return false;
            }

            return true;
        }
    }
}
