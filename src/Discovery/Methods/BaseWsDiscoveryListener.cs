///
/// Intercepts and interprets discovery requests made via the WS-Discovery specification.
///


using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Schema;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// This class serves as a central location to handle and dispatch
    /// incoming WSDiscovery messages.  The class implements the singleton
    /// pattern.
    /// 
    /// Supported messages are: 
    /// Probe (verify that they are available and see a description of their capabilities. 
    /// Hello (announce their availability and obtain this description)
    /// Bye (announce that they are no longer available).
    /// 
    /// This class utilizes our WorkerThreadPool and spawns one thread per
    /// listen port to watch for WSDiscovery messages.  Each
    /// message is routed to the WorkerThreadPool for handling.
    /// When a thread is done handling the message, it returns to the
    /// WorkerThreadPool.
    /// </summary>
    public class BaseWsDiscoveryListener : IDisposable
    {
        private const int numThreads = 10;
        private static volatile BaseWsDiscoveryListener instance;
        private static object syncRoot = new Object();

        public ITracer Tracer;

        // <port#, <registrator, callback>>
        private Dictionary<int, Dictionary<string, ProcessMessage>> subscriptions;

        private WorkerThreadPool workerThreadPool;

        // This online public property implements a singleton pattern for consumers.
        public static BaseWsDiscoveryListener Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new BaseWsDiscoveryListener();
                    }
                }
                return instance;
            }
        }

        public delegate void ProcessMessage(Byte[] message, IPEndPoint address);

        private List<Thread> listenThreads;

        private BaseWsDiscoveryListener()
        {
            subscriptions = new Dictionary<int, Dictionary<string, ProcessMessage>>();

            workerThreadPool = new WorkerThreadPool(numThreads, "WsDiscoveryListenerThreadPool");

            listenThreads = new List<Thread>();

            Tracer = InstrumentationFactory.CreateTracer(typeof(BaseWsDiscoveryListener));
        }

        /// <summary>
        /// Closes all listener threads.  Prevents applications listening on the port from ever recieving
        /// a message again. 
        /// </summary>
        public void Stop()
        {
            lock (syncRoot)
            {
                // Don't allow any more messages to come in on a port
                foreach (int port in subscriptions.Keys)
                {
                    // loop over the copy of the port before delete
                    foreach (string reg in new List<string>(subscriptions[port].Keys))
                        Unsubscribe(reg, port);
                }
            }

        }

        /// <summary>
        /// Used to remove subscription callbacks
        /// </summary>
        /// <param name="registrator">A unique string identifying the caller.</param>
        /// <param name="port">The port for which a callback is to be removed.</param>
        public void Unsubscribe(string registrator, int port)
        {
            lock (syncRoot)
            {
                if (subscriptions.ContainsKey(port) && subscriptions[port].ContainsKey(registrator))
                {
                    subscriptions[port].Remove(registrator);
                    // last subscriber for this port, send a message to itself to kill the thread
                    if (subscriptions[port].Keys.Count == 0)
                    {
                        SendMulticastMessageForClose(port);
                    }
                }
            }
        }

        /// <summary>
        /// Used to subscribe to WSDiscovery message callbacks.
        /// </summary>
        /// <param name="registrator">
        /// A unique string used to identify the caller.  Developers
        /// are free to choose this string in any way they desire.
        /// </param>
        /// <param name="port">Port to listen for messages on.</param>
        /// <param name="callback">Callback that should be made for any message recieved.</param>
        public void Subscribe(string registrator, int port, ProcessMessage callback)
        {
            lock (syncRoot)
            {
                if (!subscriptions.ContainsKey(port) || subscriptions[port].Keys.Count == 0)
                {
                    if (!subscriptions.ContainsKey(port))
                    {
                        Dictionary<string, ProcessMessage> newPort = new Dictionary<string, ProcessMessage>();
                        subscriptions.Add(port, newPort);
                    }

                    Thread listenThread = new Thread(new ParameterizedThreadStart(Listen));
                    listenThread.Name = "WSDiscoveryListenThread." + port.ToString();
                    listenThread.IsBackground = true; // kill this thread if the app closes
                    // kick off the new thread
                    listenThread.Start(port);
                    listenThreads.Add(listenThread);
                }
               
                // Add or replace this callback function.
                if (!subscriptions[port].ContainsKey(registrator))
                {
                    subscriptions[port].Add(registrator, callback);
                }
                else
                {
                    subscriptions[port][registrator] = callback;
                }
            }
        }

        private void Listen(object obj)
        {
            try
            {
                Int32 port = (Int32)obj;
                
                using (UdpClient listener = new UdpClient( port ))
                {
                    listener.JoinMulticastGroup(WSHelper.MulticastAddress);
                
                    while (true)
                    {
                        // Do not want to hold the lock when we are blocked 
                        // in a socket comm in the Receive call below.
                        // Continue to hold the lock while we gain snapshot
                        // from the globals and check their values.
                        lock (syncRoot)
                        {
                            // break out of the thread loop 
                            if (0 == subscriptions[port].Count)
                            {
                                break;
                            }
                        }
                        try
                        {
                            // Blocking receive call.
                            IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
                            Byte[] message = listener.Receive(ref remoteEndpoint);

                            Tracer.Debug("Listen() - WSDiscovery.{0} received datagram: {1} from: {2}", 
                                        port, Encoding.ASCII.GetString(message), remoteEndpoint.ToString());

                            MessageData data = new MessageData(message, remoteEndpoint, port);

                            this.workerThreadPool.QueueUserWorkItem(HandleMessage, data);
                        }
                        catch ( Exception  )
                        {
                            // Do nothing.
                        }
                    }
                }
                Tracer.Debug("Listen() - Closing listener on port {0}", port);
            }
            catch (Exception e)
            {
                this.Tracer.Error("Listen() - Error opening WsDiscovery Port " + (Int32)obj, e);
            }
        }

        private void HandleMessage(object messageData)
        {
            MessageData data = messageData as MessageData;
            if (data == null)
            {
                return;
            }

            // a copy taken under the lock, as other threads may subscribe or unsubscribe meanwhile
            List<ProcessMessage> callbacks;
            lock (syncRoot)
            {
                callbacks = new List<ProcessMessage>(this.subscriptions[data.Port].Values);
            }

            foreach (ProcessMessage callback in callbacks)
            {
                try
                {
                    callback.Invoke(data.Message, data.Address);
                }
                catch (Exception e)
                {
                    Tracer.Error("HandleMessage() - caught exception in the callback", e);
                }
            }
        }

        public class MessageData
        {
            private Byte[] msg;
            private IPEndPoint address;
            private Int32 port;

            public MessageData(Byte[] message, IPEndPoint address, Int32 listenPort)
            {
                this.msg = message;
                this.address = address;
                this.port = listenPort;
            }

            public Int32 Port
            {
                get { return port; }
                set { port = value; }
            }

            public Byte[] Message
            {
                get { return msg; }
                set { msg = value; }
            }

            public IPEndPoint Address
            {
                get { return address; }
                set { address = value; }
            }
        }


        // This is here only to cause the last listenerthread to wake up 
        // and exit while loop  while( true )
        private void SendMulticastMessageForClose( int port )
        {
            IPEndPoint remoteEndpoint = new IPEndPoint( WSHelper.LocalIPAddress, port );
            ASCIIEncoding asen = new ASCIIEncoding();
            byte[] message = asen.GetBytes("#");

            // Send to local host multicaset address and dest part.
            
            UdpClient sender = null;
            try
            {
                sender = new UdpClient();

                sender.Send(message, message.Length, remoteEndpoint);
            }
            catch (SocketException se)
            {
                Tracer.Debug("SendMulticastMessageForClose() - socket exception caught,SocketErrorCode : " + se.SocketErrorCode, se);
            }
            finally
            {
                if (null != sender)
                {
                    sender.Close();
                    sender = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // close the listener threads and their sockets first
                Stop();

                if (this.workerThreadPool != null)
                {
                    this.workerThreadPool.Dispose();
                    this.workerThreadPool = null;
                }
            }
        }
    }
}
