using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_NAMENOTUNIQUE.
    /// </summary>
    public class NameNotUnique : Exception
    {
    }
}
