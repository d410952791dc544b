using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_VERSIONMISMATCH.
    /// </summary>
    public class VersionMismatch : Exception
    {
    }
}
