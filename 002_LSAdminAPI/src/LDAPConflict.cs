using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LDAPCONFLICT.
    /// </summary>
    public class LDAPConflict : Exception
    {
    }
}
