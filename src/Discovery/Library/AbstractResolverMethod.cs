/*
 * Base for resolver methods, each tied to a protocol, that fill in a NetworkNode from credentials
 * and, optionally, OID and device-model lists. It stores the resolver manager for subclasses,
 * gives each subclass its own tracer and reports the defining assembly's version. Ordering among
 * resolvers is left to each subclass's CompareTo.
 */
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;

using System;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Discovery.Library
{
	public abstract class AbstractResolverMethod : IResolverMethod, IComparable
    {
        /// <summary>
        /// The tracer created here for the base type is replaced in the constructor by one for the
        /// concrete type, so log entries carry the subclass name.
        /// </summary>
        protected ITracer Tracer = InstrumentationFactory.CreateTracer (typeof(AbstractResolverMethod));
        protected IResolverManagerPlus resolverManagerPlus;

        public AbstractResolverMethod (IResolverManagerPlus resolverManager)
        {
            Tracer = InstrumentationFactory.CreateTracer (this.GetType ());
            // Stored without a null check.
            resolverManagerPlus = resolverManager; 
        }

        #region IResolverMethod members
        public abstract NetworkNode ResolveNode (NetworkNode node, CredentialList credentials);

        public abstract NetworkNode ResolveNode (NetworkNode node, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);

        #region Version
        /// <summary>
        /// Get the Version of the assembly that defines this resolver method.
        /// </summary>
        /// <returns></returns>
        public string GetVersion ()
        {
            // Version of the assembly that defines the concrete resolver, found through GetType().
            return System.Reflection.Assembly.GetAssembly(this.GetType()).GetName().Version.ToString ();
        }
        #endregion

        public abstract string Protocol { get;}
        public abstract ResolverSettings DefaultSettings { get; set; }
        #endregion
        #region IComparable Members
        public abstract int CompareTo (object obj);
        #endregion
        #region NodeManagedUnit Default.
        public virtual string MethodName
        {
            get
            {
                // Default name for subclasses that do not override MethodName.
                return "Unnamed Resolver Method";
            }
        }
        #endregion
        #region IManagedUnitDev Members
        public abstract Type ManagedUnitType {get;}
        #endregion
    }
}
