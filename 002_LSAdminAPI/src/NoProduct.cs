using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NOPRODUCT.
    /// </summary>
    public class NoProduct : Exception
    {
    }
}
