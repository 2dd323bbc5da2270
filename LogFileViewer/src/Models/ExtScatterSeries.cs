using OxyPlot.Series;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The scatter series of the transfer-log and statistics plots. Each point carries its entry in
    /// its Tag, so a click on a point can select the entry it came from.
    /// </summary>
    public class ExtScatterSeries : ScatterSeries
    {
    }
}
