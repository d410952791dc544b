/*
 * Connects once with the host, port, username and password given on the command line, then prints
 * the session cookie or the error. The exit code is 0 when connected, 1 when the connect fails and
 * 2 for a wrong argument count.
 */
using System;
using Alrelia.SurroundSCM.API;

namespace SSCMExample
{
    /// <summary>
    /// Connects to an SCM server: SSCMExample.exe host port username password
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: SSCMExample host port username password");
                return 2;
            }

            SSCMContext context;
            // args[1] must parse as an unsigned integer; context is read only after IsOk succeeds.
            SSCMResult result = SSCMAPI.Connect(args[0], uint.Parse(args[1]), args[2], args[3], out context);
            if (result.IsOk())
            {
                Console.WriteLine("OK, cookie {0}", context.cookie);
                return 0;
            }
            Console.WriteLine("{0}: {1}", result.GetErrorCode(), SSCMAPI.GetLastError(result));
            return 1;
        }
    }
}
