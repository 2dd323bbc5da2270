/*
 * Each check method hands a pass test to Add, which wraps it into a function that returns a
 * ValidationFailure holding the message and the fix. When rewraps the most recently added check
 * behind a predicate. And returns this same builder, so the whole chain shares one list. The
 * licence is fixed at construction, and AssertValidLicense runs the checks in the order they were
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace DRADANIX.Licensing.Implementation
{
    /// <summary>
    /// Collects the checks of a validation chain; each check returns a failure, or null when the
    /// licence passes it. The checks run only in AssertValidLicense.
    /// </summary>
    internal class ValidationChainBuilder : IStartValidationChain, IValidationChain
    {
        private readonly License _license;
        private readonly List<Func<License, IValidationFailure>> _checks = new List<Func<License, IValidationFailure>>();

        public ValidationChainBuilder(License license)
        {
            _license = license;
        }

        public IValidationChain ExpirationDate()
        {
            // Passes while the current UTC time is at or before the expiry; the failure text shows
            // the expiry in the current culture's short date form.
            return Add(lic => DateTime.UtcNow <= lic.Expiration.ToUniversalTime(),
                lic => "The licence expired on " + lic.Expiration.ToShortDateString() + ".",
                "Obtain a new licence from the vendor and import it.");
        }

        public IValidationChain Signature(string publicKey)
        {
            return Add(lic => IsSigned(lic, publicKey),
                lic => "The licence signature is missing or does not match its content.",
                "Import the licence file exactly as the vendor issued it.");
        }

        public IValidationChain HardwareID(string hardwareID)
        {
            // A null or empty ID given here fails every licence, even one that has no HardwareID,
            // where null == null would otherwise pass.
            return Add(lic => !string.IsNullOrEmpty(hardwareID) && lic.HardwareID == hardwareID,
                lic => "The licence was issued for another computer.",
                "Save this computer's hardware ID and request a licence for it.");
        }

        public IValidationChain UniqueID(string uniqueID)
        {
            // The ID is parsed once, when the check is added; text that is not a GUID makes the
            // check fail for every licence instead of throwing.
            Guid id;
            bool known = Guid.TryParse(uniqueID, out id);
            return Add(lic => known && lic.Id == id,
                lic => "The licence was issued for another product.",
                "Import a licence issued for this product.");
        }

        public ICompleteValidationChain When(Func<License, bool> predicate)
        {
            // Must follow a check method, because the last entry in _checks is the one that gets
            // wrapped.
            Func<License, IValidationFailure> check = _checks[_checks.Count - 1];
            // The old delegate is captured in check first, so the new lambda calls it and not
            // itself; a false predicate returns null, which counts as a pass.
            _checks[_checks.Count - 1] = lic => predicate(lic) ? check(lic) : null;
            return this;
        }

        public IStartValidationChain And()
        {
            // Returns the same builder, so checks added after And go into the same list.
            return this;
        }

        public IEnumerable<IValidationFailure> AssertValidLicense()
        {
            // ToList runs every check at once, so the result is fixed when this returns; for
            // example, an expired licence for another computer gives two failures.
            return _checks.Select(check => check(_license)).Where(failure => failure != null).ToList();
        }

        private IValidationChain Add(Func<License, bool> passes, Func<License, string> message, string howToResolve)
        {
            // The message is built from the licence only when the check fails.
            _checks.Add(lic => passes(lic) ? null : new ValidationFailure(message(lic), howToResolve));
            return this;
        }

        /// <summary>
        /// The key is an RSA public key as RSAKeyValue XML. A missing or unreadable signature or key
        /// fails the check rather than throwing.
        /// </summary>
        private static bool IsSigned(License license, string publicKey)
        {
            // An unsigned licence fails here, before any RSA object is created.
            if (string.IsNullOrEmpty(license.Signature) || string.IsNullOrEmpty(publicKey)) return false;

            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(publicKey);
                    // GetSignedContent rebuilds the licence XML without its Signature, so a change
                    // to any signed field, such as the expiry, the features or the hardware ID,
                    // breaks the match.
                    return rsa.VerifyData(license.GetSignedContent(), Convert.FromBase64String(license.Signature),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                // This also covers a Signature that is not valid base64, which makes
                // FromBase64String throw.
                return false;
            }
        }
    }
}
