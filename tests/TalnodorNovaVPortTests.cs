/*
 * Tests a built bridge program that it runs under mono, plus the same program's classes that it
 * calls in process through the vport26 alias. Each test talks to a Python router process listening
 * on RouterPort. The first class writes PortN entries under Table and starts the program with
 * arguments. It then connects a TcpClient to the port the program opens, which is 40000 plus the
 * entry's ComPort, and checks answers, log files and windows driven through Ui. The constructor
 * and Dispose both clear Table, so no test sees another's entries. Dispose also removes the Run
 * entries that reading the table creates.
 */
extern alias vport26;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FCom;
using Microsoft.Win32;
using Xunit;

// The other version (2.6.0) of novaVPort, run as its own program against the stand-ins; it reads the 1.3 table.
public class TalnodorNovaVPortTests : IDisposable
{
    /// <summary>
    /// The router process listens here, and every entry points its Port value at it unless a test
    /// passes another port.
    /// </summary>
    const int RouterPort = 50592;
    /// <summary>
    /// Deleted with throwOnMissing false, so a missing key is not an error.
    /// </summary>
    const string Table = @"software\talnodor\novaVPort\1.3";
    /// <summary>
    /// The program runs from this folder and writes its LogFileNovaVPort_&lt;ComPort&gt; files
    /// here, which the tests read and delete.
    /// </summary>
    static readonly string Dir = Path.Combine(StandIn.Root, "Talnodor", "src", "Talnodor", "novaVPort", "bin", "Debug", "net48");
    StandIn device;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty table and a
    /// fresh router.
    /// </summary>
    public TalnodorNovaVPortTests()
    {
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
        // Kept in a field because LostDevice_IsReconnected replaces it; Dispose then stops
        // whichever router is current.
        device = Device();
    }

    static StandIn Device()
    {
        return StandIn.Python("stubs/nova292/nova292.py", "--root " + StandIn.Root + "/stubs/nova292 --ftp-port 10521 --router-port " + RouterPort).WaitFor(port: RouterPort);
    }

