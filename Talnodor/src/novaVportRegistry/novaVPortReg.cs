/*
 * Stores settings for virtual COM ports under HKEY_LOCAL_MACHINE and manages the Run-key entries
 * that start novaVPort.exe for each port. ReadNetzInfo turns the Port subkeys of the 1.0 or 1.2
 * key into a list of nova292RegData. WriteNetzInfo writes only the 1.2 layout, as keys Port1 to
 * PortN holding string values. DeleteNetzInfo removes those Port subkeys again. The class keeps no
 * state between calls: each method opens and closes its own keys and reports failure through an
 * int return code, not an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections;
using novaNet292Konfig;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Net;

namespace novaVportRegistry
{
    public class novaVPortReg
    {
		#region Konstanten
		private const int MAX_VPORT = 40;
		enum enumRegistryBase : int
        {
            LS_CURRENT_USER = 0,
            LS_LOCAL_MACHINE,
        }
        /// <summary>
        /// Chooses the base key that ReadNetzInfo reads; the two layouts differ in how port subkeys
        /// are found, as described there.
        /// </summary>
        public enum enumRegistryVersion : int
        {
            VERSION_10 = 0,
            VERSION_12,
        }
        public const string REGISTRY_KEY_DATA_10  = @"software\talnodor\novaVPort\1.0";
        public const string REGISTRY_KEY_DATA_12  = @"software\talnodor\novaVPort\1.2";
        public const string REGISTRY_KEY_AUTOSTART = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
		#endregion	

        public novaVPortReg()
        {
        }

		#region Autostart
		/// <summary>
		/// Returns 1 when the value was written, 0 when the Run key could not be opened and -2 on
		/// any exception, such as missing write access to HKLM. For example, iCountVPort 2 and
		/// iPortNr 5 write the value novaVPort2 with the data "&lt;dir&gt;\novaVPort.exe" Port 5.
		/// </summary>
		public int WriteAutostartInfo(int iCountVPort, int iPortNr)
        {
            int erg = 0;
            RegistryKey rk = Registry.LocalMachine;
            string strPath;
            string strPortExe;
            // The executable is expected in the same folder as the running assembly, whose
            // CodeBase URI is turned into a local path.
            string strBasePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			strPath = Path.Combine(strBasePath, "novaVPort.exe");
            strPortExe = string.Format("Port {0}", iPortNr);
            // The quotes keep an install folder that contains spaces from being split at start-up,
            // before the Port argument.
            strPath = string.Format(@"""{0}"" {1}",strPath, strPortExe);
            try
            {
                RegistryKey rk_autostart = rk.OpenSubKey(REGISTRY_KEY_AUTOSTART, true);

                if (rk_autostart == null)
                {
                    erg = 0;
                }
                if (rk_autostart != null)
                {
                    // Writing the same count again overwrites that port's earlier entry instead of
                    // adding a second one.
                    rk_autostart.SetValue("novaVPort" + iCountVPort.ToString(), strPath);
                    rk_autostart.Close();
                    erg = 1;
                }
                return erg;
            }
            catch (Exception exep)
            {
                exep.ToString();
                return -2;
            }
        }

        /// <summary>
        /// Removes every Run value whose name begins with novaVPort, whatever ports
        /// WriteAutostartInfo wrote. Returns 0 when it finishes, including when nothing matched,
        /// and -2 on an exception.
        /// </summary>
        public int DeleteAutostartInfo()
        {
            int erg = 0;

            RegistryKey rk = Registry.LocalMachine;
            try
            {
                RegistryKey rk_autostart = rk.OpenSubKey(REGISTRY_KEY_AUTOSTART, true);
                if (rk_autostart == null)
                {
                    erg = -1;
                }

                string[] strNames = rk_autostart.GetValueNames();

                for (int i = 0; i < strNames.Length; i++)
                {
                    // A case-insensitive compare of the first 9 characters, so NOVAVPORT3 matches
                    // but novaVPor does not.
                    if (string.Compare("novaVPort", 0, strNames[i], 0, 9, true) == 0)
                    {
                        rk_autostart.DeleteValue(strNames[i], false);
                        erg = 0;
                    }

                }

                rk_autostart.Close();
                return erg;
            }
            catch (Exception exep)
            {
                exep.ToString();
                return -2;
            }
        }

		#endregion

		#region Port-Registry
		/// <summary>
		/// RegData is cleared first, so a missing base key gives an empty list and 0. The return
		/// value is the number of entries added. A value that Convert.ToInt32 cannot parse throws
		/// out of the method, because only the IP parse is guarded.
		/// </summary>
		public int ReadNetzInfo(ref ArrayList RegData, enumRegistryVersion Version)
		{
			RegData.Clear();
			string AddInfo = null;
			int ret =0;
        
			RegistryKey rk = Registry.LocalMachine;
			RegistryKey subkey = null;

			if (Version == enumRegistryVersion.VERSION_10)
			{
				subkey = rk.OpenSubKey(REGISTRY_KEY_DATA_10, false);
			}
			if (Version == enumRegistryVersion.VERSION_12)
			{
				subkey = rk.OpenSubKey(REGISTRY_KEY_DATA_12, false);
			}

			if (subkey == null)
			{
				return ret;
			}

			// The names serve as the path for 1.0 and only as a count for 1.2, so the base key can
			// be closed here.
			string[] subkeytest = subkey.GetSubKeyNames();
			subkey.Close();

			string strPort = "";
			for (int i = 1; i <= subkeytest.Length; i++)
			{
				nova292RegData sNova292RegData = new nova292RegData();
				sNova292RegData.ClearData();

				strPort = "Port" + i.ToString();
				if (Version == enumRegistryVersion.VERSION_10)
				{
					strPort = @"Port" + (i-1).ToString();
					// Version 1.0 opens each subkey under whatever name the registry returned.
					AddInfo = REGISTRY_KEY_DATA_10 + @"\" + subkeytest[i - 1];
				}
				if (Version == enumRegistryVersion.VERSION_12)
				{
					strPort = "Port" + i.ToString();
					// Version 1.2 rebuilds the names from the count. With three subkeys it reads
					// Port1, Port2 and Port3, so keys have to be numbered from 1 without gaps,
					// which is how WriteNetzInfo writes them.
					AddInfo = REGISTRY_KEY_DATA_12 + @"\" + strPort;
				}

				// A name that does not exist gives null, and that port is skipped without an
				// entry.
				RegistryKey rk_ip = rk.OpenSubKey(AddInfo, false);
				if (rk_ip != null)
				{
					string[] strNames = rk_ip.GetValueNames();

					for (int j = 0; j < strNames.Length; j++)
					{
						// Value names must match exactly, including case.
						if (string.Compare(strNames[j], "ComPort") == 0)
						{
							sNova292RegData.iComPort = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
						}
						if (string.Compare(strNames[j], "IP_Port") == 0)
						{
							sNova292RegData.strIPAddress = Convert.ToString(rk_ip.GetValue(strNames[j]));
							if (sNova292RegData.strIPAddress != null && sNova292RegData.strIPAddress != "")
							{
								try
								{
									// A bad address shows the exception text in a dialog and falls
									// back to IPAddress.Any instead of stopping the read.
									sNova292RegData.IPAdress = IPAddress.Parse(sNova292RegData.strIPAddress);
								}
								catch (Exception exep)
								{
									MessageBox.Show(exep.ToString());
									sNova292RegData.IPAdress = IPAddress.Any;
								}
							}


						}
						if (string.Compare(strNames[j], "Port") == 0)
						{
							sNova292RegData.iPort = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
						}
						if (string.Compare(strNames[j], "TCP_Auto") == 0)
						{
							// Any non-zero stored value becomes 1, so the flag only ever holds 0
							// or 1.
							int iTCP_Auto = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
							if (iTCP_Auto != 0)
							{
								sNova292RegData.iTCP_Auto = 1;
							}
							else
							{
								sNova292RegData.iTCP_Auto = 0;
							}
						}

						if (string.Compare(strNames[j], "AutoStart") == 0)
						{
							int iAutoStart = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
							if (iAutoStart != 0)
							{
								sNova292RegData.iAutoStart = 1;
							}
							else
							{
								sNova292RegData.iAutoStart = 0;
							}
						}

						if (string.Compare(strNames[j], "TCP_Repeat") == 0)
						{
							sNova292RegData.iTCP_Repeat = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
						}

						if (string.Compare(strNames[j], "TCP_Sleep") == 0)
						{
							sNova292RegData.iTCP_Sleep = Convert.ToInt32(rk_ip.GetValue(strNames[j]));
						}

					}
					rk_ip.Close();
					if( Version == enumRegistryVersion.VERSION_10)
					{
						// Version 1.0 leaves out entries whose address fell back to IPAddress.Any
						// or whose ComPort is 0. Version 1.2 keeps every key it could open.
						if( sNova292RegData.IPAdress != IPAddress.Any && sNova292RegData.iComPort != 0)
						{
							ret++;
							// iOrderNr is the 1-based position among the entries added, not the
							// number in the key name.
							sNova292RegData.iOrderNr = ret;
							RegData.Add (sNova292RegData);
						}
					}
					else
					{
						ret++;
						sNova292RegData.iOrderNr = ret;
						RegData.Add (sNova292RegData);
					}
				}
				sNova292RegData = null;
			}
	   
			return ret;
		}

		/// <summary>
		/// Writes each list item to Port&lt;i&gt; under the 1.2 key, with i counted from 1 in list
		/// order. Port keys beyond RegData.Count stay in place from earlier writes. Returns 0 on
		/// success and -1 on failure, after an error dialog in the exception case.
		/// </summary>
		public int WriteNetzInfo(ArrayList RegData)
		{
        
        
			string strPort;
			RegistryKey rk = Registry.LocalMachine;
			try
			{
				RegistryKey subkey=rk.OpenSubKey(REGISTRY_KEY_DATA_12, true);
				if (subkey ==null)
				{
					// The base key is created first so that the Port subkeys below it can be made.
					subkey = rk.CreateSubKey(REGISTRY_KEY_DATA_12);
				}
				subkey.Close();

				for (int i = 1; i <= RegData.Count; i++)
				{
					nova292RegData sVportRegData = (nova292RegData)RegData[i-1];
					strPort = REGISTRY_KEY_DATA_12 + @"\" + "Port" + i.ToString();
					RegistryKey rk_ip=rk.OpenSubKey(strPort, true);
					if (rk_ip==null)
					{
						rk_ip = rk.CreateSubKey(strPort);
					}
					if (rk_ip!=null)
					{
						// Every value is stored as a string. ReadNetzInfo converts the strings
						// back with Convert.ToInt32.
						rk_ip.SetValue("ComPort", sVportRegData.iComPort.ToString());
						// A null strIPAddress makes SetValue throw, which ends in the catch below
						// with -1.
						rk_ip.SetValue("IP_Port", sVportRegData.strIPAddress);
						rk_ip.SetValue("Port",sVportRegData.iPort.ToString());
						if (sVportRegData.iTCP_Auto != 0)
						{
							rk_ip.SetValue("TCP_Auto", "1");
						}
						else
						{
							rk_ip.SetValue("TCP_Auto", "0");
						}

						if (sVportRegData.iAutoStart != 0)
						{
							rk_ip.SetValue("AutoStart", "1");
						}
						else
						{
							rk_ip.SetValue("AutoStart", "0");
						}
						rk_ip.SetValue("TCP_Repeat",sVportRegData.iTCP_Repeat.ToString());
						rk_ip.SetValue("TCP_Sleep",sVportRegData.iTCP_Sleep.ToString());
						rk_ip.Close();
					}
					else
					{
						return -1;
					}
				}

			}
			catch (Exception exep)
			{
				MessageBox.Show(exep.ToString());
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Returns -1 when the 1.2 key is missing, 0 when the loop finishes and -2 on an exception.
		/// </summary>
		public int DeleteNetzInfo()
		{
			int erg = 0;

			RegistryKey rk = Registry.LocalMachine;
			try
			{
				RegistryKey subkey = rk.OpenSubKey(REGISTRY_KEY_DATA_12, true);
				if (subkey == null)
				{
					return -1;
				}

				string[] strNames = subkey.GetSubKeyNames();

				for (int i = 0; i < strNames.Length; i++)
				{
					// Matches any subkey whose name starts with Port, in any case, so Port1 to
					// PortN are all removed.
					if (string.Compare("Port", 0, strNames[i], 0, 4, true) == 0)
					{
						// DeleteSubKey throws when the key has subkeys of its own, which ends in
						// -2.
						subkey.DeleteSubKey(strNames[i], false);
						erg = 0;
					}

				}

				subkey.Close();
				return erg;
			}
			catch (Exception exep)
			{
				exep.ToString();
				return -2;
			}
		}

		/// <summary>
		/// Maps each character against a 20-entry key table and returns a string of the same
		/// length. An empty string comes back unchanged. A null argument gets past the compare and
		/// fails when its Length is read.
		/// </summary>
		public string PWDCode(string str_Passwort)
		{
			string strCode = "";
			if (string.Compare(str_Passwort, "") == 0)
			{
				return str_Passwort;
			}

			// Placeholder key values.
			ArrayList wArray = new ArrayList();
			wArray.Add(1);
			wArray.Add(2);
			wArray.Add(3);
			wArray.Add(4);
			wArray.Add(5);
			wArray.Add(6);
			wArray.Add(7);
			wArray.Add(8);
			wArray.Add(9);
			wArray.Add(10);
			wArray.Add(11);
			wArray.Add(12);
			wArray.Add(13);
			wArray.Add(14);
			wArray.Add(15);
			wArray.Add(16);
			wArray.Add(17);
			wArray.Add(18);
			wArray.Add(19);
			wArray.Add(20);

			// Character i uses key entry i % 20, so the 21st character reuses entry 0. A character
			// equal to its key entry is kept, and the others are XORed with it. Running the output
			// through the method again gives back the input, for every character other than '\0'.
			for (int i = 0; i < str_Passwort.Length; i++)
			{
				char wC =  Convert.ToChar(str_Passwort.Substring(i,1));
				// The table holds boxed ints; Convert.ToChar turns each into the char with that
				// code.
				char wS = Convert.ToChar(wArray[i % 20]);
			   
				if (wC == wS )
				{
					strCode = strCode + wC;
				}
				else
				{
					char erg = (char)(wC ^ wS);
					strCode = strCode + erg;
				}
			}
			return strCode;
		}
		#endregion	
    }
}
