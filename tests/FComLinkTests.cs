using System;
using System.IO;
using FCom;
using Xunit;

// The serial link to the EYZ291 through its stand-in on a pseudo-terminal.
public class FComSerialTests
{
    // A fresh pseudo-terminal path: a link left from an earlier run must not count as started.
    static string PortPath(string name)
    {
        string port = Path.Combine(Path.GetTempPath(), name);
        File.Delete(port);
        return port;
    }

    static CFComComOpen Link(string port)
    {
        // The static group address and the link's master address are both 0x7C00. Its low byte
        // 0x00 and high byte 0x7C are what is read back at bytes 12 and 13 of the parameter page.
        CFComComKomu.novanetGruppenadresse291 = 0x7C00;
        return new CFComComOpen(Guid.NewGuid()) { m_strComPort = port, m_iBaudRate = 19200, m_iNovaMaster_Adress = 0x7C00 };
    }

    [Fact]
    public void Eyz291_WritesReadsAndAnswers()
    {
        string port = PortPath("eyz291-test");
        using (StandIn.Python("stubs/eyz291/eyz291.py", port).WaitFor(port))
        {
            CFComComOpen link = Link(port);
            Assert.Equal(0, link.ConnectOpen());
            Assert.True(link.IsConnected());
            CTelDataLQ write = new CTelDataLQ { AS_Gra = 5, MFA_Start = 60, MFA_End = 60, DW_Start = 10, AnzahlDW = 2 };
            write.Data[0] = 1234;
            write.Data[1] = -5;
            Assert.True(link.WriteTelTo291(CFComComKomu.bArrayWriteTelLQ(write, 2)));
            // The telegram was sent with number 2, so the next one expected is 3; after the read
            // telegram sent with 3 it becomes 4.
            Assert.Equal(3, link.m_CounterNextAuftrag_form291);

            CTelDataLQ read = new CTelDataLQ { AS_Gra = 5, MFA_Start = 60, MFA_End = 60, DW_Start = 10, DW_End = 12 };
            Assert.True(link.WriteTelTo291(CFComComKomu.bArrayReadTelLQ(read, 3)));
            Assert.Equal(1, link.ReadPointer291());
            Assert.Equal(4, link.m_CounterNextAuftrag_form291);
            int[] values = new int[256];
            Assert.Equal(0, link.ReadAntwortAufFrage(3, 64, values));
            // The negative value -5 has to come back unchanged, so the data keeps its sign both
            // ways.
            Assert.Equal(new[] { 1234, -5 }, new[] { values[0], values[1] });
            Assert.Equal(67, link.m_iFoundPageNr);

            Assert.Equal(0, link.readAntwort291(200, values));     // no telegram stored from page 200 on
            byte[] log = link.readPage291(64, false, 0);           // the write telegram as kept in the log
            Assert.True(log[1023] > 0);
            byte[] param = link.readPage291(0, false, 8);
            Assert.Equal(new byte[] { 0x00, 0x7C }, new[] { param[12], param[13] });   // the bus address that ConnectOpen set
            Assert.True(link.SetBitAlleTel(true));

            link.ConnectClose();
            Assert.False(link.IsConnected());
        }
    }

    [Fact]
    public void Modem_DialsThenSetsTheBusAddress()
    {
        string port = PortPath("eyz291-modem");
        using (StandIn.Python("stubs/eyz291/eyz291.py", port).WaitFor(port))
        {
            CFComComOpen link = Link(port);
            link.m_bModemVerbind = true;
            link.m_strModemInit = "AT&F";
            link.m_strModemDial = "ATDT";
            link.m_strModemDialNummer = "0123456";
            link.m_strModemReset = "ATZ";
            link.m_iModemWaitDial = 5;
            Assert.Equal(0, link.ConnectOpen());
            Assert.True(link.IsConnected());
            link.ConnectClose();
        }
    }

    [Fact]
    public void SilentDevice_TimesOut()
    {
        string port = PortPath("eyz291-silent");
        using (new StandIn("socat", "pty,link=" + port + ",rawer EXEC:\"sleep 60\"").WaitFor(port))
        {
            CFComComOpen link = Link(port);
            Assert.Equal(0, link.ConnectOpen());
            // Opening the pty succeeds, but a peer that never answers makes the write fail and
            // leaves the read pointer at 0.
            Assert.False(link.WriteTelTo291(CFComComKomu.bArrayAS_Init(3, 2)));
            Assert.Equal(0, link.ReadPointer291());
            link.ConnectClose();
        }
        Assert.NotEqual(0, Link(port).ConnectOpen());
    }
}

// The IP link to a nova292 through its stand-in (router and FTP server on 127.0.0.1).
public class FComIPTests : IDisposable
{
    const int RouterPort = 10392;
    readonly string root = Path.Combine(Path.GetTempPath(), "nova292-fcom");
    readonly StandIn device;

