/*
 * Implemented by view models that expose their own ParameterList of parameters.
 */
namespace DRADANIX.ParameterModels.ViewModels
{
    internal interface ICompoundParameterList
    {
        ParameterList Parameters { get; }
    }
}
