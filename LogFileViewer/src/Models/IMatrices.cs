namespace LogFileViewer.Models
{
    /// <summary>
    /// Minimal read-only matrix interface
    /// </summary>
    public interface IROMatrix 
    { 
        /// <summary>
        /// This function returns the value of the matrix at 
        /// the specific row and element
        /// </summary>
        double this[int row, int col] { get; }

        /// <summary>
        /// This function returns the number of rows in the 
        /// matrix
        /// </summary>
        int Rows { get; }

        /// <summary>
        /// This function return the number of columns in the 
        /// matrix
        /// </summary>
        int Columns { get; }
    }

    /// <summary>
    /// Minimal read-write matrix interface
    /// </summary>
    public interface IMatrix : IROMatrix 
    { 
	    /// <summary>
        /// This function defines the value of the matrix at the
        /// specified row and column
        /// </summary>
        new double this[int row, int col] { get; set;}
    }

    /// <summary>
    /// A read-write matrix interface that can be extended at the
    /// right hand side
    /// </summary>
    public interface IRightExtensibleMatrix : IMatrix , IROMatrix 
    {
        /// <summary>
        /// This function appends an additional matrix on the right
        /// hand side of the matrix
        /// </summary>
        void AppendRight(IROMatrix a); // extends matrix to the right by a
    }

    /// <summary>
    /// A read-write matrix interface that can be extended at the
    /// bottom
    /// </summary>
    public interface IBottomExtensibleMatrix : IMatrix , IROMatrix 
    {
        /// <summary>
        /// This function appends an additional matrix at the
        /// bottom of the matrix
        /// </summary>
        void AppendBottom(IROMatrix a); // extends matrix at the bottom by a
    }

}
