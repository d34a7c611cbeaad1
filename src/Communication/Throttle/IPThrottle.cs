using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Communication.Throttle
{
    /// <summary>
    /// A Throttle for throtting communication based on ip address.
    /// </summary>
    public class IPThrottle : IThrottle
    {

        /// <summary>
        /// Class used to wrap Semaphor by containing ip-> semaphore relationship
        /// </summary>
        private class IPSemaphore : IDisposable
        {

            /// <summary>
            /// The IP address this semaphor represents.
            /// </summary>
            private string ipAddress;

            /// <summary>
            /// The semaphore itself.
            /// </summary>
            private Semaphore semaphore;



            /// <summary>
            /// Creates an instance of the IPSemaphore class
            /// </summary>
            /// <param name="ipAddress">the ip address of the semaphore</param>
            /// <param name="numAccess">The number of concurrent access</param>
            public IPSemaphore(string ipAddress, int numAccess)
            {
                this.ipAddress = ipAddress;
                semaphore = new Semaphore(numAccess, numAccess);
            }

            /// <summary>
            /// Gets the IP address for the semephore.
            /// </summary>
            /// <value>The IP address the currency is against.</value>
            public string IPAddress
            {
                get
                {
                    return ipAddress;
                }
            }

            /// <summary>
            /// Returns the semaphore 
            /// </summary>
            /// <value>The actually semaphore.</value>
            public System.Threading.Semaphore Semaphore
            {
                get
                {
                    return semaphore;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this); //This class does not need its finalizer called.
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing && semaphore != null)
                {
                    semaphore.Close();
                    semaphore = null;
                }
            }

            #endregion
        }


        /// <summary>
        /// Class used to wrap collection of ip semaphores lists.
        /// </summary>
        private class SemaphoreDictionary : KeyedCollection<string, IPSemaphore>
        {
            /// <summary>
            /// Gets the key for the given item.
            /// </summary>
            /// <param name="item">The IP Address that is being used the key for.</param>
            /// <returns>A non null key value.</returns>
            protected override string GetKeyForItem(IPThrottle.IPSemaphore item)
            {
                return item.IPAddress;
            }
        }

        /// <summary>
        /// The setting for IPThrottle.ThrottleConcurrentAccess
        /// </summary>
        private const string throttleConcurrentSetting = "IPThrottle.ThrottleConcurrentAccess";

        /// <summary>
        /// The setting for IPThrottle.ThrottleWaitTimeout
        /// </summary>
        private const string throttleTimeoutSetting = "IPThrottle.ThrottleWaitTimeout";

        /// <summary>
        /// Dictionary to keep all semaphors for each communication to an address.
        /// </summary>
        private SemaphoreDictionary semaphores;

        private CommunicationSettings settings;

        private TimeSpan defaultWaitTimeout = new TimeSpan(0, 0, 15);

        private int defaultConcurrentAccess = 3;

        /// <summary>
        /// Creates an instance of the IPThrottle component.
        /// </summary>
        public IPThrottle()
        {
            semaphores = new SemaphoreDictionary();
            settings = new CommunicationSettings("IPThrottle");
        }

        /// <summary>
        /// Gets/Sets the maximum time the throttle should block until communication is allowed.
        /// If this value is exceeded we will throw an exception.
        /// </summary>
        public TimeSpan WaitTimeout
        {

            get
            {
                return settings.GetTimeSpanSetting(throttleTimeoutSetting, defaultWaitTimeout);
            }

            set
            {
                settings.SetSetting(throttleTimeoutSetting, value);
            }
        }

        /// <summary>
        /// Gets/Sets the number of concurrent accesses the throttle should allow for each
        /// ip address. Dictates how many outstanding communications can be active at the same
        /// time.
        /// </summary>
        public int ConcurrentAccess
        {
            get
            {
                return settings.GetIntSetting(throttleConcurrentSetting, defaultConcurrentAccess);
            }

            set
            {
                settings.SetSetting(throttleConcurrentSetting, value);
            }
        }

        private static object semLock = new object();

        /// <summary>
        /// Asks the throttle if communications is allowed against the given address.
        /// Will block if communcations is not allowed until the WaitTimeout time
        /// has bee exceeded then an exception will be thrown.
        /// </summary>
        /// <param name="address">The address to check if communication is allowed against.</param>
        public void WaitOne(string address)
        {
            WaitOne(address, WaitTimeout);
        }

        /// <summary>
        /// Asks the throttle if communications is allowed against the given address.
        /// Will block if communcations is not allowed until the time specified in the timeout
        /// parameter has been exceeded, an exception will then be thrown.
        /// </summary>
        /// <param name="address">The address to check if communication is allowed against.</param>
        /// <param name="timeout">The length of time you will be willing to wait
        /// before an exception is thrown.</param>
        public void WaitOne(string address, TimeSpan timeout)
        {
            bool lockWasTaken = false;
            IPSemaphore semaphore;
            try
            {   //acquire lock
                System.Threading.Monitor.Enter(semLock, ref lockWasTaken);
                //Try and retrive the semaphore
                if (!semaphores.Contains(address))
                {  //No semaphore exist create it and add to list

                    semaphore = new IPSemaphore(address, ConcurrentAccess);
                    semaphores.Add(semaphore);
                }
                else
                {
                    semaphore = semaphores[address];
                }
            }
            finally
            {
                if (lockWasTaken)
                {   //release the lock
                    System.Threading.Monitor.Exit(semLock);
                }
            }
            try
            {

                if (!semaphore.Semaphore.WaitOne(timeout, false))
                {
                    throw new TimeoutException("WaitOne() - Waiting for the semaphore for ip: "
                        + address + "timed out");
                }
            }
            catch (AbandonedMutexException ame)
            {
                throw new ThrottleException("WaitOne() - Caught AbandonedMutexException", ame);
            }
            catch (ObjectDisposedException ode)
            {
                throw new ThrottleException("WaitOne() - Caught ObjectDisposedException", ode);
            }
        }

        /// <summary>
        /// Allows the semaphore for the IP address to be relased and allow other communications.
        /// </summary>
        /// <param name="address">The IP address for which the semaphore is controlling</param>
        public void Release(string address)
        {
            bool lockWasTaken = false;
            IPSemaphore semaphore;
            try
            {   //acquire lock
                System.Threading.Monitor.Enter(semLock, ref lockWasTaken);

                //Try and retrive the semaphore
                if (semaphores.Contains(address))
                {
                    semaphore = semaphores[address];
                }
                else
                {
                    throw new SemaphoreFullException("Release() - Semaphore being released was never created.");
                }
            }
            finally
            {
                if (lockWasTaken)
                {   //release the lock
                    System.Threading.Monitor.Exit(semLock);
                }
            }
            semaphore.Semaphore.Release();
        }


        /// <summary>
        /// Called when the object is started.
        /// </summary>
        protected void OnStart()
        {
        }

        /// <summary>
        /// Called when the object is stoped.
        /// </summary>
        protected void OnStop()
        {
        }

    }

}
