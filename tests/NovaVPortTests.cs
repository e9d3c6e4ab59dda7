/*
 * Tests novaVPort 1.2, picked by the extern alias, in two ways. It runs as its own process under
 * mono with port arguments, and in this process through the novaVPortStatus form, whose private
 * fields and handlers are reached by reflection. Each test clears the registry data key and starts
 * the nova292 stub with its router on RouterPort. Entry then writes a PortN key that a "port n"
 * argument selects, and a TcpClient on the COM port's address plays the program on that port.
 * Exchange sends one telegram and returns one reply, and Log reads the per-COM log that the
 * program writes beside its exe.
 */
extern alias vport12;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FCom;
using Microsoft.Win32;
using vport12::novaVPort;
using novaVportRegistry;
using Xunit;

// novaVPort 1.2 against the nova292 stand-in; the virtual COM port is the SerialNET stand-in
// (COM n listens on 127.0.0.1:40000+n).
public class NovaVPortTests : IDisposable
{
    /// <summary>
    /// Used both as the stub's --router-port and as the Port value of each registry entry, so the
    /// program connects to the stub.
    /// </summary>
    const int RouterPort = 50492;
    static readonly string Dir = Path.Combine(StandIn.Root, "Talnodor", "src", "novaVPort", "bin", "Debug", "net48");
    StandIn device;

    public NovaVPortTests()
    {
        Registry.LocalMachine.DeleteSubKeyTree(novaVPortReg.REGISTRY_KEY_DATA_12, false);
        device = Device();
    }

    static StandIn Device()
    {
        // A method of its own because LostDevice starts a fresh stub after ending the first. The
        // FTP port is fixed.
        return StandIn.Python("stubs/nova292/nova292.py", "--root " + StandIn.Root + "/stubs/nova292 --ftp-port 10421 --router-port " + RouterPort).WaitFor(port: RouterPort);
    }

    public void Dispose()
    {
        device.Dispose();
        Registry.LocalMachine.DeleteSubKeyTree(novaVPortReg.REGISTRY_KEY_DATA_12, false);
    }

