using System;
using System.Xml;
using System.Xml.XPath;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// One probe match of a device, with what MultiProbeAndAdapt found out about it.
    /// </summary>
    public class WSProbeResult
    {
        public TimeSpan ProbeTime { get; set; }
        public TimeSpan AdaptTime { get; set; }
        public XmlDocument OriginalProbeMatch { get; set; }
        public XmlDocument AdaptedProbeMatch { get; set; }
        public bool IsProxied { get; set; }
        public bool IsLEDMDevice { get; set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// The probe match to send a WS-Transfer Get to (the adapted one if any) as the XmlElement WSHelper reads.
        /// </summary>
        public IXPathNavigable ProbeMatchIXPathNavigable
        {
            get
            {
                XmlDocument probeMatch = AdaptedProbeMatch ?? OriginalProbeMatch;
                return probeMatch == null ? null : probeMatch.DocumentElement;
            }
        }
    }
}
