// Stand-in for Cinch (WPF MVVM framework): IViewAwareStatus, only the members DRADANIX.Common calls.
using System;
using System.Windows.Threading;

namespace Cinch
{
    /// <summary>
    /// Tells a view model about the view it is attached to.
    /// </summary>
    public interface IViewAwareStatus
    {
        event Action ViewLoaded;

        object View { get; }

        Dispatcher ViewsDispatcher { get; }
    }
}
