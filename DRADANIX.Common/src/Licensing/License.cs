using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DRADANIX.Licensing.Implementation;

namespace DRADANIX.Licensing
{
    /// <summary>
    /// A licence as XML text:
    /// &lt;License&gt;&lt;Id/&gt;&lt;Type/&gt;&lt;Expiration/&gt;&lt;Customer&gt;&lt;Name/&gt;&lt;/Customer&gt;
    /// &lt;ProductFeatures&gt;&lt;Feature Name="..."&gt;value&lt;/Feature&gt;...&lt;/ProductFeatures&gt;
    /// &lt;HardwareID/&gt;&lt;Signature/&gt;&lt;/License&gt;.
    /// The signature is RSA (PKCS#1, SHA-256), base64, over the UTF-8 bytes of that element without
    /// its Signature child, written without formatting whitespace (see GetSignedContent). The
    /// expiry is kept in UTC, so the signed text is the same in every time zone.
    /// </summary>
    public sealed class License
    {
        public Guid Id { get; internal set; }
        public LicenseType Type { get; internal set; }
        public DateTime Expiration { get; internal set; }
        public Customer Customer { get; } = new Customer();
        public LicenseAttributes ProductFeatures { get; } = new LicenseAttributes();
        public string HardwareID { get; internal set; }

        /// <summary>
        /// Base64 signature, or null for an unsigned licence.
        /// </summary>
        public string Signature { get; internal set; }

        // A licence from the builder is a request for the vendor to fill in and sign: until then
        // it is an expired trial without a signature.
        internal License()
        {
        }

        public static ILicenseBuilder New()
        {
            return new LicenseBuilder();
        }

        /// <summary>
        /// Throws on text that is not a licence (not XML, another root, or a missing or unreadable
        /// Id, Type or Expiration).
        /// </summary>
        public static License Load(string text)
        {
            XElement root = XElement.Parse(text);
            if (root.Name != "License") throw new FormatException("The text is not a licence.");

            License license = new License
            {
                Id = Guid.Parse(Required(root, "Id")),
                Type = (LicenseType)Enum.Parse(typeof(LicenseType), Required(root, "Type")),
                Expiration = XmlConvert.ToDateTime(Required(root, "Expiration"), XmlDateTimeSerializationMode.Utc),
                HardwareID = (string)root.Element("HardwareID"),
                Signature = (string)root.Element("Signature")
            };
            license.Customer.Name = (string)root.Element("Customer")?.Element("Name");

            XElement features = root.Element("ProductFeatures");
            if (features != null)
            {
                foreach (XElement feature in features.Elements("Feature"))
                {
                    license.ProductFeatures.Values[(string)feature.Attribute("Name") ?? string.Empty] = feature.Value;
                }
            }

            return license;
        }

        public void Save(Stream stream)
        {
            ToXml(true).Save(stream);
        }

        public IStartValidationChain Validate()
        {
            return new ValidationChainBuilder(this);
        }

        /// <summary>
        /// The bytes the signature is made over.
        /// </summary>
        internal byte[] GetSignedContent()
        {
            return Encoding.UTF8.GetBytes(ToXml(false).ToString(SaveOptions.DisableFormatting));
        }

        private XElement ToXml(bool withSignature)
        {
            XElement features = new XElement("ProductFeatures");
            foreach (var feature in ProductFeatures.Values)
            {
                features.Add(new XElement("Feature", new XAttribute("Name", feature.Key), feature.Value));
            }

            XElement root = new XElement("License",
                new XElement("Id", Id.ToString("D")),
                new XElement("Type", Type.ToString()),
                new XElement("Expiration", XmlConvert.ToString(Expiration, XmlDateTimeSerializationMode.Utc)),
                new XElement("Customer", new XElement("Name", Customer.Name)),
                features,
                HardwareID == null ? null : new XElement("HardwareID", HardwareID));

            if (withSignature && Signature != null) root.Add(new XElement("Signature", Signature));
            return root;
        }

        private static string Required(XElement root, string name)
        {
            string value = (string)root.Element(name);
            if (string.IsNullOrWhiteSpace(value)) throw new FormatException("The licence has no " + name + ".");
            return value;
        }
    }
}
