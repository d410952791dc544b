using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_UNKNOWNUSER.
    /// </summary>
    public class UnknownUser : Exception
    {
    }
}
