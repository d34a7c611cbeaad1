/*
 * Gives resolver methods that also implement IMoabResolverMethod a shared way to register with the
 * resolver manager. The constructor only passes the manager to AbstractResolverMethod, so a
 * subclass must call Initialize itself to be registered.
 */
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// All MoabResolverMethods must inherit from this class.
    /// </summary>
    public abstract class AbstractMoabResolverMethod : AbstractResolverMethod, IMoabResolverMethod
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="resolverManagerPlus">ResolverManagerPlus</param>
        public AbstractMoabResolverMethod(IResolverManagerPlus resolverManagerPlus)
            : base(resolverManagerPlus)
        {
        }

        /// <summary>
        /// Initialize the ResolverMethod.
        /// </summary>
        /// <param name="resolverManagerPlus">ResolverManagerPlus</param>
        protected void Initialize(IResolverManagerPlus resolverManagerPlus)
        {
            // A null manager does not throw: registration is skipped and a warning is traced
            // through a tracer created for this base type.
            if (resolverManagerPlus != null)
            {
                resolverManagerPlus.Register(this);
            }
            else
            {
                ITracer tracer = InstrumentationFactory.CreateTracer(typeof(AbstractMoabResolverMethod));
                tracer.Warning("Could not register with ResolverManager");
            }
        }
    }
}
