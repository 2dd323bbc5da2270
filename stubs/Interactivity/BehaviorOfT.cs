// Stand-in for System.Windows.Interactivity (Blend behaviours): Behavior<T>, only the members the
// behaviours call.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to one object of type T. OnAttached runs after AssociatedObject is set.
    /// Nothing detaches a behaviour, so OnDetaching is only there to be overridden.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }
    }
}
