/*
 * Implements the IP variant of CFComOpen. FTP_ConnectOpen opens a TCP connection within 5 seconds
 * and reads the router's greeting. It keeps the connection only when the greeting starts with
 * ROUTER_GREETING and carries a parsable version not below MinVersion. Commands go out through
 * SendCommand and answers come back through ReadAnswer or ReadAnswerByte on the same stream, while
 * file transfers build separate FtpWebRequest calls to the same server. Sends, reads, transfers
 * and a successful open refresh m_dateOfLastUse, which the optional one-second timer compares with
 * CLOSE_AUTOMATIC_SECONDS to close an idle link.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FCom
{
    /// <summary>
    /// IP link to a nova292 device: a TCP connection to its message router (m_strServerName:m_iPort)
    /// for commands and telegrams, and its FTP server (same address, user m_strUserName) for files.
    /// </summary>
    public class CFComIPOpen : CFComOpen
    {
        private const int CLOSE_AUTOMATIC_SECONDS = 60;
        private const string ROUTER_GREETING = "MESSAGE ROUTER VERSION";

        public string m_strServerName = "";
        public uint m_iPort;
        public string m_strUserName = "";
        public string m_strPasswort = "";
        // Closes the router link after CLOSE_AUTOMATIC_SECONDS without use.
        public bool CloseAutomatic;
        // The lowest router version accepted (a.b.c.d); empty accepts any.
        public string MinVersion = "";

        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private Timer m_CloseTimer;

        public CFComIPOpen(Guid guidAsNet)
            : base(guidAsNet)
        {
        }

        public override enumOpenType OpenType { get { return enumOpenType.ip; } }
        public override int ConnectOpen() { return FTP_ConnectOpen(); }
        public override void ConnectClose() { FTP_ConnectCloseDirekt(); }
        public override bool IsConnected() { return Is_FTP_Connect(); }

        // Opens the router link and checks its greeting against MinVersion: 0 when open, -1 when
        // m_iPort is 0 (no router), 1 when unreachable, 2 for an unknown or older router.
        public int FTP_ConnectOpen()
        {
            // Closing first drops any earlier client and timer, so opening twice never leaves two
            // connections or timers running.
            FTP_ConnectCloseDirekt();
            m_strErrorText = "";
            if (m_iPort == 0)
            {
                m_strErrorText = "No router port";
                return -1;
            }
            try
            {
                m_Client = new TcpClient();
                // Wait(5000) bounds the connect time; a timeout is raised as a SocketException so
                // the catch below handles it like any other failure.
                if (!m_Client.ConnectAsync(m_strServerName, (int)m_iPort).Wait(5000))
                    throw new SocketException((int)SocketError.TimedOut);
                m_Stream = m_Client.GetStream();
            }
            catch (Exception e)
            {
                // Wait wraps connect errors in an AggregateException, so the inner exception
                // carries the meaningful message.
                m_strErrorText = (e.InnerException ?? e).Message;
                FTP_ConnectCloseDirekt();
                return 1;
            }
            // When no greeting arrives within 5 seconds ReadAnswer gives an empty string, which
            // fails the prefix test and yields 2.
            string strGreeting = ReadAnswer(5).Trim();
            if (!strGreeting.StartsWith(ROUTER_GREETING))
            {
                m_strErrorText = "No message router: " + strGreeting;
                FTP_ConnectCloseDirekt();
                return 2;
            }
            string strVersion = strGreeting.Substring(ROUTER_GREETING.Length).Trim();
            Version version, minVersion;
            if (!Version.TryParse(strVersion, out version)
                || (!string.IsNullOrEmpty(MinVersion) && Version.TryParse(MinVersion, out minVersion) && version < minVersion))
            {
                m_strErrorText = "Router version " + strVersion + " is older than " + MinVersion;
                FTP_ConnectCloseDirekt();
                return 2;
            }
            ResetDateOfLastUse();
            if (CloseAutomatic)
                m_CloseTimer = new Timer(CloseWhenUnused, null, 1000, 1000);
            return 0;
        }

        private void CloseWhenUnused(object state)
        {
            // Because every send, read and FTP transfer refreshes m_dateOfLastUse, only more than
            // 60 seconds without use closes the link.
            if ((DateTime.Now - m_dateOfLastUse).TotalSeconds > CLOSE_AUTOMATIC_SECONDS)
                FTP_ConnectCloseDirekt();
        }

        public bool Is_FTP_Connect()
        {
            // Connected reflects the last socket operation, so a peer that dropped silently can
            // still show true until a read or write fails.
            return m_Client != null && m_Client.Connected;
        }

        public void FTP_ConnectCloseDirekt()
        {
            // Each step checks for null and clears its field, so repeated calls, including one
            // from the timer callback, do nothing further once closed.
            if (m_CloseTimer != null)
                m_CloseTimer.Dispose();
            m_CloseTimer = null;
            if (m_Client != null)
                m_Client.Close();
            m_Client = null;
            m_Stream = null;
        }

        public int SendCommand(string strCommand)
        {
            // Encoding.ASCII turns any character outside ASCII into '?'.
            return SendCommand(Encoding.ASCII.GetBytes(strCommand));
        }

        // Sends the bytes to the router: 0, or 1 with the error text.
        public int SendCommand(byte[] data)
        {
            ResetDateOfLastUse();
            try
            {
                // Without an open link m_Stream is null, and the resulting exception is reported
                // as 1 like any write error.
                m_Stream.Write(data, 0, data.Length);
                return 0;
            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                return 1;
            }
        }

        // Waits up to iSeconds for the router's answer and returns what came; empty when nothing came.
        public string ReadAnswer(int iSeconds)
        {
            byte[] buffer = new byte[4096];
            int iRead = ReadAnswerByte(iSeconds, buffer);
            return iRead > 0 ? Encoding.ASCII.GetString(buffer, 0, iRead) : "";
        }

        // Waits up to iSeconds for the router's answer and reads what is there into buffer:
        // the number of bytes, or -1 when nothing came or the link failed.
        public int ReadAnswerByte(int iSeconds, byte[] buffer)
        {
            ResetDateOfLastUse();
            try
            {
                int tickCount1 = Environment.TickCount;
                // Polls every 10 ms until data is waiting or iSeconds have passed; with iSeconds 0
                // it returns -1 at once when nothing is waiting.
                while (!m_Stream.DataAvailable)
                {
                    if (Environment.TickCount - tickCount1 >= iSeconds * 1000)
                    {
                        m_strErrorText = "No answer from " + m_strServerName;
                        return -1;
                    }
                    Thread.Sleep(10);
                }
                Thread.Sleep(50);       // let the rest of the answer arrive
                int iRead = 0;
                // Takes only what has arrived by now, up to buffer.Length; anything beyond that or
                // arriving later stays in the stream for the next read.
                while (m_Stream.DataAvailable && iRead < buffer.Length)
                    iRead += m_Stream.Read(buffer, iRead, buffer.Length - iRead);
                return iRead;
            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                return -1;
            }
        }

        private FtpWebRequest FtpRequest(string strRemote, string strMethod)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + m_strServerName + "/" + strRemote.TrimStart('/'));
            request.Method = strMethod;
            request.Credentials = new NetworkCredential(m_strUserName, m_strPasswort);
            // Passive mode without a kept-alive control connection: each request opens and closes
            // its own FTP session, with a 10-second timeout.
            request.UsePassive = true;
            request.KeepAlive = false;
            request.Timeout = 10000;
            return request;
        }

        // Runs one FTP request: 0, or 1 with the error text.
        private int FtpTransfer(FtpWebRequest request, Action<FtpWebRequest> transfer)
        {
            ResetDateOfLastUse();
            try
            {
                // Exceptions from the lambda, such as a WebException for an FTP error or an IO
                // error on the local file, become return code 1.
                transfer(request);
                return 0;
            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                return 1;
            }
        }

        public int FTP_FileRead(string strRemote, string strLocal)
        {
            return FtpTransfer(FtpRequest(strRemote, WebRequestMethods.Ftp.DownloadFile), request =>
            {
                // File.Create overwrites an existing local file of the same name.
                using (WebResponse response = request.GetResponse())
                using (Stream source = response.GetResponseStream())
                using (FileStream target = File.Create(strLocal))
                    source.CopyTo(target);
            });
        }

        public int FTP_FileSendASCII(string strLocal, string strRemote)
        {
            FtpWebRequest ftp = FtpRequest(strRemote, WebRequestMethods.Ftp.UploadFile);
            // ASCII mode lets the server convert line endings of the uploaded text.
            ftp.UseBinary = false;
            return FtpTransfer(ftp, request =>
            {
                byte[] data = File.ReadAllBytes(strLocal);
                using (Stream target = request.GetRequestStream())
                    target.Write(data, 0, data.Length);
                // Fetching the response completes the upload and closing it releases the
                // connection.
                request.GetResponse().Close();
            });
        }

        public int FTP_FileRemove(string strRemote)
        {
            return FtpTransfer(FtpRequest(strRemote, WebRequestMethods.Ftp.DeleteFile), request => request.GetResponse().Close());
        }

        /// <summary>
        /// Releases the router connection and the timer before the base class disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            FTP_ConnectCloseDirekt();
            base.Dispose(disposing);
        }
    }
}
