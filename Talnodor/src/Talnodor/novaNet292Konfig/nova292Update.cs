/*
 * Updates a device's firmware through its serial console while a local TFTP server runs. The
 * constructor loads a per-device .def script into the shared static command list and checks that
 * the fixed TFTP address exists on a local interface. It then copies the matching tftpd32 ini and
 * starts the server once per process. When the device is already running, it also opens and tests
 * the serial port. bInitOK reports any failure. StartUpdate runs on a BackgroundWorker and sends
 * each command, reading lines until an OK or error pattern matches, 30 s pass in silence, or the
 * worker is cancelled. Progress codes 0, 1, 2, 3 and 10 go through ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;

namespace Talnodor.novaNet292Konfig
{
	class nova292Update
	{
		/// <summary>
		/// Both fields are static. The server started by one instance therefore stays in use for
		/// later ones, and each constructor clears and refills the one command list that
		/// StartUpdate iterates.
		/// </summary>
		private static nova292TFTP prgTFTPserver = new nova292TFTP();
		private static  List<sendBefehl> LiSendBef = new List<sendBefehl>();

		private const String TFTP_FILE = "Tools\\tftpd32.exe";
		private const String TFTP_IP_ADRESS = "192.168.10.01";

		private ListBox TraceCom;
		private SerialPort commuPort = new SerialPort();
		private bool bFTPopen;
		/// <summary>
		/// Set by the constructor, then overwritten for every command inside StartUpdate.
		/// </summary>
		private bool bSendBefehl = true;
		public bool bInitOK = true;
		public bool bUpdateCancel = false;
		private UpdateDevStatus UpdStatus = UpdateDevStatus.IsRunning;

		#region Konzstruktor
		public nova292Update(
			ListBox ListBoxTraceCom, 
			String strComPort, 
			UpdateDevStatus enumRuning,
			UpdateDeviceType UpdDevice,
			System.Resources.ResourceManager rm)
		{
			// Cleared first so that commands from an earlier instance are not kept.
			LiSendBef.Clear();
			if (!readUpdateFile(LiSendBef, UpdDevice, rm))
			{
				bInitOK = false;
				return;
			}

			UpdStatus = enumRuning;

			TraceCom = ListBoxTraceCom;

			commuPort.Close();
			commuPort.PortName = strComPort;
			commuPort.BaudRate = 57600;
			commuPort.DataBits = 8;
			commuPort.StopBits = StopBits.One;
			commuPort.Parity = Parity.None;
			commuPort.ReadTimeout = 1000;
			commuPort.WriteTimeout = 5000;
			commuPort.WriteBufferSize = 1024;
			commuPort.ReadBufferSize = 10240;
			commuPort.Handshake = Handshake.None;
			commuPort.NewLine = "\n";

			int iFindDoubleIP = 0;

			// Network check, ini copy and server start happen only when no server has been started
			// yet; otherwise the running one is reused and iFindDoubleIP stays 0.
			if (!prgTFTPserver.isFtpStartet)
			{
				nova292Network IPtest = new nova292Network();
				IPtest.IPAdress = System.Net.IPAddress.Parse(TFTP_IP_ADRESS);
				if (!IPtest.IfExistIP(ref iFindDoubleIP))
				{
					String strMessageIP = String.Format(rm.GetString("IDS_ERROR_IP_ADRESS"), IPtest.IPAdress.ToString());
					MessageBox.Show(strMessageIP, rm.GetString("IDS_ERROR_IP_TITEL"));
					bInitOK = false;
					return;
				}
				String strFile = null;

				switch (UpdDevice)
				{
					case UpdateDeviceType.noDevice:
						strFile = "nova292_tftpd32.ini";
						break;
					case UpdateDeviceType.nova292:
						strFile = "nova292_tftpd32.ini";
						break;
					case UpdateDeviceType.nova250Color:
						strFile = "nova250Color_tftpd32.ini";
						break;
					case UpdateDeviceType.nova250Mono:
						strFile = "nova250Mono_tftpd32.ini";
						break;
					default:
						strFile = "nova292_tftpd32.ini";
						break;
				}
				try
				{
					File.Copy(strFile, "Tools\\tftpd32.ini", true);
				}
				catch (Exception except)
				{
					except.ToString();
					String strMessageFNF = String.Format(rm.GetString("IDS_ERROR_FILE_NOT_FOUND"), strFile);
					MessageBox.Show(strMessageFNF, rm.GetString("IDS_ERROR_TITEL_FILE"));
					
					bInitOK = false;
					return;
				}
				prgTFTPserver.strPath = TFTP_FILE;
				bFTPopen = prgTFTPserver.TftpOpen();
			}
			else
			{
				bFTPopen = prgTFTPserver.isFtpStartet;
			}
			// A non-zero count means other unicast addresses came before the TFTP address; the
			// message is informational and initialisation continues.
			if (iFindDoubleIP > 0)
			{
				MessageBox.Show(rm.GetString("IDS_TEXT_MULTI_IP_MESSAGE"), rm.GetString("IDS_TEXT_MULTI_IP_TITLE"));
			}
			if (!bFTPopen)
			{
				String strMessageFNF = String.Format(rm.GetString("IDS_ERROR_FILE_NOT_FOUND"), prgTFTPserver.strPath);
				MessageBox.Show(strMessageFNF, rm.GetString("IDS_ERROR_TITEL_FILE"));
				commuPort.Close();
				bInitOK = false;
				return;
			}

			// Only IsRunning opens and tests the port here. For PowerON the port stays closed and
			// StartUpdate opens it, and bSendBefehl starts as false.
			if (enumRuning == UpdateDevStatus.IsRunning)
			{
				if (!commuPort.IsOpen)
				{
					try
					{
						commuPort.Open();
					}
					catch (Exception except)
					{
						MessageBox.Show(except.Message, rm.GetString("IDS_ERROR_TITEL_COM"));
						commuPort.Close();
						bInitOK = false;
						return;
					}
				}
				if (!TestKomuCom(commuPort))
				{
					MessageBox.Show(rm.GetString("IDS_ERROR_COM_READ"), rm.GetString("IDS_ERROR_TITEL_COM"));
					commuPort.Close();
					bInitOK = false;
					return;
				}
				bSendBefehl = true;
			}
			else if (enumRuning == UpdateDevStatus.PowerON)
			{
				bSendBefehl = false;
			}
		}
		#endregion

		/// <summary>
		/// Reads the script after lowercasing each line. Lines starting with "**" and lines without
		/// "=" are skipped, and only the text between the first and second "=" is used as the
		/// value. Each sendcommand starts a new step, and answer and wait lines attach to the most
		/// recent step; any that come before the first sendcommand are discarded. For example,
		/// "sendcommand=ls" followed by "answerok=#" gives one step with one exact-match check on
		/// "#". Returns false with a message when the file cannot be read or holds no step.
		/// </summary>
		private bool readUpdateFile(List<sendBefehl> LiSendBef, UpdateDeviceType UpdDevice, System.Resources.ResourceManager rm)
		{
			String strFileName = null;
			Regex regexSplit = new Regex("=");

			try
			{
				switch (UpdDevice)
				{
					case UpdateDeviceType.noDevice:
						strFileName = "UpdateNova292.def";
						break;
					case UpdateDeviceType.nova292:
						strFileName = "UpdateNova292.def";
						break;
					case UpdateDeviceType.nova250Color:
						strFileName = "UpdateNova250Color.def";
						break;
					case UpdateDeviceType.nova250Mono:
						strFileName = "UpdateNova250Mono.def";
						break;
					default:
						strFileName = "UpdateNova292.def";
						break;
				}
				StreamReader streamFileReader = new StreamReader(strFileName);
				try
				{
					String strLine;
					bool isFirst = true;
					bool bReboot = true;
					bool bRunning = true;

					List<BefPruef> listBefOK = new List<BefPruef>();
					sendBefehl oneBef = null;

					while ((strLine = streamFileReader.ReadLine()) != null)
					{
						strLine = strLine.ToLower();
						if (!strLine.StartsWith("**"))
						{
							string[] strSplit = regexSplit.Split(strLine);
							if (strSplit.Length >= 2)
							{
								// sendreboot and sendrunning set flags for every sendcommand that
								// follows; only the value 1 gives true, and anything else,
								// including non-numbers, gives false.
								if (strLine.StartsWith("sendreboot"))
								{
									int iNR = 0;
									try
									{
										iNR = Convert.ToInt32(strSplit[1].Trim());
									}
									catch (Exception except)
									{
										except.ToString();
									}
									if (iNR == 1)
									{
										bReboot = true;
									}
									else
									{
										bReboot = false;
									}
								}
								if (strLine.StartsWith("sendrunning"))
								{
									int iNR = 0;
									try
									{
										iNR = Convert.ToInt32(strSplit[1].Trim());
									}
									catch (Exception except)
									{
										except.ToString();
									}
									if (iNR == 1)
									{
										bRunning = true;
									}
									else
									{
										bRunning = false;
									}
								}
								if (strLine.StartsWith("waitfornextcommand"))
								{
									BefPruef befOK = new BefPruef();
									befOK.pruefArt = TestAntwortArt.Antw_OK_Wait;
									befOK.pruefString = strSplit[1].Trim();
									listBefOK.Add(befOK);
								}
								else if (strLine.StartsWith("sendcommand"))
								{
									if (!isFirst)
									{
										oneBef.listBefOK = listBefOK;
										LiSendBef.Add(oneBef);
									}
									oneBef = new sendBefehl();
									listBefOK = new List<BefPruef>();
									oneBef.strSendBefehl = strSplit[1].Trim();
									oneBef.bSendStartet = bReboot;
									oneBef.bSendRunning = bRunning;
									isFirst = false;
								}
								else if (strLine.StartsWith("answerokstartswith"))
								{
									BefPruef befOK = new BefPruef();
									befOK.pruefArt = TestAntwortArt.Antw_OK_Start;
									befOK.pruefString = strSplit[1].Trim();
									listBefOK.Add(befOK);
								}
								else if (strLine.StartsWith("answerokcontains"))
								{
									BefPruef befOK = new BefPruef();
									befOK.pruefArt = TestAntwortArt.Antw_OK_Contains;
									befOK.pruefString = strSplit[1].Trim();
									listBefOK.Add(befOK);
								}
								else if (strLine.StartsWith("answerok"))
								{
									BefPruef befOK = new BefPruef();
									befOK.pruefArt = TestAntwortArt.Antw_OK_all;
									befOK.pruefString = strSplit[1].Trim();
									listBefOK.Add(befOK);
								}
								else if (strLine.StartsWith("answererrstartswith"))
								{
									BefPruef befErr = new BefPruef();
									befErr.pruefArt = TestAntwortArt.Antw_ERR_Start;
									befErr.pruefString = strSplit[1].Trim();
									listBefOK.Add(befErr);
								}
								else if (strLine.StartsWith("answererrcontains"))
								{
									BefPruef befErr = new BefPruef();
									befErr.pruefArt = TestAntwortArt.Antw_ERR_Contains;
									befErr.pruefString = strSplit[1].Trim();
									listBefOK.Add(befErr);
								}
								else if (strLine.StartsWith("answererr"))
								{
									BefPruef befErr = new BefPruef();
									befErr.pruefArt = TestAntwortArt.Antw_ERR_all;
									befErr.pruefString = strSplit[1].Trim();
									listBefOK.Add(befErr);
								}
							}
						}
					}
					// The last step has no following sendcommand to store it, so it is added here.
					if (oneBef != null)
					{
						oneBef.listBefOK = listBefOK;
						LiSendBef.Add(oneBef);
					}
				}
				finally
				{
					if (streamFileReader != null)
					{
						streamFileReader.Dispose();
					}
				}
			}
			catch (Exception except)
			{
				except.ToString();
				String strMessageFNF = String.Format(rm.GetString("IDS_ERROR_FILE_NOT_FOUND"), strFileName);
				MessageBox.Show(strMessageFNF, rm.GetString("IDS_ERROR_TITEL_FILE"));

				return false;
			}
			if (LiSendBef.Count < 1)
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_DEFFILE_EMTY"), rm.GetString("IDS_ERROR_TITEL_FILE"));
				return false;
			}
			return true;
		}

		// ================================= senden/empfangen Komunicaton =================================

		private bool TestKomuCom(SerialPort commuPort)
		{
			// Sends a space plus carriage return; any reply line within the 1000 ms read timeout
			// counts as a working link.
			String strSend = " ";
			if (sendBytesToCom(strSend, commuPort))
			{
				try
				{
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
		/// Always appends a carriage return after the text. ASCIIEncoding turns characters outside
		/// ASCII into "?".
		/// </summary>
		private bool sendBytesToCom(string strSend, SerialPort commuPort)
		{
			System.Text.ASCIIEncoding newASCIIEncoding = new System.Text.ASCIIEncoding();
			byte[] bytes = newASCIIEncoding.GetBytes(strSend);
			try
			{
				for (int j = 0; j < bytes.Length; j++)
				{
					commuPort.Write(bytes, j, 1);
					Thread.Sleep(10);
				}
				// Overwrites the first element of the buffer already sent to transmit the carriage
				// return.
				bytes[0] = 13;
				commuPort.Write(bytes, 0, 1);
				return true;
			}
			catch (Exception exceptSerial)
			{
				string strMessage = exceptSerial.ToString();
				return false;
			}
		}

		

		/// <summary>
		/// Cleans output lines of "flash" commands: it removes "\r", tab, backslash, "|", "-" and
		/// "/", then turns every byte below 32 or above 125 into a space, except 0, and trims. For
		/// example, "\r|50%\t" becomes "50%"; "~" (126) becomes a space.
		/// </summary>
		private string showString(string von292)
		{
			System.Text.ASCIIEncoding newASCIIEncoding = new System.Text.ASCIIEncoding();
			String strRead = von292;
			if (strRead.Length > 0)
			{
				strRead.Normalize();
				strRead = strRead.Replace("\r", "");
				strRead = strRead.Replace("\t", "");
				strRead = strRead.Replace("\\", "");
				strRead = strRead.Replace("|", "");
				strRead = strRead.Replace("-", "");
				strRead = strRead.Replace("/", "");

				byte[] bytes = newASCIIEncoding.GetBytes(strRead);
				for (int j = 0; j < bytes.Length; j++)
				{
					if (bytes[j] < 32 || bytes[j] > 125)
					{
						if (bytes[j] != 0)
						bytes[j] = 32;
					}
				}
				strRead = newASCIIEncoding.GetString(bytes);
				strRead = strRead.Trim();
			}
			return strRead;
		}



		// ================================== Backgroundworker =================================
		internal void StartUpdate(
			System.Resources.ResourceManager rm,
			System.ComponentModel.BackgroundWorker worker,
			System.ComponentModel.DoWorkEventArgs WorkEvent)
		{
			// startTime is the reference for the 30-second silence limit; it is reset on each send
			// and each successful ReadLine.
			DateTime startTime = DateTime.Now;
			bool isOK = false;
			bool hasError = false;
			// ReadExisting can return several lines at once, so each read is split on "\n" and
			// checked line by line.
			Regex regexSplit = new Regex("\n");
			
			if (!commuPort.IsOpen)
			{
				// If opening fails here, before the try, the exception leaves the method and
				// nothing, not even END, is reported.
				commuPort.Open();
			}
			try
			{
				List<BefPruef> BefOK = new List<BefPruef>();
				foreach (sendBefehl sendBef in LiSendBef)
				{
				

					isOK = false;
					hasError = false;
					String strBefehl = sendBef.strSendBefehl;
					String strRead = null;
					bSendBefehl = false;

					bool bUnicode = strBefehl.Contains("flash");

					// A command is sent only if its flag matches the current state: bSendRunning
					// for IsRunning, bSendStartet for PowerON. Otherwise it is skipped along with
					// its checks and waits.
					if (UpdStatus == UpdateDevStatus.IsRunning && sendBef.bSendRunning)
					{
						bSendBefehl = true;
					}
					if (UpdStatus == UpdateDevStatus.PowerON)
					{
						if (sendBef.bSendStartet)
						{
							bSendBefehl = true;
						}
					}
					if (bSendBefehl)
					{
						// The literal command "null" sends nothing but still reads lines and
						// applies the command's answer checks.
						if (strBefehl.CompareTo("null") != 0)
						{
							// Pauses 250 ms before sending; bUpdateCancel shortens the pause but
							// does not stop the send.
							for (int i = 0; i < 5; i++)
							{
								Thread.Sleep(50);
								if (bUpdateCancel)
								{
									break;
								}
							}
							startTime = DateTime.Now;
							sendBytesToCom(strBefehl, commuPort);
						}
						else
						{
							bSendBefehl = false;
							startTime = DateTime.Now;
							Thread.Sleep(100);
						}

						// Loops until an OK pattern matches, an error pattern matches, the silence
						// limit is hit, or the worker is cancelled. A step with no OK patterns can
						// only end by error, timeout or cancel, and each of those stops the whole
						// update.
						do  // BackgreoundWordker Hauptschleife ............................
						{
						

							try
							{
								strRead = commuPort.ReadLine();
								// Only a complete line resets the timer; partial data taken by
								// ReadExisting after a timeout does not.
								startTime = DateTime.Now;
							}
							catch (Exception exceptSerial)
							{
								string strMessage = exceptSerial.ToString();
								strRead = commuPort.ReadExisting();
							}
							if (bUnicode)
							{
								strRead = showString(strRead);
							}
							else
							{
								strRead = strRead.Replace("\r", "");
								strRead = strRead.Replace("\t", "");
							}
							if (strRead.Length > 0)
							{
								String[] allLines = regexSplit.Split(strRead);
								foreach (string word in allLines)
								{
									strRead = word;
									if (strRead.Length == 0)
									{
										continue;
									}
									// Each line is reported before lowercasing, so the display
									// keeps the original case, while the checks compare lowercase
									// text with the lowercased script values.
									worker.ReportProgress(0, strRead);

									strRead = strRead.ToLower();
									BefOK = sendBef.listBefOK;
									// Every pattern is tested, so one line can set both isOK and
									// hasError; the error wins, because it is checked first below.
									for (int i = 0; i < BefOK.Count; i++)
									{
										String strTest = BefOK[i].pruefString;

										if (BefOK[i].pruefArt == TestAntwortArt.Antw_OK_all)
										{
											if (strRead.CompareTo(strTest) == 0)
											{
												isOK = true;
											}
										}

										if (BefOK[i].pruefArt == TestAntwortArt.Antw_OK_Start)
										{
											if (strRead.StartsWith(strTest))
											{
												isOK = true;
											}
										}

										if (BefOK[i].pruefArt == TestAntwortArt.Antw_OK_Contains)
										{
											if (strRead.Contains(strTest))
											{
												isOK = true;
											}
										}

										if (BefOK[i].pruefArt == TestAntwortArt.Antw_ERR_all)
										{
											if (strRead.CompareTo(strTest) == 0)
											{
												hasError = true;
											}
										}


										if (BefOK[i].pruefArt == TestAntwortArt.Antw_ERR_Start)
										{
											if (strRead.StartsWith(strTest))
											{
												hasError = true;
											}
										}

										if (BefOK[i].pruefArt == TestAntwortArt.Antw_ERR_Contains)
										{
											if (strRead.Contains(strTest))
											{
												hasError = true;
											}
										}
									}
								}
							}
							DateTime endTime = DateTime.Now;
							TimeSpan diff = endTime.Subtract(startTime);
							// More than 30 s since the last send or complete line counts as an
							// error.
							if (diff.TotalSeconds > 30)
							{
								hasError = true;
							}
						} while (!isOK && !hasError && !worker.CancellationPending);

						// An error or a cancellation abandons all remaining commands.
						if (hasError || worker.CancellationPending)
						{
							break;
						}


						//Test auf "Warten nach Command"
						for (int u = 0; u < BefOK.Count; u++)
						{
							// Each waitfornextcommand value is a pause in milliseconds, clamped to
							// 100–10000, during which lines are read and reported but not checked.
							// For example, 50000 becomes 10000, and a non-number becomes 100.
							if (BefOK[u].pruefArt == TestAntwortArt.Antw_OK_Wait)
							{
								String strMessageWarten = BefOK[u].pruefString;
								int iMessCount = 0;

								try
								{
									iMessCount = Convert.ToInt32(strMessageWarten);
								}
								catch (Exception except)
								{
									except.ToString();
									iMessCount = 0;
								}
								if (iMessCount < 100)
								{
									iMessCount = 100;
								}
								if (iMessCount > 10000)
								{
									iMessCount = 10000;
								}
								DateTime Starttime = DateTime.Now;
								TimeSpan diffWarten;
								do
								{
									// bUpdateCancel ends this pause early.
									if (bUpdateCancel)
									{
										break;
									}

									DateTime endTime = DateTime.Now;
									TimeSpan diff = endTime.Subtract(startTime);
									if (diff.TotalSeconds > 30)
									{
										hasError = true;
									}
									try
									{
										strRead = commuPort.ReadLine();
										startTime = DateTime.Now;
									}
									catch (Exception exceptSerial)
									{
										string strMessage = exceptSerial.ToString();
										strRead = commuPort.ReadExisting();
									}

									if (strRead.Length > 0)
									{
										strRead = strRead.Replace("\r", "");
										strRead = strRead.Replace("\t", "");
										worker.ReportProgress(0, strRead);
									}
									Thread.Sleep(50);
									diffWarten = DateTime.Now.Subtract(Starttime);
								} while (diffWarten.TotalMilliseconds < iMessCount);
							}
						}
					}
				}
				// The final code is 1 for ERROR, 2 for CANCEL and 3 for OK.
				if (hasError)
				{
					worker.ReportProgress(1, "ERROR");
				}
				else if (worker.CancellationPending)
				{
					worker.ReportProgress(2, "CANCEL");
				}
				else
				{
					worker.ReportProgress(3, "OK");
				}
			}
			finally
			{
				commuPort.Close();
			}
			// END is reported only when the try block finishes without an exception; the port is
			// closed either way.
			worker.ReportProgress(10, "END");
		}


		/// <summary>
		/// Stops the shared static server, which affects every instance; afterwards isFtpStartet is
		/// false, so the next constructor starts the server again.
		/// </summary>
		public void killTFTPserver()
		{
			if (prgTFTPserver != null)
			{
				prgTFTPserver.TftpKill();
			}
		}
	}


	/// <summary>
	/// One answer check: its kind and the lowercased text taken from the script.
	/// </summary>
	class BefPruef
	{
		public TestAntwortArt pruefArt;
		public String pruefString;
	}

	/// <summary>
	/// One script step: the command text, its list of checks, and whether it is sent in the running
	/// state and the power-on state.
	/// </summary>
	class sendBefehl
	{
		public List<BefPruef> listBefOK;
		public bool bSendRunning = true;
		public bool bSendStartet = true;
		public String strSendBefehl = "";
	}

}
