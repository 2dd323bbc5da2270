/*
 * Builds a licence step by step: each setter returns the same builder, and Create gives the
 * licence.
 */
using System;

namespace DRADANIX.Licensing
{
    public interface ILicenseBuilder
    {
        ILicenseBuilder WithUniqueIdentifier(Guid id);
        ILicenseBuilder WithHardwareID(string hardwareID);
        License Create();
    }
}
