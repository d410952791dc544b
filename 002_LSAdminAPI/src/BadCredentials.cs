using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_BADCREDENTIALS.
    /// </summary>
    public class BadCredentials : Exception
    {
    }
}
