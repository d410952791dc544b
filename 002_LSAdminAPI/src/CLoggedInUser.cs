using System.Collections.Generic;

namespace LSAdminAPI
{
    /// <summary>
    /// A user logged in to the licence server and the licences in use by that user.
    /// </summary>
    public class CLoggedInUser
    {
        public uint UserID { get; set; }
        public List<CLicenseCount> UsedLicenses { get; set; }
    }
}
