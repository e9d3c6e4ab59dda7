/*
 * Stand-in for SerialNET, the vendor's virtual COM port driver, which cannot be had here: not the
 * driver, a small replacement with the members that novaVPort calls. A created VPort for COM n is a
 * TCP listener on 127.0.0.1 at port BasePort + n; a program that would open COM n connects there
 * instead. PortStatus tells whether a client is connected, DataFromPort and DataToPort move its bytes
 * (one char per byte). License only holds the key; no vendor licensing is rebuilt.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SerialNET
{
    public class License
    {
        public string LicenseKey { get; set; }
    }

    public class VPort : IDisposable
    {
        public const int BasePort = 40000;

        private TcpListener listener;
        private TcpClient client;
        private readonly object sync = new object();

        public object Parent { get; set; }
        public int Timeout { get; set; }
        public int ComPort { get; set; }
        public int BufferSize { get; set; }

        // Setting it true opens the listener for COM ComPort; false closes it and the client.
        public bool Created
        {
            get { return listener != null; }
            set
            {
                if (value && listener == null)
                {
                    listener = new TcpListener(IPAddress.Loopback, BasePort + ComPort);
                    listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);   // a port made anew at once
                    listener.Start();
                    listener.BeginAcceptTcpClient(Accepted, listener);
                }
                else if (!value && listener != null)
                {
                    listener.Stop();
                    listener = null;
                    Drop();
                }
            }
        }

        private void Accepted(IAsyncResult result)
        {
            TcpListener from = (TcpListener)result.AsyncState;
            try
            {
                TcpClient accepted = from.EndAcceptTcpClient(result);
                lock (sync)
                {
                    Drop();
                    client = accepted;
                }
                from.BeginAcceptTcpClient(Accepted, from);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private void Drop()
        {
            if (client != null)
                client.Close();
            client = null;
        }

        private bool IsOpen()
        {
            lock (sync)
            {
                if (client == null)
                    return false;
                Socket s = client.Client;
                if (s.Poll(0, SelectMode.SelectRead) && s.Available == 0)
                {
                    Drop();
                    return false;
                }
                return true;
            }
        }

        // Whether a program has the port open; waits up to iTimeout ms for one when bWait is set.
        public bool PortStatus(bool bWait, int iTimeout)
        {
            int start = Environment.TickCount;
            while (!IsOpen())
            {
                if (!bWait || Environment.TickCount - start >= iTimeout)
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }

        // The bytes the program wrote (up to iCount, 0 = all there are), waiting up to iTimeout ms for them.
        public string DataFromPort(int iCount, int iTimeout)
        {
            int start = Environment.TickCount;
            lock (sync)
            {
                if (client == null)
                    throw new InvalidOperationException("COM" + ComPort + " is not open");
                while (client.Available == 0 && Environment.TickCount - start < iTimeout)
                    Thread.Sleep(1);
                byte[] data = new byte[iCount > 0 ? Math.Min(iCount, client.Available) : client.Available];
                int read = data.Length > 0 ? client.GetStream().Read(data, 0, data.Length) : 0;
                return Port.ByteArrayToString(data, read);
            }
        }

        // Writes the text's bytes to the program; the number of bytes written.
        public int DataToPort(string strData)
        {
            lock (sync)
            {
                if (client == null)
                    return 0;
                byte[] data = Port.StringToByteArray(strData);
                client.GetStream().Write(data, 0, data.Length);
                return data.Length;
            }
        }

        public void Dispose()
        {
            Created = false;
        }
    }

    public static class Port
    {
        public static byte[] StringToByteArray(string str)
        {
            byte[] data = new byte[str.Length];
            for (int i = 0; i < str.Length; i++)
                data[i] = (byte)str[i];
            return data;
        }

        public static string ByteArrayToString(byte[] data)
        {
            return ByteArrayToString(data, data.Length);
        }

        internal static string ByteArrayToString(byte[] data, int count)
        {
            StringBuilder text = new StringBuilder(count);
            for (int i = 0; i < count; i++)
                text.Append((char)data[i]);
            return text.ToString();
        }
    }
}
