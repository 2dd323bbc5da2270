// Stand-in for System.Windows.Interactivity (Blend behaviours): the untyped Behavior base that
// Interaction.Behaviors holds.
namespace System.Windows.Interactivity
{
    public abstract class Behavior
    {
        internal abstract void Attach(DependencyObject associatedObject);
    }
}
