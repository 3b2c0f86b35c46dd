using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

///<summary>
///   client-server communication;
///
///   Client attempts to connect to a server and sends and receives  ASCII text;
///   
///   Classes Client and Message are used in multiple applications.
///</summary>
namespace JalmeVex
{   
    public class NetworkClient
    {
        public event ConnectedEventHandler ConnectEvent;
        public event DisconnectedEventHandler DisconnectEvent;
        public event MessageEventHandler MessageEvent;
        public event DebugEventHandler DebugEvent;

        /// <summary>
        /// Value containing whether or not the client is connected
        /// </summary>
        public bool connected;

        //------------- Network stuff ----------------
        /// <summary>
        /// This clients name to be sent over the network
        /// </summary>
        string name;
        /// <summary>
        /// The host to connect to (IP Address or hostname)
        /// </summary>
        string host;
        /// <summary>
        /// The host port
        /// </summary>
        int port;
        /// <summary>
        /// the managed client connection to the host
        /// </summary>
        TcpClient client;
        /// <summary>
        /// the thread this client runs operations on
        /// </summary>
        Thread clientThread;
        /// <summary>
        /// Queue of messages to send to the host
        /// </summary>
        Queue<string> outbox = new Queue<string>();
        /// <summary>
        /// Stream the host network connection
        /// </summary>
        NetworkStream stream;
        bool stopThread; // set to true to end the thread
        //--------------------------------------------
        /// <summary>
        /// Create a new network client with a host and port to connect
        /// </summary>
        /// <param name="name">The clients name that the host will see</param>
        /// <param name="host">The host IP Address or hostname</param>
        /// <param name="port">The host port to connect to</param>
        public NetworkClient(string name, string host = "127.0.0.1", int port = 44444)
        {
            this.name = name;
            this.host = host;
            this.port = port;
        }
        /// <summary>
        ///   Connect this client the host.
        ///   
        ///   Upon connection a ConnectEvent is fired.
        ///   
        ///   <return>true: if connected; false: otherwise</return>
        /// </summary>
        public bool Connect()
        {
            // Try to connect to the server.
            try
            {
                client?.Close();
                client = new TcpClient(host, port);        //try to connect
                stream = client.GetStream();        // get stream for communication with the client
            }
            catch
            {
                // no connection success
                return false;
            }
            // if got here, connection succeeded so tell the world
            connected = true;
            OnConnected(new EventArgs());
            return true;
        }
        protected void OnConnected(EventArgs e)
        {
            if (ConnectEvent != null)
                ConnectEvent(this, e);
        }
        protected void OnDisconnected(EventArgs e)
        {
            if (DisconnectEvent != null)
                DisconnectEvent(this, e);
        }
        protected void OnDebug(MessageEventArgs e)
        {
            if (DebugEvent != null)
                DebugEvent(this, e);
        }
        /// <summary>
        /// Kills the client thread
        /// </summary>
        public void Stop()
        {
            // Setting the flag first lets the loop end after its current pass; closing the client
            // and stream also unblocks a pending Read on the worker thread.
            stopThread = true;
            // Packets still queued, such as a SHOW sent right before quitting, go out before the link closes.
            lock (outbox)
            {
                try
                {
                    while (connected && outbox.Count > 0)
                    {
                        var data = Encoding.ASCII.GetBytes(outbox.Dequeue());
                        stream.Write(data, 0, data.Length);
                    }
                }
                catch {}
            }
            if (client != null)
            {
                client.Close();
            }
            if (stream != null)
            {
                stream.Close();
            }
        }
        public void Start()
        {
            // The whole connect, ping, read and write cycle runs on one background thread, so
            // every event handler is invoked off the Unity main thread.
            ThreadStart thread_start_event_handler = delegate
            {
                // A single Read takes at most 256 bytes, so a packet cut at the buffer edge is kept
                // in pending until the read that brings its '@'.
                byte[] buffer = new byte[256];
                string pending = "";

                while (!stopThread)
                {
                    // If the client isn't connected, try to connect until the connection is
                    //   established.  This allows the client to be started before the host.
                    if (client == null || !client.Connected)
                    {
                        // Retries once per second until the host is up; a DisconnectEvent fires
                        // only on the change from connected to unconnected, not on every failed
                        // attempt.
                        pending = "";
                        if (Connect() == false)
                        {
                            if (connected)
                                OnDisconnected(new EventArgs());
                            connected = false;
                            Thread.Sleep(1000); // pause for a second
                        }
                    }
                    else
                    {
                        // Each pass writes a PING before reading, so a dropped link shows up as a
                        // write failure that clears connected.
                        Ping();
                        if (connected == true)
                        {
                            if (stream.CanRead)
                            {
                                try
                                {
                                    // Read blocks until the host sends something, so outbox
                                    // sending in this pass waits for incoming data.
                                    var bytes_read = stream.Read(buffer, 0, buffer.Length);
                                    // Packets are terminated by '@'; the piece after the final
                                    // '@' is unfinished and waits in pending for the next read.
                                    var packets = (pending + Encoding.ASCII.GetString(buffer, 0, bytes_read)).Split('@');
                                    pending = packets[packets.Length - 1];

                                    // loop through all messages
                                    for (int i = 0; i < packets.Length - 1; i++)
                                    {
                                        if (packets[i].Length > 0)
                                        {
                                            //format every packet and then check if it is null
                                            //split a packet into a client name, a command and a value if it exists
                                            var split = packets[i].Split(';');
                                            // Fields are name;command;value; the sender name at
                                            // index 0 is dropped and a packet with no command is
                                            // ignored.
                                            if (split.Length > 1)
                                            {
                                                if (MessageEvent != null)
                                                {
                                                    var eventArgs = new MessageEventArgs(split[1], "");
                                                    if (split.Length > 2) // this message has a value
                                                        eventArgs.value = split[2];
                                                    OnMessage(eventArgs);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch {}
                            }
                            // Count is read outside the lock here; the loop inside rechecks it
                            // under the lock before each dequeue.
                            if (stream.CanWrite && outbox.Count > 0)
                            {
                                // lock down outbox while sending all packets
                                lock (outbox)
                                {
                                    // loop through entire outbox
                                    while (outbox.Count > 0)
                                    {
                                        // Peek before Dequeue keeps a packet in the outbox when
                                        // its write fails, so it is resent after reconnecting.
                                        var packet = outbox.Peek(); // get the current packet
                                        try
                                        {
                                            var data = Encoding.ASCII.GetBytes(packet);
                                            stream.Write(data, 0, data.Length);
                                            outbox.Dequeue(); // remove message on successful write
                                        }
                                        catch
                                        {
                                            connected = false; // disconnect on write error
                                            OnDisconnected(new EventArgs());
                                            break;
                                        }
                                        // Reached only after a successful write, because the catch
                                        // breaks out of the loop first.
                                        OnDebug(new MessageEventArgs("SENT " + packet));
                                    }
                                }
                            }
                        }

                        // pause for 1/10 of a second
                        Thread.Sleep(100); 
                    } // END CONNECTED
                } // END LOOP
            };

            // Build and start the thread
            clientThread = new Thread(thread_start_event_handler);

            clientThread.Start();
        }

        private void Ping()
        {
            try
            {
                // Uses the same name;command;@ framing as Send, with an empty value field.
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(name + ";PING;@");
                stream.Write(data, 0, data.Length);
            }
            catch
            {
                connected = false;
                OnDisconnected(new EventArgs());
            }
            
        }

        /// <summary>
        /// Send a message to the host
        /// </summary>
        /// <param name="message">A message to the host</param>
        public void Send(string message)
        {
            // @ is used as a terminator for messages since messages can contain carriage returns
            // the message finally looks like (for example): janedoe;MOVE;up;@
            message = name + ";" + message + ";@";
            // Send is called from other threads while the worker drains the same queue, so both
            // sides lock on the outbox.
            lock (outbox)
            {
                outbox.Enqueue(message); // queue message for sending
            }
        }

        private void OnMessage(MessageEventArgs e)
        {
            if (MessageEvent!=null)
                MessageEvent(this, e);
        }

    } // end class Client
} // end namespace
