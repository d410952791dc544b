/*
 * Wraps the integer code returned by a native API call and offers named tests for specific codes,
 * with 0 meaning success.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMResult
    {
        private int m_ErrorCode;

        public SSCMResult(int errorCode)
        {
            this.m_ErrorCode = errorCode;
        }

        public SSCMResult()
        {
            this.m_ErrorCode = 0;
        }

        public int GetErrorCode()
        {
            return this.m_ErrorCode;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOk()
        {
            // The byte round trip gives the same result as a plain comparison: a code of 0 yields
            // true, and anything else yields false.
            return (byte)((this.m_ErrorCode == 0) ? 1 : 0) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool InvalidParameter()
        {
            // Each predicate checks one exact code. A code outside 0, -100, -102, -103 and -104
            // makes all of them return false.
            return (byte)((this.m_ErrorCode == -100) ? 1 : 0) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPromoteError()
        {
            return (byte)((this.m_ErrorCode == -102) ? 1 : 0) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRebaseError()
        {
            return (byte)((this.m_ErrorCode == -103) ? 1 : 0) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsCookieMismatch()
        {
            return (byte)((this.m_ErrorCode == -104) ? 1 : 0) != 0;
        }
    }

}
