/*
 * Base for discovery methods. It checks and stores the discovery manager and event router for
 * subclasses, and keeps a MethodState that starts as Stopped. Subclasses register with the manager
 * through OnStart and record progress through SetDiscoveryState, and they supply the name,
 * settings, StartDiscovery and progress counts.
 */
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;

using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;

using IXVEVO.Imaging.Wjp.Discovery.Client;

using System;
using System.ServiceModel;
using System.Reflection;
using System.Management;
using System.Net.NetworkInformation;

using System.Security.Principal;

namespace IXVEVO.Imaging.Wjp.Discovery.Library
{
	public abstract class AbstractDiscoveryMethod : IDiscoveryMethod
    {
        public AbstractDiscoveryMethod (IDiscoveryManagerPlus discoveryManagerPlus, IEventRouter eventRouter)
		{
            // Both collaborators are checked before anything is stored, so subclasses can use the
            // protected fields without null checks.
            Guard.ArgumentNotNull (discoveryManagerPlus, "discoveryManagerPlus");
            Guard.ArgumentNotNull (eventRouter, "eventRouter");

            this.discoveryManagerPlus = discoveryManagerPlus;
            this.eventRouter = eventRouter;
		}

        #region IDiscoveryMethod Members
        public abstract string MethodName {get;}
        public abstract DiscoverySettings DefaultDiscoverySettings {get; set;}
        public abstract NetworkNodeCollection StartDiscovery (DiscoverySettings settings, CredentialList credentials);

        public abstract int NodesDiscovered { get; }
        public abstract int PercentComplete { get; }

        /// <summary>
        /// Starts as Stopped and changes only through SetDiscoveryState and StopDiscovery.
        /// </summary>
        private MethodState discoveryState = MethodState.Stopped;

        protected void SetDiscoveryState (MethodState state)
        {
            this.discoveryState = state;
        }

        protected void OnStart ()
        {
            // The base class never calls OnStart itself, so a subclass must call it to hand this
            // instance to the manager's Register.
            discoveryManagerPlus.Register (this);
        }
        #endregion

        #region Version
        /// <summary>
        /// Get the Version of the assembly that defines this discovery method.
        /// </summary>
        /// <returns></returns>
        public string GetVersion ()
        {
            // GetType() returns the runtime subclass, so this is the version of the assembly
            // defining the concrete method, which can differ from this base class's assembly.
            return System.Reflection.Assembly.GetAssembly(this.GetType()).GetName().Version.ToString ();
        }
        #endregion

        #region DiscoveryState
        public MethodState DiscoveryState
        {
            get
            {
                return discoveryState;
            }
        }

        public void StopDiscovery ()
        {
            // Only records Stopped; this method interrupts no running work itself.
            discoveryState = MethodState.Stopped;
        }
        #endregion
        #region Protected member fields
        protected IDiscoveryManagerPlus discoveryManagerPlus;
        protected IEventRouter eventRouter;
        #endregion
    }
}
