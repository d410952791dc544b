using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_MODIFYNAMEDLICENSELIMIT.
    /// </summary>
    public class ModifyNamedLicenseLimit : Exception
    {
    }
}
