// Stand-in for Cinch (WPF MVVM framework): ViewModelBase, only the members DRADANIX.Common calls.
using System;
using System.Collections.ObjectModel;

namespace Cinch
{
    /// <summary>
    /// Base of the view models. Dispose hands on to OnDispose, which derived classes extend.
    /// </summary>
    public abstract class ViewModelBase : IDisposable
    {
        private readonly ObservableCollection<WorkspaceData> _views = new ObservableCollection<WorkspaceData>();

        /// <summary>
        /// The workspace views shown for this view model.
        /// </summary>
        public ObservableCollection<WorkspaceData> Views
        {
            get { return _views; }
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
