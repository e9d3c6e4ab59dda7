namespace FCom
{
    /// <summary>
    /// One contiguous range of a station (MFA_Start..MFA_End, DW_Start..DW_End) with its data words,
    /// as the LQ builders of CFComComKomu read it.
    /// </summary>
    public class CTelDataLQ
    {
        public int AS_Gra;
        public int MFA_Start;
        public int MFA_End;
        public int DW_Start;
        public int DW_End;
        public int AnzahlDW;
        // The write builder stages AnzahlDW words from scratch offset 76 of its 1024-byte buffer.
        public long[] Data = new long[256];
    }

    /// <summary>
    /// A list of separate entries (station, MFA, DW, value), as the random builders read it.
    /// </summary>
    public class CTelDataRandom
    {
        // bArrayWriteTelRandom puts 8 scratch bytes per entry from offset 72 of its 1024-byte buffer.
        public int[] AS_Gra = new int[128];
        public int[] MFA = new int[128];
        public int[] DW = new int[128];
        public long[] Data = new long[128];
        public int AnzahlDW;
    }
}
