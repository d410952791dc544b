using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NOTCONNECTED.
    /// </summary>
    public class NotConnected : Exception
    {
    }
}
