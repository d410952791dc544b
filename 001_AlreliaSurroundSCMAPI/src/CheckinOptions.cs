/*
 * Collects the settings for a check-in: three flags (force without merge, keep checked out, update
 * version when unchanged), plus a label and a state name. Flags are set with Set methods and read
 * back with methods named after the flag. All flags start false and both strings start empty.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class CheckinOptions
    {
        private bool m_ForceWithoutMerge;
        private bool m_KeepCheckedOut;
        private bool m_UpdateVersionIfNoChanges;
        private string m_Label;
        private string m_State;

        public CheckinOptions()
        {
            this.m_ForceWithoutMerge = false;
            this.m_KeepCheckedOut = false;
            this.m_UpdateVersionIfNoChanges = false;
            this.m_Label = "";
            this.m_State = "";
        }



        /// <summary>
        /// MarshalAs U1 makes the bool cross to native code as a single byte. The same attribute on
        /// the getters' return values does this in the other direction.
        /// </summary>
        public void SetForceWithoutMerge([MarshalAs(UnmanagedType.U1)] bool forceWithoutMerge)
        {
            this.m_ForceWithoutMerge = forceWithoutMerge;
        }


        public void SetKeepCheckedOut([MarshalAs(UnmanagedType.U1)] bool keepCheckedOut)
        {
            this.m_KeepCheckedOut = keepCheckedOut;
        }


        public void SetUpdateVersionIfNoChanges([MarshalAs(UnmanagedType.U1)] bool UpdateVersionIfNoChanges)
        {
            this.m_UpdateVersionIfNoChanges = UpdateVersionIfNoChanges;
        }


        public void SetLabel(string label)
        {
            this.m_Label = label;
        }


        public void SetState(string state)
        {
            this.m_State = state;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool ForceWithoutMerge()
        {
            return this.m_ForceWithoutMerge;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool KeepCheckedOut()
        {
            return this.m_KeepCheckedOut;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateVersionIfNoChanges()
        {
            return this.m_UpdateVersionIfNoChanges;
        }


        public string GetLabel()
        {
            return this.m_Label;
        }


        public string GetState()
        {
            return this.m_State;
        }
    }
}
