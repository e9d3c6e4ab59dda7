/*
 * Holds one device's registration settings as public fields; ClearData resets every field to its
 * initial value: IPAddress.Any, empty strings, order number "00" and zeros.
 */
using System;
using System.Windows.Forms;
using System.Net;

namespace Talnodor.novaNet292Konfig
{
	public class nova292RegData
	{
		public IPAddress IPAdress = IPAddress.Any;
		public string strIPAddress = String.Empty;
		public string strOrderNr = "00";
		public string strDescription = String.Empty;
		public int iPort = 0;
		public int iComPort = 0;
		public int iTCP_Repeat = 0;
		public int iTCP_Sleep = 0;
		public int iTCP_Auto = 0;
		public int iAutoStart = 0;

		public void ClearData()
		{
			IPAdress = System.Net.IPAddress.Any;
			strIPAddress = String.Empty;
			strDescription = String.Empty;
			strOrderNr = "00";
			iPort = 0;
			iComPort = 0;
			iTCP_Repeat = 0;
			iTCP_Sleep = 0;
			iTCP_Auto = 0;
			iAutoStart = 0;
		}
	}
}
