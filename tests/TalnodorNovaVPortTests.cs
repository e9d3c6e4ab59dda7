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
    const int RouterPort = 50592;
    const string Table = @"software\talnodor\novaVPort\1.3";
    static readonly string Dir = Path.Combine(StandIn.Root, "004_Talnodor", "src", "Talnodor", "novaVPort", "bin", "Debug", "net48");
    readonly StandIn device;

    public TalnodorNovaVPortTests()
    {
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
        device = StandIn.Python("stubs/nova292/nova292.py", "--root " + StandIn.Root + "/stubs/nova292 --ftp-port 10521 --router-port " + RouterPort).WaitFor(port: RouterPort);
    }

    public void Dispose()
    {
        device.Dispose();
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
    }

    static void Entry(int n, int com)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Table + @"\Port" + n))
        {
            k.SetValue("ComPort", com); k.SetValue("IP_Port", "127.0.0.1"); k.SetValue("Port", RouterPort); k.SetValue("Description", "Hall " + n);
            k.SetValue("TCP_Auto", 1); k.SetValue("TCP_Repeat", 3); k.SetValue("TCP_Sleep", 1); k.SetValue("AutoStart", 1);
        }
    }

    static StandIn Program(string arguments)
    {
        return new StandIn("mono", Path.Combine(Dir, "Talnodor.novaVPort.exe") + " " + arguments);
    }

    [Fact]
    public void PortAndLanguageArguments_BridgeTelegramsWithLogAndTrace()
    {
        Entry(1, 12);
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Table))
            k.SetValue("Trace", 1);
        foreach (string old in Directory.GetFiles(Dir, "LogFileNovaVPort_12*"))
            File.Delete(old);
        using (Program("-applicationLanguage en-US port 1 open").WaitFor(port: 40012))
        using (TcpClient com = new TcpClient("127.0.0.1", 40012))
        {
            Thread.Sleep(1500);
            byte[] telegram = CFComComKomu.bArrayAS_Init(3, 2);
            com.GetStream().Write(telegram, 0, telegram.Length);
            com.ReceiveTimeout = 10000;
            byte[] answer = new byte[1024];
            int n = com.GetStream().Read(answer, 0, answer.Length);
            Assert.Equal(16, n);
            Assert.Equal(new byte[] { 0x55, 0xF0, 1, 2, 0xC3 }, new[] { answer[0], answer[1], answer[5], answer[10], answer[15] });
        }
        string log = File.ReadAllText(Path.Combine(Dir, "LogFileNovaVPort_12.txt"));
        Assert.Contains("Program started", log);
        Assert.Contains("-> VERSION", log);                        // traced: the registry's Trace value asks for it
    }

    [Fact]
    public void WithoutArguments_TheSelectionDialogCancelsOrReportsAnEmptyTable()
    {
        Entry(1, 13);
        using (StandIn program = Program(""))
        {
            Ui.Key("novaVPort - COM port", "Escape");
            Assert.True(program.Exited(10000));
        }
        Registry.LocalMachine.DeleteSubKeyTree(Table, false);
        using (StandIn program = Program("-applicationLanguage en-US"))
        {
            Ui.Key("novaVPort error", "Return");
            Assert.True(program.Exited(10000));
        }
    }
}
