/*
 * Drives the FormDialogEdit292 dialog against the nova292 Python stub, which keeps its settings in
 * root/app/ip.cfg. Before each test, the constructor clears the stored port entries in the
 * registry and writes a five-line ip.cfg: address, two ports, subnet mask and gateway. It then
 * starts the stub with that root and the login password, waits for port 50292 and builds the form.
 * Dispose closes the form, ends the stub and removes the registry data and the autostart entries.
 * Box, Click and Read reach the form's controls and handlers by name, and the tests read the
 * returned list as the dialog's messages, empty meaning none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using novaNet292Konfig;
using novaVportRegistry;
using Xunit;

public class NovaNet292KonfigTests : IDisposable
{
    const string Password = "<device-password>";     // the placeholder that the program logs in with
    /// <summary>
    /// The stub's files live below this directory; it is never deleted, and ip.cfg is rewritten for
    /// every test.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "nova292-konfig");
    readonly StandIn device;
    readonly FormDialogEdit292 form;

    public NovaNet292KonfigTests()
    {
        // The false argument means no error when the key does not exist yet.
        Registry.LocalMachine.DeleteSubKeyTree(novaVPortReg.REGISTRY_KEY_DATA_12, false);
        Registry.LocalMachine.CreateSubKey(novaVPortReg.REGISTRY_KEY_AUTOSTART).Close();     // as on Windows
        Directory.CreateDirectory(Path.Combine(root, "app"));
        // The WaitFor below polls 50292, the third line of this file, and SendSettings later
        // expects the stub to move to the new value it sends.
        WriteIpCfg("192.168.10.20\n50291\n50292\n255.255.255.0\n192.168.10.1\n");
        // --root points the stub at the directory holding app/ip.cfg, and the password is the one
        // the dialog logs in with.
        device = StandIn.Python("stubs/nova292/nova292.py", "--root " + root + " --password \"" + Password + "\"").WaitFor(port: 50292);
        form = Ui.Run(() => new FormDialogEdit292());
    }

    public void Dispose()
    {
        Ui.Run(() => form.Dispose());
        device.Dispose();
        Registry.LocalMachine.DeleteSubKeyTree(novaVPortReg.REGISTRY_KEY_DATA_12, false);
        new novaVPortReg().DeleteAutostartInfo();                                          // the novaVPortN entries that Save wrote
    }

    void WriteIpCfg(string text)
    {
        File.WriteAllText(Path.Combine(root, "app", "ip.cfg"), text);
    }

    TextBox Box(string name) { return Ui.Get<TextBox>(form, name); }

    /// <summary>
    /// Calls the named event handler with the form as sender and EventArgs.Empty, and returns the
    /// list that the tests compare with message texts.
    /// </summary>
    List<string> Click(string handler)
    {
        return Ui.Run(() => Ui.Answer(() => Ui.Call(form, handler, form, EventArgs.Empty)));
    }

    /// <summary>
    /// The address typed into the read box is the one the settings are read from.
    /// </summary>
    List<string> Read(string address)
    {
        Ui.Run(() => Box("textBoxTCPIPread").Text = address);
        return Click("buttonReadData292_Click");
    }

    /// <summary>
    /// Takes the number between "Geometry: " and the next 'x', so a text with "Geometry: 440x300"
    /// gives 440.
    /// </summary>
    static int Width(string geometry)
    {
        string size = geometry.Substring(geometry.IndexOf("Geometry: ") + 10);
        return int.Parse(size.Substring(0, size.IndexOf('x')));
    }

    [Fact]
    public void StartModes_ChooseTabsTitleAndWidth()
    {
        // Starts the built program with the arguments config, an empty string and setup. Each mode
        // has its own title, and config mode is at most 450 wide while the full mode is over 700.
        string exe = Path.Combine(StandIn.Root, "Talnodor", "src", "novaNet292Konfig", "bin", "Debug", "net48", "novaNet292Konfig.exe");
        string[] config = Ui.WindowOf(exe, "config"), all = Ui.WindowOf(exe, "");
        Assert.Equal("novaNet292 configuration 1.2", config[0]);
        Assert.Equal("novaNet292 configuration and virtual COM ports 1.2", all[0]);
        Assert.True(Width(config[1]) <= 450 && Width(all[1]) > 700, config[1] + all[1]);
        Assert.Equal("novaVPort virtual COM ports 1.2", Ui.WindowOf(exe, "setup")[0]);
    }

    [Fact]
    public void ReadSettings_FillsAndEnablesTheBoxes()
    {
        // An empty list means the read showed no message. The five boxes then hold the lines of
        // ip.cfg in file order.
        Assert.Empty(Read("127.0.0.1"));
        Assert.Equal(new[] { "192.168.10.20", "50291", "50292", "255.255.255.0", "192.168.10.1" },
            Ui.Run(() => new[] { Box("textBoxEditTCPIP").Text, Box("textBoxEditPort291").Text, Box("textBoxEditPort292").Text, Box("textBoxEditSubNet").Text, Box("textBoxEditGateway").Text }));
        // A successful read enables the edit boxes.
        Assert.True(Ui.Run(() => Box("textBoxEditTCPIP").Enabled));
    }

    [Fact]
    public void ReadSettings_RejectsBadAddressAndIncompleteFile()
    {
        // An address with a byte of 300 brings one message and leaves the edit boxes disabled.
        Assert.Equal(new[] { "Input error: The TCP/IP address is not valid." }, Read("300.1.2.3"));
        Assert.False(Ui.Run(() => Box("textBoxEditTCPIP").Enabled));
        // With only three of the five lines, the read fails as incomplete and the boxes stay
        // disabled too.
        WriteIpCfg("192.168.10.20\n50291\n50292\n");
        Assert.Equal(new[] { "Read settings: The settings file of the device is incomplete." }, Read("127.0.0.1"));
        Assert.False(Ui.Run(() => Box("textBoxEditTCPIP").Enabled));
    }

    [Fact]
    public void SendSettings_UploadsIpCfgAndRestartsTheDevice()
    {
        // Each send test reads first, so the boxes hold the device's values before any edit.
        Assert.Empty(Read("127.0.0.1"));
        Ui.Run(() => { Box("textBoxEditTCPIP").Text = "192.168.0.30"; Box("textBoxEditPort292").Text = "50392"; Box("textBoxEditSubNet").Text = "255.255.0.0"; });   // a class B mask over a middle byte of 0
        Assert.Empty(Click("buttonSendReboot_Click"));
        // The send writes all five lines in file order: the edited ones plus the unchanged port
        // 291 and gateway. The two Replace calls turn LF or CRLF line ends into CRLF before
        // comparing.
        Assert.Equal("192.168.0.30\r\n50291\r\n50392\r\n255.255.0.0\r\n192.168.10.1\r\n", File.ReadAllText(Path.Combine(root, "app", "ip.cfg")).Replace("\r\n", "\n").Replace("\n", "\r\n"));
        new StandIn("true", "").WaitFor(port: 50392).Dispose();       // restarted: the router now listens on the new port 292
    }

    /// <summary>
    /// Each row breaks one field after a good read. The send must show the row's message and leave
    /// ip.cfg untouched, and buttonReset then brings the box back to the value read.
    /// </summary>
    [Theory]
    [InlineData("textBoxEditTCPIP", "127.0.0.5", "Input error: IP address: Addresses beginning with 127 are not allowed.")]
    [InlineData("textBoxEditTCPIP", "230.1.2.3", "Input error: IP address: The first byte of the address must be from 1 to 223.")]
    [InlineData("textBoxEditTCPIP", "192.168.10", "Input error: IP address: The TCP/IP address is not valid.")]
    [InlineData("textBoxEditPort291", "50292", "Input error: IP address: The two ports must not be equal.")]
    [InlineData("textBoxEditPort292", "70000", "Port 292 (CASE): The port must be a number from 1 to 65535.")]
    [InlineData("textBoxEditSubNet", "255.255.100.0", "Input error: IP address: The subnet mask is not valid.")]
    [InlineData("textBoxEditGateway", "127.0.0.1", "Input error: gateway: Addresses beginning with 127 are not allowed.")]
    public void SendSettings_RejectsEachWrongField(string box, string value, string message)
    {
        Assert.Empty(Read("127.0.0.1"));
        Ui.Run(() => Box(box).Text = value);
        Assert.Contains(message, Click("buttonSendReboot_Click"));
        // ip.cfg still starts with the old address, so nothing was written.
        Assert.StartsWith("192.168.10.20", File.ReadAllText(Path.Combine(root, "app", "ip.cfg")));
        // Reset restores the box to the value read earlier, not to the refused input.
        Click("buttonReset_Click");
        Assert.Equal("192.168.10.20", Ui.Run(() => Box("textBoxEditTCPIP").Text));
    }

    /// <summary>
    /// The grid of virtual COM port rows, looked up by name on each use.
    /// </summary>
    DataGridView Grid { get { return Ui.Get<DataGridView>(form, "GridView_novaVport"); } }

    [Fact]
    public void PortTable_ShowsDefaultRowThenSavesCheckedRows()
    {
        // Before any edit, the grid holds one default row whose address cell, column 3, shows the
        // device address from ip.cfg.
        Assert.Equal("192.168.10.20", Ui.Run(() => Grid.Rows[0].Cells[3].Value));
        Ui.Run(() =>
        {
            // Cells in order are: row number, autostart, COM port, address, port, reconnect,
            // repeat count and wait. The two check cells are left null and ticked by mouse below.
            Grid.Rows.Add("", null, "11", "127.0.0.1", "50292", null, "3", "20");
            // A row added in code raises no UserAddedRow event, so the handler is called by hand.
            Ui.Call(form, "GridView_novaVport_UserAddedRow", Grid, new DataGridViewRowEventArgs(Grid.Rows[1]));
        });
        TabControl tabs = Ui.Get<TabControl>(form, "tabCtrlKonfig");
        // The grid sits on the second tab, which must be showing before its cells can be clicked.
        Ui.ClickIn(tabs, () => tabs.GetTabRect(1));
        foreach (int[] cell in new[] { new[] { 1, 0 }, new[] { 1, 1 }, new[] { 5, 1 } })     // Autostart of both rows and Reconnect of the new one, ticked by mouse
            Ui.ClickIn(Grid, () => Grid.GetCellDisplayRectangle(cell[0], cell[1], false));
        Button save = Ui.Get<Button>(form, "buttonSave");
        // Saves with a real mouse click on the button rather than a handler call.
        Assert.Empty(Ui.ClickIn(save, () => save.ClientRectangle));
        ArrayList stored = new ArrayList();
        // Both rows are stored. The second keeps its typed values and has autostart and reconnect
        // stored as 1.
        Assert.Equal(2, new novaVPortReg().ReadNetzInfo(ref stored, novaVPortReg.enumRegistryVersion.VERSION_12));
        nova292RegData second = (nova292RegData)stored[1];
        Assert.Equal(new object[] { 11, "127.0.0.1", 50292, 3, 20, 1, 1 }, new object[] { second.iComPort, second.strIPAddress, second.iPort, second.iTCP_Repeat, second.iTCP_Sleep, second.iAutoStart, second.iTCP_Auto });
        // The autostart entry for the second row runs novaVPort.exe with the arguments Port 2.
        using (RegistryKey run = Registry.LocalMachine.OpenSubKey(novaVPortReg.REGISTRY_KEY_AUTOSTART))
            Assert.EndsWith(Path.Combine("net48", "novaVPort.exe") + "\" Port 2", (string)run.GetValue("novaVPort2"));

        Ui.Run(() => Grid.Rows[1].Cells[2].Value = "10");         // the same COM port as row 1, both autostart
        // The clash stops the save and is reported in the first message.
        List<string> shown = Click("buttonSave_Click");
        Assert.Contains("COM port 10 is used more than once", shown[0]);
        Assert.Contains("The data were not saved.", shown[0]);
        // 300 is outside the COM port range of 1 to 255.
        Ui.Run(() => Grid.Rows[1].Cells[2].Value = "300");
        Assert.Contains("The COM port must be a number from 1 to 255.", Click("buttonSave_Click")[0]);
        Ui.Run(() =>
        {
            Grid.Rows[1].Cells[2].Value = "10";
            for (int com = 20; com < 30; com++) Grid.Rows.Add("", "0", com.ToString(), "127.0.0.1", "5000", "0", "3", "20");   // ten rows with a port warning
        });
        Assert.Contains("The data were not saved.", Click("buttonSave_Click")[0]);       // the clash counts though only ten problems are listed
        stored.Clear();
        new novaVPortReg().ReadNetzInfo(ref stored, novaVPortReg.enumRegistryVersion.VERSION_12);
        // None of the refused saves reached the registry: the second entry still has COM 11.
        Assert.Equal(11, ((nova292RegData)stored[1]).iComPort);
    }

    [Fact]
    public void PortTable_DeletingRenumbers()
    {
        Ui.Run(() =>
        {
            Grid.Rows.Add("", "0", "11", "127.0.0.1", "50292", "0", "3", "20");
            Grid.Rows.Add("", "0", "12", "127.0.0.1", "50293", "0", "3", "20");
            // Removing the default row and calling UserDeletedRow by hand renumbers the remaining
            // rows 1 and 2 in column 0, and they keep their COM ports.
            DataGridViewRow removed = Grid.Rows[0];
            Grid.Rows.RemoveAt(0);
            Ui.Call(form, "GridView_novaVport_UserDeletedRow", Grid, new DataGridViewRowEventArgs(removed));
        });
        Assert.Equal(new object[] { "1", "2", "11", "12" }, Ui.Run(() => new[] { Grid.Rows[0].Cells[0].Value, Grid.Rows[1].Cells[0].Value, Grid.Rows[0].Cells[2].Value, Grid.Rows[1].Cells[2].Value }));
    }

    [Fact]
    public void Help_ShowsItsMessageWithoutHelpFile()
    {
        // With no help file installed, the handler shows one message naming the help file's path
        // instead of help.
        List<string> shown = Ui.Run(() => Ui.Answer(() => Ui.Call(form, "tabCtrlKonfig_HelpRequested", form, new HelpEventArgs(System.Drawing.Point.Empty))));
        Assert.Equal(new[] { "Foult Install: No Helpfile found\r\nen\\doc\\novaNet292.chm" }, shown);
    }
}
