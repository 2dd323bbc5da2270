/*
 * Presents an enum-typed parameter as display strings. Every enum member is mapped both ways to
 * its hint text. SelectedValue reads the hint for the current Value and accepts either a member
 * name or a hint to set it.
 */
using System;
using System.Collections.Generic;
using DRADANIX.ParameterModels.Models;

namespace DRADANIX.ParameterModels.ViewModels
{
    public class EnumParameterViewModel<TEnumType> : BaseParameterViewModel<TEnumType>, IEnumParameterViewModel
    {
        private string[] _availableValues;
        private readonly Dictionary<TEnumType, string> _lookUpTable = new Dictionary<TEnumType, string>();
        private readonly Dictionary<string, TEnumType> _reverseLookupTable = new Dictionary<string, TEnumType>();

        public EnumParameterViewModel(string name, string description, BaseParameterModel<TEnumType> model)
            : base(name, description, model)
        {
            Type enumType = typeof (TEnumType);
            Array values = Enum.GetValues(enumType);
            AvailableValues = new string[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                var enumValue = (Enum) values.GetValue(i);
                AvailableValues[i] = EnumHelper.GetHint(enumValue);
                // If two members share a hint, the later member overwrites the earlier one in the
                // reverse table.
                _lookUpTable[(TEnumType)values.GetValue(i)] = AvailableValues[i];
                _reverseLookupTable[AvailableValues[i]] = (TEnumType)values.GetValue(i);
            }
        }

        public string[] AvailableValues { get => _availableValues; private set => _availableValues = value; }

        protected override void SignalChanged()
        {
            // Bindings see changes through SelectedValue, which is derived from Value.
            NotifyPropertyChanged("SelectedValue");
        }

        public string SelectedValue
        {
            get
            {
                // This throws KeyNotFoundException if Value is not one of the declared members,
                // for example an undefined integer cast to the enum.
                return _lookUpTable[Value];
            }
            set
            {
                Type enumType = typeof (TEnumType);

                // Names are checked first and case-insensitively, so "fast" selects a member named
                // Fast. Hints must then match exactly. Input that matches neither leaves Value
                // unchanged, and a null input makes TryGetValue throw ArgumentNullException.
                if (Array.Exists(Enum.GetNames(enumType), name => string.Equals(name, value, StringComparison.OrdinalIgnoreCase)))
                    Value = (TEnumType)Enum.Parse(enumType, value, true);
                else
                {
                    TEnumType mappedValue;
                    if (_reverseLookupTable.TryGetValue(value, out mappedValue))
                        Value = mappedValue;
                }
            }
        }
    }

    internal interface IEnumParameterViewModel : IParameterViewModel
    {
        string[] AvailableValues { get; }
    }
}
