using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LDAPQUERYFAILED.
    /// </summary>
    public class LDAPQueryFailed : Exception
    {
    }
}
