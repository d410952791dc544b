/*
 * Represents one entry in a file's history: the action taken, its branch and action version, the
 * user, the file version, the timestamp and the comment. It is a passive record of getter and
 * setter pairs with no logic of its own.
 */
using System;

namespace Alrelia.SurroundSCM.API
{
    public class FileHistoryItem
    {
        private FileAction m_Action;
        private string m_ActionBranch;
        /// <summary>
        /// The action version is held apart from m_Version, so an item carries two independent
        /// version numbers.
        /// </summary>
        private uint m_ActionVersion;
        private string m_Username;
        private uint m_Version;
        /// <summary>
        /// Boxed like the other timestamps. The constructor stores default(DateTime), so readers
        /// unbox it with a DateTime cast.
        /// </summary>
        private ValueType m_Timestamp;
        private string m_Comment;

        public FileHistoryItem()
        {
            // A new item starts as FileAction.AllActions rather than a specific action. Readers
            // see that value until SetFileAction runs.
            this.m_Action = FileAction.AllActions;
            this.m_ActionBranch = "";
            this.m_ActionVersion = 0u;
            this.m_Username = "";
            this.m_Version = 0u;
            DateTime t;
            t = default(DateTime);
            this.m_Timestamp = t;
            this.m_Comment = "";
        }

        public FileAction GetFileAction()
        {
            return this.m_Action;
        }


        public string GetActionBranch()
        {
            return this.m_ActionBranch;
        }


        public uint GetActionVersion()
        {
            return this.m_ActionVersion;
        }

        public string GetUsername()
        {
            return this.m_Username;
        }


        public uint GetVersion()
        {
            return this.m_Version;
        }


        public ValueType GetTimestamp()
        {
            return this.m_Timestamp;
        }


        public string GetComment()
        {
            return this.m_Comment;
        }



        public void SetFileAction(FileAction action)
        {
            this.m_Action = action;
        }


        public void SetActionBranch(string actionBranch)
        {
            this.m_ActionBranch = actionBranch;
        }


        public void SetActionVersion(uint actionVersion)
        {
            this.m_ActionVersion = actionVersion;
        }

        public void SetUsername(string username)
        {
            this.m_Username = username;
        }


        public void SetVersion(uint version)
        {
            this.m_Version = version;
        }


        public void SetTimestamp(ValueType timestamp)
        {
            this.m_Timestamp = timestamp;
        }


        public void SetComment(string comment)
        {
            this.m_Comment = comment;
        }
    }
}