    [Fact]
    public void LostDevice_IsReconnected()
    {
        // ComPort 15 makes the program listen on 40015.
        Entry(1, 15);
        File.WriteAllText(Path.Combine(Dir, "LogFileNovaVPort_15.txt"), new string('x', 102401));    // past its length: rotated
        byte[] telegram = CFComComKomu.bArrayAS_Init(3, 2);
        // The "open" argument makes the program open the router connection at start, without a
        // button press.
        using (Program("port 1 open").WaitFor(port: 40015))
        using (TcpClient com = new TcpClient("127.0.0.1", 40015))
        {
            Thread.Sleep(1500);
            Assert.Equal(16, NovaVPortTests.Exchange(com, telegram).Length);
            // The router goes away, and the telegram written next has no one to answer it.
            device.Dispose();
            com.GetStream().Write(telegram, 0, telegram.Length);
            Thread.Sleep(2000);
            // A new router on the same port, then 12 s for the program to reconnect before the
            // second exchange must again return 16 bytes.
            device = Device();
            Thread.Sleep(12000);
            Assert.Equal(16, NovaVPortTests.Exchange(com, telegram).Length);
        }
        // The 102401 x's written before the start are now in the .bak file, and the .txt file
        // begins anew.
        Assert.StartsWith("xxxx", File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_15.bak")));
        Assert.DoesNotContain("xxxx", File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_15.txt")));
    }

    public void Dispose()
    {
        device.Dispose();
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
        new novaVportRegistry.novaVPortReg().DeleteAutostartInfo();          // the Run entries that reading the table wrote
    }

    /// <summary>
    /// Writes one PortN subkey; int arguments to SetValue become DWORD values, and IP_Port is a
    /// string.
    /// </summary>
    static void Entry(int n, int com, int port = RouterPort)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Table + @"\Port" + n))
        {
            k.SetValue("ComPort", com); k.SetValue("IP_Port", "127.0.0.1"); k.SetValue("Port", port); k.SetValue("Description", "Hall " + n);
            // AutoStart 1 is what makes reading the table write a Run entry. With TCP_Repeat 3,
            // FailedOpens_StopAfterTheRepeatCountWithAMessage expects four failure messages.
            k.SetValue("TCP_Auto", 1); k.SetValue("TCP_Repeat", 3); k.SetValue("TCP_Sleep", 1); k.SetValue("AutoStart", 1);
        }
    }

    static StandIn Program(string arguments)
    {
        // An empty argument string still leaves a trailing space after the exe path.
        return new StandIn("mono", Path.Combine(Dir, "Talnodor.novaVPort.exe") + " " + arguments);
    }

    [Fact]
    public void PortAndLanguageArguments_BridgeTelegramsWithLogAndTrace()
    {
        Entry(1, 12);
        // Trace is set on the table key itself, not under PortN.
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Table))
            k.SetValue("Trace", 1);
        // Removes the .txt and any rotated files, so the counts and Contains checks see only this
        // run.
        foreach (string old in Directory.GetFiles(Dir, "LogFileNovaVPort_12*"))
            File.Delete(old);
        using (Program("-applicationLanguage en-US port 1 open").WaitFor(port: 40012))
        {
            Assert.Equal(1, LogHas(12, "TCP/IP connection is open"));      // "open": before a program opens the COM port
            using (TcpClient com = new TcpClient("127.0.0.1", 40012))
            {
                Thread.Sleep(1500);
                byte[] telegram = CFComComKomu.bArrayAS_Init(3, 2);
                byte[] answer = NovaVPortTests.Exchange(com, telegram);
                Assert.Equal(16, answer.Length);
                // Checks five fixed positions of the 16-byte answer: 0, 1, 5, 10 and 15.
                Assert.Equal(new byte[] { 0x55, 0xF0, 1, 2, 0xC3 }, new[] { answer[0], answer[1], answer[5], answer[10], answer[15] });
                // Five bytes, a pause, then two more, so the program holds an unfinished telegram;
                // the "Error in the COM input buffer" check below depends on this pause.
                com.GetStream().Write(telegram, 0, 5);
                Thread.Sleep(800);
                com.GetStream().Write(telegram, 5, 2);                   // the telegram begun 800 ms ago is dropped
                Thread.Sleep(500);
                // A whole telegram still gets its full answer after the dropped fragment.
                Assert.Equal(16, NovaVPortTests.Exchange(com, telegram).Length);
            }
        }
        string log = File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_12.txt"));
        Assert.Contains("Error in the COM input buffer", log);
        Assert.Contains("Program started", log);
        Assert.Contains("-> VERSION", log);                        // traced: the registry's Trace value asks for it
    }

    // How often the text stands in the log of the COM port, once it stands there that often (or after 15 s).
    static int LogHas(int com, string text, int times = 1)
    {
        // Polls up to 150 times, 100 ms apart. It stops early once the count reaches times and
        // returns the last count, so a failed Assert.Equal shows how many were found.
        int found = 0;
        for (int i = 0; i < 150 && found < times; i++)
        {
            Thread.Sleep(100);
            // Counts by splitting: text found twice gives three pieces, minus one is 2.
            // ReadAllText throws if the log does not exist yet, which fails the test.
            found = File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_" + com + ".txt")).Split(new[] { text }, StringSplitOptions.None).Length - 1;
        }
        return found;
    }

    [Fact]
    public void Tray_ShowsTheButtonsThatOpenAndClose_ItsMenuEndsOnlyWithThePortFree()
    {
        Entry(1, 16);
        // Counts of "open" and "closed" below start from zero in this fresh log.
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_16.txt"));
        using (Ui.Tray())
        using (StandIn program = Program("port 1").WaitFor(port: 40016))
        {
            Thread.Sleep(1500);
            Ui.DoubleClickTrayIcon();                              // shows the window
            Ui.Click("Open TCP");
            Assert.Equal(1, LogHas(16, "TCP/IP connection is open"));
            using (TcpClient com = new TcpClient("127.0.0.1", 40016))
            {
                Thread.Sleep(1500);
                Assert.Equal(16, NovaVPortTests.Exchange(com, CFComComKomu.bArrayAS_Init(3, 2)).Length);
                Ui.TrayMenuFirstEntry();                           // Close novaVPort, refused while the port is held
                Ui.Key("^novaVPort$", "Return");
                // Still running one second after the menu entry and Return.
                Assert.False(program.Exited(1000));
            }
            Assert.Equal(2, LogHas(16, "TCP/IP connection is open", 2));   // closed with the COM port, opened again after Open
            Ui.Click("Close TCP");
            Assert.Equal(2, LogHas(16, "TCP/IP connection closed", 2));
            Ui.TrayMenuFirstEntry();
            // With the port free, the same menu entry ends the program within 10 s.
            Assert.True(program.Exited(10000));
        }
        Assert.Equal(1, LogHas(16, "Program stopped"));
    }

    [Fact]
    public void FailedOpens_StopAfterTheRepeatCountWithAMessage()
    {
        Entry(1, 17, RouterPort + 1);                                 // no router there
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_17.txt"));
        // The program is started without "open", so only the client connecting below starts the
        // open attempts.
        using (Program("port 1").WaitFor(port: 40017))
        using (new TcpClient("127.0.0.1", 40017))                     // a program opens the COM port
        {
            // Confirms the message window about the connection failure.
            Ui.Key("^TCP/IP connection$", "Return");
            Thread.Sleep(5000);
        }
        // One first attempt and three repeats, matching TCP_Repeat 3.
        Assert.Equal(4, LogHas(17, "The TCP/IP connection cannot be opened"));
    }

    [Fact]
    public void WithoutArguments_TheSelectionDialogCancelsOrReportsAnEmptyTable()
    {
        Entry(1, 13);
        // No arguments: the program shows its port selection dialog, and Escape must end it.
        using (StandIn program = Program(""))
        {
            Ui.Key("novaVPort - COM port", "Escape");
            Assert.True(program.Exited(10000));
        }
        // With the table gone, the program reports an error window instead, and Return must end
        // it.
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
        using (StandIn program = Program("-applicationLanguage en-US"))
        {
            Ui.Key("novaVPort error", "Return");
            Assert.True(program.Exited(10000));
        }
    }
}

