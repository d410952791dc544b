/*
 * Describes a file on a branch in a repository: name, version, size, two timestamps, keyword
 * expansion setting, file type, state, whether it is shared, and its custom fields. Values are
 * stored as given through setters and returned by getters, with no checks or derived values.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMFile
    {
        private string m_Branch;
        private string m_Repository;
        private string m_Name;
        /// <summary>
        /// The version starts at 0 until SetVersion is called.
        /// </summary>
        private uint m_Version;
        private ValueType m_LastModified;
        private ValueType m_LastCheckedIn;
        /// <summary>
        /// The size is a signed 64-bit value starting at 0, and the setter stores any value
        /// unchanged, including a negative one.
        /// </summary>
        private long m_Size;
        private ExpandKeywordsType m_ExpandKeywords;
        private FileType m_FileType;
        private string m_State;
        private bool m_IsShared;
        /// <summary>
        /// Not set in the constructor, so GetCustomFields returns null until SetCustomFields runs.
        /// Check for null before iterating.
        /// </summary>
        private SSCMCustomField[] m_CustomFields;

        public SSCMFile()
        {
            this.m_Branch = "";
            this.m_Repository = "";
            this.m_Name = "";
            this.m_Version = 0u;
            // Each timestamp gets its own default DateTime, boxed separately into a ValueType
            // field. A value that is never set unboxes to DateTime.MinValue.
            DateTime modified;
            modified = default(DateTime);
            this.m_LastModified = modified;
            DateTime t;
            t = default(DateTime);
            this.m_LastCheckedIn = t;
            this.m_Size = 0L;
            // Keyword expansion defaults to ServerDefault and file type to AutoDetect, which is
            // the same file type default AddOptions uses.
            this.m_ExpandKeywords = ExpandKeywordsType.ServerDefault;
            this.m_FileType = FileType.AutoDetect;
            this.m_State = "";
            this.m_IsShared = false;
        }

        public string GetBranch()
        {
            return this.m_Branch;
        }

        public string GetRepository()
        {
            return this.m_Repository;
        }

        public string GetName()
        {
            return this.m_Name;
        }

        public uint GetVersion()
        {
            return this.m_Version;
        }


        public ValueType GetLastModified()
        {
            return this.m_LastModified;
        }


        public ValueType GetLastCheckedIn()
        {
            return this.m_LastCheckedIn;
        }


        public long GetSize()
        {
            return this.m_Size;
        }


        public ExpandKeywordsType GetExpandKeywords()
        {
            return this.m_ExpandKeywords;
        }


        public FileType GetFileType()
        {
            return this.m_FileType;
        }


        public string GetState()
        {
            return this.m_State;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsShared()
        {
            return this.m_IsShared;
        }


        public SSCMCustomField[] GetCustomFields()
        {
            return this.m_CustomFields;
        }


        public void SetBranch(string branch)
        {
            this.m_Branch = branch;
        }


        public void SetRepository(string repository)
        {
            this.m_Repository = repository;
        }


        public void SetName(string name)
        {
            this.m_Name = name;
        }


        public void SetVersion(uint version)
        {
            this.m_Version = version;
        }


        public void SetLastModified(ValueType lastModified)
        {
            this.m_LastModified = lastModified;
        }


        public void SetLastCheckedIn(ValueType lastCheckedIn)
        {
            this.m_LastCheckedIn = lastCheckedIn;
        }


        public void SetSize(long size)
        {
            this.m_Size = size;
        }


        public void SetExpandKeywords(ExpandKeywordsType expandKeywords)
        {
            this.m_ExpandKeywords = expandKeywords;
        }


        public void SetFileType(FileType fileType)
        {
            this.m_FileType = fileType;
        }


        public void SetState(string state)
        {
            this.m_State = state;
        }


        /// <summary>
        /// Pairs with IsShared. The flag starts false.
        /// </summary>
        public void SetShared([MarshalAs(UnmanagedType.U1)] bool shared)
        {
            this.m_IsShared = shared;
        }


        /// <summary>
        /// The caller's array is stored by reference, so later changes to its elements show through
        /// GetCustomFields.
        /// </summary>
        public void SetCustomFields(SSCMCustomField[] customFields)
        {
            this.m_CustomFields = customFields;
        }
    }
}
