using System.Collections.Generic;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The statistics of one parameter, one entry for each analysed step instance in run order.
    /// </summary>
    public class StatisticalAnalysisParameter : List<StatisticalAnalysisInstance>
    {
    }
}
