/*
 * Carries no logic. Every member is a public auto-property, so strings stay null, numbers stay 0
 * and the flag stays false until they are set.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryWCF
{
    /// <summary>
    /// A resolved device as the caller's callback receives it; DiscoveryAgent fills it from the
    /// device node.
    /// </summary>
    public class PrinterIdentificationTicket
    {
        public string IPv4Address { get; set; }
        public string MacAddress { get; set; }
        /// <summary>
        /// Guid.Empty until set.
        /// </summary>
        public Guid DiscoveryID { get; set; }
        public string HostName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelName { get; set; }
        public string BitronicsId { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceType { get; set; }
        public string DeviceManufacturer { get; set; }
        public string GdStatusId { get; set; }
        /// <summary>
        /// IpPrintPort, Port and SnmpPort are independent ints, each 0 when unset, so 0 cannot be
        /// told apart from a value that was never filled in.
        /// </summary>
        public int IpPrintPort { get; set; }
        public string NicModel { get; set; }
        public string NicVersion { get; set; }
        public string NicManufacturer { get; set; }
        public int NumberOfPorts { get; set; }
        public string PrinterFirmwareVersion { get; set; }
        public int Port { get; set; }
        public string ResourceMibId { get; set; }
        public string ModelNumber { get; set; }
        public int SnmpPort { get; set; }
        public int SnmpState { get; set; }
        public string StandardPrinterId { get; set; }
        public bool StandardPrinterMib { get; set; }
        public string SystemDescription { get; set; }
        public string SytemName { get; set; }
        public int DownloadImageState { get; set; }
        /// <summary>
        /// Nothing here creates the dictionary, so it is null until set and readers must check for
        /// null before they look up an OID.
        /// </summary>
        public Dictionary<string, string> ResolvedOids { get; set; }
    }
}
