/*
 * Builds a process parameter around a new ComputedField with the same name and mode, an empty
 * string and the step number.
 */
using System.Windows;
using System.Windows.Threading;

namespace LogFileViewer.Models
{
    public class ComputedParameter : ProcessParameter
    {
        public ComputedParameter(Dispatcher dispatcher, string name, RunMode mode, int stepNo)
            : base(dispatcher, new ComputedField(name, mode), string.Empty, stepNo)
        {
        }
    }
}
