/*
 * Defines the contract for a parameter model, which parses text, renders it back, exposes its
 * value and reports changes, along with a length-only contract for timing arrays.
 */
using System;
namespace DRADANIX.ParameterModels.Models
{
    public interface IParameterModel
    {
        bool TryParse(string input);
        string ToString();
        object ValueAsObject { get; }
        event EventHandler ValueChanged;
        bool ReadOnly { get; set; }
    }

    public interface ITimingsArrayParameterModel
    {
        int Length { get; }
    }
}
