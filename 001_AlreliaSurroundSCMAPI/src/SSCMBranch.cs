/*
 * Describes a branch as plain values: its name, type, owner and comment, plus six flags for
 * mainline, active, cached on demand, frozen, hidden and removed. Each value has one getter and
 * one setter, and none of them checks or derives anything.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMBranch
    {
        private string m_Name;
        private bool m_IsMainline;
        private SSCMBranchType m_BranchType;
        private bool m_Active;
        private bool m_CachedOnDemand;
        private bool m_Frozen;
        private bool m_Hidden;
        private bool m_IsRemoved;
        /// <summary>
        /// Owner and comment are free text with no length or format check.
        /// </summary>
        private string m_Owner;
        private string m_Comment;

        public SSCMBranch()
        {
            this.m_Name = "";
            this.m_IsMainline = false;
            // A new branch starts as SSCMBranchType.Baseline, with every flag false and empty
            // strings.
            this.m_BranchType = SSCMBranchType.Baseline;
            this.m_Active = false;
            this.m_CachedOnDemand = false;
            this.m_Frozen = false;
            this.m_Hidden = false;
            this.m_IsRemoved = false;
            this.m_Owner = "";
            this.m_Comment = "";
        }

        public string GetName()
        {
            return this.m_Name;
        }


        /// <summary>
        /// The U1 return marshalling sends the flag to native callers as one byte. Every Is method
        /// here uses it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsMainline()
        {
            return this.m_IsMainline;
        }


        /// <summary>
        /// Shares its name with object.GetType but returns the branch type. A call through an
        /// SSCMBranch reference reaches this method, while a call through an object reference still
        /// returns the System.Type.
        /// </summary>
        public SSCMBranchType GetType()
        {
            return this.m_BranchType;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsActive()
        {
            return this.m_Active;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsCachedOnDemand()
        {
            return this.m_CachedOnDemand;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsFrozen()
        {
            return this.m_Frozen;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsHidden()
        {
            return this.m_Hidden;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRemoved()
        {
            return this.m_IsRemoved;
        }


        public string GetOwner()
        {
            return this.m_Owner;
        }


        public string GetComment()
        {
            return this.m_Comment;
        }


        public void SetName(string name)
        {
            this.m_Name = name;
        }


        /// <summary>
        /// Setter names drop the Is prefix the getters use: SetMainline pairs with IsMainline, and
        /// SetRemoved with IsRemoved.
        /// </summary>
        public void SetMainline([MarshalAs(UnmanagedType.U1)] bool isMainline)
        {
            this.m_IsMainline = isMainline;
        }


        public void SetType(SSCMBranchType type)
        {
            this.m_BranchType = type;
        }


        public void SetActive([MarshalAs(UnmanagedType.U1)] bool isActive)
        {
            this.m_Active = isActive;
        }


        public void SetCachedOnDemand([MarshalAs(UnmanagedType.U1)] bool isCachedOnDemand)
        {
            this.m_CachedOnDemand = isCachedOnDemand;
        }


        public void SetFrozen([MarshalAs(UnmanagedType.U1)] bool isFrozen)
        {
            this.m_Frozen = isFrozen;
        }

        public void SetHidden([MarshalAs(UnmanagedType.U1)] bool isHidden)
        {
            this.m_Hidden = isHidden;
        }


        public void SetRemoved([MarshalAs(UnmanagedType.U1)] bool isRemoved)
        {
            this.m_IsRemoved = isRemoved;
        }


        public void SetOwner(string owner)
        {
            this.m_Owner = owner;
        }


        public void SetComment(string comment)
        {
            this.m_Comment = comment;
        }
    }
}
