/*
 * An OxyPlot logarithmic axis with two extra flags, Sync and FixedAtZero. When either flag
 * changes, it raises PropertyChanged, fires a Zoom-type AxisChanged event with zero bounds and
 * redraws the owning plot without updating its data. ReinitialiseAxis restores the view to the
 * data range, and IsDefaultZoom tells whether the view has been zoomed.
 */
using System.ComponentModel;
using OxyPlot;
using OxyPlot.Axes;

namespace LogFileViewer.Models
{
    public class ExtLogarithmicAxis : LogarithmicAxis, INotifyPropertyChanged, ExtAxisInterface
    {
        private bool _sync = false;
        private bool _fixedAtZero = false;

        public bool Sync
        {
            get
            {
                return _sync;
            }
            set
            {
                if (_sync != value)
                {
                    _sync = value;
                    NotifyPropertyChanged("Sync");
                    // The flag is stored before the zoom event fires, so handlers reading Sync
                    // already see the new value; the 0, 0 bounds carry no real range.
                    OnAxisChanged(new AxisChangedEventArgs(AxisChangeTypes.Zoom, 0, 0));

                    if (PlotModel != null)
                        PlotModel.InvalidatePlot(false);
                }
            }
        }

        public bool FixedAtZero
        {
            get
            {
                return _fixedAtZero;
            }
            set
            {
                if (_fixedAtZero != value)
                {
                    _fixedAtZero = value;
                    NotifyPropertyChanged("FixedAtZero");
                    OnAxisChanged(new AxisChangedEventArgs(AxisChangeTypes.Zoom, 0, 0));

                    if (PlotModel != null)
                        PlotModel.InvalidatePlot(false);
                }
            }
        }

        public void ReinitialiseAxis()
        {
            // Reset drops any user zoom, then Zoom pins the view to exactly
            // DataMinimum..DataMaximum.
            Reset();
            Zoom(DataMinimum, DataMaximum);
        }

        public bool IsDefaultZoom
        {
            get
            {
                // OxyPlot leaves ViewMaximum as NaN until a zoom sets it, so NaN here means the
                // axis still uses its automatic range.
                return double.IsNaN(ViewMaximum);
            }
        }

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
