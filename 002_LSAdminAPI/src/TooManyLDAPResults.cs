using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_TOOMANYLDAPRESULTS.
    /// </summary>
    public class TooManyLDAPResults : Exception
    {
    }
}
