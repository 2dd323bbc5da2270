/*
 * Holds the two texts of one failed check, created by ValidationChainBuilder.Add; ToString puts
 * the fix on the line under the message.
 */
using System;

namespace DRADANIX.Licensing.Implementation
{
    internal class ValidationFailure : IValidationFailure
    {
        public string Message { get; private set; }
        public string HowToResolve { get; private set; }

        public ValidationFailure(string message, string howToResolve)
        {
            Message = message;
            HowToResolve = howToResolve;
        }

        public override string ToString()
        {
            return Message + Environment.NewLine + HowToResolve;
        }
    }
}
