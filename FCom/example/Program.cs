/*
 * Console demo that opens a serial link with CFComComOpen and sends two telegrams. The first is an
 * LQ write of two data words; the second is an LQ read tagged with job 3. It then collects the
 * answer to job 3 into a 256-entry array and returns that result as the exit code.
 */
using System;
using FCom;

// Builds a write and a read telegram, sends them to the EYZ291 on a serial port (the stand-in:
// stubs/eyz291/eyz291.py /tmp/eyz291) and prints what comes back: FComExample [port] [baud]
static class Program
{
    static int Main(string[] args)
    {
        CFComComOpen link = new CFComComOpen(Guid.NewGuid());
        link.m_strComPort = args.Length > 0 ? args[0] : "/tmp/eyz291";
        link.m_iBaudRate = args.Length > 1 ? uint.Parse(args[1]) : 19200;
        link.m_iNovaMaster_Adress = 0x7C00;
        CFComComKomu.novanetGruppenadresse291 = 0x7C00;
        // Any nonzero result from ConnectOpen counts as failure, and the reason is read back from
        // the link.
        if (link.ConnectOpen() != 0)
        {
            Console.WriteLine("Connect failed: " + link.GetErrorText());
            return 1;
        }
        CTelDataLQ write = new CTelDataLQ { AS_Gra = 5, MFA_Start = 60, MFA_End = 60, DW_Start = 10, AnzahlDW = 2 };
        write.Data[0] = 1234;
        write.Data[1] = 5678;
        byte[] telegram = CFComComKomu.bArrayWriteTelLQ(write, 2);
        Console.WriteLine("write telegram: " + BitConverter.ToString(telegram));
        Console.WriteLine("acknowledged: " + link.WriteTelTo291(telegram));

        CTelDataLQ read = new CTelDataLQ { AS_Gra = 5, MFA_Start = 60, MFA_End = 60, DW_Start = 10, DW_End = 12 };
        // The 3 given to bArrayReadTelLQ is the same number that ReadAntwortAufFrage waits for
        // below, so the answer is matched to this request.
        Console.WriteLine("acknowledged: " + link.WriteTelTo291(CFComComKomu.bArrayReadTelLQ(read, 3)));
        // The array starts zeroed, so values[0] and values[1] print 0 when the answer carried no
        // words.
        int[] values = new int[256];
        int result = link.ReadAntwortAufFrage(3, 64, values);
        Console.WriteLine("answer to job 3: {0}, values {1} {2}", result, values[0], values[1]);
        link.ConnectClose();
        return result;
    }
}
