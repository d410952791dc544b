/*
 * Wraps a native license-server administration library in a disposable managed class that owns one
 * native handle, created in the constructor and passed to every call. Each public method converts
 * its managed arguments into native structures or pointer tables, calls the native function and
 * sends the returned integer code through ThrowIfError, which turns known codes into exceptions.
 * Getters receive a native table of structure pointers plus a count, convert it into managed
 * objects, and only then hand it back to the matching native free function. Memory this class
 * allocates for a call is released by its own free helpers after the call, and Dispose disconnects
 * and destroys the handle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace LSAdminAPI
{
    public class LSAdminAPI : IDisposable
    {
        /// <summary>
        /// Opaque native handle shared by every method; IntPtr.Zero means no live handle, which is
        /// how Dispose knows whether there is anything left to disconnect and destroy.
        /// </summary>
        private IntPtr m_pLSAdminHandle;

        /// <summary>
        /// Starts the field at zero so it has a defined value before the native create call fills
        /// it through its out parameter; the create call's return value is not examined.
        /// </summary>
        public LSAdminAPI()
        {
            m_pLSAdminHandle = IntPtr.Zero;

            LSAdminAPICore.CreateLSAdmin(out m_pLSAdminHandle);
        }

        public void Connect(string serverAddress, int serverPort, string username, string password)
        {
            // Any error code returned by the native connect is raised as an exception by
            // ThrowIfError, so a normal return means the native call did not report one of the
            // listed errors.
            ThrowIfError(LSAdminAPICore.LSAdminConnect(m_pLSAdminHandle, serverAddress, serverPort, username, password));
        }

        public void Disconnect()
        {
            ThrowIfError(LSAdminAPICore.LSAdminDisconnect(m_pLSAdminHandle));
        }

        public void ImportLDAPUser(string name, string username, string ldapServerName, SecurityLevels securityLevel, List<LicenseTypes> licenses)
        {
            // TranslateLicenseTypes turns a null list into an empty array, and the count below is
            // taken from that array, so a null list reaches the native call as length zero.
            int[] apiLicenses = TranslateLicenseTypes(licenses);

            ThrowIfError(LSAdminAPICore.LSAdminImportLDAPUser(m_pLSAdminHandle, name, username, ldapServerName,
                                                                (int) securityLevel, apiLicenses, apiLicenses.Length));
        }

        public void AddUser(string firstName, string lastName, string initial, string username, string password,
                            string emailAddress, string phoneNumber, string address, string company, string division,
                            string department, SecurityLevels securityLevel, List<LicenseTypes> licenses)
        {
            int[] apiLicenses = TranslateLicenseTypes(licenses);

            // The native function takes initial before lastName, so the order here differs from
            // this method's own parameter order; the license count is read from the list itself.
            ThrowIfError(LSAdminAPICore.LSAdminAddUser(m_pLSAdminHandle, firstName, initial, lastName, username, password,
                                                        emailAddress, phoneNumber, address, company, division, department,
                                                        (int) securityLevel, apiLicenses, licenses.Count));
        }

        public void AddUserEx(CGlobalUser newUser)
        {
            // convertUser allocates unmanaged blocks for the license pointer table and the
            // old-username strings; freeAPIUser releases them using the counts stored in the same
            // struct.
            LSAdminAPICore.GlobalUser apiUser = convertUser(newUser);
            ThrowIfError(LSAdminAPICore.LSAdminAddUserEx(m_pLSAdminHandle, ref apiUser));
            freeAPIUser(apiUser);
        }

        public List<CGlobalUser> GetUsers(List<string> usernames)
        {
            // Starts at zero; the native call writes the address of its own table of
            // user-structure pointers here through the ref argument.
            IntPtr usersPtr = new IntPtr(0);
            int numUsers;

            string[] usernameArray;
            // A null list is sent as an empty array with a count of zero rather than as a null
            // pointer.
            if (usernames != null)
            {
                usernameArray = usernames.ToArray();
            }
            else
            {
                usernameArray = new string[0];
            }            

            ThrowIfError(LSAdminAPICore.LSAdminGetUsers(m_pLSAdminHandle, usernameArray, usernameArray.Length, ref usersPtr, out numUsers));

            // Conversion reads the native table, so it must finish before the free call below;
            // reversing the two would read memory that has already been released.
            List<CGlobalUser> global_users = convertUserList(usersPtr, numUsers);

            // The table came from the native library, so it goes back to the library's own free
            // function rather than Marshal.FreeHGlobal.
            LSAdminAPICore.LSAdminFreeGlobalUsers(usersPtr, numUsers);

            return global_users;
        }

        public void EditUser(string username, CGlobalUser user)
        {
            // The username argument is passed to the native call separately from the converted
            // struct, which carries its own username field.
            LSAdminAPICore.GlobalUser apiUser = convertUser(user);
            ThrowIfError(LSAdminAPICore.LSAdminEditUser(m_pLSAdminHandle, username, ref apiUser));
            freeAPIUser(apiUser);
        }

        public void AssociateToLDAPUser(string lsUsername, string ldapUsername, string ldapServerName)
        {
            ThrowIfError(LSAdminAPICore.LSAdminAssociateToLDAPUser(m_pLSAdminHandle, lsUsername, ldapUsername, ldapServerName));
        }

        public void AddPool(CPool pool)
        {
            // convertPool allocates the serial-number pointer table and its entries, and
            // freeAPIPool releases them after the call using numSerialNumbers.
            LSAdminAPICore.Pool apiPool = convertPool(pool);
            ThrowIfError(LSAdminAPICore.LSAdminAddPool(m_pLSAdminHandle, ref apiPool));
            freeAPIPool(apiPool);
        }

        public List<CPool> GetPools()
        {
            IntPtr pools = new IntPtr(0);
            int numPools;

            // Same pattern as GetUsers: the native side fills a pointer table and count, the table
            // is converted, then it is returned to the library's pool free function.
            ThrowIfError(LSAdminAPICore.LSAdminGetPools(m_pLSAdminHandle, ref pools, out numPools));

            List<CPool> apiPools = convertPoolList(pools, numPools);

            LSAdminAPICore.LSAdminFreePools(pools, numPools);

            return apiPools;
        }

        public void EditPools(List<CPool> pools)
        {
            // Builds a table of pointers, each pointing to a separately allocated Pool block that
            // itself owns a serial-number table; freeAPIPoolList walks exactly this layout, so it
            // needs the same count.
            IntPtr apiPools = convertPoolList(pools);

            ThrowIfError(LSAdminAPICore.LSAdminEditPools(m_pLSAdminHandle, apiPools, pools.Count));

            freeAPIPoolList(apiPools, pools.Count);
        }

        public void DeletePool(uint poolID)
        {
            ThrowIfError(LSAdminAPICore.LSAdminDeletePool(m_pLSAdminHandle, poolID));
        }

        public void AddSerialNumber(string serialNumber)
        {
            ThrowIfError(LSAdminAPICore.LSAdminAddSerialNumber(m_pLSAdminHandle, serialNumber));
        }

        public List<CSerialNumber> GetSerialNumbers()
        {
            // Starts at zero and is replaced by the native table address; with a count of zero the
            // conversion loop reads nothing from it.
            IntPtr serialNumbers = new System.IntPtr(0);
            int numSerialNumbers = 0;

            ThrowIfError(LSAdminAPICore.LSAdminGetSerialNumbers(m_pLSAdminHandle, ref serialNumbers, out numSerialNumbers));
            
            List<CSerialNumber> serial_numbers = convertSerialNumberList(serialNumbers, numSerialNumbers);

            LSAdminAPICore.LSAdminFreeSerialNumbers(serialNumbers, numSerialNumbers);

            return serial_numbers;
        }

        public void DeleteSerialNumber(uint serialNumberID)
        {
            ThrowIfError(LSAdminAPICore.LSAdminDeleteSerialNumber(m_pLSAdminHandle, serialNumberID));
        }

        public List<CLoggedInUser> GetLoggedInUsers()
        {
            IntPtr loggedInUsers = new System.IntPtr(0);
            int numLoggedInUsers = 0;

            ThrowIfError(LSAdminAPICore.LSAdminGetLoggedInUsers(m_pLSAdminHandle, ref loggedInUsers, out numLoggedInUsers));

            // Each logged-in user carries its own nested license-count table, which
            // convertLoggedInUser reads before the outer free call below releases the table.
            List<CLoggedInUser> loggedInUserList = convertLoggedInUserList(loggedInUsers, numLoggedInUsers);

            LSAdminAPICore.LSAdminFreeLoggedInUsers(loggedInUsers, numLoggedInUsers);

            return loggedInUserList;
        }

        public List<CLicenseCount> GetUsedFloatingLicenses()
        {
            IntPtr licenseCounts = new System.IntPtr(0);
            int numLicenseCounts = 0;

            // Used and available counts share the LicenseCount structure, the list converter and
            // the free function; only the native query differs.
            ThrowIfError(LSAdminAPICore.LSAdminGetUsedFloatingLicenses(m_pLSAdminHandle, ref licenseCounts, out numLicenseCounts));

            List<CLicenseCount> licenseCountList = convertLicenseCountList(licenseCounts, numLicenseCounts);

            LSAdminAPICore.LSAdminFreeLicenseCounts(licenseCounts, numLicenseCounts);

            return licenseCountList;
        }

        public List<CLicenseCount> GetAvailableFloatingLicenses()
        {
            IntPtr licenseCounts = new System.IntPtr(0);
            int numLicenseCounts = 0;

            ThrowIfError(LSAdminAPICore.LSAdminGetAvailableFloatingLicenses(m_pLSAdminHandle, ref licenseCounts, out numLicenseCounts));

            List<CLicenseCount> licenseCountList = convertLicenseCountList(licenseCounts, numLicenseCounts);

            LSAdminAPICore.LSAdminFreeLicenseCounts(licenseCounts, numLicenseCounts);

            return licenseCountList;
        }

        public int GetLicenseServerVersion()
        {
            int serverVersion = 0;
            // The version is returned as the raw integer written by the native call, with no
            // decoding here.
            ThrowIfError(LSAdminAPICore.LSAdminGetLicenseServerVersion(m_pLSAdminHandle, out serverVersion));

            return serverVersion;
        }

        public void AddCloudUser(string firstName, string lastName, string initial, string username, string password,
                            string emailAddress, string phoneNumber, string address, string company, string division,
                            string department, SecurityLevels securityLevel, List<LicenseTypes> licenses, string cloudid)
        {
            // Same argument layout as AddUser with one extra identifier at the end; initial again
            // comes before lastName in the native call.
            int[] apiLicenses = TranslateLicenseTypes(licenses);

            ThrowIfError(LSAdminAPICore.LSAdminAddCloudUser(m_pLSAdminHandle, firstName, initial, lastName, username, password,
                                                        emailAddress, phoneNumber, address, company, division, department,
                                                        (int)securityLevel, apiLicenses, licenses.Count, cloudid));
        }

        #region IDisposable Members
        /// <summary>
        /// Public entry point passes true so that finalization is suppressed after the handle has
        /// been released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Checking the handle and resetting it to zero afterwards makes repeated calls harmless:
        /// the second call skips both the disconnect and the destroy.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_pLSAdminHandle != IntPtr.Zero)
            {
                // Disconnect goes through ThrowIfError, so an error reported here raises an
                // exception before the destroy call and the reset of the handle.
                Disconnect();

                LSAdminAPICore.DestroyLSAdmin(m_pLSAdminHandle);

                m_pLSAdminHandle = IntPtr.Zero;
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        /// <summary>
        /// Converts each enum to its integer value in list order; for example a list of three
        /// license types yields a three-element int array holding their three underlying values in
        /// the same order.
        /// </summary>
        private int[] TranslateLicenseTypes(List<LicenseTypes> licenses)
        {
            int[] apiLicenses;

            if (licenses != null)
            {
                apiLicenses = new int[licenses.Count];
                int idx = 0;
                foreach (LicenseTypes licenseType in licenses)
                {
                    apiLicenses[idx++] = (int)licenseType;
                }
            }
            else
            {
                apiLicenses = new int[0];

            }

            return apiLicenses;
        }

        /// <summary>
        /// Builds a native array of pointers, one per assignment, each pointing to its own
        /// LicenseAssignment block; a null list yields IntPtr.Zero rather than an empty table.
        /// </summary>
        private IntPtr TranslateLicenseTypesPtr(List<CLicenseAssignment> licenses)
        {
            IntPtr apiLicenses;

            if (licenses != null)
            {
                // One template struct is reused for every entry; cbSize is set once because only
                // the type and associated ID change per entry, and StructureToPtr writes the
                // current values into each new block.
                LSAdminAPICore.LicenseAssignment apiLicense = new LSAdminAPICore.LicenseAssignment();
                apiLicense.cbSize = Marshal.SizeOf(typeof(LSAdminAPICore.LicenseAssignment));

                // The table holds one pointer per license, so on a 64-bit process three licenses
                // need 24 bytes, with entries written at offsets 0, 8 and 16.
                apiLicenses = Marshal.AllocHGlobal(IntPtr.Size * licenses.Count);
                int byteOffset = 0;
                foreach (CLicenseAssignment license in licenses)
                {
                    IntPtr currLicense = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LSAdminAPICore.LicenseAssignment)));

                    apiLicense.licenseType = (int)license.LicenseType;
                    apiLicense.associatedID = license.AssociatedID;

                    // The false argument tells the marshaller not to free old contents at the
                    // destination, which is correct here because each block is freshly allocated.
                    Marshal.StructureToPtr(apiLicense, currLicense, false);
                    Marshal.WriteIntPtr(apiLicenses, byteOffset, currLicense);
                    byteOffset += IntPtr.Size;
                }
            }
            else
            {
                apiLicenses = IntPtr.Zero;
            }

            return apiLicenses;
        }

        /// <summary>
        /// Frees the blocks listed in a table built by TranslateLicenseTypesPtr and then the table
        /// itself; numLicenses must match the count used when it was built.
        /// </summary>
        private void freeLicenseTypesPtr(IntPtr apiLicenses, int numLicenses)
        {
            int byteOffset = 0;
            for (int idx = 0; idx < numLicenses; idx++)
            {
                IntPtr mem = Marshal.ReadIntPtr(apiLicenses, byteOffset);
                byteOffset += IntPtr.Size;
                Marshal.FreeHGlobal(mem);
            }
            Marshal.FreeHGlobal(apiLicenses);
        }

        /// <summary>
        /// Reverse direction: reads each pointer from a native table and copies the structure it
        /// points to; null entries are skipped, so the result can hold fewer items than
        /// numLicenses.
        /// </summary>
        private List<CLicenseAssignment> TranslateLicenseTypes(IntPtr apiLicenses, int numLicenses)
        {
            List<CLicenseAssignment> licenses;
            if (apiLicenses != IntPtr.Zero)
            {
                licenses = new List<CLicenseAssignment>(numLicenses);
                int byteOffset = 0;
                for (int idx = 0; idx < numLicenses; idx++)
                {
                    IntPtr currLicensePtr = Marshal.ReadIntPtr(apiLicenses, byteOffset);
                    if (IntPtr.Zero != currLicensePtr)
                    {
                        LSAdminAPICore.LicenseAssignment currLicense = (LSAdminAPICore.LicenseAssignment)Marshal.PtrToStructure(currLicensePtr, typeof(LSAdminAPICore.LicenseAssignment));
                        licenses.Add(new CLicenseAssignment((LicenseTypes)currLicense.licenseType, currLicense.associatedID));
                    }
                    byteOffset += IntPtr.Size;
                }
            }
            else
            {
                licenses = new List<CLicenseAssignment>(0);
            }

            return licenses;
        }

        /// <summary>
        /// Produces a native-layout user whose licenses and oldUsernames fields point at memory
        /// allocated here, so every result must later go through freeAPIUser.
        /// </summary>
        private LSAdminAPICore.GlobalUser convertUser(CGlobalUser user)
        {
            LSAdminAPICore.GlobalUser apiUser = new LSAdminAPICore.GlobalUser();
            apiUser.cbSize = Marshal.SizeOf(typeof(LSAdminAPICore.GlobalUser));
            apiUser.id = user.ID;
            apiUser.firstName = user.FirstName;
            apiUser.initial = user.Initials;
            apiUser.lastName = user.LastName;
            apiUser.username = user.Username;
            apiUser.password = user.Password;
            // Booleans become 1 or 0 for the native struct; the reverse conversion treats any
            // nonzero value as true.
            apiUser.isActive = (user.IsActive == true) ? 1 : 0;
            apiUser.emailAddressType = (int)user.EmailAddressType;
            apiUser.emailAddress = user.EmailAddress;
            apiUser.phoneNumber1Type = (int)user.PhoneNumber1Type;
            apiUser.phoneNumber1 = user.PhoneNumber1;
            apiUser.phoneNumber2Type = (int)user.PhoneNumber2Type;
            apiUser.phoneNumber2 = user.PhoneNumber2;
            apiUser.changePasswordAtLogon = (user.ChangePasswordAtLogon == true) ? 1 : 0;
            apiUser.cannotChangePassword = (user.CannotChangePassword == true) ? 1 : 0;
            apiUser.passwordNeverExpires = (user.PasswordNeverExpires == true) ? 1 : 0;
            apiUser.userType = (int)user.UserType;
            apiUser.address = user.Address;
            apiUser.company = user.Company;
            apiUser.division = user.Division;
            apiUser.department = user.Department;
            apiUser.securityLevel = (int)user.SecurityLevel;
            apiUser.singleSignOn = (user.SingleSignOn == true) ? 1 : 0;
            // The count is taken from the same list used to build the pointer table, keeping
            // numLicenses in step with the entries freeLicenseTypesPtr will later walk.
            apiUser.licenses = TranslateLicenseTypesPtr(user.Licenses);
            apiUser.numLicenses = user.Licenses.Count;
            apiUser.notes = user.Notes;
            // Old usernames are passed as separately allocated, zero-terminated UTF-8 byte strings
            // rather than through the struct's default string marshalling.
            apiUser.oldUsernames = ManagedToUTF8(user.OldUsernames.ToArray());
            apiUser.numOldUsernames = user.OldUsernames.Count;
            apiUser.ldapServer = user.LDAPServer;
            apiUser.isLocked = (user.IsLocked == true) ? 1 : 0;

            return apiUser;
        }

        /// <summary>
        /// Builds a managed user from a native struct, reading the nested license table and
        /// old-username pointers while the native memory is still live.
        /// </summary>
        private CGlobalUser convertUser(LSAdminAPICore.GlobalUser apiUser)
        {
            CGlobalUser user = new CGlobalUser();
            user.ID = apiUser.id;
            user.FirstName = apiUser.firstName;
            user.Initials = apiUser.initial;
            user.LastName = apiUser.lastName;
            user.Username = apiUser.username;
            user.Password = apiUser.password;
            user.IsActive = (apiUser.isActive == 0) ? false : true;
            user.EmailAddressType = (EmailTypes)apiUser.emailAddressType;
            user.EmailAddress = apiUser.emailAddress;
            user.PhoneNumber1Type = (PhoneTypes)apiUser.phoneNumber1Type;
            user.PhoneNumber1 = apiUser.phoneNumber1;
            user.PhoneNumber2Type = (PhoneTypes)apiUser.phoneNumber2Type;
            user.PhoneNumber2 = apiUser.phoneNumber2;
            user.ChangePasswordAtLogon = (apiUser.changePasswordAtLogon == 0) ? false : true;
            user.CannotChangePassword = (apiUser.cannotChangePassword == 0) ? false : true;
            user.PasswordNeverExpires = (apiUser.passwordNeverExpires == 0) ? false : true;
            user.UserType = (UserTypes)apiUser.userType;
            user.Address = apiUser.address;
            user.Company = apiUser.company;
            user.Division = apiUser.division;
            user.Department = apiUser.department;
            user.SecurityLevel = (SecurityLevels)apiUser.securityLevel;
            user.SingleSignOn = (apiUser.singleSignOn == 0) ? false : true;
            user.Licenses = TranslateLicenseTypes(apiUser.licenses, apiUser.numLicenses);
            user.Notes = apiUser.notes;
            // The list is sized to numOldUsernames, and one pointer is read from the oldUsernames
            // table per iteration at offsets that advance by IntPtr.Size.
            user.OldUsernames = new List<string>(apiUser.numOldUsernames);
            int byteOffset = 0;
            for (int idx = 0; idx < apiUser.numOldUsernames; idx++)
            {
                user.OldUsernames.Add(UTF8ToManaged(Marshal.ReadIntPtr(apiUser.oldUsernames, byteOffset)));
                byteOffset += IntPtr.Size;
            }
            user.LDAPServer = apiUser.ldapServer;
            user.IsLocked = (apiUser.isLocked == 0) ? false : true;
            // An empty or whitespace-only creation date leaves CreationDate at its default;
            // otherwise the text must match the exact format with two-digit month, day and 24-hour
            // fields, or ParseExact throws FormatException.
            if (apiUser.creationDate.Trim().Length > 0)
            {
                user.CreationDate = DateTime.ParseExact(apiUser.creationDate,
                                                        "MM/dd/yyyy HH:mm:ss",
                                                        System.Globalization.CultureInfo.InvariantCulture);
            }

            return user;
        }        

        /// <summary>
        /// Copies scalar fields, parses both dates and reads the maintenance-extender string table;
        /// the two date strings must parse, because there is no blank check here as there is for
        /// user creation dates.
        /// </summary>
        private CSerialNumber convertSerialNumber(LSAdminAPICore.SerialNumber apiSerialNumber)
        {
            CSerialNumber serialNumber = new CSerialNumber();
            serialNumber.ID = apiSerialNumber.id;
            serialNumber.SerialNumber = apiSerialNumber.serialNumber;
            serialNumber.NumLicenses = apiSerialNumber.numLicenses;
            serialNumber.Product = (Products)apiSerialNumber.product;
            serialNumber.Type = (SerialNumberTypes)apiSerialNumber.type;
            serialNumber.Enabled = (apiSerialNumber.isEnabled == 0) ? false : true;
            serialNumber.Expired = (apiSerialNumber.isExpired == 0) ? false : true;
            serialNumber.Evaluation = (apiSerialNumber.isEval == 0) ? false : true;
            serialNumber.Version = apiSerialNumber.version;
            // The "M/d/yyyy" pattern accepts one- or two-digit month and day values, but a time
            // part or a two-digit year would make ParseExact throw.
            serialNumber.SerialNumberDate = DateTime.ParseExact(apiSerialNumber.serialNumberDate,
                                                                "M/d/yyyy",
                                                                System.Globalization.CultureInfo.InvariantCulture);
            serialNumber.ExpirationDate = DateTime.ParseExact(apiSerialNumber.expireDate,
                                                              "M/d/yyyy",
                                                              System.Globalization.CultureInfo.InvariantCulture);
            // Setting Capacity before the loop only pre-sizes the list; entries are added one per
            // pointer read from the native table.
            serialNumber.MaintenanceExtenders.Capacity = apiSerialNumber.numMaintenanceExtenders;
            int byteOffset = 0;
            for (int idx = 0; idx < apiSerialNumber.numMaintenanceExtenders; idx++)
            {
                serialNumber.MaintenanceExtenders.Add(UTF8ToManaged(Marshal.ReadIntPtr(apiSerialNumber.maintenanceExtenders, byteOffset)));
                byteOffset += IntPtr.Size;
            }

            return serialNumber;
        }

        /// <summary>
        /// Mirrors TranslateLicenseTypesPtr for serial-number counts: one pointer table, one
        /// SNCount block per entry, and IntPtr.Zero for a null list.
        /// </summary>
        private IntPtr TranslateSNCounts(List<CSerialNumCounter> snCounts)
        {
            IntPtr apiSNCounts;

            if (snCounts != null)
            {
                LSAdminAPICore.SNCount apiSNCount = new LSAdminAPICore.SNCount();
                apiSNCount.cbSize = Marshal.SizeOf(typeof(LSAdminAPICore.SNCount));

                apiSNCounts = Marshal.AllocHGlobal(IntPtr.Size * snCounts.Count);
                int byteOffset = 0;
                foreach (CSerialNumCounter license in snCounts)
                {
                    IntPtr currSNCount = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LSAdminAPICore.SNCount)));

                    apiSNCount.snID = license.SNID;
                    apiSNCount.count = license.Count;

                    Marshal.StructureToPtr(apiSNCount, currSNCount, false);
                    Marshal.WriteIntPtr(apiSNCounts, byteOffset, currSNCount);
                    byteOffset += IntPtr.Size;
                }
            }
            else
            {
                apiSNCounts = IntPtr.Zero;
            }

            return apiSNCounts;
        }

        /// <summary>
        /// Reads each SNCount through its pointer; unlike the license reader, every entry is
        /// dereferenced without checking it for zero.
        /// </summary>
        private List<CSerialNumCounter> TranslateSNCounts(IntPtr apiSNCounts, int numSNCounts)
        {
            List<CSerialNumCounter> serialNumCounters;
            if (apiSNCounts != IntPtr.Zero)
            {
                serialNumCounters = new List<CSerialNumCounter>(numSNCounts);
                int byteOffset = 0;
                for (int idx = 0; idx < numSNCounts; idx++)
                {
                    LSAdminAPICore.SNCount apiSNCounter = (LSAdminAPICore.SNCount)Marshal.PtrToStructure(
                        Marshal.ReadIntPtr(apiSNCounts, byteOffset), typeof(LSAdminAPICore.SNCount));
                    byteOffset += IntPtr.Size;

                    serialNumCounters.Add(new CSerialNumCounter(apiSNCounter.snID, apiSNCounter.count));
                }
            }
            else
            {
                serialNumCounters = new List<CSerialNumCounter>(0);
            }

            return serialNumCounters;
        }

        /// <summary>
        /// The resulting struct owns the serial-number table built by TranslateSNCounts, so it must
        /// be released through freeAPIPool or freeAPIPoolList.
        /// </summary>
        private LSAdminAPICore.Pool convertPool(CPool pool)
        {
            LSAdminAPICore.Pool apiPool = new LSAdminAPICore.Pool();
            apiPool.cbSize = Marshal.SizeOf(typeof(LSAdminAPICore.Pool));
            apiPool.id = pool.ID;
            apiPool.name = pool.Name;
            apiPool.product = (int)pool.Product;
            apiPool.serialNumbers = TranslateSNCounts(pool.SerialNumbers);
            apiPool.numSerialNumbers = pool.SerialNumbers.Count;

            return apiPool;
        }

        private CPool convertPool(LSAdminAPICore.Pool apiPool)
        {
            CPool pool = new CPool();
            pool.ID = apiPool.id;
            pool.Name = apiPool.name;
            pool.Product = (Products)apiPool.product;
            pool.SerialNumbers = TranslateSNCounts(apiPool.serialNumbers, apiPool.numSerialNumbers);

            return pool;
        }

        /// <summary>
        /// Undoes both allocations made by convertUser: the license table with its entries, then
        /// each UTF-8 string, then the table of string pointers.
        /// </summary>
        private void freeAPIUser(LSAdminAPICore.GlobalUser apiUser)
        {
            freeLicenseTypesPtr(apiUser.licenses, apiUser.numLicenses);
            for (int idx = 0; idx < apiUser.numOldUsernames; idx++)
            {
                // The offset is computed as idx times IntPtr.Size, giving the same positions the
                // writer used in ManagedToUTF8.
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(apiUser.oldUsernames, idx * IntPtr.Size));
            }
            Marshal.FreeHGlobal(apiUser.oldUsernames);
        }

        private void freeAPIPool(LSAdminAPICore.Pool apiPool)
        {
            freeSNCounts(apiPool.serialNumbers, apiPool.numSerialNumbers);
        }

        /// <summary>
        /// Frees each SNCount block named in the table and then the table itself; the count must
        /// equal the number of entries written.
        /// </summary>
        private void freeSNCounts(IntPtr apiSNCounts, int numSNCounts)
        {
            int byteOffset = 0;
            for (int idx = 0; idx < numSNCounts; idx++)
            {
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(apiSNCounts, byteOffset));
                byteOffset += IntPtr.Size;
            }
            Marshal.FreeHGlobal(apiSNCounts);
        }

        /// <summary>
        /// Each string is encoded to UTF-8 and given one extra byte for a zero terminator; a
        /// two-byte encoded character, for example, gets a three-byte block whose last byte is 0.
        /// </summary>
        private IntPtr ManagedToUTF8(string[] strings)
        {
            IntPtr nativeStrs;
            if (strings != null)
            {
                nativeStrs = Marshal.AllocHGlobal(IntPtr.Size * strings.Length);
                int byteOffset = 0;
                foreach (string s in strings)
                {
                    // GetBytes counts encoded bytes rather than characters, so non-ASCII text gets
                    // a block large enough for its full UTF-8 form.
                    byte[] bstr = System.Text.Encoding.UTF8.GetBytes(s);
                    IntPtr mem = Marshal.AllocHGlobal((Marshal.SizeOf(typeof(byte)) * (bstr.Length)) + 1);
                    Marshal.Copy(bstr, 0, mem, bstr.Length);
                    Marshal.WriteByte(mem, bstr.Length, 0);
                    Marshal.WriteIntPtr(nativeStrs, byteOffset, mem);
                    byteOffset += IntPtr.Size;
                }
            }
            else
            {
                nativeStrs = IntPtr.Zero;
            }
            return nativeStrs;
        }

        /// <summary>
        /// A null pointer becomes an empty string rather than null, so old usernames and
        /// maintenance extenders never hold null entries.
        /// </summary>
        private string UTF8ToManaged(IntPtr nativeStr)
        {
            string managedStr = null;
            if (nativeStr != IntPtr.Zero)
            {
                int numBytes = NativeStrLen(nativeStr);
                byte[] bstr = new byte[numBytes];
                Marshal.Copy(nativeStr, bstr, 0, numBytes);
                managedStr = System.Text.Encoding.UTF8.GetString(bstr);
            }
            else
            {
                managedStr = "";
            }
            return managedStr;
        }

        /// <summary>
        /// Counts bytes up to the first zero byte; for the bytes 'a', 'b', 0 the loop reads three
        /// bytes and returns 2. The comparison with zero works because byte is unsigned.
        /// </summary>
        private int NativeStrLen(IntPtr nativeStr)
        {
            byte currByte;
            int len = 0;
            while ((currByte = Marshal.ReadByte(nativeStr, len)) > 0)
            {
                len++;
            }
            return len;
        }

        /// <summary>
        /// Dereferences each pointer in the native user table, copies the structure and converts
        /// it, so all nested data is copied into managed objects before the caller frees the table.
        /// </summary>
        private List<CGlobalUser> convertUserList(IntPtr apiUsers, int numUsers)
        {
            int byteOffset = 0;
            List<CGlobalUser> global_user_list = new List<CGlobalUser>(numUsers);
            for (int idx = 0; idx < numUsers; idx++)
            {
                LSAdminAPICore.GlobalUser api_user = (LSAdminAPICore.GlobalUser)Marshal.PtrToStructure(
                    Marshal.ReadIntPtr(apiUsers, byteOffset), typeof(LSAdminAPICore.GlobalUser));
                global_user_list.Add(convertUser(api_user));
                byteOffset += IntPtr.Size;
            }

            return global_user_list;
        }

        private List<CSerialNumber> convertSerialNumberList(IntPtr apiSerialNumbers, int numSerialNumbers)
        {
            int byteOffset = 0;
            List<CSerialNumber> serial_number_list = new List<CSerialNumber>(numSerialNumbers);
            for (int idx = 0; idx < numSerialNumbers; idx++)
            {
                LSAdminAPICore.SerialNumber apiSerialNumber = (LSAdminAPICore.SerialNumber)Marshal.PtrToStructure(
                    Marshal.ReadIntPtr(apiSerialNumbers, byteOffset), typeof(LSAdminAPICore.SerialNumber));
                serial_number_list.Add(convertSerialNumber(apiSerialNumber));
                byteOffset += IntPtr.Size;
            }
            return serial_number_list;
        }

        /// <summary>
        /// Reads pools from a native table; each pool's serial-number list is copied by
        /// TranslateSNCounts during conversion.
        /// </summary>
        private List<CPool> convertPoolList(IntPtr apiPools, int numPools)
        {
            int byteOffset = 0;
            List<CPool> pools = new List<CPool>(numPools);
            for (int idx = 0; idx < numPools; idx++)
            {
                LSAdminAPICore.Pool apiPool = (LSAdminAPICore.Pool)Marshal.PtrToStructure(Marshal.ReadIntPtr(apiPools, byteOffset),
                                                typeof(LSAdminAPICore.Pool));
                pools.Add(convertPool(apiPool));
                byteOffset += IntPtr.Size;
            }

            return pools;
        }

        /// <summary>
        /// Each pool is first converted, which allocates its serial-number table, and then copied
        /// into its own unmanaged block whose address goes into the outer table.
        /// </summary>
        private IntPtr convertPoolList(List<CPool> pools)
        {
             int byteOffset = 0;

             IntPtr apiPools = Marshal.AllocHGlobal(IntPtr.Size * pools.Count);

             foreach (CPool pool in pools)
             {
                 LSAdminAPICore.Pool apiPool = convertPool(pool);

                 IntPtr currPool = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LSAdminAPICore.Pool)));
                 Marshal.StructureToPtr(apiPool, currPool, false);
                 Marshal.WriteIntPtr(apiPools, byteOffset, currPool);
                 byteOffset += IntPtr.Size;
             }

             return apiPools;
        }

        /// <summary>
        /// Reads each Pool struct back out of its block only to recover its serialNumbers pointer
        /// and count, frees that nested table, then frees the block and finally the outer table.
        /// </summary>
        private void freeAPIPoolList(IntPtr apiPools, int numPools)
        {
            int byteOffset = 0;
            for (int idx = 0; idx < numPools; idx++)
            {
                IntPtr poolPtr = Marshal.ReadIntPtr(apiPools, byteOffset);
                LSAdminAPICore.Pool apiPool = (LSAdminAPICore.Pool)Marshal.PtrToStructure(poolPtr, typeof(LSAdminAPICore.Pool));
                freeAPIPool(apiPool);
                Marshal.FreeHGlobal(poolPtr);

                byteOffset += IntPtr.Size;
            }

            Marshal.FreeHGlobal(apiPools);
        }

        private CLicenseCount convertLicenseCount(LSAdminAPICore.LicenseCount apiLicenseCount)
        {
            CLicenseCount licenseCount = new CLicenseCount();

            licenseCount.Product = (Products)apiLicenseCount.product;
            licenseCount.SerialNumberType = (SerialNumberTypes)apiLicenseCount.basicLicenseType;
            // The native count is cast to uint, so the managed value keeps the bit pattern of the
            // native integer.
            licenseCount.Count = (uint)apiLicenseCount.count;

            return licenseCount;
        }

        private List<CLicenseCount> convertLicenseCountList(IntPtr apiLicenseCountList, int numLicenseCounts)
        {
            int byteOffset = 0;
            List<CLicenseCount> licenseCounts = new List<CLicenseCount>(numLicenseCounts);

            for (int idx = 0; idx < numLicenseCounts; idx++)
            {
                LSAdminAPICore.LicenseCount apiLicenseCount = (LSAdminAPICore.LicenseCount)Marshal.PtrToStructure(
                    Marshal.ReadIntPtr(apiLicenseCountList, byteOffset), typeof(LSAdminAPICore.LicenseCount));
                licenseCounts.Add(convertLicenseCount(apiLicenseCount));
                byteOffset += IntPtr.Size;
            }

            return licenseCounts;
        }

        /// <summary>
        /// Each logged-in user holds its own license-count table, converted with the same helper
        /// used for the floating-license queries.
        /// </summary>
        private CLoggedInUser convertLoggedInUser(LSAdminAPICore.LoggedInUser apiLoggedInUser)
        {
            CLoggedInUser loggedInUser = new CLoggedInUser();

            loggedInUser.UserID = apiLoggedInUser.userID;
            loggedInUser.UsedLicenses = convertLicenseCountList(apiLoggedInUser.usedLicenses, apiLoggedInUser.numUsedLicenses);

            return loggedInUser;
        }

        private List<CLoggedInUser> convertLoggedInUserList(IntPtr apiLoggedInUsers, int numLoggedInUsers)
        {
            int byteOffset = 0;
            List<CLoggedInUser> loggedInUsers = new List<CLoggedInUser>(numLoggedInUsers);
            for (int idx = 0; idx < numLoggedInUsers; idx++)
            {
                LSAdminAPICore.LoggedInUser apiLoggedInUser = (LSAdminAPICore.LoggedInUser)Marshal.PtrToStructure(
                    Marshal.ReadIntPtr(apiLoggedInUsers, byteOffset), typeof(LSAdminAPICore.LoggedInUser));
                loggedInUsers.Add(convertLoggedInUser(apiLoggedInUser));
                byteOffset += IntPtr.Size;
            }

            return loggedInUsers;
        }

        /// <summary>
        /// Maps each listed native error code to a specific exception; any code not listed falls to
        /// the default case and the method returns without throwing.
        /// </summary>
        private void ThrowIfError(int errorCode)
        {
            switch ((ErrorCodes)errorCode)
            {
                case ErrorCodes.APIERROR_INVALIDARGS:
                    // The argument exception is created without a parameter name or message.
                    throw new ArgumentException();
                case ErrorCodes.APIERROR_OUTOFMEMORY:
                    throw new OutOfMemoryException();
                case ErrorCodes.APIERROR_GENERALAPIERROR:
                    // The only mapped exception built with a message string; the others use their
                    // parameterless constructors.
                    throw new ApplicationException("An unspecified error has occurred");
                case ErrorCodes.APIERROR_LOGONNOTALLOWED:
                    throw new LogonNotAllowed();
                case ErrorCodes.APIERROR_DBCONVERSIONINPROGRESS:
                    throw new DBConversionInProgress();
                case ErrorCodes.APIERROR_RESTARTSERVER:
                    throw new RestartServer();
                case ErrorCodes.APIERROR_BADCREDENTIALS:
                    throw new BadCredentials();
                case ErrorCodes.APIERROR_CHANGEPASSWORD:
                    throw new ChangePassword();
                case ErrorCodes.APIERROR_NOTCONNECTED:
                    throw new NotConnected();
                case ErrorCodes.APIERROR_LOGINNAMENOTUNIQUE:
                    throw new LoginNameNotUnique();
                case ErrorCodes.APIERROR_NAMENOTUNIQUE:
                    throw new NameNotUnique();
                case ErrorCodes.APIERROR_LOGINNAMEBLANK:
                    throw new LoginNameBlank();
                case ErrorCodes.APIERROR_NAMEBLANK:
                    throw new NameBlank();
                case ErrorCodes.APIERROR_NONAMEDLICENSE:
                    throw new NoNamedLicense();
                case ErrorCodes.APIERROR_NOLDAPSERVER:
                    throw new NoLDAPServer();
                case ErrorCodes.APIERROR_LDAPBINDFAILED:
                    throw new LDAPBindFailed();
                case ErrorCodes.APIERROR_LDAPQUERYFAILED:
                    throw new LDAPQueryFailed();
                case ErrorCodes.APIERROR_NOLDAPRESULTS:
                    throw new NoLDAPResults();
                case ErrorCodes.APIERROR_TOOMANYLDAPRESULTS:
                    throw new TooManyLDAPResults();
                case ErrorCodes.APIERROR_LDAPCONFLICT:
                    throw new LDAPConflict();
                case ErrorCodes.APIERROR_BADASSIGNMENT:
                    throw new BadAssignment();
                case ErrorCodes.APIERROR_ELEVATEDSECURITY:
                    throw new ElevatedSecurity();
                case ErrorCodes.APIERROR_CANTCONNECT:
                    throw new CantConnect();
                case ErrorCodes.APIERROR_VERSIONMISMATCH:
                    throw new VersionMismatch();
                case ErrorCodes.APIERROR_MODIFYNAMEDLICENSELIMIT:
                    throw new ModifyNamedLicenseLimit();
                case ErrorCodes.APIERROR_LDAPFIELDS:
                    throw new LDAPFields();
                case ErrorCodes.APIERROR_UNKNOWNUSER:
                    throw new UnknownUser();
                case ErrorCodes.APIERROR_MAINTENANCEREQUIRED:
                    throw new MaintenanceRequired();
                case ErrorCodes.APIERROR_NONMAINTENANCEREQUIRED:
                    throw new NonMaintenanceRequired();
                case ErrorCodes.APIERROR_SINGLEUSERSN:
                    throw new SingleUserSN();
                case ErrorCodes.APIERROR_INVALIDSN:
                    throw new InvalidSN();
                case ErrorCodes.APIERROR_DUPLICATESN:
                    throw new DuplicateSN();
                case ErrorCodes.APIERROR_ADDLICENSEFAILLIMIT:
                    throw new AddLicenseFailureLimit();
                case ErrorCodes.APIERROR_SNOVERALLOCATED:
                    throw new SerialNumberOverAllocated();
                case ErrorCodes.APIERROR_SNUNDERALLOCATED:
                    throw new SerialNumberUnderAllocated();
                case ErrorCodes.APIERROR_SNPRODUCTMISMATCH:
                    throw new SerialNumberProductMismatch();
                case ErrorCodes.APIERROR_POOLNAMELENGTH:
                    throw new PoolNameLength();
                case ErrorCodes.APIERROR_NOPRODUCT:
                    throw new NoProduct();
                // Codes with no case here, including those for which the native call worked, pass
                // through without any exception.
                default:
                    break;
            }
        }
    }
}
