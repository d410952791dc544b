using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_INVALIDSN.
    /// </summary>
    public class InvalidSN : Exception
    {
    }
}
