using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_SNOVERALLOCATED.
    /// </summary>
    public class SerialNumberOverAllocated : Exception
    {
    }
}
