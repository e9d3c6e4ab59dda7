/*
 * Checks a port number given as text and returns the parsed number, with a range class in errorNr.
 * Text of 1 to 5 characters is parsed. 0, values above 65535 and unparseable text give -1 with
 * FAULT_NUMMER_RANGE. 1–1023 gives -2, 1024–49151 gives -3, and 49152–65535 gives 0; the number
 * itself is returned in all three cases.
 */
using System;

namespace novaNet292Konfig
{
    class nova292Data
    {
        public enum enumPortError : int
        {
            FAULT_NUMMER_RANGE = -1,
            FAULT_NUMMER_RANGE_LOW = -2,
            FAULT_NUMMER_RANGE_HIGH = -3
        }
       

        public nova292Data()
        {
          
        }
        /// <summary>
        /// Example: " 80 " trims to "80" and returns 80 with errorNr -2, while "50000" returns
        /// 50000 with errorNr 0.
        /// </summary>
        public int TestPortNummer(string strPortNummer, ref int errorNr)
        {
            int lPortNummer = 0;

            strPortNummer = strPortNummer.Trim();
            if (strPortNummer.Length > 5 || strPortNummer.Length == 0)
            {
                errorNr = (int)enumPortError.FAULT_NUMMER_RANGE;
                return -1;
            }

            lPortNummer = StringTestZahl(strPortNummer);
            if (lPortNummer <= 0 || lPortNummer > 65535)
            {
                errorNr = (int)enumPortError.FAULT_NUMMER_RANGE;
                return -1;
            }
            if (lPortNummer <= 1023)
            {
                errorNr = (int)enumPortError.FAULT_NUMMER_RANGE_LOW;
                return lPortNummer;
            }
            if (lPortNummer >= 1024 && lPortNummer <= 49151)
            {
                errorNr = (int)enumPortError.FAULT_NUMMER_RANGE_HIGH;
                return lPortNummer;
            }
            errorNr = 0;
            return lPortNummer;
        }

        /// <summary>
        /// Any parse exception leaves -1, so text such as "8a" falls into the caller's &lt;= 0
        /// rejection, just like "-5" does.
        /// </summary>
        private int StringTestZahl(string strTest)
        {
            int iTest = -1;
            try
            {
                iTest = Convert.ToInt32(strTest);
            }
            catch (Exception exep)
            {
            	exep.ToString();
            }
	        return iTest;
        } 
     
    }
}
