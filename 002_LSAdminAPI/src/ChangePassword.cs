using System;

namespace LSAdminAPI
{
    /// <summary>
    /// Thrown by ThrowIfError for APIERROR_CHANGEPASSWORD.
    /// </summary>
    public class ChangePassword : Exception
    {
    }
}
