using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_SNPRODUCTMISMATCH.
    /// </summary>
    public class SerialNumberProductMismatch : Exception
    {
    }
}
