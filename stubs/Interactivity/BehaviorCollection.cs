// Stand-in for System.Windows.Interactivity (Blend behaviours): the collection behind
// Interaction.Behaviors.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Attaches each behaviour added to the owner and detaches each one removed.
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

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (Behavior behavior in this) behavior.Detach();
            base.ClearItems();
        }
    }
}
