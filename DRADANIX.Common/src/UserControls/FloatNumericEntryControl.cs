using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRADANIX.Common.UserControls
{
    /// <summary>
    /// A text box for a number. Text that parses as a number sets Value as it is typed; Value set
    /// from code or a binding rewrites the text. Value binds two-way by default.
    /// </summary>
    public class FloatNumericEntryControl : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(FloatNumericEntryControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _typing;

        public FloatNumericEntryControl()
        {
            Text = FormatValue(Value);
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static string FormatValue(double value)
        {
            // "R", so that the text parses back to the same value and a set Value is not rounded.
            return value.ToString("R", CultureInfo.CurrentCulture);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FloatNumericEntryControl)d;
            // The user's own text is left alone while it is the source of the change.
            if (!control._typing) control.Text = FormatValue((double)e.NewValue);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double value;
            // Text that is not a number (yet) keeps the last value.
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                _typing = true;
                Value = value;
                _typing = false;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Leaving the box shows the value in use, replacing any text that did not parse.
            Text = FormatValue(Value);
        }
    }
}
