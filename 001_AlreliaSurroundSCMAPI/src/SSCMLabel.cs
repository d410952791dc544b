/*
 * Describes a label: its name, branch, description, owner, creation timestamp, and hidden and
 * global flags. Values are kept as given and returned by getters, with no logic beyond storage.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMLabel
    {
        private string m_Name;
        private string m_BranchName;
        private string m_Description;
        /// <summary>
        /// A boxed ValueType starting as default(DateTime). GetCreatedTimestamp returns it, and
        /// readers unbox it with a DateTime cast.
        /// </summary>
        private ValueType m_DatetimeCreated;
        private string m_Owner;
        private bool m_IsHidden;
        private bool m_IsGlobal;

        public SSCMLabel()
        {
            this.m_Name = "";
            this.m_BranchName = "";
            this.m_Description = "";
            DateTime t;
            t = default(DateTime);
            this.m_DatetimeCreated = t;
            this.m_Owner = "";
            // Both flags start false, so a new label is neither hidden nor global until set.
            this.m_IsHidden = false;
            this.m_IsGlobal = false;
        }

        public string GetName()
        {
            return this.m_Name;
        }


        public string GetBranchName()
        {
            return this.m_BranchName;
        }


        public string GetDescription()
        {
            return this.m_Description;
        }


        public ValueType GetCreatedTimestamp()
        {
            return this.m_DatetimeCreated;
        }


        public string GetOwner()
        {
            return this.m_Owner;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsHidden()
        {
            return this.m_IsHidden;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsGlobal()
        {
            return this.m_IsGlobal;
        }


        public void SetName(ValueType timestamp)
        {
            this.m_DatetimeCreated = timestamp;
        }


        public void SetName(string name)
        {
            this.m_Name = name;
        }


        /// <summary>
        /// The branch name is plain text, with no check against existing branches.
        /// </summary>
        public void SetBranchName(string branchName)
        {
            this.m_BranchName = branchName;
        }


        public void SetDescription(string description)
        {
            this.m_Description = description;
        }


        public void SetOwner(string owner)
        {
            this.m_Owner = owner;
        }


        /// <summary>
        /// The @ prefix lets the contextual keyword global serve as the parameter name.
        /// </summary>
        public void SetGlobal([MarshalAs(UnmanagedType.U1)] bool @global)
        {
            this.m_IsGlobal = @global;
        }

        public void SetHidden([MarshalAs(UnmanagedType.U1)] bool hidden)
        {
            this.m_IsHidden = hidden;
        }
    }
}
