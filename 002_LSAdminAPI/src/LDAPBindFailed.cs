using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LDAPBINDFAILED.
    /// </summary>
    public class LDAPBindFailed : Exception
    {
    }
}
