using System;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Object classes that indicate if an object is of a certain classification.
    /// </summary>
    [Serializable]
    public enum ADClassType
    {
        /// <summary>
        /// Organizational domain reference
        /// </summary>
        Domain = 0,

        /// <summary>
        /// Workstation, Printer, Jetdirect card, LIO, CMS, Netware printer, etc. anything
        /// that is not a traditional PC
        /// </summary>
        Computer,

        /// <summary>
        /// Security group created within organization
        /// </summary>
        Group,

        /// <summary>
        /// Organizational domain reference, a sublocation within Location.
        /// </summary>
        Location,

        /// <summary>
        /// Organizational subgroup within a Domain.
        /// </summary>
        OU,

        /// <summary>
        /// A printer queue, used for traditional un-published printing.
        /// </summary>
        PrintQueue,

        /// <summary>
        /// Established trust between two domains
        /// </summary>
        TrustedDomain,

        /// <summary>
        /// User account in ActiveDirectory
        /// </summary>
        User,

        /// <summary>
        /// Group of users within a Domain
        /// </summary>
        UserGroup,
    }
}
