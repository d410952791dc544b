using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_SINGLEUSERSN.
    /// </summary>
    public class SingleUserSN : Exception
    {
    }
}
