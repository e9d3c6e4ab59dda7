using System;
using System.IO.Ports;

namespace FCom
{
    public partial class CFComComOpen
    {
        // Opens m_strComPort at m_iBaudRate; false with the error text when the port cannot be opened.
        private bool OpenSerialPort()
        {
            try
            {
                m_FComSerialport = new SerialPort(m_strComPort, (int)m_iBaudRate, Parity.None, 8, StopBits.One);
                m_FComSerialport.ReadTimeout = 100;
                m_FComSerialport.WriteTimeout = 100;
                m_FComSerialport.Open();
                m_bSerialPort_isOpen = true;
                ResetDateOfLastUse();
                return true;
            }
            catch (Exception e)
            {
                m_strErrorText = e.Message;
                m_FComSerialport = null;
                return false;
            }
        }

        // EYZ291 on the serial port: open it and set the bus address. 0, or an error code.
        int ConnectEYZ291()
        {
            if (!OpenSerialPort())
                return 1;
            if (SetNovaNetAdresse() == 0)
                return 2;
            return 0;
        }

        // Sends one modem command and waits up to iSeconds for one of the answers; returns the
        // answer found, or null with the text received in strModemError.
        private string ModemCommand(string strCommand, int iSeconds, params string[] answers)
        {
            m_FComSerialport.DiscardInBuffer();
            m_FComSerialport.Write(strCommand + "\r");
            string strReceived = "";
            int tickCount1 = Environment.TickCount;
            while (Environment.TickCount - tickCount1 < iSeconds * 1000)
            {
                try
                {
                    strReceived += (char)m_FComSerialport.ReadByte();
                }
                catch (TimeoutException)
                {
                }
                foreach (string answer in answers)
                    if (strReceived.Contains(answer))
                        return answer;
            }
            strModemError = strReceived.Trim();
            return null;
        }

        // Modem on the serial port: initialise it, dial, wait for CONNECT, then set the bus address.
        // 0, or an error code; the modem's answer stays in strModemError.
        int ConnectModem()
        {
            strModemError = "";
            if (!OpenSerialPort())
                return 1;
            if (ModemCommand(m_strModemInit, 2, "OK", "ERROR") != "OK")
            {
                m_strErrorText = "Modem " + m_strModemName + ": " + m_strModemInit + " " + strModemError;
                return 3;
            }
            string strAnswer = ModemCommand(m_strModemDial + m_strModemDialNummer, m_iModemWaitDial,
                "CONNECT", "NO CARRIER", "BUSY", "NO DIALTONE", "NO ANSWER", "ERROR");
            if (strAnswer != "CONNECT")
            {
                strModemError = strAnswer ?? strModemError;
                m_strErrorText = "Modem " + m_strModemName + ": " + strModemError;
                return 4;
            }
            if (SetNovaNetAdresse() == 0)
                return 2;
            return 0;
        }
    }
}
