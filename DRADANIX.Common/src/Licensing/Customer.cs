namespace DRADANIX.Licensing
{
    public class Customer
    {
        private string _name = string.Empty;

        /// <summary>
        /// Never null: null is stored as an empty name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value ?? string.Empty; }
        }
    }
}
