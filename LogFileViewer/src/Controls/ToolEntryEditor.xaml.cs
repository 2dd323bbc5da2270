using System.Windows;
using System.Windows.Controls;
using LogFileViewer.Models;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Adds, renames, re-points and removes the saved tool entries. The fixed command-line entry
    /// is shown but cannot be changed.
    /// </summary>
    public partial class ToolEntryEditor : Window
    {
        private readonly ToolSelector _tools;

        public ToolEntryEditor(ToolSelector tools)
        {
            _tools = tools;
            DataContext = tools;
            InitializeComponent();
        }

        private ToolEntry Selected
        {
            get { return ToolList.SelectedItem as ToolEntry; }
        }

        private void ToolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Selected == null) return;
            ToolNameEntry.Text = Selected.ToolName.Value;
            DirectoryEntry.Text = Selected.DirectoryName.Value;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ToolNameEntry.Text)) return;
            _tools.Add(ToolNameEntry.Text, DirectoryEntry.Text);
        }

        /// <summary>
        /// The fixed entry is left as it is, and the user is told so.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null && !_tools.Update(Selected, ToolNameEntry.Text, DirectoryEntry.Text))
                MessageBox.Show(Properties.Resources.ReadOnlyEntryMessage);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null && !_tools.Remove(Selected))
                MessageBox.Show(Properties.Resources.ReadOnlyEntryMessage);
        }
    }
}