    static void Entry(int n, int com, int port = RouterPort)
    {
        // CreateSubKey also opens an existing key, so Entry overwrites a port entry. IP_Port is
        // stored as a string and the other values as DWORD numbers.
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(novaVPortReg.REGISTRY_KEY_DATA_12 + @"\Port" + n))
        {
            k.SetValue("ComPort", com); k.SetValue("IP_Port", "127.0.0.1"); k.SetValue("Port", port);
            k.SetValue("TCP_Auto", 1); k.SetValue("TCP_Repeat", 3); k.SetValue("TCP_Sleep", 1); k.SetValue("AutoStart", 1);
        }
    }

    static string Log(int com)
    {
        // A missing log gives an empty text, so the Contains asserts fail instead of throwing.
        string path = Path.Combine(Dir, "LogFileNovaVPort_" + com + ".txt");
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    static StandIn Program(string arguments)
    {
        // The built exe runs under mono, started by StandIn in StandIn.Root.
        return new StandIn("mono", Path.Combine(Dir, "novaVPort.exe") + " " + arguments);
    }

    // Sends the telegram as a program on the COM port would and returns what comes back.
    internal static byte[] Exchange(TcpClient com, byte[] telegram)
    {
        com.GetStream().Write(telegram, 0, telegram.Length);
        // Set before the read, so a missing reply ends in an IOException after ten seconds instead
        // of a hang.
        com.ReceiveTimeout = 10000;
        byte[] answer = new byte[1024];
        // A single read: the reply is whatever arrived in the first chunk, trimmed to its length.
        // It is an empty array when the other side has closed.
        int n = com.GetStream().Read(answer, 0, answer.Length);
        Array.Resize(ref answer, n);
        return answer;
    }

    [Fact]
    public void PortArgument_BridgesTelegramsAndLogs()
    {
        Entry(1, 7);
        File.WriteAllText(Path.Combine(Dir, "LogFileNovaVPort_7.txt"), new string('x', 100001));     // past its length: rotated
        // The .bak is removed first, so finding one after the run shows that this run rotated the
        // log.
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_7.bak"));
        // "port 1" selects the entry written above, and port 40007 taking connections shows that
        // the program serves COM 7.
        using (Program("port 1 open").WaitFor(port: 40007))
        using (TcpClient com = new TcpClient("127.0.0.1", 40007))
        {
            // Gives the program time to open its TCP link to the stub before the first telegram.
            Thread.Sleep(1500);
            // This static is shared with FComTelegramTests, whose constructor sets it back for its
            // own tests.
            CFComComKomu.novanetGruppenadresse291 = 0x7C00;
            CTelDataLQ write = new CTelDataLQ { AS_Gra = 4, MFA_Start = 60, MFA_End = 60, DW_Start = 3, AnzahlDW = 1 };
            write.Data[0] = 4711;
            byte[] answer = Exchange(com, CFComComKomu.bArrayWriteTelLQ(write, 2));
            Assert.Equal(new byte[] { 0x55, 0xF0, 1, 2, 0xC3 }, new[] { answer[0], answer[1], answer[5], answer[10], answer[15] });
            answer = Exchange(com, new byte[] { 0x55, 0x55, 0x55, 0x55, 0xF7, 0x00, 65, 0, 0xC1 });   // the answer page of the write
            Assert.Equal(0xF7, answer[1]);
            Assert.Equal(65, answer[13]);
            Assert.Equal(0xC0 | 9, answer[answer.Length - 1]);

            // Builds init telegrams for station 3 with jobs 2 and 5. joined holds the first plus
            // the first ten bytes of the second, and rest holds the remainder of the second.
            byte[] init = CFComComKomu.bArrayAS_Init(3, 2), next = CFComComKomu.bArrayAS_Init(3, 5), joined = new byte[init.Length + 10], rest = new byte[next.Length - 10];
            init.CopyTo(joined, 0);
            Array.Copy(next, 0, joined, init.Length, 10);              // a telegram and the start of the next in one chunk: the first is dropped
            Array.Copy(next, 10, rest, 0, rest.Length);
            com.GetStream().Write(joined, 0, joined.Length);
            Thread.Sleep(300);
            Assert.Equal(6, Exchange(com, rest)[8]);                   // the rest completes the second: the answer names its next job
            com.GetStream().Write(init, 0, 5);
            Thread.Sleep(2500);
            com.GetStream().Write(new byte[2], 0, 2);                  // 2.5 s after the fragment began: both are dropped
            Thread.Sleep(500);
            // A whole telegram after the dropped fragment gets its normal 16-byte answer, so the
            // input buffer was cleared.
            Assert.Equal(16, Exchange(com, init).Length);
        }
        string log = Log(7);
        // The dropped chunks are logged, the new log opens with the lock file line, and the old
        // text now sits in the .bak file.
        Assert.Contains("Error in the COM input buffer", log);
        Assert.StartsWith("This is a NovaVPort Lock File", log);
        Assert.Contains("Program started", File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_7.bak")));
        Assert.Contains("TCP/IP connection is open", log);
    }

    [Fact]
    public void LostDevice_IsReconnectedAfterItsWait()
    {
        Entry(1, 14);
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_14.txt"));
        byte[] telegram = CFComComKomu.bArrayAS_Init(3, 2);
        using (Program("port 1 open").WaitFor(port: 40014))
        using (TcpClient com = new TcpClient("127.0.0.1", 40014))
        {
            Thread.Sleep(1500);
            Assert.Equal(16, Exchange(com, telegram).Length);
            // Ends the stub under the running program.
            device.Dispose();
            com.GetStream().Write(telegram, 0, telegram.Length);     // no answer: the link is found broken
            Thread.Sleep(2000);
            // The field is replaced so that Dispose ends the new stub.
            device = Device();
            Thread.Sleep(12000);                                      // the TCP_Sleep wait, then the new link
            Assert.Equal(16, Exchange(com, telegram).Length);
        }
        string log = Log(14);
        Assert.Contains("No data from the nova292", log);
        // Splitting on a text gives one more part than it occurs, so there are exactly two opens:
        // the first and the reconnect.
        Assert.Equal(2, log.Split(new[] { "TCP/IP connection is open" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void WithoutArguments_TheSelectionDialogChoosesOrEnds()
    {
        // Writes two entries, COM 0 and COM 8. With no arguments, the program has to choose
        // between them.
        Entry(1, 0);
        Entry(2, 8);
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_8.txt"));
        using (StandIn program = Program(""))
        {
            Ui.Key("novaVPort - COM port", "Return");
            // A StandIn running true is used only for WaitFor: port 40008 taking connections shows
            // that the program serves COM 8.
            new StandIn("true", "").WaitFor(port: 40008).Dispose();
            Assert.Contains("Program started", Log(8));
        }
        using (StandIn program = Program(""))
        {
            // Escape in the selection must end the program, and so must the error box that comes
            // when no port entries exist at all.
            Ui.Key("novaVPort - COM port", "Escape");
            Assert.True(program.Exited(10000));
        }
        Registry.LocalMachine.DeleteSubKeyTree(novaVPortReg.REGISTRY_KEY_DATA_12, false);
        using (StandIn program = Program(""))
        {
            Ui.Key("novaVPort error", "Return");
            Assert.True(program.Exited(10000));
        }
    }

    static T Static<T>(string name)
    {
        // Reads a static field of novaVPortStatus by name, public or not. GetField returns null
        // for an unknown name, so a wrong name ends in a NullReferenceException.
        return (T)typeof(novaVPortStatus).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).GetValue(null);
    }

    static object CallStatic(string name, params object[] args)
    {
        // Finds only non-public static methods.
        return typeof(novaVPortStatus).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    static novaVPortStatus Form(int comPort, int port)
    {
        // Sets the COM port, router port and loopback address directly, because these tests leave
        // the program's start out.
        return Ui.Run(() =>
        {
            novaVPortStatus form = new novaVPortStatus();
            Set(form, "iComPort", comPort);
            Set(form, "iPort", port);
            Set(form, "ip_IPAdress", System.Net.IPAddress.Loopback);
            return form;
        });
    }

    // Ends the form for real (while bAppClosing is false, its Dispose only hides it).
    static void End(novaVPortStatus form)
    {
        Set(form, "bAppClosing", true);
        Set(form, "notifyIcon1", new NotifyIcon());              // made by the start, which these tests leave out
        Ui.Run(() => form.Dispose());
    }

    static void Set(object o, string name, object value)
    {
        // Finds only private instance fields; an unknown name throws a NullReferenceException.
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }

    [Fact]
    public void OpenAndCloseButtons_AskVersionAndClose()
    {
        novaVPortStatus form = Form(9, RouterPort);
        // Sets up the virtual COM port first; the test frees it again before ending the form.
        Assert.True(Ui.Run(() => form.initFransonVPort()));
        typeof(novaVPortStatus).GetField("m_pConnection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Ui.Run(() => Ui.Call(form, "buttonCloseTCP_Click", form, EventArgs.Empty));     // no connection yet: nothing to close
        Ui.Run(() => Ui.Call(form, "buttonOpenTCP_Click", form, EventArgs.Empty));
        // Opening sets the static flag and shows open, and the first status line reports version
        // 1.2.0.0.
        Assert.True(Static<bool>("bIsOpenTCPIP"));
        Assert.Equal("open", Ui.Run(() => Ui.Get<TextBox>(form, "textBoxTCPIPStatus").Text));
        Assert.StartsWith("MESSAGE VERSION 1.2.0.0", Ui.Run(() => Ui.Get<TextBox>(form, "textBoxStatus292").Text));
        Ui.Run(() => Ui.Call(form, "buttonCloseTCP_Click", form, EventArgs.Empty));
        Assert.False(Static<bool>("bIsOpenTCPIP"));
        Assert.Equal("TCP/IP connection closed", Ui.Run(() => Ui.Get<TextBox>(form, "textBoxStatus292").Text));

        Set(form, "iPort", RouterPort + 1);                       // no router there
        Ui.Run(() => Ui.Call(form, "buttonOpenTCP_Click", form, EventArgs.Empty));
        // A failed open leaves the flag false and the open button enabled for another try.
        Assert.False(Static<bool>("bIsOpenTCPIP"));
        Assert.StartsWith("TCP/IP connection", Ui.Run(() => Ui.Get<TextBox>(form, "textBoxStatus292").Text));
        Assert.True(Ui.Run(() => Ui.Get<Button>(form, "buttonOpenTCP").Enabled));
        // The virtual port lives in a static field, so it is disposed here by hand before the form
        // ends.
        Static<SerialNET.VPort>("vport").Dispose();
        End(form);
    }

    [Fact]
    public void Answers_AreCheckedBeforeTheyReachTheComPort()
    {
        // CheckAntwortFormat takes the answer first and the request second.
        byte[] request = CFComComKomu.bArrayAS_Init(3, 2);
        // An 11-byte answer starting 0x55 0xF0 and ending 0xC2 passes. A second byte of 0xF4
        // fails, and so does putting 3 at offset 10 and making the answer 15 bytes long.
        byte[] good = { 0x55, 0xF0, 0, 0, 0, 1, 0, 0, 0, 0, 0xC2 };
        Assert.True((bool)CallStatic("CheckAntwortFormat", good, request));
        Assert.False((bool)CallStatic("CheckAntwortFormat", new byte[] { 0x55, 0xF4, 0, 0, 0, 1, 0, 0, 0, 0, 0x05, 0, 0, 0, 0 }, request));
        Assert.False((bool)CallStatic("CheckAntwortFormat", new byte[] { 0x55, 0xF0, 0, 0, 0, 1, 0, 0, 0, 0, 3, 0, 0, 0, 0 }, request));
    }

    [Fact]
    public void TrayIcon_HidesAShownWindow()
    {
        novaVPortStatus form = Form(10, RouterPort);
        // Its Load would run the start (VorbereiteStart), which takes the command line of this test run.
        object loadKey = typeof(Form).GetField("LoadEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Form keys its Load handlers in Component.Events under the static LoadEvent object.
        // Removing the combined delegate drops all of them before Show raises Load.
        EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        events.RemoveHandler(loadKey, events[loadKey]);
        Ui.Run(() => form.Show());
        Ui.Run(() => Ui.Call(form, "notifyIcon1_DoubleClick", form, EventArgs.Empty));   // a shown window goes to the tray
        // Double-clicking the tray icon while the window is shown hides it.
        Assert.False(Ui.Run(() => form.Visible));
        End(form);
    }

    [Fact]
    public void TrayMenu_EndsTheProgramOnlyWithThePortFree()
    {
        // Uses "port 1" without open, and a COM client holds the port during the first close
        // attempt.
        Entry(1, 18);
        File.Delete(Path.Combine(Dir, "LogFileNovaVPort_18.txt"));
        byte[] telegram = CFComComKomu.bArrayAS_Init(3, 2);
        using (Ui.Tray())
        using (StandIn program = Program("port 1").WaitFor(port: 40018))
        {
            using (TcpClient com = new TcpClient("127.0.0.1", 40018))
            {
                Thread.Sleep(1500);
                Ui.TrayMenuFirstEntry();                           // Close novaVPort, refused while the port is held
                Ui.Key("^novaVPort$", "Return");
                // The program is still running one second after the refusal, and still bridges
                // telegrams.
                Assert.False(program.Exited(1000));
                Assert.Equal(16, Exchange(com, telegram).Length);
            }
            // After the COM client has closed, the same menu entry ends the program.
            Thread.Sleep(1500);
            Ui.TrayMenuFirstEntry();
            Assert.True(program.Exited(10000));
        }
        // Only the second attempt stopped the program, so the log names the stop exactly once.
        Assert.Equal(1, Log(18).Split(new[] { "Program stopped" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void Help_ShowsItsMessageWithoutHelpFile()
    {
        novaVPortStatus form = Form(11, RouterPort);
        // Shows the same help message as the configuration dialog when no help file is installed.
        List<string> shown = Ui.Run(() => Ui.Answer(() => Ui.Call(form, "novaVPortStatus_HelpRequested", form, new HelpEventArgs(System.Drawing.Point.Empty))));
        Assert.Equal(new[] { "Foult Install: No Helpfile found\r\nen\\doc\\novaNet292.chm" }, shown);
        End(form);
    }
}
