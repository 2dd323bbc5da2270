using System.Windows;
using LogFileViewer.Models;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Builds a recipe filter and a step filter over the index database and hands both to the
    /// model's search.
    /// </summary>
    public partial class AdvancedSearchView : Window
    {
        public AdvancedSearchView(AdvancedSearchModel model)
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
