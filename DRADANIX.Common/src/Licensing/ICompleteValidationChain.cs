using System.Collections.Generic;

namespace DRADANIX.Licensing
{
    public interface ICompleteValidationChain
    {
        IStartValidationChain And();

        /// <summary>
        /// Runs every check; the result is empty only when all of them passed.
        /// </summary>
        IEnumerable<IValidationFailure> AssertValidLicense();
    }
}
