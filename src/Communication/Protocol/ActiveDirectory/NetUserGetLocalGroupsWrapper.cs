using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    internal class NetUserGetLocalGroupsWrapper
    {
        /// <summary>
        /// NetUserGetLocalGroups<para/>
        /// NOTE:<para/>
        /// Group objects have a sAMAccountType attribute for which SAM_GROUP_OBJECT determines if it is a Domain or Local group
        /// The NetUserGetLocalGroups function retrieves a list of the local groups to which the specified user belongs.<para/>
        /// <para/>
        /// please see http://msdn.microsoft.com/en-us/library/aa370651.aspx for more details<para/>
        /// </summary>
        public static StringCollection GetUserLocalGroups(string servername, string username, int flags)
        {
            StringCollection retVal = null;

            if (username == null)
                return retVal;
            IntPtr buffer = IntPtr.Zero;
            // LG_INCLUDE_INDIRECT 0x0001
            if (flags > 1)
            {
                flags = 0;
            }
            try
            {
                int entriesread, totalentries;
                int ret = NativeMethods.NetUserGetLocalGroups(servername, username, 0, flags, out buffer, -1, out entriesread, out totalentries); // MAX_PREFERRED_LENGTH
                if (ret != 0)
                    return retVal;

                if (entriesread > 0)
                {

                    // create a management object
                    NativeMethods.LOCALGROUP_USERS_INFO_0[] groups = new NativeMethods.LOCALGROUP_USERS_INFO_0[entriesread];
                    // populate the management object
                    IntPtr curptr = buffer;
                    for (int i = 0; i < entriesread; i++)
                    {
                        groups[i] = (NativeMethods.LOCALGROUP_USERS_INFO_0)Marshal.PtrToStructure(curptr, typeof(NativeMethods.LOCALGROUP_USERS_INFO_0));
                        curptr = IntPtr.Add(curptr, Marshal.SizeOf(typeof(NativeMethods.LOCALGROUP_USERS_INFO_0)));
                        if (retVal == null)
                        {
                            retVal = new StringCollection();
                        }
                        retVal.Add(groups[i].groupname);
                    }
                    // free the unmanaged memory
                    NativeMethods.NetApiBufferFree(buffer);
                    buffer = IntPtr.Zero;

                }
            }
            catch (ExternalException)
            {
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NativeMethods.NetApiBufferFree(buffer);
            }

            return retVal;
        }

        internal static class NativeMethods
        {

            [DllImport("netapi32.dll")]
            internal static extern int NetUserGetLocalGroups(
                [MarshalAs(UnmanagedType.LPWStr)] string servername,
                [MarshalAs(UnmanagedType.LPWStr)] string username,
                int level,
                int flags,
                out IntPtr bufptr,
                int prefmaxlen,
                out int entriesread,
                out int totalentries);

            /// <summary>
            /// Frees the memory that the NetApiBufferAllocate function allocates.
            /// Call NetApiBufferFree to free the memory that other network management functions return.
            /// see http://msdn.microsoft.com/en-us/library/aa370653(v=vs.85).aspx
            /// </summary>
            /// <param name="Buffer"></param>
            /// <returns></returns>
            [DllImport("netapi32.dll", SetLastError = true)]
            internal static extern int NetApiBufferFree(IntPtr Buffer);

            /// <summary>
            /// LOCALGROUP_USERS_INFO_0
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct LOCALGROUP_USERS_INFO_0
            {
                /// <summary>
                /// Pointer to a Unicode string that specifies the name of a local group.<para/>
                /// </summary>
                public string groupname;
            }

        }
    }
}
