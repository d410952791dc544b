/*
 * Entry points into the native SSCM library: connecting to a server, deleting native option
 * structs, and turning an error code into its message text. Managed strings are converted into
 * native buffers and passed to the Module1 functions, then released after the call. Native integer
 * codes come back wrapped in SSCMResult. Connect produces the SSCMContext, and its cookie is the
 * only value copied back out of native memory.
 */
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

namespace Alrelia.SurroundSCM.API
{
    public partial class SSCMAPI
    {

        /// <summary>
        /// Passes an empty RSA key to the full overload, so both overloads share one native call.
        /// </summary>
        public static SSCMResult Connect(string host, uint port, string username, string password, out SSCMContext context)
        {
            return Connect(host, port, "", username, password, out context);
        }


        /// <summary>
        /// Logs in to the server. The strings go to the native library as UTF-8, and the cookie
        /// that the server issues is kept in the managed context.
        /// </summary>
        public static SSCMResult Connect(string host, uint port, string rsaKey, string username, string password, out SSCMContext context)
        {
            // The context is created before the native call, so the out parameter is assigned
            // whatever result the call returns.
            context = new SSCMContext();
            int result;
            unsafe
            {
                sbyte* umHost = Module1.Utf8FromManagedString(host);
                sbyte* umRsaKey = Module1.Utf8FromManagedString(rsaKey);
                sbyte* umUsername = Module1.Utf8FromManagedString(username);
                sbyte* umPassword = Module1.Utf8FromManagedString(password);
                UnmanagedInterface.SSCMContext* umContext = (UnmanagedInterface.SSCMContext*)Module1.@new((ulong)sizeof(UnmanagedInterface.SSCMContext));

                result = Module1.sscm_connect_rsa(umHost, port, umRsaKey, umUsername, umPassword, umContext);
                // The cookie is copied out before the native struct is deleted, because that
                // memory must not be read after Module1.delete.
                context.cookie = umContext->cookie;

                // Each native allocation made above is released here in turn. The result code was
                // already saved, so freeing does not change the return value.
                Module1.delete((void*)umContext);
                Module1.FreeMemory(umHost);
                Module1.FreeMemory(umRsaKey);
                Module1.FreeMemory(umUsername);
                Module1.FreeMemory(umPassword);
            }
            return new SSCMResult(result);
        }


        private static unsafe void CleanupCheckoutOpts(UnmanagedInterface.CheckoutOptions* src)
        {
            // The null check lets callers pass a pointer that was never allocated.
            if (src != null)
            {
                Module1.delete((void*)src);
            }
        }


        private unsafe static void CleanupConnectOptions(UnmanagedInterface.SSCMConnectOptions* src)
        {
            if (src != null)
            {
                Module1.delete((void*)src);
            }
        }


        private unsafe static void CleanupUndoCheckoutOpts(UnmanagedInterface.UndoCheckoutOptions* src)
        {
            if (src != null)
            {
                Module1.delete((void*)src);
            }
        }


        public static string GetLastError(SSCMResult lastError)
        {
            string result;
            unsafe
            {
                sbyte* t = Module1.sscm_get_last_error(lastError.GetErrorCode());
                string message = Module1.ManagedStringFromUtf8(t);
                // The native string is released only after ManagedStringFromUtf8 has read it.
                Module1.sscm_free_string(t);
                result = message;
            }
            return result;
        }


        public SSCMAPI()
        {
        }
    }
}
