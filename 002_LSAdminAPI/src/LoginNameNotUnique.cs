using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_LOGINNAMENOTUNIQUE.
    /// </summary>
    public class LoginNameNotUnique : Exception
    {
    }
}
