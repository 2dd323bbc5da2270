/*
 * Wraps a parameter model for display. The view model keeps the model's value at construction time
 * and listens to its ValueChanged event, so every change, whether made through this view model or
 * directly on the model, reaches SignalChanged and then PropertyChanged. Changed compares the
 * current value with that start value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DRADANIX.ParameterModels.Models;

namespace DRADANIX.ParameterModels.ViewModels
{
    /// <summary>
    /// Shows one parameter model under a name and description; Value passes through to the model.
    /// </summary>
    public abstract class BaseParameterViewModel<T> : IParameterViewModel
    {
        #region Fields

        private readonly string _name;
        private readonly string _description;
        private readonly BaseParameterModel<T> _model;
        private readonly T _startValue;
        #endregion

        #region Constructors

        protected BaseParameterViewModel(string name, string description, BaseParameterModel<T> model)
        {
            _name = name;
            _description = description;
            _model = model;
            // Captured once, at construction. For example, a model that starts at 5, is set to 7
            // and then back to 5 reports Changed as false again.
            _startValue = model.Value;
            // The model's event now holds a reference to this view model, so the view model stays
            // alive as long as the model does.
            _model.ValueChanged += Model_ValueChanged;
        }

        #endregion

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public T Value
        {
            get { return _model.Value; }
            // Passes through the model's setter, so a model such as IntParameterModel may clamp
            // the value, and setting an equal value raises nothing.
            set { _model.Value = value; }
        }

        public bool Changed
        {
            get { return !EqualityComparer<T>.Default.Equals(_model.Value, _startValue); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called whenever the model's value changes; raises the notice for Value by default.
        /// </summary>
        protected virtual void SignalChanged()
        {
            // Changed gets no notice of its own here; a subclass can override this to notify it as
            // well.
            NotifyPropertyChanged("Value");
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Model_ValueChanged(object sender, EventArgs e)
        {
            SignalChanged();
        }
    }
}
