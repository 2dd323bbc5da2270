/* -*- Indent-tabs-mode : nil; tab-width: 4; c-basic-offset: 4 -*- */

using System;
using System.ComponentModel;
using OxyPlot;
using OxyPlot.Axes;


namespace LogFileViewer.Models
{
    // http://oxyplot.codeplex.com/discussions/437179
    public class ExtLinearAxis : LinearAxis, INotifyPropertyChanged, ExtAxisInterface
    {
        bool _sync;
        bool _fixedAtZero;
        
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
                    // Raises a zoom-type axis change with both values zero, so axis listeners
                    // react to the new flag.
                    OnAxisChanged(new AxisChangedEventArgs(AxisChangeTypes.Zoom, 0, 0));
                    // Redraws without refreshing series data; skipped while the axis is not yet
                    // attached to a plot model.
                    if (PlotModel!=null) PlotModel.InvalidatePlot(false);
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
                    if (PlotModel!=null) PlotModel.InvalidatePlot(false);
                }
            }
        }

        /// <summary>
        /// Reset clears any user zoom, then the view is set to the data range, so the axis spans
        /// exactly DataMinimum to DataMaximum.
        /// </summary>
        public void ReinitialiseAxis()
        {
            Reset();
            Zoom(DataMinimum, DataMaximum);
        }

        /// <summary>
        /// ViewMaximum stays NaN until a zoom is applied, so this is true only before any zoom.
        /// After ReinitialiseAxis it is false unless DataMaximum is NaN.
        /// </summary>
        public bool IsDefaultZoom
        {
            get
            {
                return double.IsNaN(ViewMaximum);
            }
        }

        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Hides the inherited member of the same name. Because the class lists
        /// INotifyPropertyChanged itself, the interface maps to this event, which is the only one
        /// NotifyPropertyChanged raises.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
    }
}
