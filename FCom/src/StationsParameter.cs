using System;

namespace FCom
{
    public class StationsParameter
    {
        #region Data
        public Int32 AS_Stationsnummer;        // Kanalnummer
        public Int32 AS_Softstand;             // Softwarestand des kanals (OS-Version)
        public Int32 AS_Stationscode;          // Codierung der HW-Karte
        public Int32 AS_StationsIndex;         // Speicherposition der Subroutine im Karten-EEPROM

        public bool AS_Init_OK;                // Init i.O, wenn =TRUE
        public bool AS_Init_Error;             // Letzter Inity-Versuch abgebrochen wegen OS-Update, =TRUE
        #endregion
    }
}
