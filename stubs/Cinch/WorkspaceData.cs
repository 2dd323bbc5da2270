// Stand-in for Cinch (WPF MVVM framework): WorkspaceData, only the members DRADANIX.Common calls.
using System;

namespace Cinch
{
    /// <summary>
    /// One workspace view of a view model. It holds no resources here, so Dispose has nothing to
    /// release.
    /// </summary>
    public class WorkspaceData : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
