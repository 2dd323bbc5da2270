// Stand-in for Microsoft.ApplicationBlocks.ExceptionManagement (Exception Management Application
// Block): ExceptionManager.Publish only.
using System;
using System.Diagnostics;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Writes the exception, with its inner exceptions and stack trace, to the trace listeners.
        /// </summary>
        public static void Publish(Exception exception)
        {
            Trace.TraceError(Convert.ToString(exception));
        }
    }
}
