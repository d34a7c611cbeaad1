namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    /// <summary>
    /// Lists the servers of a domain or workgroup.
    /// </summary>
    public interface INetApi
    {
        ServerInfo101[] NetServerEnum(ServerType serverType, string domain);
    }
}
