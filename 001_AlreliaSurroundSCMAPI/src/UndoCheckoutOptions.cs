/*
 * Holds the single option for undoing a checkout: whether to remove the file from its changelist
 * when needed. It is false by default.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class UndoCheckoutOptions
    {
        private bool m_RemoveFromChangelistIfNeeded;

        public UndoCheckoutOptions()
        {
            this.m_RemoveFromChangelistIfNeeded = false;
        }


        /// <summary>
        /// The setter's name drops "IfNeeded", but it writes the same flag that
        /// RemoveFromChangelistIfNeeded reads.
        /// </summary>
        public void SetRemoveFromChangelist([MarshalAs(UnmanagedType.U1)] bool removeFromChangelistIfNeeded)
        {
            this.m_RemoveFromChangelistIfNeeded = removeFromChangelistIfNeeded;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool RemoveFromChangelistIfNeeded()
        {
            return this.m_RemoveFromChangelistIfNeeded;
        }
    }
}
