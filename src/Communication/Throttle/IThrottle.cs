using System;

namespace IXVEVO.Imaging.Wjp.Communication.Throttle
{
    /// <summary>
    /// Limits how many callers talk to one address at a time.
    /// </summary>
    public interface IThrottle
    {
        TimeSpan WaitTimeout { get; set; }
        int ConcurrentAccess { get; set; }
        void WaitOne(string address);
        void WaitOne(string address, TimeSpan timeout);
        void Release(string address);
    }
}
