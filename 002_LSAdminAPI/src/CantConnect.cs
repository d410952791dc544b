using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_CANTCONNECT.
    /// </summary>
    public class CantConnect : Exception
    {
    }
}
