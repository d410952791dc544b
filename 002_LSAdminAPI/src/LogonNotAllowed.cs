using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LOGONNOTALLOWED.
    /// </summary>
    public class LogonNotAllowed : Exception
    {
    }
}
