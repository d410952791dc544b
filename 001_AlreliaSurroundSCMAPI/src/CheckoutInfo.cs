/*
 * Records who holds a checkout of a file: user name, computer, location, the checked-out version,
 * whether the checkout is exclusive, any comments, and when the checkout was taken. The fields are
 * plain storage, filled through setters and read through getters.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class CheckoutInfo
    {
        private string m_Username;
        /// <summary>
        /// A boxed ValueType that the constructor sets to default(DateTime), which is
        /// DateTime.MinValue. If it is never set, it reads as that minimum, and it must be unboxed
        /// with a DateTime cast.
        /// </summary>
        private ValueType m_CheckoutTime;
        private string m_Location;
        private string m_Computer;
        private uint m_Version;
        private bool m_Exclusive;
        private string m_Comments;

        public CheckoutInfo()
        {
            this.m_Username = "";
            DateTime t;
            t = default(DateTime);
            this.m_CheckoutTime = t;
            this.m_Location = "";
            this.m_Computer = "";
            this.m_Version = 0u;
            // Starts false, so an instance reports a non-exclusive checkout unless
            // SetExclusive(true) is called.
            this.m_Exclusive = false;
            this.m_Comments = "";
        }

        public string GetUsername()
        {
            return this.m_Username;
        }


        public ValueType GetCheckoutTime()
        {
            return this.m_CheckoutTime;
        }


        public string GetLocation()
        {
            return this.m_Location;
        }


        public string GetComputer()
        {
            return this.m_Computer;
        }


        public uint GetVersion()
        {
            return this.m_Version;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsExclusive()
        {
            return this.m_Exclusive;
        }


        public string GetComments()
        {
            return this.m_Comments;
        }

        public void SetUsername(string username)
        {
            this.m_Username = username;
        }


        /// <summary>
        /// Accepts any value type, not only DateTime. Whatever is stored is returned unchanged by
        /// GetCheckoutTime.
        /// </summary>
        public void SetCheckoutTime(ValueType checkoutTime)
        {
            this.m_CheckoutTime = checkoutTime;
        }


        public void SetLocation(string location)
        {
            this.m_Location = location;
        }


        public void SetComputer(string computer)
        {
            this.m_Computer = computer;
        }


        public void SetVersion(uint version)
        {
            this.m_Version = version;
        }


        public void SetExclusive([MarshalAs(UnmanagedType.U1)] bool isExclusive)
        {
            this.m_Exclusive = isExclusive;
        }


        public void SetComments(string comments)
        {
            this.m_Comments = comments;
        }

    }
}
