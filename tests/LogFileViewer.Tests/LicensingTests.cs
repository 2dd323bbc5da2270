/*
 * Checks the licence model end to end: XML built here is loaded, saved and reloaded, and the
 * validation chain is run for expiry, hardware ID, product ID and RSA signature. LicenceXml
 * produces the input text, SaveToText turns a License back into text, and Sign adds a signature so
 * the tests can sign with throwaway keys. Each validation returns an enumerable of failures, and a
 * licence counts as valid when it is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DRADANIX.Licensing;
using Xunit;

namespace LogFileViewer.Tests
{
    public class LicensingTests
    {
        private const string ProductID = "{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}";

        private static string LicenceXml(string type = "Standard", int expiresInDays = 30, string customer = "ACME",
            string hardwareID = "HW-1", string signature = null)
        {
            // Expiration is relative to now and written in round-trip form with its UTC marker, so
            // a positive expiresInDays is still in force and a negative one has passed. A null
            // signature leaves the element out.
            return new XElement("License",
                new XElement("Id", new Guid(ProductID)),
                new XElement("Type", type),
                new XElement("Expiration", XmlConvert.ToString(DateTime.UtcNow.AddDays(expiresInDays), XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement("Customer", new XElement("Name", customer)),
                new XElement("ProductFeatures", new XElement("Feature", new XAttribute("Name", "Version"), "Enhanced")),
                new XElement("HardwareID", hardwareID),
                signature == null ? null : new XElement("Signature", signature)).ToString();
        }

        private static string SaveToText(License license)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                license.Save(stream);
                // The byte-order mark that Save may write is removed, so the result starts with
                // the XML and can be handed to License.Load or XElement.Parse.
                return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        // Signs by the documented rule: the saved licence without formatting whitespace, UTF-8,
        // RSA PKCS#1 over SHA-256, base64 in a Signature element.
        private static string Sign(string unsignedText, RSA key)
        {
            // Loading and re-saving first makes the signed bytes follow the form Save writes, not
            // the test's own layout.
            XElement content = XElement.Parse(SaveToText(License.Load(unsignedText)));
            byte[] data = Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting));
            content.Add(new XElement("Signature", Convert.ToBase64String(key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))));
            // The returned text is indented again, and the Signature test below shows that the
            // check still accepts it.
            return content.ToString();
        }

        [Fact]
        public void Builder_WritesAnUnsignedRequestForThisMachine_ThatFailsTheSignatureCheck()
        {
            string hardwareID = ComputerHardwareID.GetHardwareID();
            // Repeated calls must return the same ID for the request to match this machine.
            Assert.Equal(hardwareID, ComputerHardwareID.GetHardwareID());

            License request = License.New().WithUniqueIdentifier(new Guid(ProductID)).WithHardwareID(hardwareID).Create();
            License loaded = License.Load(SaveToText(request));

            using (RSA key = RSA.Create())
            {
                // Only the signature can fail here: the request carries this machine's hardware ID
                // and the product's ID, but a freshly made key never signed it.
                var failures = loaded.Validate()
                    .Signature(key.ToXmlString(false))
                    .And().HardwareID(ComputerHardwareID.GetHardwareID())
                    .And().UniqueID(ProductID)
                    .AssertValidLicense().ToList();

                Assert.Single(failures);
                Assert.Contains("signature", failures[0].ToString());
            }
        }

        [Fact]
        public void SaveThenLoad_KeepsEveryField()
        {
            License original = License.Load(LicenceXml(type: "Trial", signature: "c2ln"));
            License copy = License.Load(SaveToText(original));

            Assert.Equal(new Guid(ProductID), copy.Id);
            Assert.Equal(LicenseType.Trial, copy.Type);
            Assert.Equal(original.Expiration, copy.Expiration);
            Assert.Equal("ACME", copy.Customer.Name);
            Assert.Equal("HW-1", copy.HardwareID);
            Assert.Equal("c2ln", copy.Signature);
            // A feature that is present by name returns its value; an absent one returns null
            // rather than throwing.
            Assert.True(copy.ProductFeatures.Contains("Version"));
            Assert.Equal("Enhanced", copy.ProductFeatures.Get("Version"));
            Assert.False(copy.ProductFeatures.Contains("Other"));
            Assert.Null(copy.ProductFeatures.Get("Other"));
        }

        /// <summary>
        /// The cases are plain text, a wrong root element, a missing Id, an Id that is not a GUID
        /// and an unknown Type; any exception type is accepted.
        /// </summary>
        [Theory]
        [InlineData("not a licence")]
        [InlineData("<Other><Id>{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}</Id></Other>")]
        [InlineData("<License><Type>Trial</Type><Expiration>2030-01-01T00:00:00Z</Expiration></License>")]
        [InlineData("<License><Id>x</Id><Type>Trial</Type><Expiration>2030-01-01T00:00:00Z</Expiration></License>")]
        [InlineData("<License><Id>{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}</Id><Type>Gold</Type><Expiration>2030-01-01T00:00:00Z</Expiration></License>")]
        public void Load_RefusesTextThatIsNotALicence(string text)
        {
            Assert.ThrowsAny<Exception>(() => License.Load(text));
        }

        [Theory]
        [InlineData("Trial", -1, false)]
        [InlineData("Standard", -1, true)]
        [InlineData("Trial", 1, true)]
        public void ExpirationDate_WhenTrial_FailsOnlyAnExpiredTrial(string type, int expiresInDays, bool valid)
        {
            License license = License.Load(LicenceXml(type, expiresInDays));

            // When limits the expiry check to trials, so an expired Standard licence passes and
            // only an expired Trial yields a failure.
            var failures = license.Validate().ExpirationDate().When(lic => lic.Type == LicenseType.Trial).AssertValidLicense();

            Assert.Equal(valid, !failures.Any());
        }

        [Theory]
        [InlineData("HW-1", ProductID, true)]
        [InlineData("HW-2", ProductID, false)]
        [InlineData("HW-1", "{00000000-0000-0000-0000-000000000001}", false)]
        public void HardwareAndUniqueID_FailWhenEitherDiffers(string hardwareID, string uniqueID, bool valid)
        {
            License license = License.Load(LicenceXml());

            // And chains both checks on one licence, and a mismatch in either one alone is enough
            // to fail.
            var failures = license.Validate().HardwareID(hardwareID).And().UniqueID(uniqueID).AssertValidLicense();

            Assert.Equal(valid, !failures.Any());
        }

        [Fact]
        public void Signature_AcceptsOnlyWhatTheKeySignedUnchanged()
        {
            using (RSA key = RSA.Create())
            using (RSA otherKey = RSA.Create())
            {
                string signed = Sign(LicenceXml(), key);
                // Changing the customer name after signing must invalidate the signature.
                string altered = signed.Replace("ACME", "ACME2");

                Assert.Empty(License.Load(signed).Validate().Signature(key.ToXmlString(false)).AssertValidLicense());
                Assert.Single(License.Load(altered).Validate().Signature(key.ToXmlString(false)).AssertValidLicense());
                Assert.Single(License.Load(signed).Validate().Signature(otherKey.ToXmlString(false)).AssertValidLicense());
                // A key string that cannot be read yields one failure rather than an exception.
                Assert.Single(License.Load(signed).Validate().Signature("not a key").AssertValidLicense());
            }
        }
    }
}
