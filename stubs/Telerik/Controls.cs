// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): context menu, theme manager, date and
// time pickers, radial gauge, the ChildrenOfType extension and the XAML namespace mapping.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A context menu that remembers the element right-clicked to open it and raises ItemClick
    /// for a click on any of its items (the clicked item is the OriginalSource).
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        private DependencyObject _clicked;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => ItemClick?.Invoke(this, e)));
        }

        public event RoutedEventHandler ItemClick;

        public static void SetContextMenu(FrameworkElement element, RadContextMenu contextMenu)
        {
            element.ContextMenu = contextMenu;
            element.ContextMenuOpening += (s, e) => contextMenu._clicked = e.OriginalSource as DependencyObject;
        }

        /// <summary>
        /// The nearest T at or above the element that opened the menu, or null.
        /// </summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            for (var element = _clicked; element != null;
                 element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                var found = element as T;
                if (found != null) return found;
            }
            return null;
        }
    }

    public class RadMenuItem : MenuItem
    {
    }

    /// <summary>
    /// Carries a theme value from one element to another; no themes are applied.
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(object), typeof(StyleManager));

        public static object GetTheme(DependencyObject element)
        {
            return element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, object value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }

    /// <summary>
    /// A text box for a date and time. Typed text is taken when the box loses focus; empty text
    /// clears the value, unreadable text is reverted.
    /// </summary>
    public class RadDateTimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(DateTime?), typeof(RadDateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDateTimePicker)d).ShowValue()));

        public DateTime? SelectedValue
        {
            get { return (DateTime?)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// The time of day of SelectedValue; setting it keeps the date (today if none).
        /// </summary>
        public TimeSpan? SelectedTime
        {
            get { return SelectedValue?.TimeOfDay; }
            set { SelectedValue = value == null ? (DateTime?)null : (SelectedValue ?? DateTime.Today).Date + value.Value; }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        private void Commit()
        {
            DateTime typed;
            if (string.IsNullOrWhiteSpace(Text))
                SelectedValue = null;
            else if (DateTime.TryParse(Text, out typed))
            {
                if (this is RadTimePicker)
                    SelectedTime = typed.TimeOfDay;
                else
                    SelectedValue = typed;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            Text = SelectedValue == null ? string.Empty : SelectedValue.Value.ToString(this is RadTimePicker ? "T" : "G");
        }
    }

    /// <summary>
    /// A RadDateTimePicker that shows and takes only the time of day.
    /// </summary>
    public class RadTimePicker : RadDateTimePicker
    {
    }

    /// <summary>
    /// Placeholder for the gauge; it draws nothing.
    /// </summary>
    public class RadRadialGauge : Control
    {
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Every visual descendant of the element that is a T, depth first.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T) yield return (T)child;
                foreach (var descendant in child.ChildrenOfType<T>()) yield return descendant;
            }
        }
    }
}
