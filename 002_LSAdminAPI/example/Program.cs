/*
 * Logs in to a licence server with the four command-line arguments and prints each user as
 * username, a tab, then first and last name. Exit code 0 means the users were listed, 1 means an
 * exception was printed, and 2 means the argument count was wrong.
 */
using System;

namespace LSAdminExample
{
    /// <summary>
    /// Connects to a licence server and lists its users:
    /// LSAdminExample.exe address port username password
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: LSAdminExample address port username password");
                return 2;
            }

            LSAdminAPI.LSAdminAPI admin = new LSAdminAPI.LSAdminAPI();
            try
            {
                admin.Connect(args[0], int.Parse(args[1]), args[2], args[3]);
                foreach (LSAdminAPI.CGlobalUser user in admin.GetUsers(null))
                {
                    Console.WriteLine("{0}\t{1} {2}", user.Username, user.FirstName, user.LastName);
                }
                admin.Dispose();
                return 0;
            }
            catch (Exception e)
            {
                // The full type name is what tells the server errors apart, since their exception
                // classes, such as BadCredentials and CantConnect, take no message.
                Console.WriteLine("{0}: {1}", e.GetType().FullName, e.Message);
                return 1;
            }
        }
    }
}
