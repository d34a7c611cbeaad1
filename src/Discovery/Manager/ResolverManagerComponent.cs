using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;

namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    /// <summary>
    /// Component class for ResolverManager.  This class should not be used directly,
    /// instead, it is only a component class for the service. 
    /// </summary>
    public class ResolverManagerComponent : IResolverManagerPlus, IResolverManager
    {
        // Unique Component Name of this component
        public static string COMPONENT_NAME = "ResolverManagerComponent";

        // Tracer
        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ResolverManagerComponent));

        /// <summary>
        /// Registered resolver methods
        /// </summary>
        private List<IResolverMethod> resolverMethodList = null;
        private bool _enablePCConnectDiscovery;
        public bool EnablePCConnectDiscovery{get { return _enablePCConnectDiscovery; } set { _enablePCConnectDiscovery = value;}}

        /// <summary>
        /// Constructor
        /// </summary>
        public ResolverManagerComponent()
        {
            this.OnStart();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ResolverManagerComponent()
        {
            this.OnStop();
        }

        /// <summary>
        /// Method called on startup
        /// </summary>
        protected void OnStart()
        {
        }

        protected void OnStop()
        {
        }
        #region IResolverManager Members

        /// <summary>
        /// Returns list of Resolver Methods supported by the resolver manager.
        /// </summary>
        /// <returns> A list of Resolver Method Names </returns>
        public List<string> GetResolverMethods()
        {
            if (this.resolverMethodList == null ||
                this.resolverMethodList.Count < 1)
            {
                return null;
            }

            
            List<string> strList = new List<string>();

            foreach (IResolverMethod method in this.resolverMethodList)
            {
                strList.Add(method.MethodName);
            }

            return strList;
        }

        /// <summary>
        /// Component IDs of the registered resolver methods; not supported.
        /// </summary>
        /// <returns> Always null. </returns>
        public List<Guid> GetResolverMethodsByComponentID()
        {
            return null;
        }


        /// <summary>
        /// This method retrieves all of the resolver methods for the specified
        /// managedUnit type.
        /// </summary>
        /// <param name="managedUnitType"> managed unit type </param>
        /// <returns> List of names of resolver methods for the managed unit.  If
        ///           none are registered, return null. </returns>
        public List<IResolverMethod> GetResolverMethodsForMut(Type managedUnitType)
        {
            List<IResolverMethod> list = null;

            if (managedUnitType == null)
            {
                return null;
            }

            if (this.resolverMethodList == null || resolverMethodList.Count == 0)
            {
                return null;
            }

            foreach (IResolverMethod method in this.resolverMethodList)
            {
                if (method.ManagedUnitType == null)
                {
                    continue;
                }
                else if (
                    // if one is a subclass of another or the same, it is a match.
                    method.ManagedUnitType.IsSubclassOf(managedUnitType) ||
                    managedUnitType.IsSubclassOf(method.ManagedUnitType) ||
                    method.ManagedUnitType.Equals(managedUnitType))
                { 
                    if (list == null) 
                    {
                        list = new List<IResolverMethod>();
                    }
                    list.Add(method);
                }
            }
            return list;
        }

        /// <summary>
        /// Resolver method registered to the given methodUuid; not supported.
        /// </summary>
        /// <param name="methodUuid">Unique id for the category</param>
        /// <returns> Always null. </returns>
        public IResolverMethod GetResolverMethod(Guid methodUuid)
        {
            return null;
        }

        /// <summary>
        /// This method starts a new mechanism to resolve a specific device using
        /// a set of resolver methods.
        /// </summary>
        /// <param name="node">         
        /// This node is resolved into the managed unit specified by type.
        /// Any information that is resolved will be added to this node.
        /// </param>
        /// <param name="credentials">  Credentials used to communicate with device </param>
        public NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
            return ResolveNode(node, credentials, null, null);
        }

        public NetworkNode ResolveNode(NetworkNode node, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            if (node == null)
                return null;

            bool resolved = false;
            bool deviceResolved = false;

            List<IResolverMethod> resolverMethods = this.GetResolverMethodsForMut(node.ManagedUnitType);
            if (!_enablePCConnectDiscovery && resolverMethods != null && resolverMethods.Count > 1)
            {
                resolverMethods.RemoveAt(1);
            }
            if (resolverMethods == null)
            {
                return null;
            }

            foreach (IResolverMethod method in resolverMethods)
            {
                try
                {
                    if (!deviceResolved)
                    {
                        NetworkNode tmpNode = method.ResolveNode(node, credentials, oidCollection, hpSupportedDeviceModelCollection);
                        if (tmpNode != null)
                        {
                            node = tmpNode;

                            if (node.ResolverMethods == null)
                            {
                                node.ResolverMethods = new List<string>();
                            }

                            node.AddResolverMethod(method.MethodName);
                            resolved = true;
                            // If resolved with rdev, we assume is IXVEVO.
                            // We needed to skip all the other resolution methods
                            if (method.MethodName == "ResolverMethodDevice")
                            {
                                deviceResolved = true;
                            }
                        }// end if (tmpNode != null)
                    }// end if (!deviceResolved)	
                }
                catch (DiscoveryException e)
                {
                    Tracer.Warning("An exception was caught in ResolveNode()", e);
                }
                
            }// end foreach method
            
            if (resolved)
            {
                node.TimeResolvedLast = DateTime.Now;
                return node;
            }
            
            return null;
        }

        #endregion // end IResolverManager Members


        /// <summary>
        /// Registration method to register resolver methods to the resolver manager.
        /// </summary>
        /// <param name="resolverMethod"> Resolver Method instance </param>
        public void Register(IResolverMethod resolverMethod)
        {
            Tracer.Debug("Register() - registering resolver method : " + resolverMethod.MethodName);

            if (this.resolverMethodList == null)
            {
                this.resolverMethodList = new List<IResolverMethod>();
            }

            if( this.resolverMethodList.Count == 0)
            {
                this.resolverMethodList.Add(resolverMethod);
                return;
            }

            try
            {
                // Find the postion of the resolver method
                int i = 0;
                for (i = 0; i < this.resolverMethodList.Count; i++)
                {
                    int iCompareResult1 = ((IComparable)resolverMethod).CompareTo(null);
                    int iCompareResult2 = ((IComparable)this.resolverMethodList[i]).CompareTo(null);
                    if (iCompareResult1 < iCompareResult2 || iCompareResult1 == iCompareResult2)
                    {
                        break;
                    }

                    // If this is the last one, and our resolverMethod is
                    //  still smaller, add it as the end.
                    if ((i >= (this.resolverMethodList.Count - 1)) )
                    {
                        this.resolverMethodList.Add(resolverMethod);
                        return;
                    }
                }
                this.resolverMethodList.Insert(i, resolverMethod);
            }
            catch (Exception e)
            {
                Tracer.Error("Register() - Error Sorting Resolver Methods during Register", e);
            }
        }
    }// end class ResolverManagerComponent
} // end namespace
