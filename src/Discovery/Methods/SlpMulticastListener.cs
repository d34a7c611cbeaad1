/*
 * Listens on SLP port 427 for multicast announcements and publishes each sender as a discovered
 * node through the event router. A caller sets State to Started and then calls Start, which blocks
 * on the calling thread: it gets a bound socket, then receives datagrams until the state changes
 * or a socket error ends the loop. Setting State to anything else closes the socket through
 * CloseSocket. CloseSocket first sends a one-byte datagram to this host's port 427, then closes
 * the socket and clears the field under a lock shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Text;

using System.Net.Sockets;
using System.Net;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// The SlpMulticastListener class listens for
    /// announcements sent from printers on the
    /// network every so often using the SLP
    /// protocol. Several tags are set in the Network
    /// Node object returned by add network node.
    /// </summary>
    public class SlpMulticastListener : IListener, IDisposable
    {
        #region Construction/Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public SlpMulticastListener(IEventRouter eventRouter)
            : this(RECEIVE_BUFFER, eventRouter)
        { }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~SlpMulticastListener()
        {
            // The finalizer passes false, so Dispose(bool) leaves the socket alone; only an
            // explicit Dispose closes it.
            Dispose(false);
        }

        #endregion // Construction/Destruction

        #region Data

        private const int RECEIVE_BUFFER = 1024000;

        /// <summary>
        /// Static, so CloseSocket calls are serialized across every listener instance, not just
        /// this one.
        /// </summary>
        private static object lockObj = new object();

        private int receiveBuffer = RECEIVE_BUFFER;
        /// <summary>
        /// Starts as Stopped, and Start returns at once until a caller sets State to Started.
        /// </summary>
        private ListenerState state = ListenerState.Stopped;
        private ITracer tracer;
        /// <summary>
        /// The bound port-427 socket; Start creates it when it is null, and CloseSocket sets it
        /// back to null.
        /// </summary>
        private Socket socket;
        public static String NAME = typeof(SlpMulticastListener).Name;
        private Type mutSlp;

        private IEventRouter eventRouter;

        #endregion // Data

        #region Construction/Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="receiveBuffer">Size of the receive buffer used to receive an announce.</param>
        public SlpMulticastListener(int receiveBuffer, IEventRouter eventRouter)
        {
            this.tracer = InstrumentationFactory.CreateTracer(typeof(SlpMulticastListener));
            // The buffer size is passed to the socket unchecked.
            this.receiveBuffer = receiveBuffer;
            this.eventRouter = eventRouter;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Closing goes through CloseSocket, so the wake-up datagram is sent before the socket
            // closes.
            if (disposing && socket != null) CloseSocket();
        }

        #endregion // Construction/Destruction

        #region Methods

        #region IListener Implementation

        /// <summary>
        /// Name of the listener.
        /// </summary>
        public string Name { get { return NAME; } }

        /// <summary>
        /// State of the listener - use this to stop or start the listener asynchronously.
        /// </summary>
        public ListenerState State
        {
            get { return state; }
            // Setting any state other than Started closes the socket at once; this is how another
            // thread interrupts a Start loop blocked in ReceiveFrom.
            set
            {
                state = value;
                if (state != ListenerState.Started)
                    CloseSocket();
            }
        }

        /// <summary>
        /// Start the listen Loop
        /// </summary>
        public void Start()
        {
            IPEndPoint ep;
            EndPoint epAny;

            tracer.Debug("Start() - Starting SLP Listener");

            // Start only returns when stopped or failed, so State must already be Started when it
            // is called.
            if (state != ListenerState.Started)
            {
                CloseSocket();
                return;
            }

            try
            {
                // Reuses an existing socket; otherwise GetSocket may block while retrying once a
                // second.
                if (socket == null)
                    socket = GetSocket();
            }
            catch (DiscoveryException ex)
            {
                // A bind failure after five attempts marks the listener as Error and publishes a
                // listener error event instead of throwing to the caller.
                this.state = ListenerState.Error;
                tracer.Error("Start() - Error occurred in GetSocket", ex);

                EventDiscoveryListenerError evt = new EventDiscoveryListenerError(DiscoveryMethodSlpMulticastComponent.COMPONENT_NAME, ex);
                eventRouter.PublishEvent(evt);
                return;
            }

            // Checked again because GetSocket returns early, possibly with an unbound socket, if
            // the state changes while it retries.
            if (state != ListenerState.Started)
            {
                CloseSocket();
                return;
            }

            ep = new IPEndPoint(IPAddress.Any, 0);
            epAny = ep;
            // One 1400-byte buffer is reused for every datagram; only the bytes received are read.
            Byte[] returnData = new Byte[1400];
            // Kept here because another thread's CloseSocket clears the field while this loop runs.
            Socket listenSocket = socket;

            while (true)
            {
                try
                {
                    if (state == ListenerState.Stopped)
                    {
                        tracer.Debug("Start() - Listener Stopped");
                        CloseSocket();
                        return;
                    }

                    if (!listenSocket.IsBound)
                    {
                        CloseSocket();
                        break;
                    }
                    //Receive data
                    int received = listenSocket.ReceiveFrom(returnData, ref epAny);

                    // Rechecked after the blocking receive because the state may have changed
                    // while waiting; the datagram sent by CloseSocket wakes the receive so this
                    // check can run.
                    if (state != ListenerState.Started)
                    {
                        tracer.Debug("Start() - Listener stopped or error");
                        CloseSocket();
                        return;
                    }

                    if (epAny != null)
                    {
                        //Retrieve information from remote device
                        string stringData = null;
                        if (returnData != null)
                        {
                            // The decoded text goes to the trace log and into the published event.
                            stringData = Encoding.ASCII.GetString(returnData, 0, received);
                            // Replace all delimiters with spaces e.g 0\0\0\0 becomes 0
                            if (stringData != null)
                            {
                                stringData = stringData.Replace('\0', ' ');
                            }
                        }

                        string ipAddress = ((IPEndPoint)epAny).Address.ToString();
                        if (stringData != null)
                            tracer.Debug("Start() - SLP Multicast Listener Discovery: discovered " + ipAddress + " " + stringData);


                        // Each announcement yields a new node and a new event; nothing here
                        // filters repeats from the same device.
                        NetworkNode networkNode = new NetworkNode();

                        networkNode.TimeDiscoveredFirst = DateTime.Now;
                        networkNode.AddressIpv4 = System.Net.IPAddress.Parse(ipAddress); // store the IP for future discovery attempts

                        networkNode.DiscoveryMethods.Add(Name);
                        networkNode.LastDiscoveryMethod = Name;

                        // The same fixed GUID is assigned to every node this listener reports.
                        networkNode.GuidDiscovery = new Guid("d34b01bf-7b2d-4bbd-8542-ef113664395a");
                        networkNode.ManagedUnitType = GetMutSlp();

                        // Published synchronously on the thread running Start.
                        EventDiscoveryNodeDiscovered evt = new EventDiscoveryNodeDiscovered(networkNode, null, stringData);
                        eventRouter.PublishEvent(evt);
                    }
                }
                catch (SocketException ex)
                {
                    tracer.Debug("Start() - socket exception caught,SocketErrorCode : " + ex.SocketErrorCode, ex);

                    // Error code 10060 is the Winsock timed-out code; on it, or on a datagram too long
                    // for the buffer, the loop continues while the state is Started and exits otherwise.
                    if (ex.ErrorCode == (int)SocketError.TimedOut || ex.SocketErrorCode == SocketError.MessageSize) // timeout waiting for response, or datagram dropped
                    {
                        // Check if listener stopped
                        if (state != ListenerState.Started)
                        {
                            tracer.Debug("Start() - Listener stopped or error", ex);
                            break;
                        }

                        continue;
                    }
                    
                    // Any other socket error, including the one raised when the socket is closed
                    // under a blocked ReceiveFrom, waits in half-second steps until the state is
                    // Stopped or 10 minutes pass, then leaves the loop. A state of Error therefore
                    // holds Start for the full 10 minutes.
                    DateTime dtSleep1 = DateTime.Now;

                    tracer.Debug("Start() - SlpMulticastListener: Sleep 10 minutes if Listener is NOT stopped.");
                    while (state != ListenerState.Stopped)
                    {
                        System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500)); // sleep half seconds
                        if ((DateTime.Now - dtSleep1) > TimeSpan.FromMinutes(10))
                        {
                            break;
                        }
                    }

                    tracer.Debug("Start() - Listener Stopped or TimeSpan of 10mins exceeded", ex);
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // Another thread changed the state and closed the socket after the state check.
                    return;
                }
            }
        }

        /// <summary>
        /// Get's the multicast socket
        /// </summary>
        private Socket GetSocket()
        {
            // Binds to port 427 on all interfaces, joins the SLP multicast group, then sets the
            // receive buffer; the same socket is reused for every attempt.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ip427 = new IPEndPoint(System.Net.IPAddress.Any, 427);
            int retries = 0;

            while (true)
            {
                try
                {
                    if (state != ListenerState.Started)
                    {
                        tracer.Debug("GetSocket() - Listener stopped or error");
                        break;
                    }

                    retries++;
                    // Once SLP listener starts, it always join 427 port with multicesting address. AND ... start listening either receive or not.
                    socket.Bind(ip427);

                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.0.1.60")));
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBuffer);
                    break;
                }
                catch (SocketException e)
                {
                    tracer.Warning("GetSocket() - An error occurred binding the socket,SocketErrorCode : " + e.SocketErrorCode ,e);
                    // The counter rises before each bind, so the fifth failure throws; earlier
                    // failures wait one second and retry, giving attempts at about 0, 1, 2, 3 and
                    // 4 seconds.
                    if (retries >= 5)
                    {
                        socket.Close();
                        throw new DiscoveryException("GetSocket() - An error occurred binding the socket", e);
                    }                    
                }

                // If the state leaves Started, the socket is returned as is.
                if (state != ListenerState.Started)
                {
                    tracer.Debug("GetSocket() - Listener stopped or error");
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            }

            return socket;
        }

        /// <summary>
        /// GetSocketForClose
        /// </summary>
        private Socket GetSocketForClose()
        {
            // A short-lived sender that joins the same group with a 750 ms send timeout. Setup
            // errors are only logged, so the socket is returned even if partly set up.
            Socket tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ipAny = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                // The IPAddress.Any and Port 0 let the OS automatically allocate
                tempSocket.Bind(ipAny);
                tempSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.0.1.60")));
                tempSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000 - 250);
            }
            catch (SocketException e)
            {
                tracer.Error("GetSocketForClose() - SocketException caught,SocketErrorCode : " + e.SocketErrorCode, e);
            }

            return tempSocket;
        }

        /// <summary>
        /// Call close on the local socket to begin the shutdown sequence.
        /// </summary>
        internal void SendSocketForClose() 
        {
            // Get the socket to close
            Socket temp427Socket = GetSocketForClose();
            if (temp427Socket == null)
                return;

            // The "#" datagram goes to this host's own IPv4 address on port 427, so a ReceiveFrom
            // blocked on the listener socket returns and sees the new state.
            IPAddress myIpaddr = IPV4AddressResolver.GetLocalIPv4Address();
            IPEndPoint endPoint = new IPEndPoint(myIpaddr, 427);

            EndPoint svrEp = endPoint;

            // Get the data                            
            byte[] msg = null;
            ASCIIEncoding encoding = new ASCIIEncoding();
            msg = encoding.GetBytes("#");

            try
            {
                temp427Socket.SendTo(msg, svrEp);
            }
            catch (SocketException e)
            {
                tracer.Error("SendSocketForClose() - SocketException caught,SocketErrorCode : " + e.SocketErrorCode, e);
            }
            finally
            {
                // The temporary socket is always closed, whether or not the send succeeded.
                if (temp427Socket != null)
                {
                    temp427Socket.Close();
                    temp427Socket = null;
                }
            }
        }

        /// <summary>
        /// Under the static lock, it returns if there is no socket; otherwise it sends the wake
        /// datagram, then closes and clears the socket, so a second call does nothing.
        /// </summary>
        private void CloseSocket()
        {
            lock (lockObj)
            {
                if (socket == null)
                    return;

                SendSocketForClose();

                socket.Close();
                socket = null;
            }
            
        }

        private Type GetMutSlp()
        {
            // Caches the Type on first use and returns the same object after that.
            if (mutSlp == null)
            {
                mutSlp = typeof(MuiID);
            }
            return mutSlp;
        }
        #endregion // IListener Implementation

        #endregion // Methods
    }
}
