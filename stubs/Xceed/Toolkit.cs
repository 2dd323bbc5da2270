// Stand-in for the Xceed Extended WPF Toolkit (Xceed.Wpf.Toolkit): DoubleUpDown, SplitButton and
// ColorPicker over plain WPF controls, and the XAML namespace mapping.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box holding a number. When the box loses focus the typed text is converted by
    /// ConvertTextToValue and kept within Minimum and Maximum.
    /// </summary>
    public class DoubleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DoubleUpDown)d).ShowValue()));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        /// <summary>
        /// Empty text gives null; text that does not parse keeps the current value.
        /// </summary>
        protected virtual double? ConvertTextToValue(string text)
        {
            double value;
            if (string.IsNullOrWhiteSpace(text)) return null;
            return double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value) ? value : Value;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        private void Commit()
        {
            var value = ConvertTextToValue(Text);
            if (value < Minimum) value = Minimum;
            if (value > Maximum) value = Maximum;
            Value = value;
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value == null ? string.Empty : Value.Value.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A button whose click raises Click; a right-click opens DropDownContent below it.
    /// </summary>
    public class SplitButton : Button
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(SplitButton));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(SplitButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly Popup _popup;

        public SplitButton()
        {
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding("DropDownContent") { Source = this });
            _popup = new Popup
            {
                PlacementTarget = this,
                StaysOpen = false,
                Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = content }
            };
            _popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            _popup.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            IsOpen = true;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Placeholder for the colour picker: an empty drop-down.
    /// </summary>
    public class ColorPicker : ComboBox
    {
    }
}
