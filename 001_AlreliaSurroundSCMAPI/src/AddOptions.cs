/*
 * Holds the state name, label and file type for an add operation. Each value is set and read
 * through a Set/Get pair, and a new instance starts with empty strings and FileType.AutoDetect.
 */
namespace Alrelia.SurroundSCM.API
{
    public class AddOptions
    {
        private string m_State;
        private string m_Label;
        private FileType m_FileType;

        public AddOptions()
        {
            this.m_State = "";
            this.m_Label = "";
            // AutoDetect is the starting file type, so callers that never call SetFileType get it.
            this.m_FileType = FileType.AutoDetect;
        }


        public void SetState(string state)
        {
            this.m_State = state;
        }


        public void SetLabel(string label)
        {
            this.m_Label = label;
        }


        public void SetFileType(FileType fileType)
        {
            this.m_FileType = fileType;
        }


        public string GetState()
        {
            return this.m_State;
        }


        public string GetLabel()
        {
            return this.m_Label;
        }


        public FileType GetFileType()
        {
            return this.m_FileType;
        }
    }
}
