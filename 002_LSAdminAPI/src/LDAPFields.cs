using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LDAPFIELDS.
    /// </summary>
    public class LDAPFields : Exception
    {
    }
}
