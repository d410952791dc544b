using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_POOLNAMELENGTH.
    /// </summary>
    public class PoolNameLength : Exception
    {
    }
}
