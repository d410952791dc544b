using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NAMEBLANK.
    /// </summary>
    public class NameBlank : Exception
    {
    }
}
