/*
 * Runs a discovery over a caller-given list of addresses under one discovery id. The constructor
 * only stores its inputs and creates a DiscoveryAgent bound to the callback and slice count, so
 * nothing touches the network until Discover is called. Discover turns every address string into a
 * network node and every SNMPv1 community string into a get credential. It copies the thread pool
 * size and OneWatt flag onto the agent's discovery instance, and only then starts listening and
 * starts the run. Cancel stops the run that carries the same id.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using System.Net.NetworkInformation;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Implements IDiscoveryBase, whose Discover and Cancel the facade hands to background threads;
    /// one instance serves one discovery id for its whole life.
    /// </summary>
    internal class SpecifiedAddressAgent: IDiscoveryBase
    {
        #region variables
        private Guid _discoveryId;
        /// <summary>
        /// Raw address strings as the caller gave them; they are not parsed or checked here and are
        /// read only when Discover builds the settings.
        /// </summary>
        private List<string> _ipCollection;

        private DiscoveryAgent _discoveryAgent;
        private DiscoveryCredentials _credentials;
        private int _threadPoolSize;
        private bool _isOneWattCheckNeeded;
        #endregion

        #region properties
        public Guid DiscoveryId 
        { 
            get 
            {
                return _discoveryId; 
            } 
        }

        public DiscoveryAgent Agent
        {
            get 
            {
                return _discoveryAgent; 
            }
        }
        #endregion

        /// <summary>
        /// parameterized constructor to initialize default values for discoveryId, 
        /// IPCollection for discovery, DiscoveryCredentials & also callbackObject.
        /// </summary>
        /// <param name="discoveryId">unique discovery Id</param>
        /// <param name="ipCollection">a string consists of specified address valued inputed from client</param>
        /// <param name="dc">DiscoveryCredentials</param>
        /// <param name="callbackObject">ComInterface callback object</param>
        /// <param name="slicingInfo"> Number of slices</param>
        /// <param name="threadPoolSize">The size of the pool of threads that are used for discovery</param>
        /// <param name="isOneWattCheckNeeded">Whether the OneWatt check is used during resolution</param>
        public SpecifiedAddressAgent(Guid discoveryId, List<string> ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObject, int slicingInfo, int threadPoolSize, bool isOneWattCheckNeeded)
        {
            //save to internal variables
            _discoveryId = discoveryId;
            _ipCollection = ipCollection;
            _credentials = dc;
            _threadPoolSize = threadPoolSize;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            // The agent is created once per instance, so Discover and Cancel both reach the same
            // DiscoveryInstance and the same discovery id.
            _discoveryAgent = new DiscoveryAgent(callbackObject, slicingInfo);
        }

        /// <summary>
        /// Calls the specified address discovery method to discover the device.
        /// </summary>
        public void Discover()
        {
            //  create settings and start discovery 
            DiscoverySettingsCollection settingsCollection = new DiscoverySettingsCollection();

            //add specified address settings
            settingsCollection.Add(GetSettingsForSpecifiedAddress());

            // prepare credentials list for devices
            CredentialList deviceCredsList = GetDeviceCredentialList();

            // Both run options are written onto the discovery instance before StartDiscovery, so
            // the run uses the values this agent was built with; listening is then started before
            // the run, so events raised as soon as it begins reach the agent.
            _discoveryAgent.DiscoveryInstance.DiscoveryManager.ThreadPoolSize = _threadPoolSize;

            _discoveryAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;

            // start listening for discovery events
            _discoveryAgent.StartListeningToEvents();

            // start the discovery process
            _discoveryAgent.DiscoveryInstance.DiscoveryManager.StartDiscovery(settingsCollection, _discoveryId, deviceCredsList);
        }

        /// <summary>
        /// Tells the agent to stop the ongoing discovery.
        /// </summary>
        public void Cancel()
        {
            if (_discoveryAgent != null)
            {
                // Stopping goes by discovery id, matching the id Discover passed to
                // StartDiscovery.
                _discoveryAgent.DiscoveryInstance.DiscoveryManager.StopDiscovery(_discoveryId);
            }
        }

        /// <summary>
        /// returns the DiscoverySettings to be used for the specified address discovery.
        /// </summary>
        /// <returns></returns>
        private DiscoverySettings GetSettingsForSpecifiedAddress()
        {
            // build network node collection 
            NetworkNodeCollection networkNodes = new NetworkNodeCollection();

            // Each entry becomes one NetworkNode in list order, with no validation and no removal
            // of duplicates here. An empty list yields settings with no nodes, and a null list
            // makes the foreach throw NullReferenceException.
            foreach (string entry in _ipCollection)
            {
                networkNodes.Add(new NetworkNode(entry));
            }
            
            // The nodes are paired with the DeviceID type, and Discover adds these settings as the
            // only entry in its collection, so specified-address discovery is the only method set
            // up for the run.
            DiscoverySettingsSpecifiedAddress settingsSpecifiedAddress = 
                new DiscoverySettingsSpecifiedAddress(networkNodes, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID)); 

            return settingsSpecifiedAddress;
        }

        /// <summary>
        /// returns Devices Credential list
        /// </summary>
        /// <returns></returns>
        private CredentialList GetDeviceCredentialList()
        {
            // Starts empty and stays empty when there are no credentials or no SNMPv1 list, so the
            // run then proceeds with no device credentials.
            CredentialList collection = new CredentialList();

            // For each Snmpv1 community get in DiscoveryCredentials
            if ((_credentials != null) && (_credentials.snmpV1credentials != null))
            {
                // Each community string becomes one SNMPv1 get credential, in the caller's order;
                // duplicates are kept.
                foreach (string snmpcredential in _credentials.snmpV1credentials)
                {
                    IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV1GetCredential cred = new Imaging.Wjp.Communication.Protocol.Snmp.SnmpV1GetCredential(snmpcredential);
                    collection.Add(cred);
                }
            }

            return collection;
        }
    }
}
