using System.Collections.Generic;

namespace DRADANIX.Licensing
{
    /// <summary>
    /// The named product features of a licence, e.g. "Version" = "Enhanced".
    /// </summary>
    public class LicenseAttributes
    {
        // Kept in insertion order, which is also the order the features are saved and signed in.
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public bool Contains(string name)
        {
            return Values.ContainsKey(name);
        }

        /// <summary>
        /// Returns null for a feature the licence does not have.
        /// </summary>
        public string Get(string name)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }
    }
}
