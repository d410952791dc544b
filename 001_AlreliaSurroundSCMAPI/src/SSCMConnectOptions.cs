/*
 * Bundles the values for opening a server connection (host, port, RSA key, user name and password)
 * and two switches, for single sign-on and file compression. Values are stored as given and read
 * back through matching getters.
 */
using System.Runtime.InteropServices;

namespace Alrelia.SurroundSCM.API
{
    public class SSCMConnectOptions
    {
        private string m_Host;
        private uint m_Port;
        private string m_RSAKey;
        private string m_Username;
        /// <summary>
        /// The password is held as an ordinary managed string and returned unchanged by
        /// GetPassword.
        /// </summary>
        private string m_Password;
        private bool m_UseSSO;
        private bool m_UseFileCompression;

        public SSCMConnectOptions()
        {
            // Host and port are not assigned here. m_Host stays null and m_Port stays 0 until
            // SetHost and SetPort are called, while the other strings start empty.
            this.m_RSAKey = "";
            this.m_Username = "";
            this.m_Password = "";
            // Both switches start off, so IsUsingSSO and IsUsingFileCompression return false
            // unless set.
            this.m_UseSSO = false;
            this.m_UseFileCompression = false;
        }

        public string GetHost()
        {
            return this.m_Host;
        }


        public uint GetPort()
        {
            return this.m_Port;
        }


        public string GetRSAKey()
        {
            return this.m_RSAKey;
        }


        public string GetUsername()
        {
            return this.m_Username;
        }


        public string GetPassword()
        {
            return this.m_Password;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUsingSSO()
        {
            return this.m_UseSSO;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUsingFileCompression()
        {
            return this.m_UseFileCompression;
        }

        public void SetHost(string host)
        {
            this.m_Host = host;
        }

        public void SetPort(uint port)
        {
            this.m_Port = port;
        }


        public void SetRSAKey(string RSAKey)
        {
            this.m_RSAKey = RSAKey;
        }


        public void SetUsername(string username)
        {
            this.m_Username = username;
        }


        public void SetPassword(string password)
        {
            this.m_Password = password;
        }


        public void SetUseSSO([MarshalAs(UnmanagedType.U1)] bool useSSO)
        {
            this.m_UseSSO = useSSO;
        }


        public void SetUseFileCompression([MarshalAs(UnmanagedType.U1)] bool useFileCompression)
        {
            this.m_UseFileCompression = useFileCompression;
        }
    }
}
