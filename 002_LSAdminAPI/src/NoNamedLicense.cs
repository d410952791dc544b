using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NONAMEDLICENSE.
    /// </summary>
    public class NoNamedLicense : Exception
    {
    }
}
