/*
 * WPF control that shows a SystemLogs value from its Logs dependency property and binds its XAML
 * to itself. Double-clicking the message grid runs the logs' OpenLogAssociatedWithEntry command
 * with the control as the parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using LogFileViewer.Models;


namespace LogFileViewer.Controls
{
    public partial class SystemLogView : UserControl
    {
        #region Properties

        public static readonly DependencyProperty LogsProperty = DependencyProperty.Register(
           "Logs",
           typeof(SystemLogs),
           typeof(SystemLogView),
           new PropertyMetadata(null));

        /// <summary>
        /// Ordered data of the log displayed
        /// </summary>
        public SystemLogs Logs
        {
            get { return (SystemLogs)GetValue(LogsProperty); }
            set { SetValue(LogsProperty, value); }
        }

        #endregion

        #region constructors
        public SystemLogView()
        {
            InitializeComponent();
            // XAML bindings resolve against this control and reach Logs directly, replacing any
            // inherited DataContext.
            DataContext = this;
        }

        #endregion
        private void MessageGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Logs is null until set, and the command runs only if CanExecute accepts this
            // control.
            if (Logs != null && Logs.OpenLogAssociatedWithEntry.CanExecute(this))
                Logs.OpenLogAssociatedWithEntry.Execute(this);
        }
    }
}
