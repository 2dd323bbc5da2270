/*
 * A Telerik grid column tied to one ProcessParameter. Setting Parameter moves this column's
 * handlers from the old parameter's IsVisible and Selected models to the new one, and copies the
 * current visibility. After that, visibility changes show or hide the column, and selection
 * changes rebind the owning RadGridView.
 */
using System;
using System.ComponentModel;
using System.Windows;
using LogFileViewer.Models;
using Telerik.Windows.Controls;

namespace LogFileViewer.Controls
{
    public class ExtGridViewDataColumn : GridViewDataColumn, INotifyPropertyChanged
    {
        private ProcessParameter _parameter;

        public ProcessParameter Parameter
        {
            get { return _parameter; }
            set
            {
                if (value != _parameter)
                {
                    // Unhooking the old parameter first keeps it from still toggling or rebinding
                    // this column after it has been replaced.
                    if (_parameter != null)
                    {
                        _parameter.IsVisible.ValueChanged -= VisibilityChanged;
                        _parameter.Selected.ValueChanged -= ValueChanged;
                    }

                    _parameter = value;

                    if (_parameter != null)
                    {
                        _parameter.IsVisible.ValueChanged += VisibilityChanged;
                        _parameter.Selected.ValueChanged += ValueChanged;
                        IsVisible = _parameter.IsVisible.Value;
                    }

                    OnPropertyChanged("Parameter");
                }
            }
        }

        public int DataIndex { get; set; }

        private void VisibilityChanged(Object sender, EventArgs e)
        {
            // Change events may arrive on any thread, so the handler calls itself again
            // synchronously on the column's dispatcher thread before it touches IsVisible.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => VisibilityChanged(sender, e)));
                return;
            }

            IsVisible = _parameter.IsVisible.Value;
        }

        private void ValueChanged(Object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => ValueChanged(sender, e)));
                return;
            }

            // Rebinding only happens when the column's Parent is a RadGridView; otherwise the
            // selection change is ignored.
            var gridView = Parent as RadGridView;
            if (gridView != null)
                gridView.Rebind();
        }
    }
}
