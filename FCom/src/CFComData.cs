using System.Collections;

namespace FCom
{
    /// <summary>
    /// One item of station data that the AS_* helpers of CFComComKomu turn into telegram entries.
    /// </summary>
    public abstract class CFComDataBaseDW
    {
        public abstract enumFComDataKind get_DataKind();
    }

    /// <summary>
    /// One data word at MFA/DW with its value.
    /// </summary>
    public class CFComDataSingleDW : CFComDataBaseDW
    {
        private readonly int m_iMfa;
        private readonly int m_iDW;
        private readonly int m_iValue;

        public CFComDataSingleDW(int iMfa, int iDW, int iValue)
        {
            m_iMfa = iMfa;
            m_iDW = iDW;
            m_iValue = iValue;
        }

        public override enumFComDataKind get_DataKind() { return enumFComDataKind.SingleDW; }
        public int get_Mfa() { return m_iMfa; }
        public int get_DW() { return m_iDW; }
        public int get_Value() { return m_iValue; }
    }

    /// <summary>
    /// WidthDW_inBit/32 consecutive words from MFA/DW, along DW (TelRichtungDW true) or along MFA;
    /// m_pArValues holds their values as boxed ints.
    /// </summary>
    public class CFComDataMultipleDW : CFComDataBaseDW
    {
        private readonly int m_iMfa;
        private readonly int m_iDW;
        private readonly int m_iWidthDW_inBit;
        private readonly bool m_bTelRichtungDW;
        public ArrayList m_pArValues;

        public CFComDataMultipleDW(int iMfa, int iDW, int iWidthDW_inBit, bool bTelRichtungDW, ArrayList pArValues)
        {
            m_iMfa = iMfa;
            m_iDW = iDW;
            m_iWidthDW_inBit = iWidthDW_inBit;
            m_bTelRichtungDW = bTelRichtungDW;
            m_pArValues = pArValues;
        }

        public override enumFComDataKind get_DataKind() { return enumFComDataKind.MultipleDW; }
        public int get_Mfa() { return m_iMfa; }
        public int get_DW() { return m_iDW; }
        public int get_WidthDW_inBit() { return m_iWidthDW_inBit; }
        public bool get_TelRichtungDW() { return m_bTelRichtungDW; }
    }
}
