namespace LogFileViewer.Models
{
    /// <summary>
    /// The read-write matrix that the decompositions take and return.
    /// </summary>
    public interface IMapackMatrix : IMatrix
    {
    }
}
