/*
 * Sends one SNMP v1 request to a device port and decides whether a resolved device node counts as
 * a Moab device, filling in the two hooks of the SnmpResolver base class. SnmpCommandAtPort builds
 * v1 arguments from the credential, the resolver's SNMP port, timeout and retry count and the
 * requested OIDs, then hands them to the shared ISnmp object. IsMoabDevice first accepts a node by
 * standard printer MIB support or device class, then lets the device type accept or reject it. As
 * a last step it requires a MAC address, keeping a node without one only when the short-stack
 * check passes and a MAC can be built from its IPv4 address.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Moab.Resolver;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Class used for discovering ALL Network Printers using SNMP
    /// </summary>
    public class SnmpNetworkDeviceResolver : SnmpResolver
    {

        #region constructors
        /// <summary>
        /// Holds no state of its own; timeout, port, retries and the ISnmp object are all passed to
        /// the base class, which the methods below read.
        /// </summary>
        public SnmpNetworkDeviceResolver(int snmpTimeout, int snmpPort, int snmpRetries, ISnmp iSnmp):base(snmpTimeout, snmpPort, snmpRetries, iSnmp)
        {}
        #endregion //constructors
        #region required SnmpResolver class methods
        /// <summary>
        /// main function
        /// </summary>
        /// <param name="ipv4Addr"></param>
        /// <param name="snmpCred"></param>
        /// <param name="port"></param>
        /// <param name="oids"></param>
        /// <returns></returns>
        protected override IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpResults SnmpCommandAtPort(IPV4Address ipv4Addr, Credential snmpCred, int devicePort, StringCollection oids, IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpRequestType command)
        {
            SnmpResults snmpResults = null;
            // Only v1 get credentials are handled; a null credential or any other credential type
            // returns null and no request is sent.
            SnmpV1GetCredential v1GetCred = snmpCred as SnmpV1GetCredential;
            if (v1GetCred == null)
            {
                return null;
            }
            string communityString = v1GetCred.CommunityName;
            BaseSnmpArgs snmpArgs = null;

            // A devicePort of -1 means the plain community is used; any other value is appended
            // after a dot, so community "xyz" with port 2 becomes "xyz.2".
            if (devicePort != -1)
            {
                communityString += "." + devicePort.ToString();
            }
            // The request targets the resolver's configured SNMP port, not devicePort, which only
            // alters the community string.
            snmpArgs = new Snmpv1Args(ipv4Addr, this.snmpPort, command, communityString);
            snmpArgs.Timeout = timeout;
            snmpArgs.Retries = this.snmpRetries;
            // The arguments carry the OIDs in the order the collection lists them.
            foreach (string oid in oids)
            {
                snmpArgs.Add(oid);
            }
            snmpResults = snmp.SnmpRequest(snmpArgs);

            return snmpResults;
        }

        protected override bool IsMoabDevice(DeviceNode dNode)
        {
            bool isMoabDevice = false;

            if (!isMoabDevice)
            {
                // if GD_MIB supported
                if (dNode.StdPrinterMib == true)
                {
                    isMoabDevice = true;
                }

                // The class list is only consulted when the printer MIB check has not already
                // accepted the node, and only printer, plotter, copier and projector classes are
                // accepted.
                if (!isMoabDevice && dNode.DeviceClass != null)
                {
                    if (dNode.DeviceClass == DeviceClass.PTR_CLASS_PRINTER.ToString())
                    {
                        isMoabDevice = true;
                    }
                    else if (dNode.DeviceClass == DeviceClass.PTR_CLASS_PLOTTER.ToString())
                    {
                        isMoabDevice = true;
                    }
                    else if (dNode.DeviceClass == DeviceClass.PTR_CLASS_COPIER.ToString())
                    {
                        isMoabDevice = true;
                    }
                    else if (dNode.DeviceClass == DeviceClass.PTR_CLASS_HP_PROJECTOR.ToString())
                    {
                        isMoabDevice = true;
                    }

                }
            }

            // The type checks run whatever the earlier result was, so a listed type can accept a
            // node the class checks passed over, and DEV_HP_PROXY rejects a node even after the
            // MIB or class checks accepted it.
            if (dNode.DeviceType != null)
            {
                if (dNode.DeviceType == DeviceType.DEV_HP_JETDIRECT.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_TEK_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_LEX_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_IBM_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_KYO_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_XER_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_CANON_PRINTER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_HP_WIRELESS_PS.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_RICOH.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_KONICA.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_HP_SCANNER.ToString())
                {
                    isMoabDevice = true;
                }
                else if (dNode.DeviceType == DeviceType.DEV_HP_PROXY.ToString())
                {
                    isMoabDevice = false;
                }
            }

            // a device without a MAC address is only kept when it runs the short stack
            if (isMoabDevice && String.IsNullOrEmpty(dNode.AddressMac))
            {
                if (deviceInShortStack(dNode))
                {
                    CreateShortStackAddressMac(dNode);
                    // The generated MAC stays empty when the node has no IPv4 address, so such a
                    // node is still rejected.
                    if (String.IsNullOrEmpty(dNode.AddressMac))
                        isMoabDevice = false;
                }
                else
                {
                    isMoabDevice = false;
                }
            }

            if (!isMoabDevice)
            {
                // Only rejected nodes are traced, with the node's own string form.
                tracer.Debug("IsMoabDevice() - NOT MOAB DEVICE : " + dNode.ToString());
            }

            return isMoabDevice;
        }

        /// <summary>
        /// The short stack is recognised solely by the download image state, so any other value,
        /// including zero, returns false.
        /// </summary>
        private bool deviceInShortStack(DeviceNode dNode)
        {
            // 1 = image download in progress
            if (dNode.DownloadImageState == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves AddressMac untouched when the node has no IPv4 address; the caller checks for
        /// that afterwards.
        /// </summary>
        private void CreateShortStackAddressMac(DeviceNode dNode)
        {
            if (dNode.AddressIpv4 != null)
            {
                //"0000" followed by the hex bytes of the IP address
                StringBuilder sb = new StringBuilder();
                sb.Append("0000");
                byte[] b = dNode.AddressIpv4.GetAddressBytes();
                sb.Append(b[0].ToString("X2"));
                sb.Append(b[1].ToString("X2"));
                sb.Append(b[2].ToString("X2"));
                sb.Append(b[3].ToString("X2"));
                dNode.AddressMac = sb.ToString();
            }
        }
        #endregion
    }
}
