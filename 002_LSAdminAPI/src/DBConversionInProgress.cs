using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_DBCONVERSIONINPROGRESS.
    /// </summary>
    public class DBConversionInProgress : Exception
    {
    }
}
