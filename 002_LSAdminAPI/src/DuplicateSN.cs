using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_DUPLICATESN.
    /// </summary>
    public class DuplicateSN : Exception
    {
    }
}
