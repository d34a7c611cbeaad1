using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    internal class NetUserGetGroupsWrapper
    {
        /// <summary>
        /// NetUserGetGroups<para/>
        /// NOTE:<para/>
        /// Group objects have a sAMAccountType attribute for which SAM_GROUP_OBJECT determines if it is a Domain or Local group
        /// NetUserGetGroups gets the global (domain) groups that the specified user is a member of.<para/>
        /// <para/>
        /// please see http://msdn.microsoft.com/en-us/library/aa370655.aspx for more details<para/>
        /// </summary>
        public static StringCollection GetUserGroups(string servername, string username)
        {
            StringCollection retVal = null;

            if (username == null)
                return retVal;
            IntPtr buffer = IntPtr.Zero;

            try
            {
                int entriesread, totalentries;
                int ret = NativeMethods.NetUserGetGroups(servername, username, 0, out buffer, -1, out entriesread, out totalentries); // MAX_PREFERRED_LENGTH
                if (ret != 0)
                    return retVal;

                if (entriesread > 0)
                {

                    // create a management object
                    NativeMethods.GROUP_USERS_INFO_0[] groups = new NativeMethods.GROUP_USERS_INFO_0[entriesread];
                    // populate the management object
                    IntPtr curptr = buffer;
                    for (int i = 0; i < entriesread; i++)
                    {
                        groups[i] = (NativeMethods.GROUP_USERS_INFO_0)Marshal.PtrToStructure(curptr, typeof(NativeMethods.GROUP_USERS_INFO_0));
                        curptr = IntPtr.Add(curptr, Marshal.SizeOf(typeof(NativeMethods.GROUP_USERS_INFO_0)));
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
            internal static extern int NetUserGetGroups(
                [MarshalAs(UnmanagedType.LPWStr)] string servername,
                [MarshalAs(UnmanagedType.LPWStr)] string username,
                int level,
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
            /// GROUP_USERS_INFO_0
            /// see http://msdn.microsoft.com/en-us/library/aa370650.aspx for more details
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct GROUP_USERS_INFO_0
            {
                /// <summary>
                /// Pointer to a Unicode string that specifies the name of a global group.<para/>
                /// </summary>
                public string groupname;
            }

        }
    }
}
