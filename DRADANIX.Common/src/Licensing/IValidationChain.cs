using System;

namespace DRADANIX.Licensing
{
    public interface IValidationChain : ICompleteValidationChain
    {
        /// <summary>
        /// The check just added applies only to licences for which the predicate holds.
        /// </summary>
        ICompleteValidationChain When(Func<License, bool> predicate);
    }
}
