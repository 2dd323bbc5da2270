/*
 * A process log field built from a name and run mode, passing "%.1f" and an empty string to its
 * base.
 */
using System.Windows;
using System.Windows.Threading;

namespace LogFileViewer.Models
{
    public class ComputedField : ProcessLogField
    {
        public ComputedField(string name, RunMode mode) : 
            base(name, "%.1f", string.Empty)
        {
            ReadParType = mode;
        }
    }
}
