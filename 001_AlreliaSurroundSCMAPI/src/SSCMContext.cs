/*
 * Holds per-session data: the public cookie written by SSCMAPI.Connect, the mainline and branch
 * names, and an optional status callback delegate. A GCHandle keeps the current delegate from
 * being garbage collected while it is stored. Dispose releases that handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMContext : System.IDisposable
    {
        /// <summary>
        /// Public so that SSCMAPI.Connect can write the cookie straight into it. Both constructors
        /// leave it at 0.
        /// </summary>
        public int cookie;
        private string m_Mainline;
        private string m_Branch;
        private SSCMAPIStatusCallbackDelegate m_StatusCallbackDelegate;
        private GCHandle m_GCHandle;

        public SSCMContext(string mainline, string branch)
        {
            this.m_Mainline = mainline;
            this.m_Branch = branch;
            this.m_StatusCallbackDelegate = null;
        }

        public SSCMContext()
        {
            this.cookie = 0;
            this.m_Branch = "";
            this.m_Mainline = "";
            this.m_StatusCallbackDelegate = null;
        }

        private void DisposeCore()
        {
            // Free clears the handle, so IsAllocated turns false afterwards and a second Dispose
            // does nothing.
            if (this.m_GCHandle.IsAllocated)
            {
                this.m_GCHandle.Free();
            }
        }

        private void FinalizeCore()
        {
            if (this.m_GCHandle.IsAllocated)
            {
                this.m_GCHandle.Free();
            }
        }


        public string GetBranch()
        {
            return this.m_Branch;
        }

        public string GetMainline()
        {
            return this.m_Mainline;
        }

        public SSCMAPIStatusCallbackDelegate GetStatusCallbackDelegate()
        {
            return this.m_StatusCallbackDelegate;
        }

        public void SetBranch(string branch)
        {
            this.m_Branch = branch;
        }

        public void SetMainline(string mainline)
        {
            this.m_Mainline = mainline;
        }

        public void SetStatusCallbackDelegate(SSCMAPIStatusCallbackDelegate statusCallbackDelegate)
        {
            // The previous handle is freed first, so replacing the callback never leaves more than
            // one handle allocated by this object.
            if (this.m_GCHandle.IsAllocated)
            {
                this.m_GCHandle.Free();
            }
            this.m_StatusCallbackDelegate = statusCallbackDelegate;
            // GCHandle.Alloc with the default handle type keeps the delegate alive even after the
            // caller drops its own reference.
            GCHandle t = GCHandle.Alloc(statusCallbackDelegate);
            this.m_GCHandle = t;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeCore();
            }
            else
            {
                this.FinalizeCore();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize tells the runtime that no finalization pass is needed once Dispose
            // has run.
            System.GC.SuppressFinalize(this);
        }
    }

}
