// Stand-in for System.Windows.Interactivity (Blend behaviours): the collection behind
// Interaction.Behaviors.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Attaches each behaviour added to the owner. Behaviours are only ever added, from XAML.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }
}
