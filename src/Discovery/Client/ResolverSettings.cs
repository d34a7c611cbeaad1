using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// base class for communication settings for any object that can be discovered.
    /// </summary>
    [Serializable]
    public abstract class ResolverSettings
    {
        /// <summary>
        /// Abstract virtual method that returns string representation of the resolver method
        /// </summary>
        public abstract string ResolverMethod { get;}

    }
}
