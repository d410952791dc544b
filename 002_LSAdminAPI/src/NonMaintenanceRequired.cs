using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NONMAINTENANCEREQUIRED.
    /// </summary>
    public class NonMaintenanceRequired : Exception
    {
    }
}
