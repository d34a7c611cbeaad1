using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol
{
    /// <summary>
    /// This is the base class from which all protocol components are defined.
    /// </summary>
    public abstract class AbstractProtocolComponent
    {
        /// <summary>
        /// This property allows derived classes to define their ID to be used
        /// for instrumentation
        /// </summary>
        protected virtual string ComponentID
        {
            get
            {
                return "Abstract Protocol Component";
            }
        }

        #region member variables

        /// <summary>
        /// Standard WJP tracer instantiated for this class
        /// </summary>
        protected ITracer tracer = InstrumentationFactory.CreateTracer(typeof(AbstractProtocolComponent));

        /// <summary>
        /// Default constructor
        /// </summary>
        protected AbstractProtocolComponent()
        {
        }

        #endregion member variables

    }
}
