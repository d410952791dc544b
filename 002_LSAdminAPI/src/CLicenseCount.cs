namespace LSAdminAPI
{
    /// <summary>
    /// A number of floating or named licences of one product.
    /// </summary>
    public class CLicenseCount
    {
        public Products Product { get; set; }
        public SerialNumberTypes SerialNumberType { get; set; }
        public uint Count { get; set; }
    }
}
