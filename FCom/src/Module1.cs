using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FCom
{
    public static class Module1
    {
        public static void Sleep(int iMilliseconds)
        {
            Thread.Sleep(iMilliseconds);
        }

        // The telegram store lives outside the garbage-collected heap, so CFComComOpen can keep a pointer to it.
        public static unsafe CFComSerialTelDaten* newCFComSerialTelDaten()
        {
            CFComSerialTelDaten* p = (CFComSerialTelDaten*)Marshal.AllocHGlobal(sizeof(CFComSerialTelDaten));
            p->reset();
            return p;
        }
    }

    /// <summary>
    /// Holds the answer page that readAntwort291 read from the EYZ291 and reads its telegram.
    /// The page comes in 5-byte groups: byte 5g is the coupler's group byte, bytes 5g+1..5g+4 four
    /// telegram bytes in order. Groups 0-2 are the coupler's page head (counters, page number); the
    /// stored telegram follows in the scratch layout of CFComComKomu: groups 3-5 hold scratch bytes
    /// 0-11 (11 = length byte, AnzahlDW+3; 9 = the job number that the answer belongs to), groups 6-8
    /// scratch bytes 64-75 (68 = telegram kind, 0x20 for an answer; 72-73 station; 74 MFA; 75 DW),
    /// and groups 9 on the data words from scratch byte 76. Bytes 1022-1023 hold the raw length.
    /// </summary>
    public unsafe struct CFComSerialTelDaten
    {
        private const int PUFFER_SIZE = 1024;
        private const int TEL_ART = 68;
        private const int TEL_AUFTRAG = 9;
        private const int TEL_LAENGE = 11;
        private const int ERSTE_WERTGRUPPE = 9;

        private fixed byte m_Puffer[PUFFER_SIZE];
        private fixed byte m_RohPuffer[PUFFER_SIZE];
        private int m_iAnzahlWerte;

        public void reset()
        {
            fixed (byte* p = m_Puffer, r = m_RohPuffer)
            {
                for (int i = 0; i < PUFFER_SIZE; i++)
                    p[i] = r[i] = 0;
            }
            m_iAnzahlWerte = 0;
        }

        public void setPuffer(byte[] puffer)
        {
            fixed (byte* p = m_Puffer)
                Marshal.Copy(puffer, 0, (IntPtr)p, Math.Min(puffer.Length, PUFFER_SIZE));
        }

        public void setRohPuffer(byte[] puffer)
        {
            fixed (byte* p = m_RohPuffer)
                Marshal.Copy(puffer, 0, (IntPtr)p, Math.Min(puffer.Length, PUFFER_SIZE));
        }

        // Scratch byte n of the stored telegram.
        private int TelByte(int n)
        {
            int iGruppe = n < 12 ? 3 + n / 4 : 6 + (n - 64) / 4;
            fixed (byte* p = m_Puffer)
                return p[5 * iGruppe + 1 + n % 4];
        }

        public int getTelArt()
        {
            return TelByte(TEL_ART);
        }

        public int getProbsatzCounter()
        {
            return TelByte(TEL_AUFTRAG);
        }

        // Counts the data words received; the error status is 0 when the telegram's length byte
        // announces no more words than came, else 1.
        public int SetValuesForAntMax()
        {
            int iRohLaenge;
            fixed (byte* p = m_Puffer)
                iRohLaenge = p[PUFFER_SIZE - 2] * 256 + p[PUFFER_SIZE - 1];
            m_iAnzahlWerte = Math.Max(0, (iRohLaenge - 1) / 5 - ERSTE_WERTGRUPPE);
            return TelByte(TEL_LAENGE) - 3 <= m_iAnzahlWerte ? 0 : 1;
        }
    }
}
