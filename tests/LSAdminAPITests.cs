using System;
using System.Collections.Generic;
using LSAdminAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job of LSAdminAPI reaches the licence server stand-in, which always refuses.
    /// </summary>
    public class LSAdminAPITests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with its
        /// own unconnected admin and its own one-entry licence list.
        /// </summary>
        private readonly LSAdminAPI.LSAdminAPI admin = new LSAdminAPI.LSAdminAPI();
        private readonly List<LicenseTypes> licenses = new List<LicenseTypes> { LicenseTypes.kSCMNamed };

        /// <summary>
        /// Runs after each test. Disposing an admin that never connected throws NotConnected, as
        /// SessionIsRefused asserts, so only that exception is swallowed, and any other still fails
        /// the test.
        /// </summary>
        public void Dispose()
        {
            try { admin.Dispose(); } catch (NotConnected) { }
        }

        [Fact]
        public void SessionIsRefused()
        {
            // With no session opened, Disconnect and Dispose have nothing to close and report
            // NotConnected instead.
            Assert.Throws<LogonNotAllowed>(() => admin.Connect("localhost", 5000, "admin", "secret"));
            Assert.Throws<NotConnected>(() => admin.Disconnect());
            Assert.Throws<NotConnected>(() => admin.Dispose());
        }

        [Fact]
        public void AddingUsersIsRefused()
        {
            // The same user goes through all three add paths: field by field, field by field with
            // a cloud id, and as a CGlobalUser object. Each stops at the missing session.
            Assert.Throws<NotConnected>(() => admin.AddUser("Ann", "Lee", "A", "alee", "pw", "a@example.org", "1", "", "", "", "", SecurityLevels.kManageUsers, licenses));
            Assert.Throws<NotConnected>(() => admin.AddCloudUser("Ann", "Lee", "A", "alee", "pw", "a@example.org", "1", "", "", "", "", SecurityLevels.kManageUsers, licenses, "cloud1"));
            Assert.Throws<NotConnected>(() => admin.AddUserEx(NewUser()));
        }

        [Fact]
        public void LdapUsersAreRefused()
        {
            Assert.Throws<NotConnected>(() => admin.ImportLDAPUser("Ann Lee", "alee", "ldap1", SecurityLevels.kNoAccess, licenses));
            Assert.Throws<NotConnected>(() => admin.AssociateToLDAPUser("alee", "ann.lee", "ldap1"));
        }

        [Fact]
        public void ReadingAndEditingUsersIsRefused()
        {
            Assert.Throws<NotConnected>(() => admin.GetUsers(new List<string> { "alee" }));
            Assert.Throws<NotConnected>(() => admin.EditUser("alee", NewUser()));
        }

        [Fact]
        public void PoolsAreRefused()
        {
            Assert.Throws<NotConnected>(() => admin.AddPool(NewPool()));
            Assert.Throws<NotConnected>(() => admin.GetPools());
            // A list of two filled pools is converted as a whole, and the call still ends in
            // NotConnected at the server.
            Assert.Throws<NotConnected>(() => admin.EditPools(new List<CPool> { NewPool(), NewPool() }));
            Assert.Throws<NotConnected>(() => admin.DeletePool(1));
        }

        [Fact]
        public void SerialNumbersAreRefused()
        {
            Assert.Throws<NotConnected>(() => admin.AddSerialNumber("SN-1"));
            Assert.Throws<NotConnected>(() => admin.GetSerialNumbers());
            Assert.Throws<NotConnected>(() => admin.DeleteSerialNumber(1));
        }

        [Fact]
        public void LicenceUsageAndVersionAreRefused()
        {
            Assert.Throws<NotConnected>(() => admin.GetLoggedInUsers());
            Assert.Throws<NotConnected>(() => admin.GetUsedFloatingLicenses());
            Assert.Throws<NotConnected>(() => admin.GetAvailableFloatingLicenses());
            Assert.Throws<NotConnected>(() => admin.GetLicenseServerVersion());
        }

        [Fact]
        public void ConversionsBeforeTheNativeCall()
        {
            // A null licence list: ImportLDAPUser and GetUsers send empty arrays, AddUser reads licenses.Count.
            Assert.Throws<NotConnected>(() => admin.ImportLDAPUser("Ann Lee", "alee", "ldap1", SecurityLevels.kNoAccess, null));
            Assert.Throws<NotConnected>(() => admin.GetUsers(null));
            // AddUser passes a null list where the others pass empty arrays. Its
            // NullReferenceException, rather than NotConnected, shows the failure comes during
            // conversion, before any native call.
            Assert.Throws<NullReferenceException>(() => admin.AddUser("Ann", "Lee", "A", "alee", "pw", "", "", "", "", "", "", SecurityLevels.kNoAccess, null));
            // A new user and pool carry empty lists, so their conversions reach the server.
            Assert.Throws<NotConnected>(() => admin.AddUserEx(new CGlobalUser()));
            Assert.Throws<NotConnected>(() => admin.AddPool(new CPool()));
        }

        /// <summary>
        /// Gives both Licenses and OldUsernames one entry each, so converting this user has items
        /// to convert, unlike the empty new CGlobalUser in ConversionsBeforeTheNativeCall.
        /// </summary>
        private static CGlobalUser NewUser()
        {
            CGlobalUser user = new CGlobalUser { Username = "alee", FirstName = "Ann", LastName = "Lee", IsActive = true };
            user.Licenses.Add(new CLicenseAssignment(LicenseTypes.kSCMNamed, 7));
            user.OldUsernames.Add("ann");
            return user;
        }

        /// <summary>
        /// One serial number counter in SerialNumbers gives the pool conversion a non-empty list,
        /// in contrast to the bare new CPool.
        /// </summary>
        private static CPool NewPool()
        {
            CPool pool = new CPool { Name = "pool", Product = Products.kSCM };
            pool.SerialNumbers.Add(new CSerialNumCounter(3, 2));
            return pool;
        }
    }
}
