/*
 * Describes one file entry inside a Changelist: its repository and name, the version, an action
 * string and a comment. Every field starts empty or zero and changes only through its setter,
 * which does no validation.
 */
namespace Alrelia.SurroundSCM.API
{
    public class ChangelistFile
    {
        private string m_Repository;
        private string m_Name;
        private uint m_Version;
        /// <summary>
        /// The action is free text here, unlike FileHistoryItem, which uses the FileAction enum.
        /// </summary>
        private string m_Action;
        private string m_Comment;

        public ChangelistFile()
        {
            this.m_Repository = "";
            this.m_Name = "";
            // The version stays 0 until SetVersion is called.
            this.m_Version = 0u;
            this.m_Action = "";
            this.m_Comment = "";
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


        public string GetAction()
        {
            return this.m_Action;
        }


        public string GetComment()
        {
            return this.m_Comment;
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


        public void SetAction(string action)
        {
            this.m_Action = action;
        }


        public void SetComment(string comment)
        {
            this.m_Comment = comment;
        }
    }
}
