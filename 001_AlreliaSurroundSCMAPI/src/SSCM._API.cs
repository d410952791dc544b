using System.Runtime.ExceptionServices;
using System.Security.Permissions;

namespace Alrelia.SurroundSCM.API
{
    public partial class SSCMAPI
    {

        /// <summary>
        /// Passes an empty RSA key to the full overload.
        /// </summary>
        public static SSCMResult Connect(string host, uint port, string username, string password, out SSCMContext context)
        {
            return Connect(host, port, "", username, password, out context);
        }


        /// <summary>
        /// Releases an unmanaged options block through the native delete. A null pointer is
        /// skipped, so cleanup on a failure path is always allowed.
        /// </summary>
        private static unsafe void CleanupCheckoutOpts(UnmanagedInterface.CheckoutOptions* src)
        {
            if (src != null)
            {
                NativeMethods.delete((void*)src);
            }
        }


        private unsafe static void CleanupConnectOptions(UnmanagedInterface.SSCMConnectOptions* src)
        {
            if (src != null)
            {
                NativeMethods.delete((void*)src);
            }
        }


        private unsafe static void CleanupUndoCheckoutOpts(UnmanagedInterface.UndoCheckoutOptions* src)
        {
            if (src != null)
            {
                NativeMethods.delete((void*)src);
            }
        }


        /// <summary>
        /// Copies the native message into a managed string before freeing the native buffer.
        /// Reversing those two steps would read freed memory.
        /// </summary>
        public static string GetLastError(SSCMResult lastError)
        {
            string result;
            unsafe
            {
                sbyte* t = NativeMethods.sscm_get_last_error(lastError.GetErrorCode());
                string message = NativeMethods.ToManagedString(t);
                // The native string is freed here, so the pointer must not be used after this
                // line.
                NativeMethods.sscm_free_string(t);
                result = message;
            }
            return result;
        }


        public SSCMAPI()
        {
        }
    }
}
