using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace DRADANIX.ParameterModels.Models
{
    /// <summary>
    /// Holds one typed value and tells listeners when it changes. The events are raised on the
    /// setting thread, inside the setter, and only when the new value differs from the old one;
    /// a handler may set this or another model again from inside its handler.
    /// </summary>
    public class BaseParameterModel<T> : IParameterModel, INotifyPropertyChanged
    {
        #region Fields

        private T _value;
        private bool _readOnly;
        #endregion

        #region Constructors

        public BaseParameterModel()
        {
        }

        /// <summary>
        /// Stores the starting value without raising any event.
        /// </summary>
        public BaseParameterModel(T value, bool readOnly = false)
        {
            _value = value;
            _readOnly = readOnly;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false when the text could not be parsed; the base type parses nothing.
        /// </summary>
        public virtual bool TryParse(string input)
        {
            return false;
        }

        /// <summary>
        /// Gives the value as invariant-culture text, or "" for a null value.
        /// </summary>
        public override string ToString()
        {
            return _value == null ? string.Empty : Convert.ToString(_value, CultureInfo.InvariantCulture);
        }

        #endregion

        public virtual T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public object ValueAsObject
        {
            get { return _value; }
        }

        public event EventHandler ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool ReadOnly { get => _readOnly; set => _readOnly = value; }
    }
}
