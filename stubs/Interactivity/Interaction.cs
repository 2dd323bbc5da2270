// Stand-in for System.Windows.Interactivity (Blend behaviours): the Interaction.Behaviors attached
// collection, written in XAML as <i:Interaction.Behaviors><local:SomeBehaviour/></i:Interaction.Behaviors>.
namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Registered under another name so XAML goes through GetBehaviors, which creates the
        // collection, instead of reading the unset property.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
