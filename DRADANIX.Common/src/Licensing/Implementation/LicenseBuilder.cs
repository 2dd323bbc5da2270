using System;

namespace DRADANIX.Licensing.Implementation
{
    /// <summary>
    /// Builds the unsigned licence request that the vendor completes and signs.
    /// </summary>
    internal class LicenseBuilder : ILicenseBuilder
    {
        private readonly License _license = new License();

        public ILicenseBuilder WithUniqueIdentifier(Guid id)
        {
            _license.Id = id;
            return this;
        }

        public ILicenseBuilder WithHardwareID(string hardwareID)
        {
            _license.HardwareID = hardwareID;
            return this;
        }

        public License Create()
        {
            return _license;
        }
    }
}
