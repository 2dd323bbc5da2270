/*
 * Base class for view models that holds a view-status service and an optional login service. The
 * constructor hooks the view's load event and registers for the "ApplicationShutDown" mediator
 * message. On that message it disposes each workspace in Views and then itself, and OnDispose
 * unregisters it from the mediator. Derived classes override OnViewLoaded, queue work through
 * Dispatch, and use PerformLogin and LoggedIn.
 */
namespace DRADANIX.Common.ViewModel
{
    using System;
    using Cinch;
    using MEFedMVVM.Common;
    using DRADANIX.Common.Services;

    /// <summary>
    /// A viewmodel class that provides
    /// <list type="bullet">
    /// <item>Checking for operation in design mode</item>
    /// <item>Checks for login service</item>
    /// <item>Allows dispatching operations to view's dispatcher</item>
    /// </list>
    /// </summary>
    public abstract class GenericViewModel : ViewModelBase
    {
        private readonly IViewAwareStatus _viewAwareStatusService;
        protected readonly ILogInService _loginService;

        /// <summary>
        /// viewAwareStatusService must not be null, because it is subscribed to directly.
        /// loginService may be null, which makes LoggedIn always true and PerformLogin do nothing.
        /// </summary>
        protected GenericViewModel(IViewAwareStatus viewAwareStatusService, ILogInService loginService)
        {
            this._viewAwareStatusService = viewAwareStatusService;
            this._viewAwareStatusService.ViewLoaded += this.ViewAwareStatusServiceViewLoaded;
            this._loginService = loginService;

            Mediator.Instance.RegisterHandler<string>("ApplicationShutDown", this.OnApplicationShutDown);
        }

        protected void Dispatch(Action action)
        {
            // With no service or dispatcher, the action is dropped silently, not run inline.
            if (_viewAwareStatusService != null && _viewAwareStatusService.ViewsDispatcher != null)
                _viewAwareStatusService.ViewsDispatcher.InvokeAsynchronouslyInBackground(action);
        }

        protected override void OnDispose()
        {
            Mediator.Instance.Unregister(this);

            base.OnDispose();
        }

        [MediatorMessageSink("ApplicationShutDown")]
        private void OnApplicationShutDown(string data)
        {
            foreach (WorkspaceData workspaceData in this.Views)
            {
                workspaceData.Dispose();
            }

            this.Dispose();
        }

        private void ViewAwareStatusServiceViewLoaded()
        {
            // Skipped in the designer, so OnViewLoaded runs only at run time.
            if (Designer.IsInDesignMode) return;

            // workspace is null when the view does not implement IWorkSpaceAware, so overrides
            // must handle that.
            var workspace = this._viewAwareStatusService.View as IWorkSpaceAware;
            this.OnViewLoaded(workspace);
        }

        protected virtual void OnViewLoaded(IWorkSpaceAware workspace)
        {
        }

        protected void PerformLogin()
        {
            if (_loginService != null)
            {
                // Queued through Dispatch, so PerformLogin returns before login completes; check
                // LoggedIn afterwards.
                this.Dispatch(() => this._loginService.ShowDialog());
            }
        }

        protected bool LoggedIn
        {
            get
            {
                return this._loginService == null || this._loginService.LoggedIn;
            }
        }
    }
}
