using System;
using System.Runtime.InteropServices;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using net = System.Net;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{    
    /// <summary>
    /// NetApi Component
    /// </summary>
    public class NetApiComponent : AbstractProtocolComponent, INetApi
    {
        /// <summary>
        /// Wrapper for the NetApi NetServerEnum function.
        /// <example>
        /// For Example;
        /// <code>ServerInfo101[] servers = netApi.NetServerEnum(ServerType.AllWorkstations, "Domain")</code> 
        /// </example>
        /// </summary>
        /// <param name="serverType">ServerType</param>
        /// <param name="domain">Domain Name</param>
        /// <returns>Results of the Enum</returns>
        public ServerInfo101[] NetServerEnum(ServerType serverType, string domain)
        {
            ServerInfo101[] serverList = null;

            try
            {
                NetServerEnumWrapper serverEnumWrapper = new NetServerEnumWrapper(domain, serverType);

                serverList = serverEnumWrapper.GetServers();
            }
            catch (COMException e)
            {
                throw new NetApiException("COMException in NetServerEnum(),ErrorCode : " + e.ErrorCode.ToString(), e);
            }

            return serverList;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NetApiComponent()
        {
            tracer.Info("NetApiComponent() - Constructor");

        }
        #region Member Variables
        protected static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(NetApiComponent));
        #endregion
    }
}
