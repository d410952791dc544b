using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_RESTARTSERVER.
    /// </summary>
    public class RestartServer : Exception
    {
    }
}
