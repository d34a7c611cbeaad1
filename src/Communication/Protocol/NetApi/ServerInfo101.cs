namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    /// <summary>
    /// A server listed by NetServerEnum (information level 101).
    /// </summary>
    public class ServerInfo101
    {
        private string sv101Name;

        public ServerInfo101(uint platformId, string name, uint versionMajor, uint versionMinor, uint type, string comment)
        {
            this.sv101Name = name;
        }

        /// <summary>
        /// Name of the server
        /// </summary>
        public string Sv101Name
        {
            get { return sv101Name; }
        }
    }
}
