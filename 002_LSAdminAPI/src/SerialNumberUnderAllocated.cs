using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_SNUNDERALLOCATED.
    /// </summary>
    public class SerialNumberUnderAllocated : Exception
    {
    }
}
