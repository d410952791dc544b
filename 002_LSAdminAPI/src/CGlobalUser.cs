/*
 * Holds one licence server user as a plain set of settable properties, with no checks of its own.
 * Until they are assigned, strings are null, numbers and flags are zero or false, and the enum
 * properties hold their zero value.
 */
using System;
using System.Collections.Generic;

namespace LSAdminAPI
{
    /// <summary>
    /// A licence server user as LSAdminAPI reads and writes it. The license and old-username
    /// lists start empty, because convertUser reads their Count.
    /// </summary>
    public class CGlobalUser
    {
        public uint ID { get; set; }
        public string FirstName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// EmailAddressType describes EmailAddress, but the two are set separately and nothing
        /// keeps them in step; the same holds for each phone number and its type.
        /// </summary>
        public EmailTypes EmailAddressType { get; set; }
        public string EmailAddress { get; set; }
        public PhoneTypes PhoneNumber1Type { get; set; }
        public string PhoneNumber1 { get; set; }
        public PhoneTypes PhoneNumber2Type { get; set; }
        public string PhoneNumber2 { get; set; }
        public bool ChangePasswordAtLogon { get; set; }
        public bool CannotChangePassword { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public UserTypes UserType { get; set; }
        public string Address { get; set; }
        public string Company { get; set; }
        public string Division { get; set; }
        public string Department { get; set; }
        public SecurityLevels SecurityLevel { get; set; }
        public bool SingleSignOn { get; set; }
        /// <summary>
        /// Assigning null here replaces the starting empty list, so any later read of Count would
        /// throw.
        /// </summary>
        public List<CLicenseAssignment> Licenses { get; set; } = new List<CLicenseAssignment>();
        public string Notes { get; set; }
        public List<string> OldUsernames { get; set; } = new List<string>();
        public string LDAPServer { get; set; }
        public bool IsLocked { get; set; }
        /// <summary>
        /// DateTime is a struct, so this is DateTime.MinValue until it is set.
        /// </summary>
        public DateTime CreationDate { get; set; }
    }
}
