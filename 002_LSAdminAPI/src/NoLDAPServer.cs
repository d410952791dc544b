using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NOLDAPSERVER.
    /// </summary>
    public class NoLDAPServer : Exception
    {
    }
}
