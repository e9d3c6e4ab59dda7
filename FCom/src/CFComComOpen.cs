/*
 * Drives a remote device over a serial port, opened either through a modem or directly, using a
 * byte-framed request/response protocol. Each request starts with four 0x55 bytes and is followed
 * by a command byte and its arguments. Responses are read one byte at a time. Bytes at indexes 5,
 * 10, 15 and so on are control bytes, and reading stops when the control byte at index 5n (n of at
 * least 2) equals 0xC0 | n, or when a time limit derived from m_waitForTel runs out. Every
 * response parser copies bytes 6 to 9 into shared counter and status fields, and
 * ReadAntwortAufFrage polls those fields through ReadPointer291 and readAntwort291. The read and
 * write methods use m_FComSerialport directly, so ConnectOpen must have succeeded before they are
 * called; I/O errors end up in m_strErrorText.
 */
using System;
using System.Text;
using System.IO.Ports;   

namespace FCom
{
    public partial class CFComComOpen : CFComOpen
    {
        //Gebräuchliche Parameter für die Modem-RS232-Schnittstelle
        public uint m_iBaudRate;
        public string m_strComPort;

        public uint m_PC_Masteradress;


        /// <summary>
        /// Cached open state: IsConnected refreshes it from the port on each call, and both close
        /// routines set it to false.
        /// </summary>
        private bool m_bSerialPort_isOpen;
        /// <summary>
        /// Null whenever no connection exists; CloseSerialPort, ConnectModemClose and
        /// ConnectEYZ291Close all set it back to null after closing.
        /// </summary>
        private SerialPort m_FComSerialport = null;

        public string m_strModemDial;
        public string m_strModemDialNummer;
        public string m_strModemInit;
        public string m_strModemReset;
        public string m_strModemName;
        private string strModemError;

        /// <summary>
        /// Selects both the open path and the close path, so its value must stay the same between
        /// ConnectOpen and ConnectClose; otherwise the close routine of the other path runs.
        /// </summary>
        public bool m_bModemVerbind;
        public bool m_bModemCallBack;


        public int m_iModemWaitDial;
        /// <summary>
        /// Response time limit in seconds, compared against Environment.TickCount differences in
        /// milliseconds; 2 gives 2000 ms on a direct line and, after the factor 5 in ConnectOpen,
        /// 10 s through the modem.
        /// </summary>
        public int m_waitForTel;

        /// <summary>
        /// Byte 9 of the latest response.
        /// </summary>
        private int m_ReadSysStatus291;
        /// <summary>
        /// Little-endian 16-bit value from response bytes 6 and 7: bytes 0x34, 0x12 give 0x1234 =
        /// 4660.
        /// </summary>
        public int m_CounterNextTelEingang_form291;
        /// <summary>
        /// Byte 8 of the latest response; ReadAntwortAufFrage waits for this to differ from its
        /// order number before reading answers.
        /// </summary>
        public int m_CounterNextAuftrag_form291;
        /// <summary>
        /// Little-endian page number from bytes 13 and 14 of a readAntwort291 response;
        /// ReadAntwortAufFrage continues at this page plus one.
        /// </summary>
        public int m_iFoundPageNr;
        /// <summary>
        /// Result of SetValuesForAntMax after each readAntwort291 call that decoded values.
        /// </summary>
        public int m_iTelFehlerStatus;

        /// <summary>
        /// Below 70 it selects the 0xF5 log-read command and the gapped log-page layout in
        /// readPage291; at 70 or above it selects 0xF8 and plain copying.
        /// </summary>
        private sbyte Index291;

        public static bool bConnectVPort =false;

        public unsafe CFComComOpen(Guid guidAsNet)
            : base(guidAsNet)
        {
            m_bSerialPort_isOpen = false;
            m_FComSerialport = null;

            m_waitForTel = 2;
            Index291 = 0;
            m_iTelFehlerStatus = 0;
            // Unmanaged telegram object reached through a pointer, which is why the constructor
            // and the methods using it are unsafe.
            m_TelDaten = Module1.newCFComSerialTelDaten();
        }

        /// <summary>
        /// Closes and drops the port without touching the open flag or the last-use date; Dispose
        /// relies on it.
        /// </summary>
        void CloseSerialPort()
        {
            if (m_FComSerialport != null)
            {
                m_FComSerialport.Close();
                m_FComSerialport = null;
            }
        }

