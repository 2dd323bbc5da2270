/*
 * Holds a fixed number of element models, all created when the array is built, and handles them as
 * a single text value. ToString joins the elements' texts with ';', and TryParse splits text the
 * same way and gives each piece to the element at the same position. ValueChanged is raised by
 * comparing the joined text before and after a parse, so it is not tracked per element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DRADANIX.ParameterModels.Models
{
    public class ArrayParameterModel<TDataType> : IParameterModel
        where TDataType : class, IParameterModel
    {
        #region Fields

        private readonly List<TDataType> _parameters;
        private bool _readOnly;
        #endregion

        #region Constructors

        /// <summary>
        /// Fills the list with capacity new instances made by the activator with no arguments, then
        /// runs action on each one. Capacity 0 gives an empty array, and a negative capacity makes
        /// the List constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public ArrayParameterModel(int capacity, Action<TDataType> action = null)
        {
            _parameters = new List<TDataType>(capacity);

            FastReflection.ObjectActivator<TDataType> constructor = FastReflection.GetActivator<TDataType>();

            for (int i = 0; i < capacity; i++)
            {
                _parameters.Add(constructor(new object[0]));
            }

            if (action != null)
            {
                foreach (var parameter in _parameters)
                {
                    action(parameter);
                }
            }
        }

        #endregion

        #region Public Methods
        public void ForEach(Action<TDataType> action)
        {
            foreach (TDataType parameter in Parameters())
            {
                action(parameter);
            }
        }
        /// <summary>
        /// Joins the elements' texts with ';' and no trailing separator, so elements "1", "2" and
        /// "3" give "1;2;3", and an empty array gives "".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var first = true;
            foreach (var parameter in _parameters)

            {
                if (first)
                {
                    builder.Append(parameter);
                    first = false;
                }
                else
                {
                    builder.AppendFormat(";{0}", parameter);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Parses fields in order into the existing elements; extra fields are ignored and elements
        /// beyond the last field keep their values. ValueChanged is raised when the text changed.
        /// </summary>
        public bool TryParse(string input)
        {
            // The text is taken before parsing so that after parsing, a change in any element
            // shows up as a different string.
            string before = ToString();
            bool success = true;
            string[] parts = input.Split(';');

            int i = 0;
            foreach (var model in _parameters)
            {
                if (!(i < parts.Length))
                {
                    break;
                }

                // The &= keeps parsing later fields after one fails, and only makes the overall
                // result false. For example, "x;7" sets the second element and returns false.
                // Empty input splits into one empty field, which goes to the first element.
                success &= model.TryParse(parts[i]);
                i++;
            }

            // This can fire even when success is false, as long as some element's text changed.
            if (ToString() != before) ValueChanged?.Invoke(this, EventArgs.Empty);
            return success;
        }

        #endregion

        public TDataType this[int index]
        {
            // An index at or past Length returns null instead of throwing, but a negative index
            // still makes the List indexer throw.
            get
            {
                if (_parameters.Count > index)
                    return _parameters[index];
                return default(TDataType);
            }
        }

        public object ValueAsObject
        {
            // Returns the internal list object itself, so a caller holding it sees later changes
            // to the elements.
            get { return _parameters; }
        }

        public IEnumerable<TDataType> Parameters()
        {
            return _parameters;
        }

        public int Length
        {
            get { return _parameters.Count; }
        }

        public event EventHandler ValueChanged;
        public bool ReadOnly { get => _readOnly; set => _readOnly = value; }
    }
}
