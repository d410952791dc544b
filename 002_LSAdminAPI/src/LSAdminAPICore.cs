/*
 * P/Invoke declarations for a native license-server administration library, together with managed
 * mirrors of the records it reads and writes. CreateLSAdmin returns an opaque handle, and every
 * other call except the Free functions takes that handle as its first argument. Calls that return
 * lists hand back an unmanaged pointer and an element count. Separate Free functions take that
 * same pointer-and-count pair. Most calls return an int status, and ErrorCodes gives names to the
 * values 1 through 38.
 */
using System;
using System.Runtime.InteropServices;

namespace LSAdminAPI
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal, and its nested public structs
    /// and externs are reachable only from inside this assembly.
    /// </summary>
    class LSAdminAPICore
    {
        // Wrapper for License Server Admin API C function calls.

        internal const string lsAPICoreLib = "lsadmin.dll";

        // Structures
        [Serializable]
        public struct GlobalUser
        {
            /// <summary>
            /// C# structs default to sequential layout, so these fields must stay in the exact
            /// order of the native record. Adding, removing or reordering one shifts every later
            /// offset. Each LPStr field crosses as a null-terminated ANSI char*, and flags such as
            /// isActive stay 4-byte ints rather than bool.
            /// </summary>
            public int cbSize;
            public uint id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string firstName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string initial;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lastName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string username;
            [MarshalAs(UnmanagedType.LPStr)]
            public string password;
            public int isActive;
            public int emailAddressType;
            [MarshalAs(UnmanagedType.LPStr)]
            public string emailAddress;

            public int phoneNumber1Type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string phoneNumber1;

            public int phoneNumber2Type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string phoneNumber2;

            public int changePasswordAtLogon;
            public int cannotChangePassword;
            public int passwordNeverExpires;

            public int userType;

            [MarshalAs(UnmanagedType.LPStr)]
            public string address;
            [MarshalAs(UnmanagedType.LPStr)]
            public string company;
            [MarshalAs(UnmanagedType.LPStr)]
            public string division;
            [MarshalAs(UnmanagedType.LPStr)]
            public string department;

            public int securityLevel;
            public int singleSignOn;

            /// <summary>
            /// Raw unmanaged pointer that the marshaler does not follow. Code reading it walks
            /// numLicenses elements itself, for example with Marshal.PtrToStructure.
            /// </summary>
            public System.IntPtr licenses;
            public int numLicenses;

            [MarshalAs(UnmanagedType.LPStr)]
            public string notes;

            /// <summary>
            /// Another unmanaged array kept as a pointer, with its length in numOldUsernames.
            /// </summary>
            public System.IntPtr oldUsernames;
            public int numOldUsernames;

            [MarshalAs(UnmanagedType.LPStr)]
            public string ldapServer;

            public int isLocked;

            [MarshalAs(UnmanagedType.LPStr)]
            public string creationDate;
        }

        /// <summary>
        /// Only int and uint fields, so the struct is blittable and can cross the boundary without
        /// a field-by-field copy.
        /// </summary>
        [Serializable]
        public struct LicenseAssignment
        {
            public int cbSize;
            public int licenseType;
            public uint associatedID;
        }

        [Serializable]
        public struct SerialNumber
        {
            public int cbSize;
            public uint id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string serialNumber;
            public int numLicenses;
            public int product;
            public int type;
            public int isEnabled;
            public int isExpired;
            public int isEval;
            public int version;
            [MarshalAs(UnmanagedType.LPStr)]
            public string serialNumberDate;
            [MarshalAs(UnmanagedType.LPStr)]
            public string expireDate;
            /// <summary>
            /// Unmanaged array pointer, with its length held in numMaintenanceExtenders.
            /// </summary>
            public IntPtr maintenanceExtenders;
            public int numMaintenanceExtenders;
        }

        [Serializable]
        public struct Pool
        {
            public int cbSize;
            /// <summary>
            /// Unsigned 32-bit id, the same type LSAdminDeletePool takes as poolID.
            /// </summary>
            public uint id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            public int product;
            /// <summary>
            /// Pointer to numSerialNumbers unmanaged elements, not a managed array.
            /// </summary>
            public IntPtr serialNumbers;
            public int numSerialNumbers;
        }

        /// <summary>
        /// Blittable, like LicenseAssignment and SNCount.
        /// </summary>
        [Serializable]
        public struct LicenseCount
        {
            public int cbSize;
            public int product;
            public int basicLicenseType;
            public int count;
        }

        [Serializable]
        public struct SNCount
        {
            public int cbSize;
            /// <summary>
            /// uint, matching the type of SerialNumber.id.
            /// </summary>
            public uint snID;
            public int count;
        }
        
        [Serializable]
        public struct LoggedInUser
        {
            public int cbSize;
            public uint userID;
            /// <summary>
            /// Unmanaged array of numUsedLicenses elements, read by hand like the other IntPtr
            /// fields.
            /// </summary>
            public System.IntPtr usedLicenses;
            public int numUsedLicenses;
        }

        /// <summary>
        /// Writes the new handle through the out parameter. The handle is passed to DestroyLSAdmin
        /// and to every LSAdmin call apart from the Free functions.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int CreateLSAdmin(out System.IntPtr adminHandle);

        [DllImport(lsAPICoreLib)]
        public static extern int DestroyLSAdmin(System.IntPtr adminHandle);


        /// <summary>
        /// The strings go as ANSI char*, and serverPort is a plain 4-byte int.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminConnect(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string serverAddress, int serverPort, [MarshalAs(UnmanagedType.LPStr)] string username, [MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminDisconnect(System.IntPtr adminHandle);

        /// <summary>
        /// The int[] is passed as an int* with no length attached, so numLicenses is the only
        /// element count the native side receives.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminImportLDAPUser(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string username, [MarshalAs(UnmanagedType.LPStr)] string ldapServerName, int securityLevel, int[] licenses, int numLicenses);

        /// <summary>
        /// Takes a single phoneNumber, while GlobalUser carries two phone numbers and their types.
        /// LSAdminAddUserEx accepts the full record.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAddUser(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string firstName, [MarshalAs(UnmanagedType.LPStr)] string initial, [MarshalAs(UnmanagedType.LPStr)] string lastName, [MarshalAs(UnmanagedType.LPStr)] string username, [MarshalAs(UnmanagedType.LPStr)] string password, [MarshalAs(UnmanagedType.LPStr)] string emailAddress, [MarshalAs(UnmanagedType.LPStr)] string phoneNumber, [MarshalAs(UnmanagedType.LPStr)] string address, [MarshalAs(UnmanagedType.LPStr)] string company, [MarshalAs(UnmanagedType.LPStr)] string division, [MarshalAs(UnmanagedType.LPStr)] string department, int securityLevel, int[] licenses, int numLicenses);

        /// <summary>
        /// A ref struct with string fields is marshaled in both directions: a native copy is built
        /// before the call and copied back into user afterwards.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAddUserEx(System.IntPtr adminHandle, ref GlobalUser user);

        /// <summary>
        /// usernames becomes an array of char* pointers, and numUsernames gives its length. The
        /// native side writes the result array pointer into users and its length into numUsers.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetUsers(System.IntPtr adminHandle, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.LPStr)] string[] usernames, int numUsernames, ref System.IntPtr users, out int numUsers);
        
        /// <summary>
        /// username names the account to change, and the struct carries its new field values.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminEditUser(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string username, ref GlobalUser user);

        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAssociateToLDAPUser(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string lsUsername, [MarshalAs(UnmanagedType.LPStr)] string ldapUsername, [MarshalAs(UnmanagedType.LPStr)] string ldapServerName);

        /// <summary>
        /// Returns void and takes no handle: it receives only the pointer and count that
        /// LSAdminGetUsers produced.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern void LSAdminFreeGlobalUsers(System.IntPtr users, int numUsers);

        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAddPool(System.IntPtr adminHandle, ref Pool pool);
        
        /// <summary>
        /// Same ref pointer plus out count pattern as LSAdminGetUsers, released with
        /// LSAdminFreePools.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetPools(System.IntPtr adminHandle, ref System.IntPtr pools, out int numPools);

        /// <summary>
        /// Takes a raw pointer rather than ref Pool, so the caller supplies a pool array already
        /// laid out in unmanaged memory.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminEditPools(System.IntPtr adminHandle, System.IntPtr pools, int numPools);
        
        /// <summary>
        /// Pools are identified by their uint id here, not by name.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminDeletePool(System.IntPtr adminHandle, uint poolID);

        [DllImport(lsAPICoreLib)]
        public static extern void LSAdminFreePools(System.IntPtr pools, int numPools);

        /// <summary>
        /// Only the serial number text is passed. The id, type and dates then appear in
        /// SerialNumber records from LSAdminGetSerialNumbers.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAddSerialNumber(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string serialNumber);
        
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetSerialNumbers(System.IntPtr adminHandle, ref System.IntPtr serialNumbers, out int numSerialNumbers);

        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminDeleteSerialNumber(System.IntPtr adminHandle, uint serialNumberID);

        /// <summary>
        /// Counterpart to LSAdminGetSerialNumbers, taking its pointer and count.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern void LSAdminFreeSerialNumbers(System.IntPtr serialNumbers, int numSerialNumbers);

        /// <summary>
        /// The returned array is released with LSAdminFreeLoggedInUsers.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetLoggedInUsers(System.IntPtr adminHandle, ref System.IntPtr loggedInUsers, out int numLoggedInUsers);

        [DllImport(lsAPICoreLib)]
        public static extern void LSAdminFreeLoggedInUsers(System.IntPtr loggedInUsers, int numLoggedInUsers);

        /// <summary>
        /// Both this call and LSAdminGetAvailableFloatingLicenses hand back a pointer and count
        /// that LSAdminFreeLicenseCounts takes.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetUsedFloatingLicenses(System.IntPtr adminHandle, ref System.IntPtr usedLicenses, out int numUsedLicenses);

        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetAvailableFloatingLicenses(System.IntPtr adminHandle, ref System.IntPtr availableLicenses, out int numAvailableLicenses);

        [DllImport(lsAPICoreLib)]
        public static extern void LSAdminFreeLicenseCounts(System.IntPtr licenseCounts, int numLicenseCounts);

        /// <summary>
        /// The version arrives through the out int, and the return value remains the status.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminGetLicenseServerVersion(System.IntPtr adminHandle, out int version);

        /// <summary>
        /// Same parameter list as LSAdminAddUser, with a trailing cloudid string added.
        /// </summary>
        [DllImport(lsAPICoreLib)]
        public static extern int LSAdminAddCloudUser(System.IntPtr adminHandle, [MarshalAs(UnmanagedType.LPStr)] string firstName, [MarshalAs(UnmanagedType.LPStr)] string initial, [MarshalAs(UnmanagedType.LPStr)] string lastName, [MarshalAs(UnmanagedType.LPStr)] string username, [MarshalAs(UnmanagedType.LPStr)] string password, [MarshalAs(UnmanagedType.LPStr)] string emailAddress, [MarshalAs(UnmanagedType.LPStr)] string phoneNumber, [MarshalAs(UnmanagedType.LPStr)] string address, [MarshalAs(UnmanagedType.LPStr)] string company, [MarshalAs(UnmanagedType.LPStr)] string division, [MarshalAs(UnmanagedType.LPStr)] string department, int securityLevel, int[] licenses, int numLicenses, [MarshalAs(UnmanagedType.LPStr)] string cloudid);
    }

    /// <summary>
    /// Numbering starts at 1, so none of these names is 0. The int results of the calls above can
    /// be cast to this enum.
    /// </summary>
    internal enum ErrorCodes : int
    {
        APIERROR_INVALIDARGS = 1,
        APIERROR_OUTOFMEMORY = 2,
        APIERROR_GENERALAPIERROR = 3,
        APIERROR_LOGONNOTALLOWED = 4,
        APIERROR_DBCONVERSIONINPROGRESS = 5,
        APIERROR_RESTARTSERVER = 6,
        APIERROR_BADCREDENTIALS = 7,
        APIERROR_CHANGEPASSWORD = 8,
        APIERROR_NOTCONNECTED = 9,
        APIERROR_LOGINNAMENOTUNIQUE = 10,
        APIERROR_NAMENOTUNIQUE = 11,
        APIERROR_LOGINNAMEBLANK = 12,
        APIERROR_NAMEBLANK = 13,
        APIERROR_NONAMEDLICENSE = 14,
        APIERROR_NOLDAPSERVER = 15,
        APIERROR_LDAPBINDFAILED = 16,
        APIERROR_LDAPQUERYFAILED = 17,
        APIERROR_NOLDAPRESULTS = 18,
        APIERROR_TOOMANYLDAPRESULTS = 19,
        APIERROR_LDAPCONFLICT = 20,
        APIERROR_BADASSIGNMENT = 21,
        APIERROR_ELEVATEDSECURITY = 22,
        APIERROR_CANTCONNECT = 23,
        APIERROR_VERSIONMISMATCH = 24,
        APIERROR_MODIFYNAMEDLICENSELIMIT = 25,
        APIERROR_LDAPFIELDS = 26,
        APIERROR_UNKNOWNUSER = 27,
        APIERROR_MAINTENANCEREQUIRED = 28,
        APIERROR_NONMAINTENANCEREQUIRED = 29,
        APIERROR_SINGLEUSERSN = 30,
        APIERROR_INVALIDSN = 31,
        APIERROR_DUPLICATESN = 32,
        APIERROR_ADDLICENSEFAILLIMIT = 33,
        APIERROR_SNOVERALLOCATED = 34,
        APIERROR_SNUNDERALLOCATED = 35,
        APIERROR_SNPRODUCTMISMATCH = 36,
        APIERROR_POOLNAMELENGTH = 37,
        /// <summary>
        /// Highest named code. Any status above 38 has no name here.
        /// </summary>
        APIERROR_NOPRODUCT = 38
    }
}
