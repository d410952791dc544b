/*
 * Holds a state's numeric ID, name and description, each set and read through a setter and getter
 * pair.
 */
namespace Alrelia.SurroundSCM.API
{
    public class SSCMState
    {
        private uint m_StateID;
        private string m_Name;
        private string m_Description;

        public SSCMState()
        {
            // A new state has ID 0 and empty strings until the setters run.
            this.m_StateID = 0u;
            this.m_Name = "";
            this.m_Description = "";
        }

        public uint GetStateID()
        {
            return this.m_StateID;
        }

        public string GetName()
        {
            return this.m_Name;
        }


        public string GetDescription()
        {
            return this.m_Description;
        }


        /// <summary>
        /// The ID is an unsigned 32-bit value, so a negative ID cannot be stored.
        /// </summary>
        public void SetStateID(uint stateID)
        {
            this.m_StateID = stateID;
        }

        public void SetName(string name)
        {
            this.m_Name = name;
        }


        public void SetDescription(string description)
        {
            this.m_Description = description;
        }
    }
}
