/*
 * Edits the visible range of one OxyPlot axis. Update binds the panel to an axis, fills both
 * numeric and time inputs from its actual range, and shows one pair based on the time flag. The
 * apply button either resets the axis or zooms it to the entered bounds, then redraws the plot.
 */
using System;
using System.Windows;
using OxyPlot.Axes;
using LogFileViewer.Models;
using Xceed.Wpf.Toolkit;
using Telerik.Windows.Controls;

namespace LogFileViewer.Controls
{
    /// <summary>
    ///     Interaction logic for OxyplotAxisEditor.xaml
    /// </summary>
    public partial class OxyplotAxisEditor
    {
        /// <summary>
        /// Set only by Update; while null the apply button does nothing.
        /// </summary>
        private OxyPlot.Axes.Axis mAxis;
        /// <summary>
        /// Picks whether apply reads the time pickers, as seconds, or the numeric inputs.
        /// </summary>
        private bool mTime;

        public OxyplotAxisEditor()
        {
            InitializeComponent();
        }

        public void Update(OxyPlot.Axes.Axis axis, bool time)
        {
            mAxis = axis;
            mTime = time;

            DataContext = axis;

            // The axis must implement ExtAxisInterface, or the as-cast yields null and reading the
            // flag throws.
            AutoCheck.IsChecked = (axis as ExtAxisInterface).IsDefaultZoom;

            //need to update controls for real min/max or for real time mins/maxes
            MinValue.Value = axis.ActualMinimum; 
            MaxValue.Value = axis.ActualMaximum;
            // Negative minima are clamped, so -2.5 shows as zero seconds.
            MinTimeValue.SelectedTime = TimeSpan.FromSeconds(Math.Max(0.0, axis.ActualMinimum));
            MaxTimeValue.SelectedTime = TimeSpan.FromSeconds(axis.ActualMaximum);

            if (time)
            {
                MinValue.Visibility = System.Windows.Visibility.Hidden;
                MaxValue.Visibility = System.Windows.Visibility.Hidden;
                MinTimeValue.Visibility = System.Windows.Visibility.Visible;
                MaxTimeValue.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                MinValue.Visibility = System.Windows.Visibility.Visible;
                MaxValue.Visibility = System.Windows.Visibility.Visible;
                MinTimeValue.Visibility = System.Windows.Visibility.Hidden;
                MaxTimeValue.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mAxis != null)
            {
                if (AutoCheck.IsChecked == true)
                {
                    mAxis.Reset();
                }
                else
                {
                    if (mTime)
                        mAxis.Zoom(MinTimeValue.SelectedTime.GetValueOrDefault().TotalSeconds, MaxTimeValue.SelectedTime.GetValueOrDefault().TotalSeconds);
                    else
                        mAxis.Zoom(MinValue.Value.GetValueOrDefault(), MaxValue.Value.GetValueOrDefault());
                    
                }
                // Passing true makes OxyPlot update its data as well as redraw.
                mAxis.PlotModel.InvalidatePlot(true);
            }
         }

        private void AutoCheck_Checked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state counts as unchecked, so the inputs stay enabled.
            bool enable = (AutoCheck.IsChecked != true);

            this.MinValue.IsEnabled = enable;
            this.MaxValue.IsEnabled = enable;
            this.MinTimeValue.IsEnabled = enable;
            this.MaxTimeValue.IsEnabled = enable;
        }
    }
}
