using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_BADASSIGNMENT.
    /// </summary>
    public class BadAssignment : Exception
    {
    }
}
