/*
 * Manages one TCP socket to a message router. VPortOpenSocket creates the socket when needed and
 * connects with 10-second send and receive timeouts. It reads the greeting and keeps the
 * connection only when CompareProgVersion finds the router's version equal to or newer than
 * PRG_VERSION_MIN. The send and read methods then use VPortSock directly and return byte counts or
 * -1 on failure. Without a socket, sends return -1 and reads return 0. VPortCloseDirekt shuts down
 * and releases the socket, and bIsTCPconnect is set by a successful open and cleared on close and
 * on several failures.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Talnodor.novaVPort
{
    /// <summary>
    /// TCP communication class
    /// </summary>
    public class novaVPortSocket
    {
        private System.Text.Encoding ASCII = System.Text.Encoding.ASCII;

        private const int PRG_VERSION_PRUEF_STELLEN = 3 ;
        private const int PRG_VERSION_STELLEN = 4;
        private const string PRG_VERSION_MIN = "1.2.0.0";

        private enum enumCompareVersion
        {
            NOVA292_PRG_VERSION_UP_TO_DATE = 0,
            NOVA292_PRG_VERSION_NEWER = 1,
            NOVA292_PRG_VERSION_OLDER = 2,
            NOVA292_PRG_VERSION_ERROR = 3
        };

        public bool bIsTCPconnect = false;
        public bool bTCPconnecting = false;

        public System.Net.Sockets.Socket VPortSock = null; 

         /// <summary>
        /// 连接到nova292
        /// </summary>
        /// <param name="ip_IPAdress">Nova292 IP</param>
        /// <param name="iPort">Nova292 TCP port</param>
        /// <param name="iVersion">for out</param>
        /// <param name="strError">for out</param>
        /// <returns>成功返回0 失败返回-1</returns>
        public int VPortOpenSocket(  System.Net.IPAddress ip_IPAdress , int iPort , ref int iVersion , ref string strError)
        {
            int iAbort = -1;
            int iReceiveLength = 0;

            string strInput = null;
            byte[] KeyBuffer = new byte[2048];
            
            // Each failure path below sets VPortSock to null, so the next call after a failure
            // creates a new socket.
            if (VPortSock == null)
            {
                VPortSock = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, 
                                                          System.Net.Sockets.SocketType.Stream, 
                                                          System.Net.Sockets.ProtocolType.Tcp);
            }

            System.Net.IPEndPoint hostEndPoint = new System.Net.IPEndPoint(ip_IPAdress, iPort);	
            
            // Set options on the socket
            VPortSock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                               System.Net.Sockets.SocketOptionName.SendTimeout, 
                                               10000);
            VPortSock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                               System.Net.Sockets.SocketOptionName.ReceiveTimeout, 
                                               10000);
            try
            {
                 VPortSock.Connect(hostEndPoint);

                 if (VPortSock.Connected == false)
                 {
                     VPortSock = null;
                     iAbort = -1;
                     bIsTCPconnect = false;
                 }
                 else
                 {
                     // A single Receive is taken as the whole greeting; it waits up to the
                     // 10-second receive timeout, and a timeout ends in the SocketException
                     // handler.
                     iReceiveLength = VPortSock.Receive(KeyBuffer, KeyBuffer.Length, System.Net.Sockets.SocketFlags.None);
                     strInput = ASCII.GetString(KeyBuffer, 0, iReceiveLength);
                    
                     if (strInput.StartsWith("MESSAGE ROUTER VERSION"))
                     {
                         Regex reg = new Regex(" ");
                         String[] sRepl = reg.Split(strInput);
                         iVersion = CompareProgVersion(PRG_VERSION_MIN, sRepl[3]);
                         
                         // 0 means an equal and 1 a newer router; 2 (older) and 3 (not four parts)
                         // leave iAbort at -1, so the connection is closed below.
                         if ((iVersion == 1) || (iVersion == 0))
                         {
                             bIsTCPconnect = true;
                             iAbort = 0;
                         }
                     }

                     // The ERROR greeting text is handed to the caller through strError.
                     if (strInput.StartsWith("ERROR"))
                     {
                         strError = strInput;
                         VPortSock.Close();
                         VPortSock = null;
                         iAbort = -1;
                         bIsTCPconnect = false;
                     }
                 }
            }

             catch (System.Net.Sockets.SocketException e)
             {
                 VPortSock.Close();
                 VPortSock = null;
                 iAbort = -1;
                 bIsTCPconnect = false;
                 strError = e.Message.ToString();
             }

             catch (System.Exception e)
             {
                 VPortSock.Close();
                 VPortSock = null;
                 iAbort = -1;
                 bIsTCPconnect = false;
                 strError = e.Message.ToString();
             }

            // An older router or another greeting is refused: its connection is closed, so the
            // next open starts on a new socket.
            if (iAbort != 0 && VPortSock != null)
            {
                VPortSock.Close();
                VPortSock = null;
            }

            return iAbort;
        }

        /// <summary>
        /// 向nova292发送传达内容
        /// </summary>
        /// <param name="Command">传达内容</param>
        /// <param name="strError">for out</param>
        /// <returns>返回发收的字节数</returns>
        public int VPortSendCommand(string Command, ref string strError)
        {
            int iAbort = 0;
            
            if (VPortSock == null)
            {
                iAbort = -1;
                return iAbort;
            }

            try
            { 
                 byte[] MessageBuffer = ASCII.GetBytes(Command);
                 int iSentBytes = VPortSock.Send(MessageBuffer, MessageBuffer.Length, System.Net.Sockets.SocketFlags.None);

                 // A Send that reports 0 bytes counts as failure; otherwise the number of bytes
                 // sent is returned.
                 if (iSentBytes == 0)
                 {
                     iAbort = -1;
                 }
                 else
                 {
                     iAbort = iSentBytes;
                 }
            }

             catch (System.Exception  e)
             {
                 // The socket reference is dropped and bIsTCPconnect cleared, so later sends
                 // return -1 until VPortOpenSocket runs again.
                 VPortSock = null;
                 iAbort = -1;
                 bIsTCPconnect = false;
                 strError = e.Message.ToString();
             }

            return iAbort;
        }
        
        /// <summary>
        /// 向nova292发送指令
        /// </summary>
        /// <param name="data">指令</param>
        /// <param name="strError">for out</param>
        /// <returns>返回发收的字节数</returns>
        public int VPortSendCommand(byte[] data, ref string strError)
        {
            int iAbort = 0;

            if (VPortSock == null)
            {
                return -1;
            }

            try
            {
                // This overload keeps the socket after an exception and returns Send's count as it
                // is, 0 included.
                iAbort = VPortSock.Send(data, data.Length, System.Net.Sockets.SocketFlags.None);
            }

            catch (System.Exception e)
            {
                iAbort = -1;
                strError = e.Message.ToString();
            }

            return iAbort;
        }

        /// <summary>
        /// 接收nova292发过来的指令
        /// </summary>
        /// <param name="data">接收到的字节数组</param>
        /// <param name="strError">for out</param>
        /// <returns>返回发收的字节数</returns>
        public int VPortRead(ref byte[] data , ref string strError)
        {
			int iReadBytes = 0;

			if (VPortSock == null)
			{
				// Returns 0 without a socket, the same value Receive gives when the peer has
				// closed the connection.
				return 0;
			}

			try
			{
				// Receive waits until data arrives, the peer closes (0) or the 10-second receive
				// timeout passes (exception, -1), and fills data from index 0.
				iReadBytes = VPortSock.Receive(data , data.Length , System.Net.Sockets.SocketFlags.None);
            }

			catch (System.Exception e)
			{
				iReadBytes = -1;
                strError = e.Message.ToString();
			}
			
			return iReadBytes;
		}

        /// <summary>
        /// 接收nova292发过来的指令并转换成字符串
        /// </summary>
        /// <param name="strAntwort">接收到的字符串</param>
        /// <returns>返回发收的字节数</returns>
        public int VPortReadStr(ref string strAntwort)
        {
            int iReadBytes = 0;
            byte[] KeyBuffer = new byte[2048];

            if (VPortSock == null)
            {
                return 0;
            }

            try
            {
                iReadBytes = VPortSock.Receive(KeyBuffer, KeyBuffer.Length, System.Net.Sockets.SocketFlags.None);
            
                // strAntwort keeps its previous value when nothing was read; on an exception it
                // receives the error message and the result is -1.
                if (iReadBytes > 0)
                {
                    strAntwort =  ASCII.GetString(KeyBuffer, 0, iReadBytes);
                }
                
            }

			catch (System.Exception e)
			{
				iReadBytes = -1;
                strAntwort = e.Message.ToString();
			}


            return iReadBytes;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <returns>成功返回0</returns>
        public int VPortCloseDirekt()
        {
            if (VPortSock != null)
            {
                try
                {
                    // Shutdown before Close tells the peer that no more data follows in either
                    // direction.
                    VPortSock.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // the peer has already dropped the connection
                }
                VPortSock.Close();
                VPortSock = null;
            }
            // The flag is cleared even when no socket was open, so repeated calls do no harm and
            // always return 0.
            bIsTCPconnect = false;

            return 0;
        }
        
        private static int CompareProgVersion(string sVersionVPort, string sVersionNova292)
        {
            sVersionVPort.Replace(" ", "");
            sVersionNova292.Replace(" ", "");

            Regex reg = new Regex(@"\.");
            // sVersionVPort needs at least three dot-separated parts, as PRG_VERSION_MIN has,
            // since the loop reads indexes 0 to 2.
            String[] sVport = reg.Split(sVersionVPort);
            String[] sNovap = reg.Split(sVersionNova292);

            int iSize = sNovap.Length;

            if (iSize != PRG_VERSION_STELLEN)
            {
                return (int)enumCompareVersion.NOVA292_PRG_VERSION_ERROR;
            }

            int iReturn = 0;
            int i = 0;

            do
            {
                // A non-numeric part makes Convert.ToInt32 throw; inside VPortOpenSocket that
                // lands in the general handler, which closes the socket.
                int iInteger1 = Convert.ToInt32(sVport[i]);
                int iInteger2 = Convert.ToInt32(sNovap[i]);

                if (iInteger1 == iInteger2)
                {
                    iReturn = (int)enumCompareVersion.NOVA292_PRG_VERSION_UP_TO_DATE;
                }

                if (iInteger1 < iInteger2)
                {
                    iReturn = (int)enumCompareVersion.NOVA292_PRG_VERSION_NEWER;
                }

                if (iInteger1 > iInteger2)
                {
                    iReturn = (int)enumCompareVersion.NOVA292_PRG_VERSION_OLDER;
                }

                // The loop stops at the first differing part, so later parts cannot change the
                // result.
                i++;

            } while ((iReturn == (int)enumCompareVersion.NOVA292_PRG_VERSION_UP_TO_DATE) && (i < PRG_VERSION_PRUEF_STELLEN));
            
            return iReturn;
        }

    } // end of class novaVPortSocket
}
