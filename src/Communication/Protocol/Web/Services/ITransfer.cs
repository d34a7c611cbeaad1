/*
 * WS-Transfer contract that reads a device resource addressed by a probe match, given a credential
 * list and whether the match was LEDM-adapted.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// WS-Transfer: reads a device's resource.
    /// </summary>
    public interface ITransfer
    {
        XmlElement Get(IXPathNavigable xpathProbeMatch, CredentialList creds, Boolean isLEDMAdapted);
    }
}
