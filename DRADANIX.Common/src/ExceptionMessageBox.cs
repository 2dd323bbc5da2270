using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace DRADANIX.Common
{
    /// <summary>
    /// An error dialog showing a message above the exception's full text. The text is also put on
    /// the clipboard, so the user can paste it into a report.
    /// </summary>
    public class ExceptionMessageBox : Window
    {
        public ExceptionMessageBox(Exception exception, string message)
        {
            string details = exception.ToString();
            try
            {
                Clipboard.SetText(details);
            }
            catch (COMException)
            {
                // Another program holds the clipboard; the text can still be copied from the box.
            }

            Title = "Error";
            Width = 640;
            Height = 420;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => Close();
            var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };
            var box = new TextBox
                          {
                              Text = details,
                              IsReadOnly = true,
                              TextWrapping = TextWrapping.Wrap,
                              VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                              Margin = new Thickness(8, 0, 8, 0)
                          };

            var panel = new DockPanel();
            DockPanel.SetDock(text, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(text);
            panel.Children.Add(ok);
            panel.Children.Add(box);
            Content = panel;
        }
    }
}
