using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NOLDAPRESULTS.
    /// </summary>
    public class NoLDAPResults : Exception
    {
    }
}
