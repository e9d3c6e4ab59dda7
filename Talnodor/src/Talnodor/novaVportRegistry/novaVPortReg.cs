/*
 * Reads and writes the configuration of virtual ports under HKEY_LOCAL_MACHINE. Per-port values
 * live in PortN subkeys of a versioned key, global trace and security flags sit on the 1.3 key
 * itself, and each port can have a Run entry that starts novaVPort.exe with its port number.
 * ReadNetzInfo fills a list of nova292RegData from the 1.0, 1.2 or 1.3 layout, and for each port
 * marked AutoStart it calls SearchAutostartInfo and WriteAutostartInfo to create a missing Run
 * entry. WriteNetzInfo writes a list back to the 1.3 layout only. The class keeps no instance
 * state, and each registry method opens and closes its own keys.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Talnodor.novaVportRegistry {
	/// <summary>
	/// Zusammenfassung für novaVPortReg.
	/// </summary>
	public class novaVPortReg{

		private const int		MAX_VPORT			=	40;					// Maximale Anzahl von vPort

		/// <summary>
		/// Parent of the versioned keys; DeleteOldKeys keeps one of its subkeys and removes the
		/// rest.
		/// </summary>
		public const string		REGISTRY_KEY_DATA_VPORT	=	@"software\talnodor\novaVPort";			// Registrierungseintrag für novaVPort
		public const string		REGISTRY_KEY_DATA_10	=	@"software\talnodor\novaVPort\1.0";		// Registrierungseintrag für novaVPort
		public const string		REGISTRY_KEY_DATA_12	=	@"software\talnodor\novaVPort\1.2";		// Registrierungseintrag für novaVPort
		public const string		REGISTRY_KEY_DATA_13	=	@"software\talnodor\novaVPort\1.3";		// Registrierungseintrag für novaVPort
		public const string		REGISTRY_KEY_AUTOSTART	=	"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
		public const string		REGISTRY_KEY_INSTPATH	=	@"SOFTWARE\Talnodor\CASE\Tools\novaNet292\1.3";

		private enum enumRegistryBase {
			LS_CURRENT_USER		=	0,
			LS_LOCAL_MACHINE		=	1
		}

		// Versionen für vPort
		public enum enumRegistryVersion {
			/// <summary>
			/// Each value selects one of the REGISTRY_KEY_DATA_ constants in ReadNetzInfo;
			/// VERSION_10 also changes how port subkeys are found and which entries are kept.
			/// </summary>
			VERSION_10				=	0,
			VERSION_12				=	1,
			VERSION_13				=	2
		}
		public novaVPortReg() {
		}

		/// <summary>
		/// Speichert die Information für das Autostart des Ports
		/// Information wird nach HKLM\Microsoft\Windows\CurrentVersion\Run geshcrieben
		///
		/// In den Zweig
		/// software\\microsoft\\ windows\\ currentversion\\ run
		/// wird, die Information geschrieben. Anschließend wird der Registryschlüssel
		/// zurückgegeben.
		/// </summary>
		/// <param name="iCountVPort">Lfd. Nr. des vPorts der gestartet werden soll</param>
		/// <param name="iPortNr">COM-Port</param>
		/// <returns>Gibt den erstellten Registry-Schlüssel für den Aplikationsaufruf zurück</returns>
		public int WriteAutostartInfo(int iCountVPort, int iPortNr) {
			int				iRetValue = 0;
			RegistryKey		LocalKey = Registry.LocalMachine;
			string			strCall;

			string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
			sPath = sPath.Remove(0,6);

			strCall = string.Format("{0}\\novaVPort.exe",sPath);

			string strPort = string.Format("Port {0}",iPortNr);
			// The exe path is quoted so spaces in it survive; for iPortNr 3 the command reads
			// "C:\dir\novaVPort.exe" Port 3.
			strCall = string.Format(@"""{0}"" {1}",strCall,strPort);

			try {
				// Returns 0 when the Run key cannot be opened, 1 once the value is written, and -2
				// on any exception, such as missing write access to HKLM.
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_AUTOSTART,true);
				if (zweig == null) {
					iRetValue = 0;
				}
				if (zweig != null) {

					// The value name carries iCountVPort, so writing the same number again
					// overwrites the earlier command.
					zweig.SetValue("novaVPort" + iCountVPort.ToString(), strCall);
					zweig.Close();
					iRetValue = 1;
				}
				return iRetValue;
			}
			catch(Exception Ex) {
				Ex.ToString();
				return -2;
			}

		}

		/// <summary>
		/// Sucht die Information für das Autostart des Ports
		///
		/// </summary>
		/// <param name="iCountVPort">Lfd. Nr. des vPorts, dessen Eintrag novaVPort&lt;Nr&gt; gesucht wird</param>
		/// <returns>
		/// Gibt den Registry-Schlüssel für den Aplikationsaufruf und den COM-Port zurück
		/// </returns>
		public int SearchAutostartInfo(int iCountVPort) {
			int				iRetValue = 0;
			RegistryKey		LocalKey = Registry.LocalMachine;
			string			strCall;

			string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
			sPath = sPath.Remove(0,6);

			strCall = string.Format("{0}\\novaVPort.exe",sPath);

			string strPort = string.Format("Port {0}",iCountVPort);
			strCall = string.Format(@"""{0}"" {1}",strCall,strPort);

			try {
				// Returns -1 when the Run key is missing, 1 if a value named novaVPort plus
				// iCountVPort exists (name compared ignoring case), otherwise 0, and -2 on an
				// exception. Only the name is checked, not the command stored under it.
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_AUTOSTART,true);
				if (zweig == null) {
					iRetValue = -1;
				}
				if (zweig != null) {
					string[] strValueNames = zweig.GetValueNames();
					for (int i=0; i < strValueNames.Length; i++) {
						if (string.Compare("novaVPort" + iCountVPort.ToString(),strValueNames[i],true) == 0) {
							iRetValue = 1;
						}
					}

					zweig.Close();
				}
				return iRetValue;
			}
			catch(Exception Ex) {
				Ex.ToString();
				return -2;
			}
		}

		public int DeleteAutostartInfo() {
			int				iRetValue = 0;
			RegistryKey		LocalKey = Registry.LocalMachine;

			try {
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_AUTOSTART,true);
				if (zweig == null) {
					return -1;
				}

				string[] strValueNames = zweig.GetValueNames();
				for (int i=0; i < strValueNames.Length; i++) {
					// Compares the first nine characters ignoring case, so every value beginning
					// with novaVPort is removed, whatever number follows. The names were copied
					// into an array first, so deleting inside the loop does not disturb it; the
					// result is 0 whether or not anything matched.
					if (string.Compare("novaVPort",0,strValueNames[i],0,9,true) == 0) {
						zweig.DeleteValue(strValueNames[i],false);
						iRetValue = 0;
					}
				}
				zweig.Close();

				return iRetValue;
			}
			catch(Exception Ex) {
				Ex.ToString();
				return -2;
			}
		}
		/// <summary>
		/// Liest die vPort-Einträge der angegebenen Version aus der Registry.
		///
		/// Jeder gefundene Port-Zweig wird als nova292RegData in die Liste RegData eingetragen.
		/// </summary>
		/// <param name="RegData">Liste der gelesenen Port-Daten</param>
		/// <param name="Version">Version des zu lesenden Registry-Zweigs</param>
		/// <returns>Anzahl der gelesenen vPorts</returns>
		public int ReadNetzInfo(ref ArrayList RegData, enumRegistryVersion Version) {

			#region "Beginn"

			// The caller's list is emptied first, so when the version key is missing it comes back
			// empty with a count of 0.
			RegData.Clear();
			string				strRegistryPath = null;               // Rückgabe Name des gefundenen Registry-Key
			int					iVPortCount = 0;
			RegistryKey			LocalKey = Registry.LocalMachine;
			RegistryKey			zweig = null;
			#endregion

			if (Version == enumRegistryVersion.VERSION_10) {
				zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_10,false);
			}
			if (Version == enumRegistryVersion.VERSION_12) {
				zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_12,false);
			}
			if (Version == enumRegistryVersion.VERSION_13) {
				zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_13,false);
			}

			if (zweig == null) {
				return iVPortCount;
			}

			// The subkey count decides how many ports are tried; the names themselves are used
			// only for VERSION_10.
			string[] strVPort = zweig.GetSubKeyNames();
			zweig.Close();
			string strZweigName = "";
			// Alle vorhandenen Zweige positionieren
			for (int i = 1; i <= strVPort.Length; i++) {
				Talnodor.novaNet292Konfig.nova292RegData oRegData = new Talnodor.novaNet292Konfig.nova292RegData();

				oRegData.ClearData();

				strZweigName = "Port" + i.ToString();
				if (Version == enumRegistryVersion.VERSION_10) {
					strZweigName = "Port" + (i - 1).ToString();
					// VERSION_10 opens the subkeys by their real names, in enumeration order.
					strRegistryPath = REGISTRY_KEY_DATA_10 + "\\" + strVPort[i-1];
				}
				if (Version == enumRegistryVersion.VERSION_12) {
					strZweigName = "Port" + i.ToString();
					// Later versions assume subkeys named Port1 to PortN, with N the subkey count;
					// with subkeys Port1 and Port5, only Port1 and Port2 are tried, Port2 is
					// skipped as missing and Port5 is never read.
					strRegistryPath = REGISTRY_KEY_DATA_12 + "\\" + strZweigName;
				}
				if (Version == enumRegistryVersion.VERSION_13) {
					strZweigName = "Port" + i.ToString();
					strRegistryPath = REGISTRY_KEY_DATA_13 + "\\" + strZweigName;
				}

				RegistryKey zweigPort = LocalKey.OpenSubKey(strRegistryPath,false);
				if (zweigPort != null) {
					string[] strPortName = zweigPort.GetValueNames();
					for (int o=0; o < strPortName.Length; o++) {
						// Value names are compared case-sensitively here, unlike in ReadTraceInfo
						// and ReadSecurity; WriteNetzInfo stores numbers as strings, which
						// Convert.ToInt32 parses back.
						if (string.Compare(strPortName[o], "ComPort") == 0) {
							oRegData.iComPort  = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
						}
						if (string.Compare(strPortName[o], "IP_Port") == 0) {
							oRegData.strIPAddress = System.Convert.ToString(zweigPort.GetValue(strPortName[o]));
							if (oRegData.strIPAddress != null && oRegData.strIPAddress != "") {
								try {
									// An unparsable address shows the exception text and falls
									// back to IPAddress.Any.
									oRegData.IPAdress = IPAddress.Parse(oRegData.strIPAddress);
								} catch(Exception Ex) {
									MessageBox.Show(Ex.ToString());
									oRegData.IPAdress = IPAddress.Any;
								}
							}
						}
						if (string.Compare(strPortName[o], "Port") == 0) {
							oRegData.iPort = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
						}
						if (string.Compare(strPortName[o], "TCP_Auto") == 0) {
							int iWert = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
							if (iWert != 0) {
								oRegData.iTCP_Auto  = 1;
							} else {
							 oRegData.iTCP_Auto  = 0;
							}
						}
						if (string.Compare(strPortName[o], "AutoStart") == 0) {
							int iWert = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
							if (iWert != 0) {
								oRegData.iAutoStart  = 1;
								// The Run entry is written only when the Run key exists but has no
								// novaVPort entry for i; i serves both as entry number and as port
								// number.
								int iRetval = SearchAutostartInfo(i);
								if (iRetval == 0) {
									WriteAutostartInfo(i,i);
								}
							} else {
								oRegData.iAutoStart = 0;
							}
						}
						if (string.Compare(strPortName[o], "TCP_Repeat") == 0) {
								oRegData.iTCP_Repeat = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
						}
						if (string.Compare(strPortName[o], "TCP_Sleep") == 0) {
								oRegData.iTCP_Sleep = System.Convert.ToInt32(zweigPort.GetValue(strPortName[o]));
						}
						if (string.Compare(strPortName[o], "Description") == 0) {
							oRegData.strDescription = System.Convert.ToString(zweigPort.GetValue(strPortName[o]));
						}
					}
					zweigPort.Close();
					if (Version == enumRegistryVersion.VERSION_10) {
						// VERSION_10 entries are kept only with a COM port other than 0 and an
						// address that is not the IPAddress.Any instance, so an entry whose
						// address failed to parse is dropped; later versions keep every subkey
						// that opens.
						if (oRegData.IPAdress != IPAddress.Any && oRegData.iComPort != 0) {
							iVPortCount ++;
							// strOrderNr numbers the kept entries with two digits, e.g. the third
							// kept port gets 03, so dropped entries leave no gaps.
							oRegData.strOrderNr = iVPortCount.ToString("00");
							RegData.Add(oRegData);
						}
					} else {
							iVPortCount ++;
							oRegData.strOrderNr = iVPortCount.ToString("00");
							RegData.Add(oRegData);
					}
				}
				oRegData = null;
			}
			return iVPortCount;
		}
		public int ReadTraceInfo(ref bool bDatenTrace) {

			#region "Beginn"
			int					iTrace = 0;
			RegistryKey			LocalKey = Registry.LocalMachine;
			RegistryKey			zweig = null;

			// Returns the Trace value of the 1.3 key (name matched ignoring case), or 0 when it is
			// absent or not a number. bDatenTrace becomes false only when the key is missing and
			// true when the value is above 0; otherwise the caller's value stays.
			zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_13,false);
			#endregion

			if (zweig == null) {
				bDatenTrace = false;
				return iTrace;
			}
			string[] strKeyValue = zweig.GetValueNames();
			for (int o=0; o < strKeyValue.Length; o++) {
				if (string.Compare(strKeyValue[o],"Trace",true) == 0) {
					try {
						iTrace = System.Convert.ToInt32(zweig.GetValue(strKeyValue[o]));
					} catch(Exception Ex) {
						Ex.ToString();
						iTrace = 0;
					}
					if (iTrace > 0) {
						bDatenTrace = true;
					}
				}
			}
			zweig.Close();
			return iTrace;
		}

		public void ReadSecurity(ref bool bSecurityLevelVport,
								ref bool bSecurityLevelKonfig,
								ref bool bSecurityLevelUpdate) {

			#region "Beginn"
			int					iSecurity = 0;
			RegistryKey			LocalKey = Registry.LocalMachine;
			RegistryKey			zweig = null;

			// Each flag is only ever set to true, when its value is above 0; a missing key or
			// value, or a value of 0 or less, leaves the caller's setting, so the values passed in
			// act as defaults. Names match ignoring case, so the SecurityLevelVPort written by
			// WriteGlobalInfo is found.
			zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_13,false);
			#endregion

			if (zweig == null) {
				return;
			}
			string[] strKeyValue = zweig.GetValueNames();
			for (int o=0; o < strKeyValue.Length; o++) {
				if (string.Compare(strKeyValue[o],"SecurityLevelVport",true) == 0) {
					try {
						iSecurity = System.Convert.ToInt32(zweig.GetValue(strKeyValue[o]));
					} catch(Exception Ex) {
						Ex.ToString();
						iSecurity = 0;
					}
					if (iSecurity > 0) {
						bSecurityLevelVport = true;
					}
				}
				if (string.Compare(strKeyValue[o],"SecurityLevelKonfig",true) == 0) {
					try {
						iSecurity = System.Convert.ToInt32(zweig.GetValue(strKeyValue[o]));
					} catch(Exception Ex) {
						Ex.ToString();
						iSecurity = 0;
					}
					if (iSecurity > 0) {
						bSecurityLevelKonfig = true;
					}
				}
				if (string.Compare(strKeyValue[o],"SecurityLevelUpdate",true) == 0) {
					try {
						iSecurity = System.Convert.ToInt32(zweig.GetValue(strKeyValue[o]));
					} catch(Exception Ex) {
						Ex.ToString();
						iSecurity = 0;
					}
					if (iSecurity > 0) {
						bSecurityLevelUpdate = true;
					}
				}
				
			}
			zweig.Close();
		}
		
		public string ReadInstPath() {

			#region "Beginn"
			string				strInstPath = string.Empty;
			RegistryKey			LocalKey = Registry.LocalMachine;
			RegistryKey			zweig = null;

			// Returns the InstallPath value, or an empty string when the key or the value is
			// absent.
			zweig = LocalKey.OpenSubKey(REGISTRY_KEY_INSTPATH,false);
			#endregion

			if (zweig == null) {
				return strInstPath;
			}
			string[] strKeyValue = zweig.GetValueNames();
			for (int o=0; o < strKeyValue.Length; o++) {
				if (string.Compare(strKeyValue[o],"InstallPath",true) == 0) {
					strInstPath = System.Convert.ToString(zweig.GetValue(strKeyValue[o]));
				}
			}
			zweig.Close();
			return strInstPath;
		}
		/// <summary>
		/// Schreibt die aktuellen Registry-Daten
		/// </summary>
		/// <param name="RegData">Liste der zu schreibenden Port-Daten</param>
		/// <returns>0 bei Erfolg, -1 bei Fehler</returns>
		public int WriteNetzInfo(ArrayList RegData) {

			#region "Beginn"

			string				strRegistryPath;                        // Rückgabe Name des gefundenen Registry-Key
			RegistryKey			LocalKey = Registry.LocalMachine;
			try {
				// The 1.3 key is created when missing so that the port subkeys below it can be
				// created.
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_13,true);
				if (zweig == null) {
					zweig = LocalKey.CreateSubKey(REGISTRY_KEY_DATA_13);
				}
				zweig.Close();

				for (int i = 1; i <= RegData.Count; i++) {
					Talnodor.novaNet292Konfig.nova292RegData oLineInfo = (Talnodor.novaNet292Konfig.nova292RegData)RegData[i-1];
					// List position decides the subkey: entry 0 goes to Port1, entry 1 to Port2,
					// as ReadNetzInfo expects for 1.2 and 1.3. Port subkeys beyond the list length
					// are not removed and would be read back, so DeleteNetzInfo has to run first
					// when the list gets shorter.
					strRegistryPath = REGISTRY_KEY_DATA_13 + "\\Port" + i.ToString();
					RegistryKey zweigPort = LocalKey.OpenSubKey(strRegistryPath,true);
					if (zweigPort == null) {
						zweigPort = LocalKey.CreateSubKey(strRegistryPath);
					}
					if (zweigPort != null)	{
						try {
							// All values are stored as strings; a null address or description
							// makes SetValue throw, which the outer catch reports and turns into
							// -1, with the earlier ports already written.
							zweigPort.SetValue("ComPort",oLineInfo.iComPort.ToString());
							zweigPort.SetValue("IP_Port",oLineInfo.strIPAddress);
							zweigPort.SetValue("Port",oLineInfo.iPort.ToString());
							zweigPort.SetValue("Description",oLineInfo.strDescription);
							if (oLineInfo.iTCP_Auto != 0) {
								zweigPort.SetValue("TCP_Auto","1");
							} else {
								zweigPort.SetValue("TCP_Auto","0");
							}
							if (oLineInfo.iAutoStart != 0) {
								zweigPort.SetValue("AutoStart","1");
							} else {
								zweigPort.SetValue("AutoStart","0");
							}
							zweigPort.SetValue("TCP_Repeat",oLineInfo.iTCP_Repeat.ToString());
							zweigPort.SetValue("TCP_Sleep",oLineInfo.iTCP_Sleep.ToString());
						} finally {
							zweigPort.Close();
						}
					} else {
						return -1;
					}
				}
			} catch(Exception Ex) {
				MessageBox.Show(Ex.ToString());
				return -1;
			}
			#endregion
			return 0;
		}

		public bool WriteGlobalInfo() {

			#region "Beginn"

			string				strRegistryPath;                        // Rückgabe Name des gefundenen Registry-Key
			RegistryKey			LocalKey = Registry.LocalMachine;
			// Resets trace and the three security values to 0 on the existing 1.3 key; when the
			// key is absent it returns false without creating it, so WriteNetzInfo must run first
			// on a fresh system.
			strRegistryPath = REGISTRY_KEY_DATA_13;
			RegistryKey zweigPort = LocalKey.OpenSubKey(strRegistryPath,true);
			if (zweigPort != null) {
				zweigPort.SetValue("Trace","0");
				zweigPort.SetValue("SecurityLevelVPort","0");
				zweigPort.SetValue("SecurityLevelKonfig","0");
				zweigPort.SetValue("SecurityLevelUpdate","0");
				zweigPort.Close();
				return true;
			}
			#endregion

			return false;
		}

		/// <summary>
		/// Löscht die aktuellen Registry-Daten
		/// </summary>
		/// <returns>0 bei Erfolg, -2 bei Fehler</returns>
		public int DeleteNetzInfo() {
			int				iRetValue = 0;
			RegistryKey		LocalKey = Registry.LocalMachine;

			try {
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_13,true);
				if (zweig == null) {
					return -1;
				}

				string[] strRegistryKey = zweig.GetSubKeyNames();
				for (int i=0; i < strRegistryKey.Length; i++) {
					// Removes subkeys whose names start with Port, ignoring case, and leaves the
					// global values on the 1.3 key alone. DeleteSubKey throws when a subkey has
					// children, which ends the loop with -2; success gives 0, a missing 1.3 key
					// gives -1.
					if (string.Compare("Port",0,strRegistryKey[i],0,4,true) == 0) {
						zweig.DeleteSubKey(strRegistryKey[i],false);
						iRetValue = 0;
					}
				}
				zweig.Close();
				return iRetValue;
			}
			catch(Exception Ex) {
				Ex.ToString();
				return -2;
			}
		}

		public void DeleteOldKeys(string strAktuellKey) {
			RegistryKey		LocalKey = Registry.LocalMachine;
			try {
				RegistryKey zweig = LocalKey.OpenSubKey(REGISTRY_KEY_DATA_VPORT,true);
				if (zweig == null) {
					return;
				}

				string[] strRegistryKey = zweig.GetSubKeyNames();
				for (int i=0; i < strRegistryKey.Length; i++) {
					// Every subkey of the novaVPort key except strAktuellKey (compared
					// case-sensitively) is deleted with its whole tree; passing 1.3 removes 1.0
					// and 1.2. Exceptions are swallowed, so a failure stops the loop without
					// notice.
					if (string.Compare(strAktuellKey,strRegistryKey[i]) != 0) {
						zweig.DeleteSubKeyTree(strRegistryKey[i]);
					}
				}
				zweig.Close();
			}
			catch(Exception Ex) {
				Ex.ToString();
			}

		}
		
		public string PWDCode(string str_Passwort) {
			string strRetVal = "";
			// An empty input is returned at once, before the table is built.
			if (str_Passwort == "") {
				return str_Passwort;
			}
			ArrayList CodeCheck = new ArrayList();
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
			CodeCheck.Add(0);
	
			// Each character is compared with the table entry at position i mod 20; an equal
			// character is kept, any other is replaced by its XOR with that entry, so the output
			// has the input's length.
			for (int i=0; i<str_Passwort.Length; i++) {
				char cPart = System.Convert.ToChar(str_Passwort.Substring(i,1));
				char cCode = System.Convert.ToChar(CodeCheck[i%20]);
				if (cPart == cCode) {
					strRetVal += cPart;
				} else {
					char z = (char)(cPart^cCode);
					strRetVal += z;
				}
			}
			return strRetVal;

		}
	}
}
