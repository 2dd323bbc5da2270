/*
 * Defines a bindable view-model contract with a name, a description, a changed flag and
 * property-change notification.
 */
using System.ComponentModel;

namespace DRADANIX.ParameterModels.ViewModels
{
    public interface IParameterViewModel : INotifyPropertyChanged
    {
        string Name { get; }
        string Description { get; }
        bool Changed { get; }
    }
}
