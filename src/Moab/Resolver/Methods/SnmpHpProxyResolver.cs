using System;
using log4net;
using System.Collections.Generic;
using System.Collections.Specialized;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// The SnmpHpProxyResolver extends from SnmpResolver.
    /// It recognizes IXVEVO proxy devices and addresses SNMP requests to a specific device port.
    /// </summary>
    public class SnmpHpProxyResolver : SnmpResolver
    {
        #region constructor(s)

        /// <summary>
        /// The main constructor of the class
        /// </summary>
        /// <param name="snmpTimeout">SNMP timeout</param>
        /// <param name="snmpPort">SNMP port</param>
        /// <param name="snmpRetries">SNMP retries</param>
        /// <param name="iSnmp">reference to ISnmp instance (via singleton)</param>
        public SnmpHpProxyResolver(int snmpTimeout, int snmpPort, int snmpRetries, IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.ISnmp iSnmp)
            : base(snmpTimeout, snmpPort, snmpRetries, iSnmp)
        {

        }
        #endregion constructor(s)


        protected override bool IsMoabDevice(DeviceNode dNode)
        {
            bool isMoabDevice = false;
            #region check for isMoabDevice
            if (!isMoabDevice && dNode.DeviceType != null)
            {
                if (dNode.DeviceType == DeviceType.DEV_HP_PROXY.ToString())
                {                
                    isMoabDevice = true;
                }
                else
                {
                    isMoabDevice = false;
                }
            }
            #region hp proxy and no mac address found
            if (isMoabDevice && string.IsNullOrEmpty(dNode.AddressMac))
            {
                isMoabDevice = false;
            }
            #endregion hp proxy and no mac address found
            if (!isMoabDevice && dNode.DeviceModel != null && dNode.AddressIpv4 != null)
            {
                tracer.Debug("IsMoabDevice() - NOT MOAB IXVEVO Proxy DEVICE: " + dNode.DeviceModel + 
                    " IP: " + dNode.AddressIpv4.ToString());
            }
            #endregion check for isMoabDevice
            return isMoabDevice;
        }


        #region Override

        /// <summary>
        /// This function writes the oid and the destination port to the packet before sending it.
        /// According to the RFC, the destination port is not supposed to be written to the actual packet;
        /// however, we want to be able to address specific destination ports in Pre-DirectConnect scenarios.
        /// This modification is done specifically in this function.
        /// </summary>
        /// <returns></returns>
        protected override SnmpResults SnmpCommandAtPort(IPV4Address ipv4Addr, Credential snmpCred, int devicePort, StringCollection oids, SnmpRequestType command)
        {            
            SnmpResults results = null;

            SnmpV1GetCredential snmpV1Cred = snmpCred as SnmpV1GetCredential;
            SnmpPcArgs args = null;
            if (snmpV1Cred == null)
            {
                args = new SnmpPcArgs(ipv4Addr, command);
            }
            else
            {
                args = new SnmpPcArgs(ipv4Addr, command, snmpV1Cred.CommunityName);
            }
            args.Port = this.snmpPort;
            args.Timeout = this.timeout;
            args.Retries = this.snmpRetries;
            args.Address.JDExPortNumber = (JetDirectPort)devicePort;
            foreach (string oid in oids)
            {
                args.Add(oid);
            }
            // adjust the snmp arguments before the snmp call
            args.ModifyOID();
            results = snmp.SnmpRequest(args);
            // restore the original OIDs after the snmp call
            SnmpResults modifiedResults = new SnmpResults();
            foreach (SnmpVar varBind in results)
            {
                varBind.Oid = SnmpPcArgs.UnModifyOID(varBind.Oid);
                if (modifiedResults.Contains(varBind.Oid))
                {
                    modifiedResults.Remove(varBind.Oid);
                }
                modifiedResults.Add(varBind);
            }
            results = modifiedResults;
            return (results);
        }
        #endregion Override
    }
}
