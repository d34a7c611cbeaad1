/*
 * Names the server kinds that INetApi.NetServerEnum can be asked to list.
 */
namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    /// <summary>
    /// Server types to list, named after the SV_TYPE_ flags of NetServerEnum.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Members take the default values 0, 1, 2 and so on in declaration order, so they are not
        /// the Win32 SV_TYPE_ flag bits and cannot be combined with | to mean several kinds;
        /// SV_TYPE_WORKSTATION is 0.
        /// </summary>
        SV_TYPE_WORKSTATION,
        SV_TYPE_SERVER,
        SV_TYPE_SQLSERVER,
        SV_TYPE_DOMAIN_CTRL,
        SV_TYPE_DOMAIN_BAKCTRL,
        SV_TYPE_TIME_SOURCE,
        SV_TYPE_AFP,
        SV_TYPE_NOVELL,
        SV_TYPE_DOMAIN_MEMBER,
        SV_TYPE_PRINTQ_SERVER,
        SV_TYPE_DIALIN_SERVER,
        SV_TYPE_XENIX_SERVER,
        SV_TYPE_NT,
        SV_TYPE_WFW,
        SV_TYPE_SERVER_MFPN,
        SV_TYPE_SERVER_NT,
        SV_TYPE_POTENTIAL_BROWSER,
        SV_TYPE_BACKUP_BROWSER,
        SV_TYPE_MASTER_BROWSER,
        SV_TYPE_DOMAIN_MASTER,
        SV_TYPE_SERVER_OSF,
        SV_TYPE_SERVER_VMS,
        SV_TYPE_WINDOWS,
        SV_TYPE_DFS,
        SV_TYPE_CLUSTER_NT,
        SV_TYPE_TERMINALSERVER,
        SV_TYPE_CLUSTER_VS_NT,
        SV_TYPE_DCE,
        SV_TYPE_ALTERNATE_XPORT,
        SV_TYPE_LOCAL_LIST_ONLY,
        SV_TYPE_DOMAIN_ENUM,
        /// <summary>
        /// SV_TYPE_ALL is an ordinary member with value 31, not the union of the members above.
        /// </summary>
        SV_TYPE_ALL
    }
}
