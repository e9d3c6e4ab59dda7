/*
 * Holds one settings record in public fields, with the IP address kept both as an IPAddress and as
 * a string, and ClearData resetting every field.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using System.Net;

namespace novaNet292Konfig
{
    public class nova292RegData
    {
        public int iOrderNr = 0;
        public IPAddress IPAdress = System.Net.IPAddress.Any;
        public string strIPAddress = string.Empty;
        public int iPort = 0;
        public int iComPort = 0;
        public int iTCP_Repeat = 0;
        public int iTCP_Sleep = 0;
        public int iTCP_Auto = 0;
        public int iAutoStart = 0;

        /// <summary>
        /// Resets each field to its initializer value, so a cleared object matches a new one; both
        /// address fields are reset because neither is derived from the other.
        /// </summary>
        public void ClearData()
        {
            IPAdress = IPAddress.Any;
            strIPAddress = string.Empty;
            iOrderNr = 0;
            iPort = 0;
            iComPort = 0;
            iTCP_Repeat = 0;
            iTCP_Sleep = 0;
            iTCP_Auto = 0;
            iAutoStart = 0;
        }
    }
}	