        /// <summary>
        /// Returns the error code of the chosen connect routine, with 0 meaning success.
        /// </summary>
        public override int ConnectOpen()
        {
            int iErr = 0;

            if (m_bModemVerbind)
            {
                // The longer modem round trip gets five times the wait, for example 2 s becomes 10
                // s; ConnectModemClose divides it back.
                m_waitForTel = m_waitForTel * 5;
                iErr = ConnectModem();

            }
            else
            {
                iErr = ConnectEYZ291();
            }
            // A failed attempt is followed by the matching close routine, so a port object it
            // created is closed and set to null.
            if (iErr != 0)
                ConnectClose();

            return iErr;
        }


        /// <summary>
        /// Dispatches on the same m_bModemVerbind flag that ConnectOpen used.
        /// </summary>
        public override void ConnectClose()
        {
            if (m_bModemVerbind)
            {
                ConnectModemClose();
            }
            else
            {
                ConnectEYZ291Close();
            }
        }



        /// <summary>
        /// A null port counts as not connected; otherwise the port's own IsOpen is reported and
        /// cached.
        /// </summary>
        public override bool IsConnected()
        {
            m_bSerialPort_isOpen = false;
            if (m_FComSerialport != null)
                m_bSerialPort_isOpen = m_FComSerialport.IsOpen;

            return m_bSerialPort_isOpen;
        }
        public override enumOpenType OpenType { get { return enumOpenType.com; } }
        public unsafe CFComSerialTelDaten* m_TelDaten;


