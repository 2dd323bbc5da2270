/*
 * Declares an axis contract: sync and zero-fixing flags, reinitialisation, and a default-zoom
 * check.
 */
using OxyPlot;

namespace LogFileViewer.Models
{
    public interface ExtAxisInterface
    {
        bool Sync { get; set; }
        bool FixedAtZero { get; set; }
        void ReinitialiseAxis();
        bool IsDefaultZoom { get; }
    }
}
