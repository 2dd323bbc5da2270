namespace LogFileViewer.Models
{
    /// <summary>
    /// A note attached to a plotted parameter. Runs hand their list of these to the graphs along
    /// with each plotted parameter; the graphs draw text parameters as line annotations.
    /// </summary>
    public class GraphAnnotation
    {
    }
}
