/*
 * Declares the SNMP resolver contract and the names used for devices. ISnmpResolver has one method
 * per SNMP version, taking a SnmpV1GetCredential or a SnmpV3Credential. Both methods take the same
 * node, OID map and model list, and both return a NetworkNodeCollection. The three enums supply
 * the names that, by their own comments, a device node holds as text.
 */
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver
{
    /// <summary>
    /// Resolves a network node into devices over SNMP.
    /// </summary>
    public interface ISnmpResolver
    {
        bool IsOneWattCheckNeeded { get; set; }

        /// <summary>
        /// Returns a collection rather than one node, so a single network node can resolve into
        /// several devices.
        /// </summary>
        NetworkNodeCollection ResolveNodeV1(NetworkNode node, SnmpV1GetCredential v1Cred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);

        /// <summary>
        /// Differs from ResolveNodeV1 only in the credential, so a caller can try either version
        /// with one OID map and model list.
        /// </summary>
        NetworkNodeCollection ResolveNodeV3(NetworkNode node, SnmpV3Credential v3Cred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);
    }

    /// <summary>
    /// Makers the resolvers recognise; a device's name of its maker is the member's name.
    /// </summary>
    public enum Manufacturer
    {
        /// <summary>
        /// Members are sorted by ordinal name, with capitals before lower case, and get implicit
        /// values from 0 in that order. Inserting one renumbers the later members. Renaming one
        /// changes the text a device is given.
        /// </summary>
        APC,
        COMPAQ,
        Canon,
        Cisco,
        FastPort,
        FreeBSD,
        HP,
        IBM,
        Konica,
        Kyocera,
        Lexmark,
        Linux,
        Macintosh,
        Microsoft,
        NetWare,
        NetworkAssociates,
        NetworkGeneralSniffer,
        Ricoh,
        SCO,
        Samsung,
        Sun,
        Tektronix,
        VxWorks,
        Xerox
    }

    /// <summary>
    /// Kinds of network device; a device node holds the member's name.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The DEV_ prefix is part of the member name and so part of the text a node holds. A
        /// default-initialised value is DEV_AIX_WKSTN, which is 0.
        /// </summary>
        DEV_AIX_WKSTN,
        DEV_BRIDGE,
        DEV_BROTHER,
        DEV_CANON_PRINTER,
        DEV_CISCO_OS,
        DEV_DELL,
        DEV_EPSON,
        DEV_FASTPORT_PRINT_SERVER,
        DEV_HP_CDROM,
        DEV_HP_JETDIRECT,
        DEV_HP_LANWAN_PROBE,
        DEV_HP_LEDM_PROXY,
        DEV_HP_OPTICAL_LAN_JUKEBOX,
        DEV_HP_PROXY,
        DEV_HP_PSA,
        DEV_HP_SCANNER,
        DEV_HP_TAPELIB_REMOTE_CARD,
        DEV_HP_TOPTOOLS_REMOTE_CARD,
        DEV_HP_WIRELESS_PS,
        DEV_HP_WKSTN,
        DEV_HP_XTERMINAL,
        DEV_HUB,
        DEV_IBM_PRINTER,
        DEV_KONICA,
        DEV_KYO_PRINTER,
        DEV_LEX_PRINTER,
        DEV_LINUX_WKSTN,
        DEV_MACINTOSH_WKSTN,
        DEV_MINOLTA,
        DEV_MS_WKSTN,
        DEV_NETWORK_GENERAL_SNIFFER,
        DEV_NW_SERVER,
        DEV_POWER_MANAGEMENT,
        DEV_RICOH,
        DEV_ROUTER,
        DEV_SCO_WKSTN,
        DEV_SERIAL,
        DEV_SUN_WKSTN,
        DEV_SWITCH,
        DEV_TEK_PRINTER,
        DEV_WIRELESS_NETWORK,
        DEV_XER_PRINTER
    }

    /// <summary>
    /// Device classes; a device node holds the member's name.
    /// </summary>
    public enum DeviceClass
    {
        /// <summary>
        /// PTR_CLASS_UNDEF is placed by sort order rather than first, so it is not 0. A
        /// zero-initialised DeviceClass reads as PTR_CLASS_APPLIANCE.
        /// </summary>
        PTR_CLASS_APPLIANCE,
        PTR_CLASS_BRIDGE,
        PTR_CLASS_CDROM,
        PTR_CLASS_COPIER,
        PTR_CLASS_HP_PROJECTOR,
        PTR_CLASS_HUB,
        PTR_CLASS_INSTRUMENT,
        PTR_CLASS_PLOTTER,
        PTR_CLASS_PRINTER,
        PTR_CLASS_SCANNER,
        PTR_CLASS_UNDEF,
        PTR_CLASS_WKSTN
    }
}
