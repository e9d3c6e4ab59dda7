/*
 * Talks to the device's Linux shell over a 57600 baud, 8N1 serial line to check the link and to
 * read or rewrite the file ip.cfg in /app. TestKomuVerbind has to run first, because it configures
 * and opens the one port that every other method uses. sendBytesToCom writes one byte at a time,
 * and text commands end with a carriage return. writeIPcfg deletes and retypes the file line by
 * line, then reads it back through readIPcfg and compares the lines. It sends reboot only when the
 * read-back matches.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Collections;

namespace Talnodor.novaNet292Konfig
{
	class nova292KonfigCom
	{
		/// <summary>
		/// Only read when TestKomuVerbind reconfigures the port, so changing it has no effect on a
		/// port that is already open until that call runs again.
		/// </summary>
		public String strComPort = "COM1";
		private SerialPort commuPort = new SerialPort();

		public void CloseKomuVerbind()
		{
			commuPort.Close();
		}

		public bool TestKomuVerbind()
		{
			// Closing first lets the settings below be changed, so a repeated test can reopen the
			// port under a new name.
			commuPort.Close();
			commuPort.PortName = strComPort;
			commuPort.BaudRate = 57600;
			commuPort.DataBits = 8;
			commuPort.StopBits = StopBits.One;
			commuPort.Parity = Parity.None;
			// This 1000 ms limit bounds every ReadLine in the class, and the catch blocks below
			// turn its timeout into a fallback.
			commuPort.ReadTimeout = 1000;
			commuPort.WriteTimeout = 5000;
			commuPort.WriteBufferSize = 1024;
			commuPort.ReadBufferSize = 10240;
			commuPort.Handshake = Handshake.None;
			// Lines are split on "\n" alone, so each line read from the device keeps its trailing
			// "\r", which the callers strip.
			commuPort.NewLine = "\n";

			try
			{
				// A port that is missing or already in use makes the test return false instead of
				// throwing.
				commuPort.Open();
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				return false;
			}
			String strSend = " ";
			if (sendBytesToCom(strSend, null))
			{
				try
				{
					// Any line counts as a reply, whatever it contains; no line within 1000 ms
					// fails the test.
					commuPort.ReadLine();
				}
				catch (Exception exceptSerial)
				{
					string strMessage = exceptSerial.ToString();
					return false;
				}
				return true;
			}
			return false;
		}


		/// <summary>
		/// Only one of the two inputs is used, and sendBytes wins when both are given. Text is
		/// ASCII-encoded and followed by a carriage return; raw bytes go out as they are, with no
		/// terminator. Returns false when both are null or when a write throws.
		/// </summary>
		private bool sendBytesToCom(string strSend, byte[] sendBytes)
		{
			if (strSend == null && sendBytes == null)
			{
				return false;
			}

			byte[] bytes = null;
			if (sendBytes == null)
			{
				System.Text.ASCIIEncoding newASCIIEncoding = new System.Text.ASCIIEncoding();
				bytes = newASCIIEncoding.GetBytes(strSend);
			}
			else
			{
				bytes = sendBytes;
			}
			try
			{
				// Sends one byte per write with a 10 ms pause, so "cd /app" (7 bytes) takes at
				// least 70 ms before its terminator.
				for (int j = 0; j < bytes.Length; j++)
				{
					commuPort.Write(bytes, j, 1);
					System.Threading.Thread.Sleep(10);
				}
				if (sendBytes == null)
				{
					// Reuses the first array slot to send the carriage return (ASCII 13). An empty
					// string has no such slot, and the resulting exception returns false.
					bytes[0] = 13;
					commuPort.Write(bytes, 0, 1);
				}
				return true;
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				return false;
			}
		}


		/// <summary>
		/// Changes to /app and drains the echo, then runs cat ip.cfg and collects every line until
		/// an empty line or a read timeout. writeIPcfg skips element 0 of the returned list when it
		/// compares.
		/// </summary>
		public ArrayList readIPcfg()
		{
			String strRead = null;
			System.Collections.ArrayList listIPadress = new ArrayList();

			sendBytesToCom("cd /app", null);

			// A timeout on this first read is not caught here, so it propagates to the caller.
			strRead = commuPort.ReadLine();

			//Warten bis Linux-Ready eintritt
			do
			{
				try
				{
					strRead = commuPort.ReadLine();
				}
				catch (Exception exceptSerial)
				{
					string strMessage = exceptSerial.ToString();
					// After a timeout it takes whatever is buffered; an empty buffer yields an
					// empty string and ends the loop.
					strRead = commuPort.ReadExisting();
				}
			} while (strRead != String.Empty || strRead.CompareTo("#") == 0);


			sendBytesToCom("cat ip.cfg", null);

			try
			{
				int iI = 0;
				do
				{
					// Every line read is added, including the empty one that ends the loop; a
					// timeout stops collection and keeps the lines gathered so far.
					strRead = commuPort.ReadLine();
					listIPadress.Add(strRead);
					iI++;
				} while (strRead.Length > 0);  //Prompter-Erkennung durch leere String
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				strRead = commuPort.ReadExisting();
			}

			return listIPadress;

		}

		/// <summary>
		/// Makes at most two attempts (iMaxCount). Each attempt changes to /app, removes ip.cfg,
		/// runs ee ip.cfg, types each entry, sends the single byte 0x03, sends exit, and then
		/// verifies. If both attempts fail verification it returns false without rebooting.
		/// </summary>
		public bool writeIPcfg(ArrayList strIPconfig)
		{

			byte[] strCTRC = { 0x03 };
			bool bIsOK = true;
			int iMaxCount = 2;
			int iCount = 0;
			try
			{
				do
				{
					bIsOK = true;
					sendBytesToCom("cd /app", null);
					System.Threading.Thread.Sleep(100);
					sendBytesToCom("rm ip.cfg", null);
					System.Threading.Thread.Sleep(100);

					sendBytesToCom("ee ip.cfg", null);
					System.Threading.Thread.Sleep(500);

					foreach (String strIP in strIPconfig)
					{
						sendBytesToCom(strIP, null);
						System.Threading.Thread.Sleep(200);
					}
					sendBytesToCom(null, strCTRC);
					System.Threading.Thread.Sleep(500);
					sendBytesToCom("exit", null);
					System.Threading.Thread.Sleep(100);

					System.Collections.ArrayList listIPcheck = readIPcfg();

					// Starts at 1, so entry n is compared with read-back element n+1 after
					// removing "\r". For example, three written lines need at least four read-back
					// elements, or the attempt fails.
					int j = 1;
					foreach (String strIP in strIPconfig)
					{
						if (j < listIPcheck.Count)
						{
							String strTest = listIPcheck[j].ToString();
							strTest = strTest.Replace("\r", "");
							if (strIP.CompareTo(strTest) != 0)
							{
								bIsOK = false;
							}
							j++;
						}
						else
						{
							bIsOK = false;
						}
					}

					iCount++;

				} while (!bIsOK && iCount < iMaxCount);
				// the device is restarted only with the written configuration read back unchanged
				if (!bIsOK)
					return false;
				// Reached only after a verified write; the send result is not checked before
				// returning true.
				sendBytesToCom("reboot", null);
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				return false;
			}
			return true;
		}


		/// <summary>
		/// Returns one line, or after a timeout whatever is buffered, which may be empty; lines
		/// keep their "\r".
		/// </summary>
		public String ReadMessage()
		{
			String strReturn = String.Empty;
			try
			{
				strReturn = commuPort.ReadLine();
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				strReturn = commuPort.ReadExisting();
			}
			return strReturn;
		}
	}
}
