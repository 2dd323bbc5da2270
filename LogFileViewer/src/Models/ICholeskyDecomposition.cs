/*
 * Declares a Cholesky decomposition: solving for a right-hand side, its triangular factor, and
 * matrix property checks.
 */
namespace LogFileViewer.Models
{
    public interface ICholeskyDecomposition
    {
        IMapackMatrix Solve(IMapackMatrix rhs);

        bool IsPositiveDefinite { get; }

        bool IsSymmetric { get; }

        IMapackMatrix LeftTriangularFactor { get; }
    }
}
