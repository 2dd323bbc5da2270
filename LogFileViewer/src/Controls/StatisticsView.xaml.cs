/*
 * Forwards the page's analyse, export and grid double-click actions to the analyser held in the
 * DataContext; each handler does nothing when there is no analyser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LogFileViewer.Models;
using Microsoft.Win32;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// The statistics page. Its DataContext is the StatisticalAnalyser; double-clicking a run
    /// opens that step.
    /// </summary>
    public partial class StatisticsView : UserControl
    {
        public StatisticsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read anew on every call, so a change of DataContext takes effect at the next click.
        /// </summary>
        private StatisticalAnalyser Analyser
        {
            get { return DataContext as StatisticalAnalyser; }
        }

        private void Analyse_Click(object sender, RoutedEventArgs e)
        {
            if (Analyser != null)
                Analyser.Analyse();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            // The analyser is checked before the dialog is shown, so without one no dialog opens.
            if (Analyser != null && dialog.ShowDialog() == true)
                Analyser.Export(dialog.FileName);
        }

        private void Instances_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When nothing is selected, or the selection is not a StatisticalAnalysisInstance,
            // Open receives null.
            if (Analyser != null)
                Analyser.Open(((DataGrid)sender).SelectedItem as StatisticalAnalysisInstance);
        }
    }
}
