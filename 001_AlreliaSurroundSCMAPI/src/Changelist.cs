/*
 * Carries one changelist's metadata (name, branch, numeric ID, user, computer and timestamp)
 * together with the array of ChangelistFile entries that belong to it. Values enter only through
 * the Set methods and leave through the Get methods, with no checks in between.
 */
using System;

namespace Alrelia.SurroundSCM.API
{
    public class Changelist
    {
        private string m_Name;
        private string m_BranchName;
        private uint m_ChangeListID;
        private ChangelistFile[] m_Files;
        /// <summary>
        /// The timestamp is kept as a boxed ValueType, and the constructor stores a DateTime in it.
        /// Readers therefore unbox it with a DateTime cast, and that cast fails if a setter stored
        /// some other value type.
        /// </summary>
        private ValueType m_Timestamp;
        private string m_User;
        private string m_Computer;

        public Changelist()
        {
            this.m_Name = "";
            this.m_BranchName = "";
            this.m_ChangeListID = 0u;
            // Starts as an empty array rather than null, so GetFiles on a new instance can be
            // iterated without a null check.
            this.m_Files = new ChangelistFile[0];
            DateTime t;
            t = default(DateTime);
            this.m_Timestamp = t;
            this.m_User = "";
            this.m_Computer = "";
        }

        public string GetName()
        {
            return this.m_Name;
        }

        public string GetBranchName()
        {
            return this.m_BranchName;
        }

        public uint GetChangelistID()
        {
            return this.m_ChangeListID;
        }

        public ChangelistFile[] GetFiles()
        {
            return this.m_Files;
        }


        public ValueType GetTimestamp()
        {
            return this.m_Timestamp;
        }

        public string GetUsername()
        {
            return this.m_User;
        }

        public string GetComputer()
        {
            return this.m_Computer;
        }

        public void SetName(string name)
        {
            this.m_Name = name;
        }

        public void SetBranchName(string branchName)
        {
            this.m_BranchName = branchName;
        }


        public void SetChangeListID(uint changeListID)
        {
            this.m_ChangeListID = changeListID;
        }

        public void SetFiles(ChangelistFile[] files)
        {
            // Stores the caller's array reference as given, so a null argument makes GetFiles
            // return null.
            this.m_Files = files;
        }


        public void SetTimestamp(ValueType timestamp)
        {
            this.m_Timestamp = timestamp;
        }


        public void SetUsername(string user)
        {
            this.m_User = user;
        }


        public void SetComputer(string computer)
        {
            this.m_Computer = computer;
        }
    }
}
