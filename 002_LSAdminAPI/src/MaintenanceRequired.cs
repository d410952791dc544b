using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_MAINTENANCEREQUIRED.
    /// </summary>
    public class MaintenanceRequired : Exception
    {
    }
}