// The other version's socket class and help, in this process.
public class TalnodorNovaVPortSocketTests : IDisposable
{
    public void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Talnodor\CASE", false);           // written by the help test
        Registry.LocalMachine.DeleteSubKeyTree(@"software\talnodor\novaVPort\1.3", false);
        new novaVportRegistry.novaVPortReg().DeleteAutostartInfo();
    }

    [Fact]
    public void ReadingTheTable_WritesTheMissingAutostartEntryOfAPort()
    {
        // REGISTRY_KEY_AUTOSTART comes from the assembly without the alias, while ReadNetzInfo
        // below is the aliased one; the test relies on both naming the same Run key.
        using (RegistryKey run = Registry.LocalMachine.CreateSubKey(novaVportRegistry.novaVPortReg.REGISTRY_KEY_AUTOSTART))
            run.SetValue("novaVPort9", "other");
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"software\talnodor\novaVPort\1.3\Port1"))
            k.SetValue("AutoStart", 1);
        System.Collections.ArrayList ports = new System.Collections.ArrayList();
        // One PortN entry gives a return of 1; ports is filled by ref.
        Assert.Equal(1, new vport26::Talnodor.novaVportRegistry.novaVPortReg().ReadNetzInfo(ref ports, vport26::Talnodor.novaVportRegistry.novaVPortReg.enumRegistryVersion.VERSION_13));
        using (RegistryKey run = Registry.LocalMachine.OpenSubKey(novaVportRegistry.novaVPortReg.REGISTRY_KEY_AUTOSTART))
            Assert.EndsWith("\" Port 1", (string)run.GetValue("novaVPort1"));
    }

    [Fact]
    public void Socket_ChecksTheRouterVersionAndSpeaksItsCommands()
    {
        // Two routers on their own ports: the second reports version 1.1.0.0.
        using (StandIn.Python("stubs/nova292/nova292.py", "--root " + StandIn.Root + "/stubs/nova292 --ftp-port 10621 --router-port 50692").WaitFor(port: 50692))
        using (StandIn.Python("stubs/nova292/nova292.py", "--root " + StandIn.Root + "/stubs/nova292 --ftp-port 10622 --router-port 50693 --version 1.1.0.0").WaitFor(port: 50693))
        {
            vport26::Talnodor.novaVPort.novaVPortSocket socket = new vport26::Talnodor.novaVPort.novaVPortSocket();
            int version = -1;
            string error = "", answer = "";
            // Open succeeds with 0 and sets version to 0 against the router whose VERSION answer
            // is 1.2.0.0.
            Assert.Equal(0, socket.VPortOpenSocket(System.Net.IPAddress.Loopback, 50692, ref version, ref error));
            Assert.Equal(0, version);
            Assert.True(socket.VPortSendCommand("VERSION", ref error) > 0);
            socket.VPortReadStr(ref answer);
            Assert.Equal("MESSAGE VERSION 1.2.0.0\n", answer);
            socket.VPortSendCommand("LIVE", ref error);
            socket.VPortReadStr(ref answer);
            Assert.Equal("MESSAGE LIVE OK\n", answer);
            socket.VPortSendCommand("CLOSE", ref error);
            socket.VPortReadStr(ref answer);
            Assert.Equal("MESSAGE ROUTER CONNECTION CLOSE\n", answer);
            // Closes the socket after the router has confirmed CLOSE.
            socket.VPortCloseDirekt();

            vport26::Talnodor.novaVPort.novaVPortSocket older = new vport26::Talnodor.novaVPort.novaVPortSocket();
            Assert.Equal(-1, older.VPortOpenSocket(System.Net.IPAddress.Loopback, 50693, ref version, ref error));
            Assert.Equal(2, version);                                  // the router is older than 1.2.0.0
            // Nothing listens on 50694, so opening fails with -1 and fills error.
            Assert.Equal(-1, new vport26::Talnodor.novaVPort.novaVPortSocket().VPortOpenSocket(System.Net.IPAddress.Loopback, 50694, ref version, ref error));
            Assert.NotEqual("", error);
        }
    }

    [Fact]
    public void Help_LooksUnderTheInstallPathThenShowsItsMessage()
    {
        // An InstallPath that does not exist, so the help file cannot be found.
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Talnodor\CASE\Tools\novaNet292\1.3"))
            k.SetValue("InstallPath", "/nowhere/");
        vport26::Talnodor.novaVPort.novaVPortStatus form = Ui.Run(() => new vport26::Talnodor.novaVPort.novaVPortStatus());
        // The handler is private, so it is invoked by reflection on the UI thread; Answer closes
        // and collects the message box it shows.
        System.Collections.Generic.List<string> shown = Ui.Run(() => Ui.Answer(() => Ui.Call(form, "novaVPortStatus_HelpRequested", form, new System.Windows.Forms.HelpEventArgs(System.Drawing.Point.Empty))));
        // The caption and text are compared character for character, including the path after the
        // line break.
        Assert.Equal(new[] { "Foult Install: No Helpfile found\r\nen\\doc\\novaNet292.chm" }, shown);
        // Both fields are private and are set through reflection before the form is disposed.
        form.GetType().GetField("bAppClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, true);
        form.GetType().GetField("notifyIconApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, new System.Windows.Forms.NotifyIcon());
        // Disposed on the UI thread that created the form, as Windows Forms expects.
        Ui.Run(() => form.Dispose());
    }
}
