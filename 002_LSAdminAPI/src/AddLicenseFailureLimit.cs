using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_ADDLICENSEFAILLIMIT.
    /// </summary>
    public class AddLicenseFailureLimit : Exception
    {
    }
}
