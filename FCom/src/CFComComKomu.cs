/*
 * Turns station addresses, MFA and DW numbers and data values into framed byte telegrams for the
 * bus. The AS_* helpers and the XML loader first describe a request as a CTelDataLQ (one
 * contiguous range) or a CTelDataRandom (a list of separate MFA/DW entries). A bArray* builder
 * then encodes that description together with a job number in the range 2..63. Every builder
 * stages fields at fixed offsets in a zeroed 1024-byte scratch buffer. It then copies the buffer
 * out in 4-byte groups, reversing each group and following it with a running block number, and
 * appends the next job number and a closing byte. All builders read the shared static fields
 * novanetGruppenadresse291 and m_Sendeprioritaet, so these must be set before any telegram is
 * built.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FCom
{

    /// <summary>
    /// Every telegram builder and helper is static, so building telegrams needs no instance; the
    /// static fields below are shared by all callers and threads.
    /// </summary>
    public class CFComComKomu : IDisposable
    {
        #region Public
        public int waitForTel;
        public static string m_strErrorText;
        /// <summary>
        /// Sending group address written into scratch bytes 64-65 of every telegram, high byte
        /// first. Only values of at least 31*1024 (31744, 0x7C00) are used; anything lower leaves
        /// both bytes zero. For example, 0x7C05 gives 0x7C and 0x05.
        /// </summary>
        public static int novanetGruppenadresse291;
        public int AS_Softstand;
        public int AS_Stationscode;
        public int AS_StationsIndex;
        /// <summary>
        /// Priority copied into scratch byte 25 by every builder except bArrayAS_Init, which always
        /// uses 0x0F. Only the low 8 bits are kept, and because the field is static a change
        /// affects every later telegram from any caller.
        /// </summary>
        public static int m_Sendeprioritaet = 9;
        #endregion
 
        #region Konstruktoren

        public CFComComKomu()
        {
        }

        #endregion

        #region private Methoden
        private void Aufraeumen()
        {
        }

        /// <summary>
        /// Reads an XML file into a DataSet and turns every row of every table into one CTelDataLQ,
        /// in table order and then row order, so rows from all tables end up in one list. A row
        /// that lacks one of the expected columns keeps the CTelDataLQ default for that field.
        /// FileMode.Open throws if the file does not exist.
        /// </summary>
        public static ArrayList TelegrammeAusDownloadFile(string sFullQuellFileName)
        {
            FileStream pFile;
            DataSet pSetDataForTel;
            int iTableCount;
            int iTableIndex;
            DataTable pTableLQData;
            int iRowCount;
            int iRowIndex;
            DataRow pRowData;
            int iColumnIndex;
            int a;
            CTelDataLQ tLQData;
            DataColumn Datencolum;
            string[] Splitt;
            ArrayList ListLQTelegramme = new ArrayList();

            // Splits the Tg_Text cell at each comma, so "10,20,30" yields three pieces.
            Regex r = new Regex(",");

            
            ListLQTelegramme.Clear();

            pSetDataForTel = new DataSet("DataForTel");

            // The file can be closed right after ReadXml because the DataSet then holds all of its
            // content in memory.
            pFile = new FileStream(@sFullQuellFileName, FileMode.Open);
            try
            {
                pSetDataForTel.ReadXml(pFile);
            }
            finally
            {
                pFile.Close();
            }

            // Table and row counts are read once before each loop; the DataSet is not changed
            // inside the loops, so the counts stay valid.
            iTableCount = pSetDataForTel.Tables.Count;
            for (iTableIndex = 0; iTableIndex < iTableCount; iTableIndex++)
            {
                pTableLQData = pSetDataForTel.Tables[iTableIndex];
                iRowCount = pTableLQData.Rows.Count;
                for (iRowIndex = 0; iRowIndex < iRowCount; iRowIndex++)
                {
                    tLQData = new CTelDataLQ();

                    pRowData = pTableLQData.Rows[iRowIndex];
                    for (iColumnIndex = 0; iColumnIndex < pTableLQData.Columns.Count; iColumnIndex++)
                    {
                        Datencolum = pTableLQData.Columns[iColumnIndex];
                        // string.Compare is case-sensitive here, so a column named "as" or "Ds" is
                        // not recognised and its value is ignored.
                        if (string.Compare(Datencolum.ColumnName, "AS") == 0)
                        {
                            tLQData.AS_Gra = Convert.ToInt32(pRowData[iColumnIndex]);
                        }
                        if (string.Compare(Datencolum.ColumnName, "MS") == 0)
                        {
                            tLQData.MFA_Start = Convert.ToInt32(pRowData[iColumnIndex]);
                        }
                        if (string.Compare(Datencolum.ColumnName, "ME") == 0)
                        {
                            tLQData.MFA_End = Convert.ToInt32(pRowData[iColumnIndex]);
                        }
                        if (string.Compare(Datencolum.ColumnName, "DS") == 0)
                        {
                            tLQData.DW_Start = Convert.ToInt32(pRowData[iColumnIndex]);
                        }
                        if (string.Compare(Datencolum.ColumnName, "DE") == 0)
                        {
                            tLQData.DW_End = Convert.ToInt32(pRowData[iColumnIndex]);
                        }
                        if (string.Compare(Datencolum.ColumnName, "Tg_Text") == 0)
                        {
                            // Each piece must parse as a 64-bit integer; Convert.ToInt64 accepts
                            // surrounding spaces, but an empty piece, as in "10,,20" or an empty
                            // cell, throws FormatException.
                            Splitt = r.Split(pRowData[iColumnIndex].ToString());
                            for (a = 0; a < Splitt.Length; a++)
                            {
                                // Pieces fill Data from index 0 in file order, so Data must be
                                // large enough for the longest Tg_Text list.
                                tLQData.Data[a] = Convert.ToInt64(Splitt[a]);
                            }
                            // AnzahlDW is the number of pieces, for example 3 for "10,20,30";
                            // bArrayWriteTelLQ derives the length byte and the number of staged
                            // words from it.
                            tLQData.AnzahlDW = Splitt.Length;
                        }
                    }
                    // A row without a Tg_Text column is still added, with AnzahlDW and Data left
                    // at their defaults.
                    ListLQTelegramme.Add(tLQData);

                }
            }
            return ListLQTelegramme;
        }


        /// <summary>
        /// Builds a write telegram for one contiguous range described by a CTelDataLQ, or returns
        /// null when CountNextAuftrag lies outside 2..63. MFA_Start equal to MFA_End selects the DW
        /// variant (byte 68 = 0x00); otherwise the MF variant (0x01) is used. Both variants put
        /// AnzahlDW+3 into length byte 11. The data words are staged from offset 76, so the
        /// telegram length grows with AnzahlDW; only the start MFA and DW are encoded, not the end
        /// values.
        /// </summary>
        public static byte[] bArrayWriteTelLQ(CTelDataLQ SendDataWrite, int CountNextAuftrag)
        {
            byte[] TmpBufferSend= new byte[1024];
            byte[] bSendData = new byte[1024];
            int j=0;
            int i=0;
            int iTelLength=0;
            byte OARh = 0;
            byte OARl = 0;
            byte[] rSendData;
            int AdrGruppentel;
            bool bSingleLQ = false;
            int inZaehler;
            int iSendDW;

            // Prüfen auf gültiges nextAuftragsnummer
            if (CountNextAuftrag >= 2 && CountNextAuftrag <= 63 )
            {
                // es dürfen Bits oder DW geschrieben werden, keine Zwischenwerte
                if (SendDataWrite.MFA_Start == SendDataWrite.MFA_End)
                {
                    bSingleLQ = true;
                }
                else
                {
                    bSingleLQ = false;
                }

                // Fixed frame prefix shared by all builders: four 0x55 bytes, 0xF0 and 0x00,
                // followed by the job number, 0x00 and 0x01. The encoded groups therefore start at
                // output offset 9.
                bSendData[0] = 0x55;
                bSendData[1] = 0x55;
                bSendData[2] = 0x55;
                bSendData[3] = 0x55;
                bSendData[4] = 0xF0;
                bSendData[5] = 0x00;
                // SAP
                bSendData[6] = (byte)CountNextAuftrag;
                bSendData[7] = 0x00;
                bSendData[8] = 0x01;        // Zieladressformat Gruppenadresse
                // j is the block number written after each 4-byte group; it starts at 2 in every
                // builder.
                j = 2;

                // Tel vorbelegen 
                // Src IA FF:2 
                // DRL wird nach Vollständigen Aufbau des Tel gesetzt
                TmpBufferSend[3]  = 0xFF;
                // Scratch bytes 3, 9, 11 and 25 form the head. Because each group is byte-reversed
                // on output, the first group goes out as FF 00 00 00, and length byte 11 leads the
                // third group.
                TmpBufferSend[9]  = 0x00;
                TmpBufferSend[11] = 3;
                // Priorität
                TmpBufferSend[25] = (byte)m_Sendeprioritaet;

                // NGA muß ein gültiger Novanet Telegrammadresse sein
                if (novanetGruppenadresse291 >= 31 * 1024)
                {
                    // Only the low 16 bits of the address are kept, split high byte then low byte.
                    OARh = (byte)((novanetGruppenadresse291 >> 8));
                    OARl = (byte)(novanetGruppenadresse291);
                }
                TmpBufferSend[64] = OARh;
                TmpBufferSend[65] = OARl;
                TmpBufferSend[66] = 0x00;
                TmpBufferSend[67] = 0x00;
                if (bSingleLQ == true)
                {
                    // DW setzen
                    TmpBufferSend[68] = 0x00;
                    // Anzahl DWs im Block setzen
                    iSendDW = SendDataWrite.AnzahlDW;
                    // With AnzahlDW 1 the length byte becomes 4; values above 252 overflow the
                    // byte cast.
                    TmpBufferSend[11] = (byte)((iSendDW) + 3);
                }
                else
                {
                    // MF setzen
                    TmpBufferSend[68] = 0x01;
                    // Anzahl DWs im Block setzen
                    iSendDW = SendDataWrite.AnzahlDW;
                    TmpBufferSend[11] = (byte)((iSendDW) + 3);
                }
                TmpBufferSend[69] = 0x00;
                // BasisID immer =0
                TmpBufferSend[70] = 0x00;
                // Bytes 70-71 stay zero; bytes 72-73 below take the station's group address.
                TmpBufferSend[71] = 0x00;
                // AOR mit der Gruppennummer der AS wird im DW 3/4 (0+1) des NOVATRANS-Telegramm geschrieben
                inZaehler = SendDataWrite.AS_Gra;
                // AS_Gra is stored high byte first in bytes 72-73; for example, 0x0123 gives 0x01
                // and 0x23, and bits above 16 are dropped.
                OARh = (byte)(inZaehler >> 8);
                OARl = (byte)(inZaehler);
                TmpBufferSend[72] = OARh;
                TmpBufferSend[73] = OARl;

                // MFA/DW
                TmpBufferSend[74] = (byte)SendDataWrite.MFA_Start;
                // Only the low 8 bits of MFA_Start and DW_Start are sent, in bytes 74 and 75.
                TmpBufferSend[75] = (byte)SendDataWrite.DW_Start;
                iTelLength = 76;
                // AnzahlDW words are staged starting at Data[0], as many as the length byte
                // declares. With AnzahlDW 1 the loop writes Data[0] and ends at offset 80.
                for (inZaehler = 0; inZaehler < iSendDW; inZaehler++)
                {
                    // Each word is staged high byte first, and the group reversal below puts it on
                    // the wire low byte first: 0x11223344 is sent as 44 33 22 11.
                    TmpBufferSend[iTelLength + 3] = (byte)(SendDataWrite.Data[inZaehler]);
                    TmpBufferSend[iTelLength + 2] = (byte)(SendDataWrite.Data[inZaehler] >> 8);
                    TmpBufferSend[iTelLength + 1] = (byte)(SendDataWrite.Data[inZaehler] >> 16);
                    TmpBufferSend[iTelLength + 0] = (byte)(SendDataWrite.Data[inZaehler] >> 24);
                    iTelLength = iTelLength + 4;
                }

                // im SAR stehen jetzt die MFA, Anzahl DW siehe oben 
                // im DW2 stehen die Daten 
                // LQ-Telegramme zusammen bauen
                AdrGruppentel = iTelLength;
                // Output grows by 5 bytes per group from offset 9. After the loop, the top bit of
                // the last block number is set to mark the final group.
                iTelLength = 9;
                // Copies scratch bytes 0..AdrGruppentel-1 as 4-byte groups. Since i starts at 2
                // and AdrGruppentel is a multiple of 4, the <= test stops at the same group as <
                // would. For AnzahlDW 1, AdrGruppentel is 80, which gives 20 groups, iTelLength
                // 109, and j ending at 22.
                for (i = 2; i <= AdrGruppentel; i = i + 4)
                {
                    bSendData[iTelLength + 0] = TmpBufferSend[i + 1];
                    bSendData[iTelLength + 1] = TmpBufferSend[i + 0];
                    bSendData[iTelLength + 2] = TmpBufferSend[i - 1];
                    bSendData[iTelLength + 3] = TmpBufferSend[i - 2];
                    bSendData[iTelLength + 4] = (byte)j;
                    iTelLength = iTelLength + 5;
                    j++;
                    // Block numbers run from 2 to 63 and then wrap to 0, so they always fit in six
                    // bits beside the 0x80 end marker and the 0xC0 closing flag.
                    if (j == 64)
                    {
                        j = 0;
                    }
                }

                // letzes Byte markieren
                bSendData[iTelLength - 1] |= 0x80;
                // IA+Priorität
                inZaehler = 0xC0 | j;

                // NextTrans-Adresse inkrementieren
                i = CountNextAuftrag + 1;
                // The trailer carries the following job number, wrapping 63 to 2 so that 0 and 1
                // never appear. A caller that numbers its telegrams can therefore pass this value
                // straight to the next build.
                if (i==64)
                    i = 2;
                bSendData[iTelLength] = (byte)i;
                // The closing byte is 0xC0 combined with the next block number; after 21 groups
                // that is 23, giving 0xD7.
                bSendData[iTelLength + 1] = (byte)inZaehler;
                iTelLength = iTelLength + 2;
                // Only the filled bytes are returned; the 1024-byte working buffers limit the
                // largest telegram that can be built.
                rSendData = new byte[iTelLength];
                Array.Copy(bSendData, rSendData, iTelLength);
                return rSendData;
            }
            return null;
        }

        // Mit dem LQ-Telegramm kann nur ein Wert angefordert werden, und DW 2 im Antworttelegramm bestimmt
        public static byte[] bArrayReadTelLQ(CTelDataLQ SendData,int CountNextAuftrag)
        {
            // Builds a read request for one contiguous range, or returns null when the job number
            // lies outside 2..63. Unlike the write builder it always stages exactly scratch bytes
            // 0..75, so the telegram length is fixed. It also overwrites SendData.AnzahlDW with
            // the computed count, which changes the caller's object.
            byte[] TmpBufferSend;
            byte[] bSendData;
            int j=0;
            int i;
            int iTelLength;
            byte OARh;
            byte OARl;
            byte[] rSendData;
            bool bSingleLQ=false;

            // es dürfen Bits oder DW geschrieben werden, keine Zwischenwerte
            if (SendData.MFA_Start == SendData.MFA_End)
            {
                // Equal MFA start and end means the range runs along DW; otherwise it runs along
                // MFA.
                bSingleLQ = true;
            }
            else
            {
                bSingleLQ = false;
            }
            TmpBufferSend = new byte[1024];
            bSendData = new byte[1024];
            // Prüfen auf gültiges nextAuftragsnummer
            OARh=0;
            OARl=0;
            // The range classification and buffer setup above happen before this check, but
            // nothing observable changes when null is returned.
            if (CountNextAuftrag >= 2 && CountNextAuftrag <= 63 )
            {

                bSendData[0] = 0x55;
                bSendData[1] = 0x55;
                bSendData[2] = 0x55;
                bSendData[3] = 0x55;
                bSendData[4] = 0xF0;
                bSendData[5] = 0x00;

                bSendData[6] = (byte)(CountNextAuftrag);
                bSendData[7] = 0x00;
                bSendData[8] = 0x01;
                j = 2;

                // Tel Vorbelegen => laut NovaNetAdressierung wird Gruppennummer von 0xFF=255
                TmpBufferSend[3] = 0xFF;
                TmpBufferSend[9] = 0x00;
                TmpBufferSend[11] = 3;
                TmpBufferSend[25] = (byte)m_Sendeprioritaet;
                // NGA muß ein gültiger Novanet Telegrammadresse sein
                if (novanetGruppenadresse291 >= 31 * 1024)
                {
                    OARh = (byte)((novanetGruppenadresse291 >> 8));
                    OARl = (byte)(novanetGruppenadresse291);
                }
                TmpBufferSend[64] = OARh;
                TmpBufferSend[65] = OARl;
                TmpBufferSend[66] = 0x00;
                TmpBufferSend[67] = 0x00;
                // Provisional command bytes; the branches below always overwrite both of them.
                TmpBufferSend[68] = 0x40;
                TmpBufferSend[69] = 0x20;
                TmpBufferSend[70] = 0x00;
                TmpBufferSend[71] = 0x00;
                // AOR mit der Gruppennummer der AS wird im DW 3/4 (0+1) des NOVATRANS-Telegramm geschrieben
                TmpBufferSend[72] = (byte)(SendData.AS_Gra >> 8);
                TmpBufferSend[73] = (byte)(SendData.AS_Gra);
                TmpBufferSend[74] = (byte)SendData.MFA_Start;
                TmpBufferSend[75] = (byte)SendData.DW_Start;

                // Single-LQ
                if (bSingleLQ == true)
                {
                    int toDW;
                    int frDW;
                    int AnzDW;
                    // Anzahl der geforderten DW'S einrechnen
                    toDW = SendData.DW_End;
                    // The count is DW_End - DW_Start, plus one when the range starts at 0 or is a
                    // single word. For example, 5..5 gives 1, 0..3 gives 4, and 5..8 gives 3.
                    frDW = SendData.DW_Start;
                    AnzDW = toDW - frDW;
                    SendData.AnzahlDW = AnzDW;
                    // Both conditions lead to the same adjustment; a range that starts at 0 and
                    // ends at 0 is counted once, as 1.
                    if (frDW == 0 || toDW == frDW)
                    {
                        SendData.AnzahlDW = AnzDW + 1;
                    }
                    TmpBufferSend[68] = 0x40;
                    // Byte 68 = 0x40 marks a DW range; byte 69 holds the count's low 8 bits.
                    TmpBufferSend[69] = (byte)SendData.AnzahlDW;
                }
                else
                {
                    int toMF;
                    int frMF;
                    int AnzMF;
                    // Anzahl der geforderten MFA'S einrechnen
                    toMF = SendData.MFA_End;
                    // Same counting rule applied to MFA numbers; for example, MFA 60..62 gives 2,
                    // and 0..2 gives 3.
                    frMF = SendData.MFA_Start;
                    AnzMF = toMF - frMF;
                    SendData.AnzahlDW = AnzMF;
                    if (frMF == 0 || toMF == frMF)
                    {
                        SendData.AnzahlDW = AnzMF + 1;
                    }
                    // Byte 68 = 0x41 marks an MFA range.
                    TmpBufferSend[68] = 0x41;
                    TmpBufferSend[69] = (byte)SendData.AnzahlDW;
                }

                // im SAR stehen jetzt die MFA, Anzahl DW siehe oben 
                // im DW2 stehen die Daten 
                // Tel zusammenbauen
                iTelLength = 9;
                // Always exactly 19 groups covering scratch bytes 0..75, so iTelLength reaches 9 +
                // 19*5 = 104 and j ends at 21 without wrapping. The last block number then gets
                // its 0x80 end marker.
                for (i = 2; i < 76; i = i + 4)
                {
                    bSendData[iTelLength + 0] = TmpBufferSend[i + 1];
                    bSendData[iTelLength + 1] = TmpBufferSend[i + 0];
                    bSendData[iTelLength + 2] = TmpBufferSend[i - 1];
                    bSendData[iTelLength + 3] = TmpBufferSend[i - 2];
                    bSendData[iTelLength + 4] = (byte)j;
                    j++;
                    iTelLength = iTelLength + 5;
                }
                // letzes Byte markieren
                bSendData[iTelLength - 1] |= 0x80;
                // IA+Priorität
                i = CountNextAuftrag + 1;
                // The next job number wraps 63 to 2, as in the write builder.
                if (i == 64)
                    i = 2;
                bSendData[iTelLength] = (byte)(i);
                // 0xC0 | 21 gives a fixed closing byte of 0xD5.
                bSendData[iTelLength + 1] = (byte)(0xc0 | j);
                // The length advances by 3, one more than the two trailer bytes written, so the
                // returned 107-byte array ends with a zero byte from the fresh buffer.
                iTelLength = iTelLength + 3;
                rSendData = new byte[iTelLength];
                Array.Copy(bSendData, rSendData, iTelLength);
                return rSendData;
            }
            return null;
        }

        /// <summary>
        /// Builds a write telegram for a list of separate addresses, or returns null when the job
        /// number lies outside 2..63. Each of the AnzahlDW entries takes 8 scratch bytes from
        /// offset 72: station address, MFA, DW and a 32-bit value. The length byte is AnzahlDW*2+3,
        /// so 5 entries give 13.
        /// </summary>
        public static byte[] bArrayWriteTelRandom(CTelDataRandom SendRandom,int CountNextAuftrag)
        {
            byte[] TmpBufferSend;
            byte[] bSendData;
            int j=0;
            int i;
            int k;
            byte[] rSendData;
            int AdrGruppentel;
            int iTelLength;
            byte OARh;
            byte OARl;

            TmpBufferSend = new byte[1024];
            bSendData = new byte[1024];
            OARh = 0;
            OARl = 0;
            // Prüfen auf gültiges nextAuftragsnummer
            if (CountNextAuftrag >= 2 && CountNextAuftrag <= 63)
            {

                bSendData[0] = 0x55;
                bSendData[1] = 0x55;
                bSendData[2] = 0x55;
                bSendData[3] = 0x55;
                bSendData[4] = 0xF0;
                bSendData[5] = 0x00;
                bSendData[6] = (byte)(CountNextAuftrag);
                bSendData[7] = 0x00;
                bSendData[8] = 0x01;
                j = 2;

                TmpBufferSend[3] = 0xFF;
                TmpBufferSend[9] = 0x00;
                // The cast keeps only 8 bits, so AnzahlDW must stay below 127 for the length byte
                // to be exact.
                TmpBufferSend[11] = (byte)(SendRandom.AnzahlDW * 2 + 3);
                TmpBufferSend[25] = (byte)(m_Sendeprioritaet);
                // NGA muß ein gültiger Novanet Telegrammadresse sein
                if (novanetGruppenadresse291 >= 31 * 1024)
                {
                    OARh = (byte)((novanetGruppenadresse291 >> 8));
                    OARl = (byte)(novanetGruppenadresse291);
                }
                TmpBufferSend[64] = OARh;
                TmpBufferSend[65] = OARl;
                TmpBufferSend[66] = 0x00;
                TmpBufferSend[67] = 0x00;
                TmpBufferSend[68] = 0x02;
                TmpBufferSend[69] = 0x00;
                TmpBufferSend[70] = 0x00;
                TmpBufferSend[71] = 0x00;
                i = 72;
                k = 0;
                // The do-while stages entry 0 even when AnzahlDW is 0; the length byte then still
                // says 3.
                do
                {
                    // Every entry carries its own station address with bit 15 set (high byte OR
                    // 0x80), so AS_Gra must be filled for every entry, as AS_BlockDownloadData
                    // does. MFA and DW keep their low 8 bits, and the value is staged high byte
                    // first.
                    TmpBufferSend[i] = (byte)(SendRandom.AS_Gra[k] >> 8 | 128);
                    TmpBufferSend[i + 1] = (byte)(SendRandom.AS_Gra[k]);
                    TmpBufferSend[i + 2] = (byte)(SendRandom.MFA[k]);
                    TmpBufferSend[i + 3] = (byte)(SendRandom.DW[k]);
                    TmpBufferSend[i + 4] = (byte)(SendRandom.Data[k] >> 24);
                    TmpBufferSend[i + 5] = (byte)(SendRandom.Data[k] >> 16);
                    TmpBufferSend[i + 6] = (byte)(SendRandom.Data[k] >> 8);
                    TmpBufferSend[i + 7] = (byte)(SendRandom.Data[k]);
                    i = i + 8;
                    k++;
                } while (k < SendRandom.AnzahlDW);
                // im DW2 stehen die Daten 
                // Tel zusammenbauen
                AdrGruppentel = i;
                // AdrGruppentel is 72 + 8*entries and always a multiple of 4, so the copy below
                // ends exactly at the last staged byte.
                iTelLength = 9;
                // With 2 entries, AdrGruppentel is 88, which gives 22 groups, iTelLength 119,
                // block number 24 at the end, and closing byte 0xD8.
                for (i = 2; i <= AdrGruppentel; i = i + 4)
                {
                    bSendData[iTelLength + 0] = TmpBufferSend[i + 1];
                    bSendData[iTelLength + 1] = TmpBufferSend[i + 0];
                    bSendData[iTelLength + 2] = TmpBufferSend[i - 1];
                    bSendData[iTelLength + 3] = TmpBufferSend[i - 2];
                    bSendData[iTelLength + 4] = (byte)(j);
                    // This parses as (j + 1) & 0x3F, because + binds tighter than &, so the block
                    // number wraps from 63 to 0.
                    j = j + 0x01 & 0x3F;
                    iTelLength = iTelLength + 5;
                }
                // letzes Byte markieren
                bSendData[iTelLength - 1] |= 0x80;

                // IA+Priorität
                i = CountNextAuftrag + 1;
                // The next job number wraps 63 to 2.
                if (i == 64)
                    i = 2;
                bSendData[iTelLength] = (byte)(i);
                bSendData[iTelLength + 1] = (byte)(0xc0 | j);
                // The returned array holds exactly the frame, the groups and the two trailer
                // bytes.
                iTelLength = iTelLength + 2;
                rSendData = new byte[iTelLength];
                Array.Copy(bSendData, rSendData, iTelLength);
                return rSendData;
            }
            return null;
        }

        /// <summary>
        /// Builds a read request for a list of MFA/DW pairs at one station, or returns null when
        /// the job number lies outside 2..63. ReadRandom.AS_Gra[0] is read before that check, so
        /// ReadRandom must not be null even for an invalid number. The first pair sits in bytes
        /// 74-75, and further pairs follow two bytes each from offset 76.
        /// </summary>
        public static byte[] bArrayReadTelRandom(CTelDataRandom ReadRandom,int CountNextAuftrag)
        {
            byte[] TmpBufferSend;
            byte[] bSendData;
            int j=0;
            int i;
            byte[] rSendData;
            int iTelLength;
            byte OARh;
            byte OARl;
            int iAS_Gra;
            int iAnzahlZulesendeDW;
            int iBlockNr;

            TmpBufferSend = new byte[1024];
            bSendData = new byte[1024];
            OARh = 0;
            OARl = 0;
            // Prüfen auf gültiges nextAuftragsnummer
            iAS_Gra = ReadRandom.AS_Gra[0];
            if (CountNextAuftrag >= 2 && CountNextAuftrag <= 63)
            {

                bSendData[0] = 0x55;
                bSendData[1] = 0x55;
                bSendData[2] = 0x55;
                bSendData[3] = 0x55;
                bSendData[4] = 0xF0;
                bSendData[5] = 0x00;
                bSendData[6] = (byte)(CountNextAuftrag);
                bSendData[7] = 0x00;
                bSendData[8] = 0x01;
                // Plays the role of j in the other builders, because j here counts the staged
                // pairs.
                iBlockNr = 2;

                TmpBufferSend[3] = 0xFF;
                TmpBufferSend[9] = 0x00;
                TmpBufferSend[11] = 0x03;
                TmpBufferSend[25] = (byte)(m_Sendeprioritaet );

                // NGA muß ein gültiger Novanet Telegrammadresse sein
                if (novanetGruppenadresse291 >= 31 * 1024)
                {
                    OARh = (byte)((novanetGruppenadresse291 >> 8));
                    OARl = (byte)(novanetGruppenadresse291);
                }
                TmpBufferSend[64] = OARh;
                TmpBufferSend[65] = OARl;
                TmpBufferSend[66] = 0x00;
                TmpBufferSend[67] = 0x00;
                TmpBufferSend[68] = 0x43;
                TmpBufferSend[69] = 0x00;
                TmpBufferSend[70] = 0x00;
                TmpBufferSend[71] = 0x00;
                TmpBufferSend[72] = (byte)(iAS_Gra >> 8);
                TmpBufferSend[73] = (byte)(iAS_Gra);
                TmpBufferSend[74] = (byte)(ReadRandom.MFA[0]);
                // Bit 7 of every DW byte is set, so DW 40 is sent as 0xA8; DWs therefore must stay
                // below 128 to keep their value.
                TmpBufferSend[75] = (byte)(ReadRandom.DW[0] | 0x80);
                j = 1;
                i = 76;
                // Pairs 1..AnzahlDW-1 follow two bytes each; after the loop j equals AnzahlDW.
                if (ReadRandom.AnzahlDW > 1)
                {
                    while (j < ReadRandom.AnzahlDW)
                    {
                        TmpBufferSend[i] = (byte)(ReadRandom.MFA[j]);
                        TmpBufferSend[i + 1] = (byte)(ReadRandom.DW[j] | 0x80);
                        i = i + 2;
                        j++;
                    }
                }
                else
                {
                    // With a single entry (or none) four zero bytes fill the next group, and j
                    // stays 1.
                    TmpBufferSend[76] = 0;
                    TmpBufferSend[77] = 0;
                    TmpBufferSend[78] = 0;
                    TmpBufferSend[79] = 0;
                    i = 80;
                }

                // Pads to a 4-byte boundary: an even AnzahlDW leaves i two bytes short. For
                // example, AnzahlDW 2 gives i = 78, which is padded to 80.
                if ((i % 4)!=0)
                {
                    // j/2 is AnzahlDW/2 when there is more than one entry and 0 for a single
                    // entry. The length byte below is this value plus 3, so 17 entries give 11.
                    iAnzahlZulesendeDW = j / 2;
                    TmpBufferSend[i] = 0;
                    TmpBufferSend[i + 1] = 0;
                    i = i + 2;
                }
                else
                {
                    iAnzahlZulesendeDW = j / 2;
                }
                TmpBufferSend[11] = (byte)(iAnzahlZulesendeDW + 3);

                // im DW2 stehen die Daten 
                // Tel zusammenbauen
                iTelLength = 9;
                // The inclusive bound i + 2 copies one group of zero bytes past the staged data.
                // For AS_AbfrageType's 17 entries, i ends at 108 and the loop makes 28 groups over
                // bytes 0..111. iTelLength becomes 149, the block number ends at 30, and the
                // closing byte is 0xDE.
                for (j = 2; j <= i + 2; j = j + 4)
                {
                    bSendData[iTelLength + 0] = TmpBufferSend[j + 1];
                    bSendData[iTelLength + 1] = TmpBufferSend[j + 0];
                    bSendData[iTelLength + 2] = TmpBufferSend[j - 1];
                    bSendData[iTelLength + 3] = TmpBufferSend[j - 2];
                    bSendData[iTelLength + 4] = (byte)(iBlockNr);
                    // This parses as (iBlockNr + 1) & 0x3F, so the number wraps from 63 to 0.
                    iBlockNr = iBlockNr + 0x01 & 0x3F;
                    iTelLength = iTelLength + 5;
                }
                // letzes Byte markieren
                bSendData[iTelLength - 1] = (byte)(bSendData[iTelLength - 1] | 0x80);

                // IA+Priorität
                i = CountNextAuftrag + 1;
                if (i == 64)
                    i = 2;
                bSendData[iTelLength] = (byte)(i);
                bSendData[iTelLength + 1] = (byte)(0xc0 | iBlockNr);
                iTelLength = iTelLength + 2;
                // Copies iTelLength + 1 bytes, so the array ends with one extra zero byte; the
                // 17-entry example gives 152 bytes.
                rSendData = new byte[iTelLength + 1];
                Array.Copy(bSendData, rSendData, iTelLength + 1);
                return rSendData;
            }
            return null;
        }
        #endregion

        #region  public Methoden
        /// <summary>
        /// Initialisierungstelegramm erzeugen
        /// </summary>
        public static ArrayList AS_Init(StationsParameter[] AS_InitList,int CountNextAuftrag)
        {
            // Builds one start-up telegram per station, in list order, using consecutive job
            // numbers from CountNextAuftrag with 64 wrapping to 2; starting at 62 gives 62, 63, 2,
            // 3. Each station's AS_Init_Error flag is reset to false as its telegram is built.
            int i;
            int AStmp;
            int k;

            ArrayList pSendInitList=new ArrayList();
            AStmp = CountNextAuftrag;
            
            for (k = 0; k < AS_InitList.Length; k++)
            {
                i = AS_InitList[k].AS_Stationsnummer;
                // An out-of-range number makes bArrayAS_Init return null, which is still added to
                // the list. Because the counter only wraps at exactly 64, a start of 0 yields two
                // nulls before valid telegrams, while a start above 64 never reaches the valid
                // range.
                pSendInitList.Add(bArrayAS_Init(i, AStmp));
                AS_InitList[k].AS_Init_Error = false;
                AStmp++;
                // Keeps the counter in step with the wrap rule each builder applies to its own
                // trailer number.
                if (AStmp == 64)
                {
                    AStmp = 2;
                }
            }
            return pSendInitList;
        }

        /// <param name="AS_Gruppennummer">Automtiergruppenadresse</param>
        /// <param name="CountNextAuftrag">NextAuftrag für den LQ</param>
        public static byte[] bArrayAS_Init(int AS_Gruppennummer, int CountNextAuftrag)
        {
            // Builds a fixed-size start-up telegram for one station, or returns null when the job
            // number lies outside 2..63. It uses command byte 0x90 at offset 68, the station group
            // number in bytes 72-73, and zero MFA and DW. Like bArrayReadTelLQ it always has 19
            // groups, but it returns exactly 106 bytes, with closing byte 0xD5.
            byte[] TmpBufferSend;
            byte[] bSendData;
            int j;
            int i;

            byte[] rSendData;
            byte OARh=0;
            byte OARl=0;

            TmpBufferSend = new byte[1024];
            bSendData = new byte[1024];
            // Prüfen auf gültiges nextAuftragsnummer
            if (CountNextAuftrag >= 2 && CountNextAuftrag <= 63)
            {

                bSendData[0] = 0x55;
                bSendData[1] = 0x55;
                bSendData[2] = 0x55;
                bSendData[3] = 0x55;
                bSendData[4] = 0xF0;
                bSendData[5] = 0x00;

                bSendData[6] = (byte)(CountNextAuftrag);
                bSendData[7] = 0x00;
                bSendData[8] = 0x01;
                j = 2;

                TmpBufferSend[3] = 0xFF;
                TmpBufferSend[9] = 0x00;
                TmpBufferSend[11] = 0x03;
                // The priority is fixed at 0x0F here rather than taken from m_Sendeprioritaet.
                TmpBufferSend[25] = 0x0F;
                // NGA muß ein gültiger Novanet Telegrammadresse sein
                if (novanetGruppenadresse291 >= 31 * 1024)
                {
                    OARh = (byte)((novanetGruppenadresse291 >> 8));
                    OARl = (byte)(novanetGruppenadresse291);
                }
                TmpBufferSend[64] = OARh;
                TmpBufferSend[65] = OARl;
                TmpBufferSend[66] = 0x00;
                TmpBufferSend[67] = 0x00;
                // Bytes 69-71 stay zero, so this telegram carries no count and no data.
                TmpBufferSend[68] = 0x90;
                TmpBufferSend[69] = 0x00;
                TmpBufferSend[70] = 0x00;
                TmpBufferSend[71] = 0x00;
                TmpBufferSend[72] = (byte)(AS_Gruppennummer >> 8);
                TmpBufferSend[73] = (byte)(AS_Gruppennummer);
                TmpBufferSend[74] = 0x00;
                TmpBufferSend[75] = 0x00;
                // im DW2 stehen die Daten 
                // Tel zusammenbauen
                int iTelLength = 9;
                // The bound is fixed at 76, covering bytes 0..75 in 19 groups; j ends at 21.
                for (i = 2; i < 76; i = i + 4)
                {
                    bSendData[iTelLength + 0] = TmpBufferSend[i + 1];
                    bSendData[iTelLength + 1] = TmpBufferSend[i + 0];
                    bSendData[iTelLength + 2] = TmpBufferSend[i - 1];
                    bSendData[iTelLength + 3] = TmpBufferSend[i - 2];
                    bSendData[iTelLength + 4] = (byte)j;
                    j++;
                    iTelLength = iTelLength + 5;
                }
                // letzes Byte markieren
                bSendData[iTelLength - 1] |= 0x80;
                // IA+Priorität
                i = CountNextAuftrag + 1;
                if (i == 64)
                    i = 2;
                bSendData[iTelLength] = (byte)(i);
                bSendData[iTelLength + 1] = (byte)(0xc0 | j);
                iTelLength = iTelLength + 2;
                rSendData = new byte[iTelLength];
                Array.Copy(bSendData, rSendData, iTelLength);
                return rSendData;
            }
            return null;
        }
        /// <summary>
        /// Automantenstationen Freigeben oder sperren
        /// </summary>
        public static ArrayList AS_FreigebenSperren(
                                bool bSperen,
                                int AS_Gruppennummer,
                                ArrayList pAr)
        {
            // Returns write descriptions, not telegrams: one CTelDataLQ per station, each setting
            // MFA 60, DW 8 to 0x01000000 when bSperen is true and to 0 otherwise. With pAr given,
            // its entries are the stations and AS_Gruppennummer is ignored. Because MFA_Start
            // equals MFA_End, bArrayWriteTelLQ would encode each description as a DW write.
            bool bFreigabe = true;
            CTelDataLQ tLQData;
            CTelDataLQ tLQDatatmp;
            int iCount;


            ArrayList pGroupeSendList = new ArrayList();
            pGroupeSendList.Clear();
            // A non-null but empty pAr yields an empty list rather than falling back to
            // AS_Gruppennummer.
            if (pAr != null)
            {
                    for (iCount = 0; iCount < pAr.Count; iCount++)
                    {
                        // This unboxing cast requires every element to be a boxed int; any other
                        // element type throws InvalidCastException.
                        int i = (int)pAr[iCount];
                        tLQDatatmp = new CTelDataLQ();
                        tLQDatatmp.AS_Gra = i;
                        tLQDatatmp.MFA_Start = 60;
                        tLQDatatmp.MFA_End = 60;
                        tLQDatatmp.DW_Start = 8;
                        tLQDatatmp.DW_End = 8;
                        if (bSperen == bFreigabe)
                        {
                            // 1 << 24 puts the 1 into the high byte of the word, giving
                            // 0x01000000.
                            tLQDatatmp.Data[0] = 1 << 24;
                        }
                        else
                        {
                            tLQDatatmp.Data[0] = 0;
                        }
                        tLQDatatmp.AnzahlDW = 1;
                        pGroupeSendList.Add(tLQDatatmp);
                    }
            }
            else
            {
                tLQData = new CTelDataLQ();
                tLQData.AS_Gra = AS_Gruppennummer;
                tLQData.MFA_Start = 60;
                tLQData.MFA_End = 60;
                tLQData.DW_Start = 8;
                tLQData.DW_End = 8;
                if (bSperen == bFreigabe)
                {
                    tLQData.Data[0] = 1 << 24;
                }
                else
                {
                    tLQData.Data[0] = 0;
                }
                tLQData.AnzahlDW = 1;
                pGroupeSendList.Add(tLQData);
            }
            return pGroupeSendList;
            
        }

        public static ArrayList AS_SetTime(
                    DateTime dtToSend,
                    int AS_Gruppennummer,
                    ArrayList pAr)

        {
            // Builds write descriptions that set MFA 60, DW 6 to the packed clock word from
            // DateTime_inAS, one per station, with the same pAr and AS_Gruppennummer rules as
            // AS_FreigebenSperren. DateTime.MinValue acts as "use the local clock now".
            CTelDataLQ tLQData;
            CTelDataLQ tLQDatatmp;
            DateTime AkTime;
            int iCount;


            ArrayList pGroupeSendList = new ArrayList();
            pGroupeSendList.Clear();
            int newAStime;
            if (pAr != null)
            {
                    for (iCount = 0; iCount < pAr.Count; iCount++)
                    {
                        int AS_Gra;
                        AS_Gra = (int)pAr[iCount];
                        // The local clock is read again for each station, so in a long list later
                        // stations can receive a value one second later than earlier ones.
                        if (dtToSend == DateTime.MinValue)
                        {
                            // Lokale Systemzeit holen
                            AkTime = DateTime.Now;
                        }
                        else
                        {
                            AkTime = dtToSend;
                        }
                        // The packed value always fits in 31 bits, so it is never negative when
                        // stored in Data[0].
                        newAStime = DateTime_inAS(AkTime);
                        tLQDatatmp = new CTelDataLQ();
                        tLQDatatmp.AS_Gra = AS_Gra;
                        tLQDatatmp.MFA_Start = 60;
                        tLQDatatmp.MFA_End = 60;
                        tLQDatatmp.DW_Start = 6;
                        tLQDatatmp.DW_End = 6;
                        tLQDatatmp.Data[0] = newAStime;
                        tLQDatatmp.AnzahlDW = 1;
                        pGroupeSendList.Add(tLQDatatmp);
                    }

            }
            else
            {
                    if (dtToSend == DateTime.MinValue)
                    {
                        // Lokale Systemzeit holen
                        AkTime = DateTime.Now;
                    }
                    else
                    {
                        AkTime = dtToSend;
                    }
                    newAStime = DateTime_inAS(AkTime);
                    tLQData = new CTelDataLQ();
                    tLQData.AS_Gra = AS_Gruppennummer;
                    tLQData.MFA_Start = 60;
                    tLQData.MFA_End = 60;
                    tLQData.DW_Start = 6;
                    tLQData.DW_End = 6;
                    tLQData.Data[0] = newAStime;
                    tLQData.AnzahlDW = 1;
                    pGroupeSendList.Add(tLQData);
            }
            return pGroupeSendList;

        }

        /// <summary>
        /// Fills FragRandom with a fixed list of 17 MFA/DW pairs for one station, ready for
        /// bArrayReadTelRandom. These are DWs 40-45 and 48-55 of MFA 60, followed by 63/20, 61/4
        /// and 60/6. Only AS_Gra[0] is set, because that builder reads no other station entry. The
        /// arrays must hold at least 17 entries, and the method always returns 0.
        /// </summary>
        public static int AS_AbfrageType(int AS_Gruppenadresse,CTelDataRandom FragRandom)
        {
            FragRandom.AS_Gra[0] = AS_Gruppenadresse;
            FragRandom.MFA[0] = 60;
            FragRandom.DW[0] = 40;
            FragRandom.MFA[1] = 60;
            FragRandom.DW[1] = 41;
            FragRandom.MFA[2] = 60;
            FragRandom.DW[2] = 42;
            FragRandom.MFA[3] = 60;
            FragRandom.DW[3] = 43;
            FragRandom.MFA[4] = 60;
            FragRandom.DW[4] = 44;
            FragRandom.MFA[5] = 60;
            FragRandom.DW[5] = 45;
            FragRandom.MFA[6] = 60;
            FragRandom.DW[6] = 48;
            FragRandom.MFA[7] = 60;
            FragRandom.DW[7] = 49;
            FragRandom.MFA[8] = 60;
            FragRandom.DW[8] = 50;
            FragRandom.MFA[9] = 60;
            FragRandom.DW[9] = 51;
            FragRandom.MFA[10] = 60;
            FragRandom.DW[10] = 52;
            FragRandom.MFA[11] = 60;
            FragRandom.DW[11] = 53;
            FragRandom.MFA[12] = 60;
            FragRandom.DW[12] = 54;
            FragRandom.MFA[13] = 60;
            FragRandom.DW[13] = 55;
            FragRandom.MFA[14] = 63;
            FragRandom.DW[14] = 20;
            FragRandom.MFA[15] = 61;
            FragRandom.DW[15] = 4;
            FragRandom.MFA[16] = 60;
            FragRandom.DW[16] = 6;

            FragRandom.AnzahlDW = 17;
            return 0;
        }

        /// <summary>
        /// Turns packed 32-bit words into text, four ASCII characters per word, high byte first;
        /// bytes below 32 become spaces, so 0x41420043 gives "AB C". It returns the 24-character
        /// string built from Wertlist[0..5]. Wertlist must still hold at least 14 entries, because
        /// the second loop reads Wertlist[6..13].
        /// </summary>
        public static string GetHausadresse(int[] Wertlist)
        {
            byte[] NbA = new byte[50];
            long Werte;

            byte Wert4;
            byte Wert3;
            byte Wert2;
            byte Wert1;

            int i;
            int j = 0;

            int DWPt = 2;

            Encoding AE = Encoding.ASCII;

            for (i = 0; i < 6; i++)
            {
                // Widening the int to a long sign-extends it, but the shifts and byte casts below
                // use only its low 32 bits.
                Werte = Wertlist[i];
                Wert4 = (byte)(Werte >> 24);
                Wert3 = (byte)(Werte >> 16);
                Wert2 = (byte)(Werte >> 8);
                Wert1 = (byte)(Werte);
                // Replacing control bytes with 32 keeps the decoded text free of NUL and other
                // non-printing characters.
                if (Wert1 < 32)
                {
                    Wert1 = 32;
                }
                if (Wert2 < 32)
                {
                    Wert2 = 32;
                }
                if (Wert3 < 32)
                {
                    Wert3 = 32;
                }
                if (Wert4 < 32)
                {
                    Wert4 = 32;
                }

                // DWPt starts at 2 and steps by 4, so word i lands in NbA[4i..4i+3].
                NbA[(DWPt - 2)] = Wert4;
                NbA[(DWPt - 1)] = Wert3;
                NbA[(DWPt)] = Wert2;
                NbA[(DWPt + 1)] = Wert1;
                DWPt = DWPt + 4;

            }

            string sPreProgramm;
            // Decodes exactly the 24 bytes from the six words; Encoding.ASCII turns bytes of 128
            // and above into '?'.
            sPreProgramm = AE.GetString(NbA, 0, 24);

            DWPt = 6;
            for (j = 2; j <= 30; j = j + 4)
            {
                Werte = Wertlist[DWPt];
                Wert4 = (byte)(Werte >> 24);
                Wert3 = (byte)(Werte >> 16);
                Wert2 = (byte)(Werte >> 8);
                Wert1 = (byte)(Werte);
                if (Wert1 < 32)
                {
                    Wert1 = 32;
                }
                if (Wert2 < 32)
                {
                    Wert2 = 32;
                }
                if (Wert3 < 32)
                {
                    Wert3 = 32;
                }
                if (Wert4 < 32)
                {
                    Wert4 = 32;
                }

                NbA[(j - 2)] = Wert4;
                NbA[(j - 1)] = Wert3;
                NbA[(j)] = Wert2;
                NbA[(j + 1)] = Wert1;
                DWPt = DWPt + 1;

            }
            
            string sPostProgramm;
            
            sPostProgramm = AE.GetString(NbA, 0, 32);

            return sPreProgramm;
        }

        /// <summary>
        /// Telegramm zum Schreiben von Daten mn Novatrans erzeugen
        /// </summary>
        public static ArrayList AS_UploadData(ArrayList pArUpData,int GrupAdr)
        {
            
            // Groups the addresses of one station into CTelDataRandom blocks of at most 32
            // entries, recording only MFA and DW (no values) and AS_Gra[0]. A single-word item
            // whose MFA/DW equals the immediately preceding single item is skipped. A multi-word
            // item expands to width/32 consecutive DWs of its MFA. Every element of pArUpData must
            // be a CFComDataBaseDW, because a null from "as" throws on get_DataKind.
            int iCountDW;
            int AnzZuschreibDW;
            int iPrivZuschreibMFA;
            int iPrivZuschreibDW;

            int iZuschreibMFA;
            int iZuschreibDW;

            int i;
            int k;

            ArrayList   pTelList;
            CTelDataRandom pRandomData;
            CFComDataBaseDW pDataRec;
            CFComDataSingleDW pSingleData;
            CFComDataMultipleDW pMultiData;

            iPrivZuschreibMFA=-1;
            iPrivZuschreibDW=-1;
            iCountDW = 0;
            pTelList = new ArrayList();
            
            pRandomData = new CTelDataRandom();
            pRandomData.AS_Gra[0] = GrupAdr;

            for (k = 0; k < pArUpData.Count; k++)
            {
                pDataRec = pArUpData[k] as CFComDataBaseDW;
                    // für jeden einzelnen Datensatz Vorbelegungen ermitteln
                    AnzZuschreibDW = 1;
                    if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                    {
                        pMultiData = pDataRec as CFComDataMultipleDW;
                        if (pMultiData != null)
                        {
                            // The bit width is divided by 32 and truncated, so 96 bits give 3
                            // entries and 40 bits give 1.
                            AnzZuschreibDW = pMultiData.get_WidthDW_inBit() / 32;
                        }
                    }
                    // The fullness test runs before the duplicate check, so a block can be flushed
                    // for a single item that is then skipped, leaving the new block empty.
                    if ((AnzZuschreibDW + iCountDW) > 32)
                    {
                        // Block ist voll => raus damit und nend neues Tel generieren
                        pRandomData.AnzahlDW = iCountDW;
                        pTelList.Add(pRandomData);
                        pRandomData = new CTelDataRandom();
                        pRandomData.AS_Gra[0] = GrupAdr;
                        iCountDW = 0;
                    }

                    if (pDataRec.get_DataKind() == enumFComDataKind.SingleDW)
                    {
                        pSingleData = pDataRec as CFComDataSingleDW;
                        if (pSingleData != null)
                        {

                            iZuschreibMFA = pSingleData.get_Mfa();
                            iZuschreibDW = pSingleData.get_DW();
                            // hat sich zum letzten eine Adresse verändert
                            if (iZuschreibMFA != iPrivZuschreibMFA ||
                                iZuschreibDW != iPrivZuschreibDW)
                            {
                                // Only a consecutive repeat is dropped; the same address appearing
                                // again after a different one is added again.
                                pRandomData.DW[iCountDW] = iZuschreibDW;
                                pRandomData.MFA[iCountDW] = iZuschreibMFA;
                                iCountDW = iCountDW + 1;
                                iPrivZuschreibMFA = iZuschreibMFA;
                                iPrivZuschreibDW = iZuschreibDW;
                            }
                        }

                    }
                    if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                    {
                        pMultiData = pDataRec as CFComDataMultipleDW;
                        if (pMultiData != null)
                        {
                            // Vorbelegung von Multidaten nullen
                            iPrivZuschreibMFA = -1;
                            // Resetting the remembered address makes sure the next single item is
                            // never taken as a repeat of this multi-word item.
                            iPrivZuschreibDW = -1;

                            AnzZuschreibDW = pMultiData.get_WidthDW_inBit() / 32;
                            int iInitDw;
                            int iStartDW;
                            int iKindZuschreibDW;

                            iStartDW = pMultiData.get_DW();
                            // wenn große Tels erzeugt werden, dann nicht auf eine Adresse 
                            // sondern auf die benachbarten Adressen schreiben
                            iInitDw = iStartDW - iCountDW;
                            // Inside the loop, iInitDw + iCountDW equals iStartDW + i. For
                            // example, start DW 10 with 3 entries already in the block gives
                            // iInitDw 7 and entries 10, 11, 12 in slots 3, 4, 5.
                            for (i = 0; i < AnzZuschreibDW; i++)
                            {
                                // Daten in Schleppzeiger einordnen
                                iKindZuschreibDW = iInitDw + iCountDW;
                                pRandomData.DW[iCountDW] = iKindZuschreibDW;
                                pRandomData.MFA[iCountDW] = pMultiData.get_Mfa();
                                iCountDW = iCountDW + 1;
                            }
                        }

                    }

            }
            if (iCountDW > 0 )
            {
                // The final block is stored with AnzahlDW set to iCountDW, as a full block is;
                // when no slot is filled, no final block is added.
                pRandomData.AnzahlDW = iCountDW;
                pTelList.Add(pRandomData);
            }
            return pTelList;
        }

        /// <summary>
        /// Packs item values for one station into CTelDataRandom blocks of at most 28 entries for
        /// bArrayWriteTelRandom. Each entry carries the station, MFA, DW and value, and items keep
        /// their order with no duplicate removal. A multi-word item adds width/32 entries at
        /// consecutive DWs, taking its values in order from m_pArValues, which must hold at least
        /// that many boxed ints. With 28 entries the length byte becomes 28*2+3 = 59.
        /// </summary>
        public static ArrayList AS_BlockDownloadData(ArrayList pArUpData, int GrupAdr)
        {
            int iCountDW=0;
            int iInitDw;
            int AnzZuschreibDW;
            int iWortwert;

            int i;
            int k;

            ArrayList pTelList;
            CTelDataRandom pRandomData;
            CFComDataBaseDW pDataRec;
            CFComDataSingleDW pSingleData;
            CFComDataMultipleDW pMultiData;

            pTelList = new ArrayList();
            pRandomData = new CTelDataRandom();
            pRandomData.AS_Gra[0] = GrupAdr;
            // zu vorbelegende Datenelement durchlaufen
            for (k = 0; k < pArUpData.Count; k++)
            {
                // Blockzeiger auf Einzelelement ausrichten
                pDataRec = pArUpData[k] as CFComDataBaseDW;
                // für jeden einzelnen Datensatz Vorbelegungen ermitteln
                AnzZuschreibDW = 1;
                if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                {
                    pMultiData = pDataRec as CFComDataMultipleDW;
                    if (pMultiData != null)
                    {
                        AnzZuschreibDW = pMultiData.get_WidthDW_inBit() / 32;
                    }
                }
                // prüfen ob Block schon voll
                if (AnzZuschreibDW + iCountDW > 28)
                {
                    // Bock ist voll => raus damit und nend neues Tel generieren
                    pRandomData.AnzahlDW = iCountDW;
                    // Flushed blocks carry their full entry count, and a multi-word item is never
                    // split across two blocks unless it alone exceeds the limit.
                    pTelList.Add(pRandomData);
                    pRandomData = new CTelDataRandom();
                    pRandomData.AS_Gra[0] = GrupAdr;
                    iCountDW = 0;
                }
                // Block aufbauen

                if (pDataRec.get_DataKind() == enumFComDataKind.SingleDW)
                {
                    pSingleData = pDataRec as CFComDataSingleDW;
                    if (pSingleData != null)
                    {
                        // AS_Gra is set per entry because bArrayWriteTelRandom writes a separate
                        // station address for each entry.
                        pRandomData.AS_Gra[iCountDW] = GrupAdr;
                        pRandomData.DW[iCountDW] = pSingleData.get_DW();
                        pRandomData.MFA[iCountDW] = pSingleData.get_Mfa(); 
                        pRandomData.Data[iCountDW] = pSingleData.get_Value();
                        iCountDW = iCountDW + 1;
                    }


                }
                if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                {
                    // Zeiger auf Werteelement ausrichten
                    pMultiData = pDataRec as CFComDataMultipleDW;
                    if (pMultiData != null)
                    {
                        AnzZuschreibDW = pMultiData.get_WidthDW_inBit() / 32;
                        int iStartDw;
                        iStartDw = pMultiData.get_DW();
                        int iListeLength;
                        iListeLength = pMultiData.m_pArValues.Count;
                        // jetzt die Daten aus der Werteliste nach vorne rücken, 
                        // die nach geschrieben werden sollen
                        // wenn große Tels erzeugt werden, dann nicht auf eine Adresse 
                        // sondern auf die benachbarten Adressen schreiben
                        iInitDw = iStartDw - iCountDW;
                        // The DW written below is iInitDw + iCountDW, which equals iStartDw + i,
                        // so the values go to DWs start, start+1, and so on.
                        i = 0;
                        while (i < AnzZuschreibDW)
                        {
                            pRandomData.AS_Gra[iCountDW] = GrupAdr;
                            // Daten in Schleppzeiger einordnen
                            pRandomData.DW[iCountDW] = iInitDw + iCountDW;
                            pRandomData.MFA[iCountDW] = pMultiData.get_Mfa(); 
                            // Unboxing requires a boxed int; the value is then reinterpreted as
                            // uint, so -1 is stored as 0xFFFFFFFF.
                            iWortwert = (int)pMultiData.m_pArValues[i];     // Werteliste kopieren ab 0 
                            pRandomData.Data[iCountDW]= (uint)iWortwert;
                            iCountDW = iCountDW + 1;
                            i = i + 1;
                        }
                    }

                }
            }
            if (iCountDW>0)
            {
                // Here AnzahlDW equals the number of filled slots; an empty final block is not
                // added.
                pRandomData.AnzahlDW = iCountDW;
                pTelList.Add(pRandomData);
            }
            return pTelList;
        }

        /// <summary>
        /// Makes one CTelDataLQ read range per item for bArrayReadTelLQ, leaving AnzahlDW unset
        /// because that builder computes it from the range. A single item becomes a one-word range.
        /// A multi-word item spans width/32 past its start, along DW when get_TelRichtungDW()
        /// returns true and along MFA otherwise. Items of any other kind still add a CTelDataLQ
        /// with its defaults.
        /// </summary>
        public static ArrayList AS_ReadBlockData(ArrayList pArUpData, int GrupAdr)
        {
            bool bReadTelRichtungDW = true;

            CTelDataLQ pLQData;
            CFComDataBaseDW pDataRec;
            CFComDataSingleDW pSingleData;
            CFComDataMultipleDW pMultiData;

            int k;
            ArrayList   pTelList;

            pTelList = new ArrayList();
            // zu vorbelegende Datenelement durchlaufen
            for (k = 0; k < pArUpData.Count; k++)
            {
                // neues LQ-Tel anlegen
                pLQData = new CTelDataLQ();

                // Blockzeiger auf Einzelelemt ausrichten
                pDataRec = pArUpData[(k)] as CFComDataBaseDW;

                if (pDataRec.get_DataKind() == enumFComDataKind.SingleDW)
                {
                    pSingleData = pDataRec as CFComDataSingleDW;
                    if (pSingleData != null)
                    {
                        pLQData.AS_Gra = GrupAdr;
                        pLQData.MFA_Start = pSingleData.get_Mfa();
                        pLQData.MFA_End = pSingleData.get_Mfa();
                        pLQData.DW_Start = pSingleData.get_DW();
                        pLQData.DW_End = pSingleData.get_DW();
                    }
                }
                if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                {
                    pMultiData = pDataRec as CFComDataMultipleDW;
                    if (pMultiData != null)
                    {
                        // The item's own direction flag is compared with true, so it alone decides
                        // whether the range runs along DW or along MFA.
                        if (pMultiData.get_TelRichtungDW() == bReadTelRichtungDW)
                        {
                            pLQData.AS_Gra = GrupAdr;
                            pLQData.MFA_Start = pMultiData.get_Mfa();
                            pLQData.MFA_End = pMultiData.get_Mfa();
                            pLQData.DW_Start = pMultiData.get_DW();
                            // DW 10 with 64 bits gives DW_End 12, which bArrayReadTelLQ counts as
                            // 12 - 10 = 2 words; the same width starting at DW 0 counts as 3.
                            pLQData.DW_End = (pMultiData.get_WidthDW_inBit() / 32) + pMultiData.get_DW();
                        }
                        else
                        {
                            pLQData.AS_Gra = GrupAdr;
                            pLQData.MFA_Start = pMultiData.get_Mfa();
                            // When the width is at least 32 bits, MFA_End differs from MFA_Start,
                            // so bArrayReadTelLQ takes its 0x41 branch and counts MFA numbers.
                            pLQData.MFA_End = (pMultiData.get_WidthDW_inBit() / 32) + pMultiData.get_Mfa();
                            pLQData.DW_Start = pMultiData.get_DW();
                            pLQData.DW_End = pMultiData.get_DW();
                        }
                    }

                }
                // The list keeps item order, one description per item.
                pTelList.Add(pLQData);
            }
            return pTelList;
        }

        /// <summary>
        /// Makes one CTelDataLQ write description per item for bArrayWriteTelLQ, carrying the
        /// values. A single item gets AnzahlDW 1 and its value in Data[0]. A multi-word item gets
        /// AnzahlDW = width/32, its values copied from m_pArValues, and a range that extends along
        /// DW or MFA depending on get_TelRichtungDW().
        /// </summary>
        public static ArrayList AS_WriteBlockData(ArrayList pArUpData, int GrupAdr)
        {
            bool bsende  = true;

            CTelDataLQ pLQData;

            int k;
            CFComDataBaseDW  pDataRec;
            CFComDataSingleDW pSingleData;
            CFComDataMultipleDW pMultiData;
            int i;
            int iAnzahlZulesendeDW;


            ArrayList  pTelList;
            pTelList = new ArrayList();

            // zu vorbelegende Datenelement durchlaufen
            for (k = 0; k < pArUpData.Count; k++)
            {
                // neues LQ-Tel anlegen
                pLQData = new CTelDataLQ();

                // Blockzeiger auf Einzelelemt ausrichten
                pDataRec = pArUpData[(k)] as CFComDataBaseDW;

                if (pDataRec.get_DataKind() == enumFComDataKind.SingleDW)
                {

                    pSingleData = pDataRec as CFComDataSingleDW;
                    if (pSingleData != null)
                    {
                        pLQData.AnzahlDW = 1;
                        pLQData.AS_Gra = GrupAdr;
                        pLQData.MFA_Start = pSingleData.get_Mfa();
                        pLQData.MFA_End = pSingleData.get_Mfa();
                        pLQData.DW_Start = pSingleData.get_DW();
                        pLQData.DW_End = pSingleData.get_DW();
                        pLQData.Data[0]= pSingleData.get_Value();
                    }

                }
                if (pDataRec.get_DataKind() == enumFComDataKind.MultipleDW)
                {
                    bool bWriteTelRichtungDW;
                    // Wertezeiger ausrichten
                    pMultiData = pDataRec as CFComDataMultipleDW;
                    if (pMultiData != null)
                    {
                        bWriteTelRichtungDW = pMultiData.get_TelRichtungDW();
                        iAnzahlZulesendeDW = pMultiData.get_WidthDW_inBit() / 32;
                        // AnzahlDW drives both the length byte and the number of words
                        // bArrayWriteTelLQ stages.
                        pLQData.AnzahlDW = iAnzahlZulesendeDW;
                        // Along MFA the end differs from the start, so bArrayWriteTelLQ sets 0x01
                        // instead of 0x00 in byte 68.
                        if (bWriteTelRichtungDW == bsende)
                        {
                            pLQData.AS_Gra = GrupAdr;
                            pLQData.MFA_Start = pMultiData.get_Mfa();
                            pLQData.MFA_End = pMultiData.get_Mfa();
                            pLQData.DW_Start = pMultiData.get_DW();
                            pLQData.DW_End = pMultiData.get_DW() + iAnzahlZulesendeDW;
                        }
                        else
                        {
                            pLQData.AS_Gra = GrupAdr;
                            pLQData.MFA_Start = pMultiData.get_Mfa();
                            pLQData.MFA_End = pMultiData.get_Mfa() + iAnzahlZulesendeDW;
                            pLQData.DW_Start = pMultiData.get_DW();
                            pLQData.DW_End = pMultiData.get_DW();
                        }
                        // jetzt die Daten aus der Werteliste nach vorne rücken, 
                        // die nach geschrieben werden sollen
                        for (i = 0; i < iAnzahlZulesendeDW; i++)
                        {
                            // m_pArValues must hold at least AnzahlDW boxed ints, copied in list
                            // order into Data from index 0.
                            pLQData.Data[i] = (int)pMultiData.m_pArValues[i];     // Werteliste kopieren ab 0 
                        }
                    }
                }
                // An item of any other kind adds a description left at its defaults.
                pTelList.Add(pLQData);
            }
            return pTelList;
        }

        #endregion



        #region Internen Funktionen

        /// <summary>
        /// Packs a time into one int. (Year-12) mod 32 goes in bits 26-30, the month in 22-25, the
        /// day in 17-21, the hour in 12-16, the minute in 6-11 and the second in 0-5. Bit 31 stays
        /// clear, so the result is never negative. Only five year bits remain, so the year field
        /// repeats every 32 years.
        /// </summary>
        private static int DateTime_inAS(DateTime dtNewASTime)
        {
            int  iSec;
            int  iMin;
            int  iHou;
            int  iDay;
            int iMon;
            int iRetDate;

            

            // The masks leave normal values unchanged; seconds and minutes up to 59 fit in 6 bits,
            // hours and days in 5, and months in 4.
            iSec = dtNewASTime.Second & 0x3F;
            iMin = dtNewASTime.Minute & 0x3F;
            iHou = dtNewASTime.Hour & 0x1F;
            iDay = dtNewASTime.Day & 0x1F;
            iMon = dtNewASTime.Month & 0xF;
            iRetDate = ((dtNewASTime.Year - 12) & 0x1F);
            // Each shift makes room for the next field. The time 13:45:30 contributes 13<<12 +
            // 45<<6 + 30 = 56158 to the result.
            iRetDate = ((((((((((iRetDate << 4)+ iMon) << 5)+iDay) << 5) + iHou) << 6) + iMin) << 6) + iSec);
            

            return iRetDate;
        }



        #endregion

        #region Dispose

        /// <summary>
        /// Cleanup through Aufraeumen runs only when bDisposing is true, that is, on an explicit
        /// Dispose call.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                Aufraeumen();
            }
        }

        /// <summary>
        /// GC.SuppressFinalize is called after cleanup so the garbage collector skips finalization
        /// for an object that is already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
