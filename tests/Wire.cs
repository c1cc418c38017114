/*
 * Starts the standby server once inside the test process and gives tests a small client for it.
 * Port starts the server on first use. Open connects, sends a command and waits for the server's
 * ack byte. Ask, Tell and List then read one reply, wait for the close, or collect acked replies
 * until the end marker. Every message is UTF-32 text, and one socket read is taken as one message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace tests
{
    /// <summary>The standby server started as tasklisten starts it, and a client for its messages.</summary>
    public static class Wire
    {
        /// <summary>
        /// Zero until the first Port read starts the server; from then on it is the listening port
        /// that every test shares.
        /// </summary>
        static int port;
        static readonly object gate = new object();

        public static int Port
        {
            get
            {
                // The lock makes tests that run at the same time start the server only once.
                lock (gate)
                {
                    if (port == 0)
                    {
                        threadt.tasklisten.set_culture();
                        // Points the server's state database at a new temporary file instead of
                        // the one beside the program.
                        threadt.tasklisten.open_state(System.IO.Path.GetTempFileName());
                        // Port 0 lets the system pick a free port, which is then read back from
                        // the listener's endpoint.
                        TcpListener l = threadt.tasklisten.start(IPAddress.Loopback, 0);
                        port = ((IPEndPoint)l.LocalEndpoint).Port;
                    }
                    return port;
                }
            }
        }

        public static TcpClient Open(string command)
        {
            TcpClient c = new TcpClient();
            // Sends each small message at once instead of holding it back, because the server
            // takes one Read as one message.
            c.NoDelay = true;
            c.Connect(IPAddress.Loopback, Port);
            Send(c, command);
            Ack(c);
            return c;
        }

        public static void Send(TcpClient c, string s) { c.Client.Send(Encoding.UTF32.GetBytes(s)); }
        public static void Send(TcpClient c, byte[] b) { c.Client.Send(b); }
        public static void Ack(TcpClient c) { byte[] b = new byte[1]; c.GetStream().Read(b, 0, 1); }
        public static void Back(TcpClient c) { c.Client.Send(new byte[] { 1 }); }

        public static string Read(TcpClient c)
        {
            byte[] b = new byte[10000];
            // One Read is one message of at most 10000 bytes, which is 2500 UTF-32 characters; 0
            // bytes after the server closes gives "".
            int n = c.GetStream().Read(b, 0, b.Length);
            return Encoding.UTF32.GetString(b, 0, n);
        }

        /// <summary>Sends a command, returns the single reply.</summary>
        public static string Ask(string command)
        {
            using (TcpClient c = Open(command)) return Read(c);
        }

        /// <summary>Sends a command and waits until the server has closed the connection.</summary>
        public static void Tell(string command)
        {
            using (TcpClient c = Open(command)) Drain(c);
        }

        public static void Drain(TcpClient c)
        {
            byte[] b = new byte[10000];
            // A Read that gets no data for 20 seconds throws instead of hanging the test.
            c.ReceiveTimeout = 20000;
            while (c.GetStream().Read(b, 0, b.Length) > 0) { }
        }

        /// <summary>Reads replies, acking each, until [*end*].</summary>
        public static List<string> List(string command)
        {
            List<string> r = new List<string>();
            using (TcpClient c = Open(command))
            {
                while (true)
                {
                    string s = Read(c);
                    // An empty string means the server has closed the connection, so the loop also
                    // ends there.
                    if (s == "[*end*]" || s == "") return r;
                    r.Add(s);
                    // The ack byte tells the server to send the next entry.
                    Back(c);
                }
            }
        }
    }
}
