/*
 * Describes how a file is shared: whether it is the base share, the base share's name, and the
 * list of files sharing it.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class ShareInfo
    {
        private bool m_IsBase;
        private string m_BaseShare;
        private string[] m_SharedFiles;

        public ShareInfo()
        {
            this.m_IsBase = false;
            this.m_BaseShare = "";
            // Starts as an empty array, so GetNumOfShareFiles returns 0 on a new instance instead
            // of failing.
            this.m_SharedFiles = new string[0];
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsBaseShare()
        {
            return this.m_IsBase;
        }

        public string GetBaseShare()
        {
            return this.m_BaseShare;
        }


        public string[] GetSharedFiles()
        {
            return this.m_SharedFiles;
        }


        /// <summary>
        /// Counts the stored array directly, so after SetSharedFiles(null) this throws
        /// NullReferenceException.
        /// </summary>
        public int GetNumOfShareFiles()
        {
            return this.m_SharedFiles.Length;
        }

        public void SetIsBaseShare([MarshalAs(UnmanagedType.U1)] bool baseShare)
        {
            this.m_IsBase = baseShare;
        }


        public void SetBaseShare(string baseShare)
        {
            this.m_BaseShare = baseShare;
        }


        public void SetSharedFiles(string[] sharedFiles)
        {
            this.m_SharedFiles = sharedFiles;
        }

    }
}
