using System;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Attributes that are currently supported for AD queries, use enum.ToString for 
    /// the actual AD attribute nomenclature.
    /// </summary>
    [Serializable]
    public enum ADAttributeType
    {
        /// <summary>
        /// ADS_Display_Name - CN - for objects - Common Name. Used to perform searches
        /// with wildcards. For printers the ipaddress is placed with the printer name
        /// between '|' on both sides.
        /// </summary>
        Comment = 0,
        Description = Comment,

        /// <summary>
        /// ADS_Description - Description - For printers the user enters it during 
        /// publishing.
        /// </summary>
        Location,

        /// <summary>
        /// ADS_Multivalued_Comment - Common Name / CN - The common-name is the name of a 
        /// user's account or a device's account stored in AD. E-Git uses this attribute
        /// when querying numerous objects from AD.
        /// </summary>
        Name,

        /// <summary>
        /// PreWin2000 - A standardized name created in AD to allow older operating systems
        /// to locate and discover user accounts.
        /// </summary>
        SAMAccountName,

        /// <summary>
        /// Domain SID -  Uniquely locates an object element in the AD database.
        /// </summary>
        Sid,

        /// <summary>
        /// Network port name for a printer published in Active Directory.
        /// </summary>
        PortName,

        /// <summary>
        /// Device hostname 
        /// </summary>
        DnsHostName,

        /// <summary>
        /// Unique ID (per domain) for an object
        /// </summary>
        DistinguishedName,

        /// <summary>
        /// Attribute of object in AD ids, may not exist in older AD schemas
        /// </summary>
        ObjectGUID,

        /// <summary>
        /// Checks if the object is disabled from logging in
        /// </summary>
        UserAccountControlDisabled,

        /// <summary>
        /// Name of the OS of a device
        /// An empty string for printers seems to indicate non-JetDirect printer.
        /// JetDirect printers seem to have operatingsystem="Network Print Device"
        /// </summary>
        OperatingSystem,

        /// <summary>
        /// Revision of the OS of a device
        /// </summary>
        OperatingSystemVersion
    }
}
