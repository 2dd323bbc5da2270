using System.Collections.Generic;

namespace DRADANIX.ParameterModels.ViewModels
{
    /// <summary>
    /// An ordered list of parameter view models, as grouped by a compound entry.
    /// </summary>
    public class ParameterList : List<IParameterViewModel>
    {
    }
}
