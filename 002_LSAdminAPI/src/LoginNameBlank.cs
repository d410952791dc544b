using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LOGINNAMEBLANK.
    /// </summary>
    public class LoginNameBlank : Exception
    {
    }
}