    public FComIPTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "app"));
        // The third line holds the router port, which matches RouterPort, the port that WaitFor
        // waits on.
        File.WriteAllText(Path.Combine(root, "app", "ip.cfg"), "192.168.10.20\n50291\n" + RouterPort + "\n255.255.255.0\n192.168.10.1\n");
        device = StandIn.Python("stubs/nova292/nova292.py", "--root " + root + " --password pw").WaitFor(port: RouterPort);
    }

    public void Dispose()
    {
        device.Dispose();
    }

    static CFComIPOpen Link(int port, string password = "pw")
    {
        return new CFComIPOpen(Guid.NewGuid()) { m_strServerName = "127.0.0.1", m_iPort = (uint)port, m_strUserName = "root", m_strPasswort = password, MinVersion = "1.0.1.0" };
    }

    [Fact]
    public void Router_OpensChecksVersionAndCloses()
    {
        CFComIPOpen link = Link(RouterPort);
        Assert.Equal(0, link.FTP_ConnectOpen());
        Assert.True(link.Is_FTP_Connect());
        link.FTP_ConnectCloseDirekt();
        Assert.False(link.Is_FTP_Connect());

        link.MinVersion = "1.3.0.0";
        Assert.Equal(2, link.FTP_ConnectOpen());
        Assert.Contains("1.2.0.0", link.GetErrorText());
        // A port with no listener gives 1, and port 0 gives -1.
        Assert.Equal(1, Link(RouterPort + 1).FTP_ConnectOpen());
        Assert.Equal(-1, Link(0).FTP_ConnectOpen());
    }

    [Fact]
    public void Router_AnswersCommandsAndTelegrams()
    {
        CFComIPOpen link = Link(RouterPort);
        Assert.Equal(0, link.FTP_ConnectOpen());
        link.SendCommand("LIVE");
        // Router answers are text lines that end in a newline.
        Assert.Equal("MESSAGE LIVE OK\n", link.ReadAnswer(5));
        link.SendCommand("VERSION");
        Assert.StartsWith("MESSAGE VERSION 1.2.0.0", link.ReadAnswer(5));
        byte[] answer = new byte[4096];
        link.SendCommand(CFComComKomu.bArrayAS_Init(3, 2));
        int count = link.ReadAnswerByte(3, answer);
        Assert.Equal(16, count);
        // The binary answer to the init telegram is 16 bytes long, checked at a few fixed
        // positions.
        Assert.Equal(new byte[] { 0x55, 0xF0, 1, 2, 0xC3 }, new[] { answer[0], answer[1], answer[5], answer[10], answer[15] });
        link.SendCommand("CLOSE");
        Assert.Equal("MESSAGE ROUTER CONNECTION CLOSE\n", link.ReadAnswer(5));
        link.FTP_ConnectCloseDirekt();
    }

    [Fact]
    public void SilentRouter_GivesNoAnswer()
    {
        // Its own ports keep it apart from the device that the constructor started.
        using (StandIn.Python("stubs/nova292/nova292.py", "--root " + root + " --router-port 10393 --ftp-port 10394 --silent").WaitFor(port: 10393))
        {
            CFComIPOpen link = Link(10393);
            Assert.Equal(0, link.FTP_ConnectOpen());
            link.SendCommand("VERSION");
            Assert.Equal("", link.ReadAnswer(1));
            link.SendCommand(CFComComKomu.bArrayAS_Init(3, 2));
            // On timeout a text read gives an empty string and a byte read gives -1.
            Assert.Equal(-1, link.ReadAnswerByte(1, new byte[100]));
            link.FTP_ConnectCloseDirekt();
        }
    }

    [Fact]
    public void Ftp_ReadsSendsAndRemovesFiles()
    {
        CFComIPOpen link = Link(RouterPort);
        string local = Path.GetTempFileName();
        Assert.Equal(0, link.FTP_FileRead("/app/ip.cfg", local));
        Assert.StartsWith("192.168.10.20\n50291\n", File.ReadAllText(local));
        File.WriteAllText(local, "10.0.0.2\r\n");
        Assert.Equal(0, link.FTP_FileSendASCII(local, "/app/new.cfg"));
        Assert.StartsWith("10.0.0.2", File.ReadAllText(Path.Combine(root, "app", "new.cfg")));
        Assert.Equal(0, link.FTP_FileRemove("/app/new.cfg"));
        Assert.False(File.Exists(Path.Combine(root, "app", "new.cfg")));
        Assert.NotEqual(0, link.FTP_FileRead("/app/missing.cfg", local));
        Assert.NotEqual(0, link.FTP_FileRemove("/app/missing.cfg"));
        // A wrong password has to make the FTP read fail.
        Assert.NotEqual(0, Link(RouterPort, "wrong").FTP_FileRead("/app/ip.cfg", local));
        Assert.NotEqual("", link.GetErrorText());
        File.Delete(local);
    }
}
