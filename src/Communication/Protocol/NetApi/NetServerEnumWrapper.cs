using System;
using System.Linq;
using System.Runtime.InteropServices;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    class NetServerEnumWrapper
    {
        /// <summary>
        /// Returned by NetServerEnum on success.
        /// </summary>
        private const uint ERROR_SUCCESS = 0;

        /// <summary>
        /// The extra data for the next enum is available.
        /// </summary>
        private const uint ERROR_MORE_DATA = 234;

        /// <summary>
        /// The server level to extract, 101 is the highest.
        /// </summary>
        private const Int32 SERVER_INFO_LEVEL = 101;

        /// <summary>
        /// Native translation class to convert C data structures into .NET usable
        /// data structures.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Defines server type flags returned by NetServerEnum for server level 101.
            /// </summary>
            internal enum SV_101_TYPES : uint
            {
                SV_TYPE_WORKSTATION = 0x00000001,
                SV_TYPE_SERVER = 0x00000002,
                SV_TYPE_SQLSERVER = 0x00000004,
                SV_TYPE_DOMAIN_CTRL = 0x00000008,
                SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
                SV_TYPE_TIME_SOURCE = 0x00000020,
                SV_TYPE_AFP = 0x00000040,
                SV_TYPE_NOVELL = 0x00000080,
                SV_TYPE_DOMAIN_MEMBER = 0x00000100,
                SV_TYPE_PRINTQ_SERVER = 0x00000200,
                SV_TYPE_DIALIN_SERVER = 0x00000400,
                SV_TYPE_XENIX_SERVER = 0x00000800,
                SV_TYPE_SERVER_UNIX = SV_TYPE_XENIX_SERVER,
                SV_TYPE_NT = 0x00001000,
                SV_TYPE_WFW = 0x00002000,
                SV_TYPE_SERVER_MFPN = 0x00004000,
                SV_TYPE_SERVER_NT = 0x00008000,
                SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
                SV_TYPE_BACKUP_BROWSER = 0x00020000,
                SV_TYPE_MASTER_BROWSER = 0x00040000,
                SV_TYPE_DOMAIN_MASTER = 0x00080000,
                SV_TYPE_SERVER_OSF = 0x00100000,
                SV_TYPE_SERVER_VMS = 0x00200000,
                SV_TYPE_WINDOWS = 0x00400000,
                SV_TYPE_DFS = 0x00800000,
                SV_TYPE_CLUSTER_NT = 0x01000000,
                SV_TYPE_TERMINALSERVER = 0x02000000,
                SV_TYPE_CLUSTER_VS_NT = 0x04000000,
                SV_TYPE_DCE = 0x10000000,
                SV_TYPE_ALTERNATE_XPORT = 0x20000000,
                SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,
                SV_TYPE_DOMAIN_ENUM = 0x80000000,
                SV_TYPE_ALL = 0xFFFFFFFF
            } 

            /// <summary>
            /// Structure used to contain server info.  (Managed version of C structure.)
            /// </summary>
            internal struct SERVER_INFO_101
            {
                [MarshalAs(UnmanagedType.U4)]
                public UInt32 sv101_platform_id;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string sv101_name;
                [MarshalAs(UnmanagedType.U4)]
                public UInt32 sv101_version_major;
                [MarshalAs(UnmanagedType.U4)]
                public UInt32 sv101_version_minor;
                [MarshalAs(UnmanagedType.U4)]
                public UInt32 sv101_type;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string sv101_comment;
            }

            /// <summary>
            /// p/invoke for the unmanaged NetServerEnum
            /// </summary>
            /// <param name="serverName">A pointer to a constant string that specifies the DNS or NetBIOS name of the remote server on which the function is to execute. 
            ///                          If this parameter is NULL, the local computer is used.</param>
            /// <param name="level">The information level of the data. This parameter can be one of the following values.
            ///                     (100, 101, 102, 503, 603)</param>
            /// <param name="bufPtr">A pointer to the buffer that receives the data. </param>
            /// <param name="prefMaxLen">Specifies the preferred maximum length of returned data, in 8-bit bytes. 
            ///                          If you specify MAX_PREFERRED_LENGTH, the function allocates the amount of memory required for the data.</param>
            /// <param name="entriesRead">A pointer to the count of elements actually enumerated.</param>
            /// <param name="totalEntries">A pointer to the total number of entries that could have been enumerated from the current resume position. </param>
            /// <param name="serverType">Value of the server type filter. If this parameter is 0xFFFFFFFF, all structures are returned, EXCEPT those with the SV_TYPE_LOCAL_LIST_ONLY flag set in their sv101_type element.</param>
            /// <param name="domain">A pointer to a Unicode string that specifies the domain or workgroup name for which a list of servers is to be returned.</param>
            /// <param name="resumeHandle">A pointer to a value that contains a resume handle that is used to continue an existing server search.</param>
            /// <returns>The return value is NERR_Success, ERROR_MORE_DATA, ERROR_INVALID_LEVEL, ERROR_NOT_ENOUGH_MEMORY</returns>
            [DllImport("netapi32.dll")]
            internal static extern Int32 NetServerEnum([MarshalAs(UnmanagedType.LPWStr)] string serverName, Int32 level, out IntPtr bufPtr, Int32 prefMaxLen, ref Int32 entriesRead, ref Int32 totalEntries, SV_101_TYPES serverType, 
                [MarshalAs(UnmanagedType.LPWStr)] string domain, ref Int32 resumeHandle);

            /// <summary>
            /// p/invoke for the unmanaged NetApiBufferFree.
            /// </summary>
            /// <param name="buffer">The pointer that was passed to any number of the network management functions, such as NetServerEnum.</param>
            [DllImport("netapi32.dll")]
            internal static extern Int32 NetApiBufferFree(IntPtr buffer);
        }

        /// <summary>
        /// '\\MachineName' or if a workgroup or unknown domain, the machine name.
        /// </summary>
        private string domain;
        
        /// <summary>.
        /// Gets all machines types by default.
        /// </summary>
        private NativeMethods.SV_101_TYPES serverType = NativeMethods.SV_101_TYPES.SV_TYPE_ALL;

        /// <summary>
        /// Trace interface.
        /// </summary>
        private ITracer tracer = InstrumentationFactory.CreateTracer(typeof(NetServerEnumWrapper));

        /// <summary>
        /// Creates an instance of the NetServerEnumWrapper class.
        /// </summary>
        /// <param name="domain">The computer name to attempt to get a list of servers against,
        /// a workgroup name or null/string.Empty for the current domain.</param>
        /// <param name="serverType">The filter type to use when getting servers. (Use binary or
        /// to get more than one type)</param>
        public NetServerEnumWrapper(string domain, ServerType serverType)
        {
            //Ensure that the domain is properly set to null if empty string
            if ((domain != null) && (domain.Equals(string.Empty)))
            {
                domain = null;
            }
            this.domain = domain;
            this.serverType = GetSv101Type(serverType);
        }

        /// <summary>
        /// Returns a list of servers in the network that have type as the desired site.
        /// </summary>
        /// <returns>A list of servers found, null if none are found.</returns>
        public ServerInfo101[] GetServers()
        {
            Int32 entriesRead = 0;
            Int32 totalEntries = 0;
            Int32 resumeHandle = 0;
            Int32 entriesStored = 0;
            ServerInfo101[] servers = null;

            do
            {
                IntPtr buf = new IntPtr();

                Int32 ret = NativeMethods.NetServerEnum(null, SERVER_INFO_LEVEL, out buf, -1,
                    ref entriesRead, ref totalEntries, serverType, this.domain, ref resumeHandle);

                if ((ret == ERROR_SUCCESS) || (ret == ERROR_MORE_DATA) || (entriesRead > 0))
                {
                    IntPtr structToEnumerateOver = buf;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        NativeMethods.SERVER_INFO_101 serverInfo101;
                        serverInfo101 = (NativeMethods.SERVER_INFO_101)Marshal.PtrToStructure(structToEnumerateOver, typeof(NativeMethods.SERVER_INFO_101));
                        structToEnumerateOver = IntPtr.Add(structToEnumerateOver, Marshal.SizeOf(serverInfo101));

                        //Push it into the array.
                        ServerInfo101 serverInfo = new ServerInfo101(
                            serverInfo101.sv101_platform_id,
                            serverInfo101.sv101_name,
                            serverInfo101.sv101_version_major,
                            serverInfo101.sv101_version_minor,
                            serverInfo101.sv101_type,
                            serverInfo101.sv101_comment);

                        //Delay instantiation of the array until we actually need it.
                        if (servers == null)
                        {
                            servers = new ServerInfo101[totalEntries];
                        }
                        servers[entriesStored + i] = serverInfo;
                    }
                    entriesStored += entriesRead;
                }
                else
                {
                    tracer.Error("GetServers() - No servers found in network, ret = " + ret);
                }
                NativeMethods.NetApiBufferFree(buf);
            } while ((entriesRead < totalEntries) && entriesRead != 0 && resumeHandle != 0);

            // An enumeration that cannot resume ends with the entries read so far.
            if (servers != null)
            {
                Array.Resize(ref servers, entriesStored);
            }
            return servers;
        }

        /// <summary>
        /// Converts a ServerType to a SV_101_TYPES.
        /// </summary>
        /// <param name="st">The server type enum to convert.</param>
        /// <returns>A SV_101_TYPE equivalent of the passed type.</returns>
        private NativeMethods.SV_101_TYPES GetSv101Type(ServerType st)
        {
            NativeMethods.SV_101_TYPES type = NativeMethods.SV_101_TYPES.SV_TYPE_ALL;
            switch (st)
            {
                case ServerType.SV_TYPE_AFP:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_AFP;
                    break;
                case ServerType.SV_TYPE_ALL:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_ALL;
                    break;
                case ServerType.SV_TYPE_ALTERNATE_XPORT:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_ALTERNATE_XPORT;
                    break;
                case ServerType.SV_TYPE_BACKUP_BROWSER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_BACKUP_BROWSER;
                    break;
                case ServerType.SV_TYPE_CLUSTER_NT:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_CLUSTER_NT;
                    break;
                case ServerType.SV_TYPE_CLUSTER_VS_NT:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_CLUSTER_VS_NT;
                    break;
                case ServerType.SV_TYPE_DCE:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DCE;
                    break;
                case ServerType.SV_TYPE_DFS:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DFS;
                    break;
                case ServerType.SV_TYPE_DIALIN_SERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DIALIN_SERVER;
                    break;
                case ServerType.SV_TYPE_DOMAIN_BAKCTRL:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DOMAIN_BAKCTRL;
                    break;
                case ServerType.SV_TYPE_DOMAIN_CTRL:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DOMAIN_CTRL;
                    break;
                case ServerType.SV_TYPE_DOMAIN_ENUM:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DOMAIN_ENUM;
                    break;
                case ServerType.SV_TYPE_DOMAIN_MASTER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DOMAIN_MASTER;
                    break;
                case ServerType.SV_TYPE_DOMAIN_MEMBER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_DOMAIN_MEMBER;
                    break;
                case ServerType.SV_TYPE_LOCAL_LIST_ONLY:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_LOCAL_LIST_ONLY;
                    break;
                case ServerType.SV_TYPE_MASTER_BROWSER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_MASTER_BROWSER;
                    break;
                case ServerType.SV_TYPE_NOVELL:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_NOVELL;
                    break;
                case ServerType.SV_TYPE_NT:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_NT;
                    break;
                case ServerType.SV_TYPE_POTENTIAL_BROWSER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_POTENTIAL_BROWSER;
                    break;
                case ServerType.SV_TYPE_PRINTQ_SERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_PRINTQ_SERVER;
                    break;
                case ServerType.SV_TYPE_SERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SERVER;
                    break;
                case ServerType.SV_TYPE_SERVER_MFPN:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SERVER_MFPN;
                    break;
                case ServerType.SV_TYPE_SERVER_NT:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SERVER_NT;
                    break;
                case ServerType.SV_TYPE_SERVER_OSF:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SERVER_OSF;
                    break;
                case ServerType.SV_TYPE_XENIX_SERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_XENIX_SERVER;
                    break;
                case ServerType.SV_TYPE_SERVER_VMS:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SERVER_VMS;
                    break;
                case ServerType.SV_TYPE_SQLSERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_SQLSERVER;
                    break;
                case ServerType.SV_TYPE_TERMINALSERVER:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_TERMINALSERVER;
                    break;
                case ServerType.SV_TYPE_TIME_SOURCE:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_TIME_SOURCE;
                    break;
                case ServerType.SV_TYPE_WFW:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_WFW;
                    break;
                case ServerType.SV_TYPE_WINDOWS:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_WINDOWS;
                    break;
                case ServerType.SV_TYPE_WORKSTATION:
                    type = NativeMethods.SV_101_TYPES.SV_TYPE_WORKSTATION;
                    break;
            }//End switch
            return type;
        }
    }
}