        /// <summary>
        /// Waits for the acknowledgement that follows a write, discarding the data bytes except the
        /// counters at indexes 6 to 9. Returns true on a matching control byte, and false on
        /// timeout or on any read exception. With a 100 ms ReadTimeout, a silent line raises a
        /// TimeoutException and returns false at once rather than after m_waitForTel.
        /// </summary>
        public bool ReadQuitt291()
        {
            int iPack = 0;   //Paket 
            int temp;
            int step = 0;
            // Starts at 1 because here the counter is incremented after the check, so at index 10
            // it is 2 and the expected byte is 0xC2, the same as in the other parsers, which start
            // at 0 and increment first.
            int Quitt = 1;
            bool bQuitt = false;
            const int REMOTE_OLD_ACK = 0xC0;
            Byte[] Read_Puffer = new Byte[1024];

            int tickCount1, TickCount2;

            TickCount2 = 0;
            tickCount1 = Environment.TickCount;

            try
            {
                m_FComSerialport.ReadTimeout = 100;
                do
                {
                    temp = m_FComSerialport.ReadByte();
                    Read_Puffer[step] = (Byte)temp;
                    step++;

                    switch (iPack)
                    {
                        case 6:
                            m_CounterNextTelEingang_form291 = temp;
                            break;
                        case 7:
                            m_CounterNextTelEingang_form291 = temp * 256 + m_CounterNextTelEingang_form291;
                            break;
                        case 8:
                            m_CounterNextAuftrag_form291 = temp;
                            break;
                        case 9:
                            m_ReadSysStatus291 = temp;
                            break;
                    }
                    // Trace: at index 15 Quitt is 3, so only 0xC3 ends the loop; the & 0x3f wrap
                    // makes index 320 expect 0xC0 again.
                    if (iPack >= 10)
                    {
                        if ((iPack % 5) == 0)
                        {
                            if ((temp & REMOTE_OLD_ACK) == REMOTE_OLD_ACK)
                            {
                                if (temp == (Quitt | REMOTE_OLD_ACK))
                                {
                                    bQuitt = true;
                                }
                            }
                        }
                    }

                    if (((iPack % 5) == 0) && (iPack != 0))
                    {
                        Quitt++;
                        Quitt = Quitt & 0x3f;
                    }

                    iPack++;
                    TickCount2 = Environment.TickCount - tickCount1;

                } while ((TickCount2 < (1000.0 * m_waitForTel)) && !bQuitt);

                // A match found in the same pass that crosses the time limit still returns false.
                if (TickCount2 >= (1000.0 * m_waitForTel))
                {
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                m_strErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends a page-read request and returns a 1024-byte buffer of byte-swapped data words,
        /// with the data length stored big-endian in bytes 1022 and 1023. Returns null if the port
        /// is closed, if the write fails, on timeout, or after more than 10 read errors.
        /// </summary>
        public Byte[] readPage291(int Seite, bool nur_Param, int AnzBytes)
        {
            Byte[] desiredData = new Byte[11];
            Byte[] Read_Puffer = new Byte[1024];
            Byte[] Puffer1024 = new Byte[1024];
            int iPack = 0;   //Paket 
            int sollpack;
            int len;
            int iSeiteHiByte, iSeiteLoByte;
            byte REMOTE_DEVICE_READ_MEMORY = 0xf4;    // Read page
            byte REMOTE_PREPARE_READ_LOG_MEMORY = 0xf5;   // Read log
            bool ende = false;
            int temp = 0;
            int tickCount1, TickCount2;

            TickCount2 = 0;
            tickCount1 = Environment.TickCount;

            ResetDateOfLastUse();

            try
            {
                if (m_FComSerialport.IsOpen == true)
                {
                    // The page is sent low byte first: Seite 0x0140 gives byte 6 = 0x40 and byte 7
                    // = 0x01.
                    iSeiteHiByte = (Byte)(Seite >> 8);
                    iSeiteLoByte = (Byte)Seite;

                    desiredData[0] = 0x55;   // Kommunikations-Datenpaket für Remote-Device-Abfrage
                    desiredData[1] = 0x55;
                    desiredData[2] = 0x55;
                    desiredData[3] = 0x55;

                    // Pages from 0x40 up use the 9-byte log request ending in 0xC1; lower pages
                    // use the 11-byte parameter request ending in 0xC2.
                    if (Seite >= 0x40)
                    {    // Log-File
                        if (Index291 < 70)
                        {
                            desiredData[4] = REMOTE_PREPARE_READ_LOG_MEMORY;
                        }
                        else
                        {
                            desiredData[4] = (byte)(REMOTE_PREPARE_READ_LOG_MEMORY + 3);
                        }
                        desiredData[5] = 0x00;
                        desiredData[6] = (byte)iSeiteLoByte;
                        desiredData[7] = (byte)iSeiteHiByte;
                        desiredData[8] = 0xC1;  // ACK
                        len = 9;
                    }
                    else
                    {      // Parameterfile
                        desiredData[4] = REMOTE_DEVICE_READ_MEMORY;
                        desiredData[5] = 0x00;
                        desiredData[6] = (byte)iSeiteLoByte;   // kleinere Byte
                        desiredData[7] = (byte)iSeiteHiByte;   // grössere Byte
                        desiredData[8] = 0x01;  // Folgepage
                        if (nur_Param == true)
                        {
                            desiredData[9] = 0x00;
                        }
                        else
                        {
                            // The length field counts 4-byte words: AnzBytes 100 sends 25; 0 sends
                            // 0x7F; nur_Param sends 0 whatever AnzBytes is.
                            if (AnzBytes == 0)
                            {
                                desiredData[9] = 0x7f;
                            }
                            else
                            {
                                desiredData[9] = (byte)(AnzBytes / 4);
                            }
                        }
                        desiredData[10] = 0xC2;  // NACK
                        len = 11;
                    }
                    try
                    {
                        m_FComSerialport.WriteTimeout = 100;
                        m_FComSerialport.Write(desiredData, 0, len);
                    }
                    catch (Exception e)
                    {
                        m_strErrorText = e.Message;
                        return null;
                    }

                    // Gives the device time to start answering before the byte loop with its 100
                    // ms per-byte timeout begins.
                    Module1.Sleep(50);

                    sollpack = 0;
                    temp = 0;
                    int dwTimeOutErrors = 0;
                    int Quitt = 0;
                    do
                    {
                        try
                        {
                            temp = m_FComSerialport.ReadByte();

                        }
                        catch (Exception e)
                        {
                            // Read failures are counted rather than fatal: ten are tolerated and
                            // the eleventh returns null; continue jumps to the loop condition.
                            m_strErrorText = e.Message;
                            dwTimeOutErrors += 1;
                            if (dwTimeOutErrors > 10)
                            {
                                return null;
                            }
                            continue;
                        }

                        // Only the four data bytes of each five-byte group are kept, so sollpack
                        // ends as four fifths of the bytes received that belong to complete
                        // groups.
                        int iCount = iPack % 5;
                        if (iCount != 0)
                        {
                            Read_Puffer[sollpack] = (Byte)temp;
                            sollpack++;
                        }


                        switch (iPack)
                        {
                            case 6:
                                m_CounterNextTelEingang_form291 = temp;
                                break;
                            case 7:
                                m_CounterNextTelEingang_form291 = temp * 256 + m_CounterNextTelEingang_form291;
                                break;
                            case 8:
                                m_CounterNextAuftrag_form291 = temp;
                                break;
                            case 9:
                                m_ReadSysStatus291 = temp;
                                break;
                        }

                        // Incremented before the acknowledgement check, so index 5n is compared
                        // with 0xC0 | n.
                        if (iPack % 5 == 0 && iPack != 0)
                        {
                            Quitt++;
                            Quitt = Quitt & 0x3f;
                        }

                        if (iPack >= 10)
                        {
                            if (iCount == 0)
                            {
                                const int REMOTE_OLD_ACK = 0xC0;
                                if ((temp & REMOTE_OLD_ACK) == REMOTE_OLD_ACK)
                                {
                                    if (temp == (Quitt | REMOTE_OLD_ACK))
                                    {
                                        ende = true;
                                    }
                                }
                            }
                        }

                        iPack++;
                        TickCount2 = Environment.TickCount - tickCount1;

                    } while (!ende && (TickCount2 < (1000.0 * m_waitForTel)));

                    // A timeout discards everything received so far.
                    if (TickCount2 >= (1000.0 * m_waitForTel))
                        return null;


                    len = 0;
                    int j = 0;
                    int k = 0;

                    // Reverses each 4-byte word: received 0x11 0x22 0x33 0x44 becomes 0x44 0x33
                    // 0x22 0x11.
                    do
                    {
                        Puffer1024[j] = Read_Puffer[len + 3];
                        j++;
                        Puffer1024[j] = Read_Puffer[len + 2];
                        j++;
                        Puffer1024[j] = Read_Puffer[len + 1];
                        j++;
                        Puffer1024[j] = Read_Puffer[len];
                        j++;
                        len = len + 4;
                        k++;

                        // Log-page layout: words 0 to 4 are copied, then len jumps from 20 to 32,
                        // skipping three words; word 8 is copied, and with at least 72 data bytes
                        // len jumps from 36 to 72, skipping nine more. The output stays
                        // contiguous.
                        if ((Index291 < 70) &&        // Sammelheft Störung Device-Server
                             (Seite >= 64))          // Log File
                        {
                            if (k == 5)
                            {
                                len = len + 12;
                                k = 8;
                            }
                            if ((k == 9) && (sollpack >= 72))
                            {
                                len = len + 36;
                                k = 18;
                            }
                        }

                    } while (len < sollpack);

                    if ((Index291 < 70) &&        // Sammelheft Störung Device-Server
                         (Seite >= 64))
                    { // Log File
                        // Big-endian length trailer: 300 stores 0x01 in byte 1022 and 0x2C in byte
                        // 1023.
                        sollpack -= 52;            // Treiber zählt zuviel als Lesebyte
                        Puffer1024[1022] = (byte)(sollpack >> 8);
                        Puffer1024[1023] = (byte)sollpack;
                    }
                    else
                    {
                        Puffer1024[1022] = (byte)(sollpack >> 8);
                        Puffer1024[1023] = (byte)sollpack;
                    }
                }
                else
                {
                    return null;
                }

                return Puffer1024;

            }  // Ende von try
            catch (Exception e)
            {
                m_strErrorText = e.Message;

                return null;
            }
        }

        /// <summary>
        /// Read-modify-write of the top bit of byte 3 of parameter page 0, followed by an
        /// acknowledgement wait. Returns false if the page read fails; otherwise returns the
        /// ReadQuitt291 result.
        /// </summary>
        public bool SetBitAlleTel(bool allTel)
        {
            Byte[] desiredData = new Byte[50];
            // nur_Param true sends a length byte of 0.
            Byte[] save = readPage291(0, true, 0);
            if (save == null)
                return false;

            // Only bit 7 changes: 0x05 becomes 0x85 when set, and 0x85 becomes 0x05 when cleared.
            if (allTel == true)
            {
                save[3] = (byte)(save[3] | 0x80);
            }
            else
            {
                save[3] = (byte)(save[3] & 0x7f);
            }

            desiredData[0] = 0x55; // Kommunikations-Datenpaket
            desiredData[1] = 0x55;
            desiredData[2] = 0x55;
            desiredData[3] = 0x55;
            desiredData[4] = 0xF0; // RECIVE_TEST
            desiredData[5] = 0x07; // LOG_BIT_WRITE
            desiredData[6] = 0x01;
            desiredData[7] = 0x00;
            desiredData[8] = 0x01;
            // Bytes 3 to 6 of the read buffer are sent in descending index order.
            desiredData[9] = save[6];
            desiredData[10] = save[5];
            desiredData[11] = save[4];
            desiredData[12] = save[3];
            desiredData[13] = 0xC2;
            m_FComSerialport.Write(desiredData, 0, 14);
            Module1.Sleep(50);

            return ReadQuitt291();
        }


        /// <summary>
        /// Sends the caller's bytes unchanged and returns whether ReadQuitt291 saw the
        /// acknowledgement; the 200 ms pause after it runs in both cases.
        /// </summary>
        public bool WriteTelTo291(Byte[] TelData)
        {
            ResetDateOfLastUse();

            try
            {
                m_FComSerialport.Write(TelData, 0, TelData.Length);
            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                return false;
            }

            bool ret = ReadQuitt291();
            Module1.Sleep(200);

            return ret;
        }

        /// <summary>
        /// Reads one answer telegram starting at Startpage and converts it into 32-bit values in
        /// WertList, which must have room for every value. Returns the number of values, 0 when the
        /// answer is too short, or -1 on timeout or exception; the telegram object gets the
        /// reordered and the raw buffers.
        /// </summary>
        public unsafe int readAntwort291(int Startpage, int[] WertList)
        {

            Byte[] puffer;
            int iTemp;
            int ende;

            int iPack = 0;   //Paket 
            int iSeiteHiByte, iSeiteLoByte;
            int pos;
            const int DEVICE_READ_LOG_MEMORY = 0xf4;   // Read page für Aufträge

            int tickCount1, TickCount2;
            TickCount2 = 0;
            tickCount1 = Environment.TickCount;

            Byte[] Read_Puffer = new Byte[1024];

            ResetDateOfLastUse();

            //Page-Nummer umrechnen
            m_TelDaten->reset();

            iSeiteHiByte = (byte)(Startpage >> 8);
            iSeiteLoByte = (byte)Startpage;

            Byte[] desiredData = new Byte[9];
            desiredData[0] = 0x55; // Kommunikations-Datenpaket für Remote-Device-Abfrage
            desiredData[1] = 0x55;
            desiredData[2] = 0x55;
            desiredData[3] = 0x55;
            // Uses command 0xF7 (0xF4 + 3) with the ACK trailer 0xC1.
            desiredData[4] = (byte)(DEVICE_READ_LOG_MEMORY + 3);
            desiredData[5] = 0x00;
            desiredData[6] = (byte)iSeiteLoByte;
            desiredData[7] = (byte)iSeiteHiByte;
            desiredData[8] = 0xC1;  // ACK

            // Fixed 1 s limit, independent of m_waitForTel and so unaffected by the modem factor.
            int waitForTel = 1;
            try
            {
                m_FComSerialport.Write(desiredData, 0, 9);
                m_FComSerialport.ReadTimeout = 100;
                puffer = new Byte[1024];

                pos = 0;
                int iCounter = 0;
                int Quitt = 0;

                do
                {
                    iTemp = m_FComSerialport.ReadByte();

                    //set byte in Puffer
                    puffer[pos] = (Byte)iTemp;
                    pos++;

                    // Besides the shared counters, bytes 13 and 14 give the page where the
                    // telegram was found.
                    switch (iPack)
                    {
                        case 6:
                            m_CounterNextTelEingang_form291 = iTemp;
                            break;
                        case 7:
                            m_CounterNextTelEingang_form291 = iTemp * 256 + m_CounterNextTelEingang_form291;
                            break;
                        case 8:
                            m_CounterNextAuftrag_form291 = iTemp;
                            break;
                        case 9:
                            m_ReadSysStatus291 = iTemp;
                            break;
                        case 13:
                            m_iFoundPageNr = iTemp;
                            break;
                        case 14:
                            m_iFoundPageNr = iTemp * 256 + m_iFoundPageNr;
                            break;
                    }

                    //Zähler nur verwenden, wenn auch Daten übertragen wurden
                    int iCount = iPack % 5;
                    if ((iCount == 0) && (iPack > 0))  //Zähler runter
                    {
                        Quitt++;
                        Quitt = Quitt & 0x3f;
                    }


                    if (iPack >= 10)
                    {
                        if (iCount == 0)
                        {
                            byte REMOTE_OLD_ACK = 0xC0;
                            if ((iTemp & REMOTE_OLD_ACK) == REMOTE_OLD_ACK)
                            {
                                if (iTemp == (Quitt | REMOTE_OLD_ACK))
                                {
                                    iCounter = 1;
                                }
                            }
                        }
                    }

                    iPack++;
                    TickCount2 = Environment.TickCount - tickCount1;

                } while ((iCounter != 1) && (TickCount2 < (1000.0 * waitForTel)));

                if (TickCount2 >= (1000.0 * waitForTel))
                    return -1;

                // Unlike readPage291, control bytes are kept: each group C x1 x2 x3 x4 becomes C
                // x4 x3 x2 x1.
                ende = 0;
                do
                {
                    Read_Puffer[ende] = puffer[ende];
                    Read_Puffer[ende + 1] = puffer[ende + 4];
                    Read_Puffer[ende + 2] = puffer[ende + 3];
                    Read_Puffer[ende + 3] = puffer[ende + 2];
                    Read_Puffer[ende + 4] = puffer[ende + 1];
                    ende = ende + 5;
                } while (ende < pos);

                Read_Puffer[1022] = (byte)(pos >> 8);
                Read_Puffer[1023] = (byte)pos;

                // Quitt equals n when the acknowledgement is at index 5n, so 4 or more means it
                // came at index 30 or later.
                int iSumDat = (Quitt - 2);

                int it32;
                int iLen;

                iLen = 0;
                if (iSumDat >= 4)
                {
                    m_TelDaten->setPuffer(Read_Puffer);
                    m_TelDaten->setRohPuffer(puffer);


                    // Values start at offset 46, the first data byte after the control byte at 45,
                    // and are read big-endian from the reordered bytes, which is little-endian on
                    // the wire: 0x78 0x56 0x34 0x12 gives 0x12345678. With pos 61 the offsets 46,
                    // 51 and 56 give three values.
                    int pos2 = 0x2e;
                    do
                    {
                        it32 = 0;
                        it32 = Read_Puffer[pos2 + 3];
                        it32 = Read_Puffer[pos2 + 2] * 256 + it32;
                        it32 = Read_Puffer[pos2 + 1] * 65536 + it32;
                        it32 = Read_Puffer[pos2] * 16777216 + it32;
                        WertList[iLen] = it32;
                        iLen++;
                        pos2 = pos2 + 5;
                    } while (pos2 < pos);

                    m_iTelFehlerStatus = m_TelDaten->SetValuesForAntMax();
                    Read_Puffer[1022] = (byte)(pos >> 8);
                    Read_Puffer[1023] = (byte)pos;

                }
                return iLen;

            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
            }

            return -1;
        }

        /// <summary>
        /// Waits until the device's order counter moves past Auftragsnummer, then walks answer
        /// pages from Startpage - 1 until a telegram of type 0x20 carries that order number.
        /// Returns 0 when found and -1 after m_waitForTel seconds; exceptions are rethrown.
        /// </summary>
        public unsafe int ReadAntwortAufFrage(int Auftragsnummer, int Startpage, int[] WertList)
        {
            double x;
            int tickCount1;
            int TickCount2;
            int TestZaehlTel;

            tickCount1 = Environment.TickCount;

            int TelPointer = Startpage - 1;
            TestZaehlTel = 0;

            ResetDateOfLastUse();

            try
            {
                // Polls ReadPointer291 every 100 ms for up to 5 s while the counter still equals
                // the order number, then restarts the timer for the page walk.
                if (Auftragsnummer == m_CounterNextAuftrag_form291)
                {
                    do
                    {
                        Module1.Sleep(100);
                        ReadPointer291();

                        TickCount2 = Environment.TickCount;
                        x = TickCount2 - tickCount1;

                    } while ((Auftragsnummer == m_CounterNextAuftrag_form291) && (x < 5000.0));
                    tickCount1 = Environment.TickCount;
                }

                do
                {
                    x = 0;

                    // Other telegram types skip to the page after the found one; a type 0x20
                    // telegram advances only while its counter is below the order number, so a
                    // higher counter rereads the same page until time runs out.
                    if (readAntwort291(TelPointer, WertList) > 0)
                    {
                        if (m_TelDaten->getTelArt() != 0x20)
                        {
                            TelPointer = m_iFoundPageNr + 1;
                            // Pages wrap from 2047 back to 64, the first log page, skipping the
                            // parameter pages below it.
                            if (TelPointer == 2048) TelPointer = 64;
                        }
                        else
                        {
                            TestZaehlTel = m_TelDaten->getProbsatzCounter();
                            if (TestZaehlTel < Auftragsnummer)
                            {
                                TelPointer = m_iFoundPageNr + 1;
                            }
                        }
                    }

                    TickCount2 = Environment.TickCount;
                    x = (TickCount2 - tickCount1) / 1000.0;
                    Module1.Sleep(50);

                } while ((Auftragsnummer != TestZaehlTel) && (x < m_waitForTel));

                // TestZaehlTel is only compared for equality, so a match ends the loop; otherwise
                // the elapsed seconds decide.
                if (x >= m_waitForTel)
                    return -1;

            }
            catch(Exception ee)
            {
                throw ee;
            }

            return 0;

        }

        /// <summary>
        /// Requests page 0x40 just to refresh the counter and status fields from bytes 6 to 9.
        /// Returns 1 on acknowledgement, and 0 on timeout or exception.
        /// </summary>
        public int ReadPointer291()
        {
            Byte[] desiredData = new Byte[11];
            Byte[] Read_Puffer = new Byte[1024];
            int len;
            int pack = 0;
            int iIndex;
            int quitt = 0;
            int tickCount1, TickCount2;
            bool bRet;

            ResetDateOfLastUse();

            bRet = false;

            TickCount2 = 0;
            tickCount1 = Environment.TickCount;

            desiredData[0] = 0x55; // Kommunikations-Datenpaket für Remote-Device-Abfrage
            desiredData[1] = 0x55;
            desiredData[2] = 0x55;
            desiredData[3] = 0x55;
            desiredData[4] = 0xF4;
            desiredData[5] = 0x00;
            desiredData[6] = 0x40;
            desiredData[7] = 0x00;
            desiredData[8] = 0x01; // Sammelheft-Read
            desiredData[9] = 0x00;
            desiredData[10] = 0xC2;  // NACK

            try
            {
                m_FComSerialport.ReadTimeout = 100;
                m_FComSerialport.WriteTimeout = 100;
                m_FComSerialport.Write(desiredData, 0, desiredData.Length);
                iIndex = m_FComSerialport.BytesToWrite;
                // The 100 ms pause before reading is longer than in readPage291.
                Module1.Sleep(100);
                len = 0;
                do
                {
                    iIndex = m_FComSerialport.ReadByte();
                    Read_Puffer[len] = (Byte)iIndex;

                    switch (pack)
                    {
                        case 6:
                            m_CounterNextTelEingang_form291 = iIndex;
                            break;
                        case 7:
                            m_CounterNextTelEingang_form291 = iIndex * 256 + m_CounterNextTelEingang_form291;
                            break;
                        case 8:
                            m_CounterNextAuftrag_form291 = iIndex;
                            break;
                        case 9:
                            m_ReadSysStatus291 = iIndex;
                            break;
                    }

                    int iCount = pack % 5;
                    if ((iCount == 0) && (pack > 0))  //Zähler runter
                    {
                        quitt++;
                        quitt = quitt & 0x3f;
                    }


                    if (pack >= 10)
                    {
                        if (iCount == 0)
                        {
                            byte REMOTE_OLD_ACK = 0xC0;
                            if ((iIndex & REMOTE_OLD_ACK) == REMOTE_OLD_ACK)
                            {
                                if (iIndex == (quitt | REMOTE_OLD_ACK))
                                {
                                    bRet = true;
                                }
                            }
                        }
                    }


                    len++;
                    pack++;

                    TickCount2 = Environment.TickCount;

                } while ((bRet != true) && (((TickCount2 - tickCount1) / 1000.0) < m_waitForTel));

                // Elapsed time is measured in seconds here, against m_waitForTel directly.
                if (((TickCount2 - tickCount1) / 1000.0) >= m_waitForTel)
                    return 0;

            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                return 0;
            }

            return 1;

        }


        /// <summary>
        /// Sends the master address from m_iNovaMaster_Adress in a 14-byte frame. Returns 1 once
        /// the frame is written whatever ReadQuitt291 reports, and 0 if an exception occurs.
        /// </summary>
        int SetNovaNetAdresse()
        {
            ResetDateOfLastUse();

            Byte[] desiredData;
            int csum = (int)m_iNovaMaster_Adress;
            Byte chh, cll;

            try
            {

                desiredData = new Byte[14];

                cll = 0;
                chh = 0;

                // Addresses below 0x7C00 are sent as 0: for example 0x7C05 sends 0x05, 0x7C, while
                // 0x1234 sends 0x00, 0x00.
                if (csum >= 0x7c00)
                {
                    chh = (byte)(csum >> 8);
                    cll = (byte)csum;
                }

                desiredData[0] = 0x55; // Kommunikations-Datenpaket
                desiredData[1] = 0x55;
                desiredData[2] = 0x55;
                desiredData[3] = 0x55;
                desiredData[4] = 0xF0; // RECIVE_TEST
                desiredData[5] = 0x08;
                desiredData[6] = 0x00;
                desiredData[7] = 0x00;
                desiredData[8] = 0x01;
                desiredData[9] = cll;
                desiredData[10] = chh;
                desiredData[11] = 0x00;
                desiredData[12] = 0x00;
                desiredData[13] = 0xC2;
                m_FComSerialport.Write(desiredData, 0, 14);
                Module1.Sleep(50);
                ReadQuitt291();

                return 1;

            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Sends the AT hang-up command and then the stored reset string, each ending in a carriage
        /// return. Always returns 0.
        /// </summary>
        int ConnectModemClose()
        {
            if (m_FComSerialport != null)
            {
                if (m_FComSerialport.IsOpen == true)
                {
                    try
                    {
                        Byte[] dataHangup = System.Text.Encoding.ASCII.GetBytes("ATH\r");
                        m_FComSerialport.Write(dataHangup, 0, dataHangup.Length);

                        //send reset
                        String str = String.Format("{0}\r", m_strModemReset);

                        // m_strModemReset is sent in ASCII, so characters outside ASCII do not
                        // reach the modem unchanged.
                        Byte[] dataReset = System.Text.Encoding.ASCII.GetBytes(str);
                        m_FComSerialport.Write(dataReset, 0, dataReset.Length);
                    }
                    catch (Exception e)
                    {
                        m_strErrorText = e.Message;
                    }
                }

                // The port is closed even if writing the hang-up or reset failed; that error only
                // goes to m_strErrorText.
                m_FComSerialport.Close();
                // the modem's longer wait of ConnectOpen ends with its connection
                m_waitForTel = m_waitForTel / 5;

                m_FComSerialport = null;
                m_bSerialPort_isOpen = false;

                ResetDateOfLastUse();
            }
            return 0;

        }

        /// <summary>
        /// Closes the direct connection; it does nothing when no port exists and always returns 0.
        /// </summary>
        int ConnectEYZ291Close()
        {

            if (m_FComSerialport != null)
            {
                m_FComSerialport.Close();
                m_FComSerialport = null;
                m_bSerialPort_isOpen = false;
                ResetDateOfLastUse();
            }

            return 0;

        }



        /// <summary>
        /// Closes the port only when disposing is true, so the managed SerialPort is not touched on
        /// the finalizer path.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CloseSerialPort();
                }
                finally
                {
                    //rufe das immer auf, egal ob in der Unterklasse eine Exception auftritt
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


    }
}
