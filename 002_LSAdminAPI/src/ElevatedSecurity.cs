using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_ELEVATEDSECURITY.
    /// </summary>
    public class ElevatedSecurity : Exception
    {
    }
}
