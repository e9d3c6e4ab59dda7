/*
 * Checks a port number entered as text. It trims the text, converts it with StringTestZahl and
 * sorts the number into the range 1..1023, 1024..49151 or above, reporting the range through
 * errorNr.
 */
using System;

namespace Talnodor.novaNet292Konfig
{
	class nova292Data
	{
		public nova292Data()
		{

		}

		public enum enumPortError
		{
			FAULT_NUMMER_RANGE = -1,
			FAULT_NUMMER_RANGE_LOW = -2,
			FAULT_NUMMER_RANGE_HIGH = -3
		}

		/// <summary>
		/// Returns the port for 1..65535, else -1; "80" gives 80 with errorNr -2, "50000" gives
		/// 50000 with errorNr 0, and "123456" is rejected by length.
		/// </summary>
		public int TestPortNummer(string strPortNummer, ref int errorNr)
		{
			int iTestNr = 0;

			strPortNummer = strPortNummer.Trim();
			if (strPortNummer.Length > 5 || strPortNummer.Length == 0)
			{
				errorNr = (int)enumPortError.FAULT_NUMMER_RANGE;
				return (int)enumPortError.FAULT_NUMMER_RANGE;
			}

			iTestNr = StringTestZahl(strPortNummer);

			if (iTestNr <= 0 || iTestNr > 65535)  //ist zahl im Bereich der Ports ?
			{
				errorNr = (int)enumPortError.FAULT_NUMMER_RANGE;
				return (int)enumPortError.FAULT_NUMMER_RANGE;
			}

			if (iTestNr <= 1023)  //ist zahl im 1. Bereich der Ports ?
			{
				errorNr = (int)enumPortError.FAULT_NUMMER_RANGE_LOW;
				return iTestNr;
			}

			if (iTestNr >= 1024 && iTestNr <= 49151)//ist zahl im 2. Bereich der Ports ?
			{
				errorNr = (int)enumPortError.FAULT_NUMMER_RANGE_HIGH;
				return iTestNr;
			}

			errorNr = 0;
			return iTestNr;
		}


		/// <summary>
		/// Gives -1 for text that is not an integer, so such input ends in the range error.
		/// </summary>
		private int StringTestZahl(string strTest)
		{
			int iZahl = -1;
			try
			{
				iZahl = Convert.ToInt32(strTest);
			}
			catch (Exception except)
			{
				string strTitel = except.ToString();
			}
			return iZahl;
		}


	}
}
