namespace LSAdminAPI
{
    /// <summary>
    /// One licence given to a user; AssociatedID names what it is tied to (such as a pool).
    /// </summary>
    public class CLicenseAssignment
    {
        public CLicenseAssignment(LicenseTypes licenseType, uint associatedID)
        {
            LicenseType = licenseType;
            AssociatedID = associatedID;
        }

        public LicenseTypes LicenseType { get; set; }
        public uint AssociatedID { get; set; }
    }
}
