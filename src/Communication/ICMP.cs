using System.Net;
using System.Net.NetworkInformation;

namespace IXVEVO.Imaging.Wjp.Communication
{
    public class ICMP
    {
        /// <summary>
        /// Returns back true if the <paramref name="ipAddress"/> is reachable.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static bool Ping(string ipAddress, int timeout)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(ipAddress, timeout);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }

        ///<summary>
        /// Returns back true if the <paramref name="ipAddress"/> is reachable.
        ///</summary>
        ///<param name="ipAddress"></param>
        ///<param name="timeout"></param>
        ///<returns></returns>
        public static bool Ping(IPAddress ipAddress, int timeout)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(ipAddress, timeout);
                    if (reply.Status == IPStatus.Success)
                    {
                        if (reply.Address.Equals(ipAddress)){
                            return true;
                        }
                        return false; 
                    }
                    return false;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }   
}
