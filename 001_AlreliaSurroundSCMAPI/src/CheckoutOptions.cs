/*
 * Holds the options for a checkout request: whether it is exclusive, which timestamp type to
 * apply, and a version number. Each option has its own setter and getter.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class CheckoutOptions
    {
        private bool m_Exclusive;
        private TimestampType m_TimestampType;
        private uint m_Version;

        public CheckoutOptions()
        {
            this.m_Exclusive = false;
            // The defaults are non-exclusive, TimestampType.CurrentDate and version 0. These apply
            // to any option the caller leaves unset.
            this.m_TimestampType = TimestampType.CurrentDate;
            this.m_Version = 0u;
        }


        public void SetExclusive([MarshalAs(UnmanagedType.U1)] bool exclusive)
        {
            this.m_Exclusive = exclusive;
        }

        public void SetTimestampType(TimestampType timestampType)
        {
            this.m_TimestampType = timestampType;
        }


        public void SetVersion(uint version)
        {
            this.m_Version = version;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsExclusive()
        {
            return this.m_Exclusive;
        }


        public TimestampType GetTimestampType()
        {
            return this.m_TimestampType;
        }


        public uint GetVersion()
        {
            return this.m_Version;
        }
    }
}
