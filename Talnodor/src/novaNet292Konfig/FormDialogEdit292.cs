/*
 * Reads and edits a networked serial-port device's IP settings and a registry table of virtual COM
 * ports, all from one two-tab Windows form. The hardware tab works in a fixed order. A read first
 * connects by FTP to the typed address and downloads /app/ip.cfg. Its lines fill the edit boxes,
 * and the address and port in use are stored in IPadrOld and iPortOld. The send button then
 * validates the edits, writes a local ip.cfg in the same line order, uploads it to that stored
 * address and port, and sends a restart command. The grid tab loads rows from novaVPortReg, checks
 * each row and cross-checks COM ports and addresses, then rewrites the registry. The Telnet option
 * handlers build replies in m_strResp and m_ListOptions, fields that the shown socket callbacks
 * share.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using novaVportRegistry;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Globalization;
using FCom;

namespace novaNet292Konfig 
{
	/// <summary>
	/// Command-line flags chosen in the constructor decide which tab survives and whether saving
	/// ends the program.
	/// </summary>
	public class FormDialogEdit292 : System.Windows.Forms.Form
	{
		private const string APP_SHOW_VERSION = "1.2";

		/// <summary>
		/// These credentials are used for both FTP connections, the one in buttonReadData292_Click
		/// and the one in buttonSendReboot_Click.
		/// </summary>
		private const string NOVA292_BENUTZER = "root";
		private const string NOVA292_PASSWORT = "<device-password>";
		
		// Eindeutige und zeitlich stabile Help-Context-IDs von novaNetVPort290
		private const int HID_UNKNOWN						= 1001000;
		private const int HID_NOVANET292_VPORTAUSWAHL		= 1002000;
		private const int HID_NOVANET292_VPORTSTATUS		= 1003000;
		/// <summary>
		/// tabCtrlKonfig_HelpRequested shows HARDWARE when tab index 0 is selected and KONFIG
		/// otherwise; the grid's help handler always shows KONFIG.
		/// </summary>
		private const int HID_NOVANET292_HARDWARE			= 1004000;
		private const int HID_NOVANET292_KONFIG				= 1005000;
		/// <summary>
		/// Upper bound on grid rows. UserAddedRow turns off adding once RowCount passes it and
		/// UserDeletedRow turns adding back on.
		/// </summary>
		private const int MAX_VPORT							= 40;
		// Help-Dokument Rel. 1.2
		private const string HELP_FILE		= @"doc\novaNet292.chm";

		/// <summary>
		/// Set only from the first command-line argument in the constructor: "novavport" sets both
		/// bnovavport and bSetup, "setup" sets bSetup, and "config" sets bKonfig.
		/// </summary>
		public bool bnovavport				= false;
		public bool bSetup					= false;
		public bool bKonfig					= false;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by UserDeletedRow. On a successful save it makes buttonSave_Click call
		/// DeleteNetzInfo before WriteNetzInfo, so entries for deleted rows do not stay in the
		/// registry.
		/// </summary>
		public bool bDeleteEntry;
		private ResourceManager rm;
		/// <summary>
		/// iPortOld and IPadrOld hold the port and address of the last read. The upload in
		/// buttonSendReboot_Click connects with them, so a read must happen before a send.
		/// </summary>
		private uint iPortOld;
		private System.Net.IPAddress IPadrOld;
		
		private TabControl tabCtrlKonfig;
		private TabPage tabPageKonfig292;
		private Label labelTCPAdress1;
		private TextBox textBoxTCPIPread;
		private Label labelTCPAdress2;
		private TextBox textBoxEditTCPIP;
		private Label labelPortCASE;
		private TextBox textBoxEditPort292;
		private Label labelSubnetz;
		private TextBox textBoxEditSubNet;
		private Label labelPort_novaVPort;
		private TextBox textBoxEditPort291;
		private Button buttonSendReboot;
		private Button buttonReadData292;
		private Button buttonReset;
		private Label labelGatway;
		private TextBox textBoxEditGateway;

		private TabPage tabPageKonfigNovaVPort1;
		private DataGridView GridView_novaVport;
		private DataGridViewTextBoxColumn ColumVportNr;
		private DataGridViewCheckBoxColumn ColAutostart;
		private DataGridViewTextBoxColumn ColCom;
		private DataGridViewTextBoxColumn ColIPadress;
		private DataGridViewTextBoxColumn ColTCPport;
		private DataGridViewCheckBoxColumn ColRepAktiv;
		private DataGridViewComboBoxColumn ColRepAnzahl;
		private DataGridViewTextBoxColumn ColRepWarte;
		private Button buttonSave;
		private Label label1;
		public bool[]	bMerkAutoStart			= new bool[MAX_VPORT];
		/// <summary>
		/// Holds the list read from the registry at startup. buttonSave_Click shows it again when
		/// DeleteAutostartInfo reports -2.
		/// </summary>
		private ArrayList RegDataCopy = new ArrayList();
		/// <summary>
		/// Telnet reply bytes that ArrangeReply appends for each listed option; RespondToOptions
		/// empties it after each batch.
		/// </summary>
		private string	m_strResp;
		/// <summary>
		/// Receive buffer shared by ConnectCallback, which hands it to BeginReceive, and
		/// OnReceivedData, which reads the first iRx bytes from it.
		/// </summary>
		private byte[]	m_byBuff  = new byte[32767];

		/// <summary>
		/// Telnet command bytes. ProcessOptions and ArrangeReply compare them against incoming
		/// characters, so they are chars holding byte values rather than bytes.
		/// </summary>
		private char	IAC		= Convert.ToChar(255);
		private char	DO		= Convert.ToChar(253);
		private char	DONT	= Convert.ToChar(254);
		private char	WILL	= Convert.ToChar(251);
		private char	WONT	= Convert.ToChar(252);
		private char	SB		= Convert.ToChar(250);
		private char	SE		= Convert.ToChar(240);
		/// <summary>
		/// Option sequences found by ProcessOptions, each as a string starting with IAC;
		/// RespondToOptions consumes them and clears the list.
		/// </summary>
		private ArrayList m_ListOptions	= new ArrayList();

		// Member des FTP-Control
		private static FCom.CFComIPOpen m_p292Connection = new FCom.CFComIPOpen(System.Guid.NewGuid());

		private const char	IS		= '0';
		private const char	SEND	= '1';
		private const char	INFO	= '2';

		private const char	VAR		= '0';
		private const char	VALUE	= '1';
		private const char	ESC		= '2';
		private const char	USERVAR = '3';

		//-------------------------------------------------------------------
		public FormDialogEdit292()
		{
			// Set when a third command-line argument equals APP_SHOW_VERSION; it then lets the
			// registry read fall back to the older VERSION_10 layout.
			bool nohardware = false;
			// --- Multi language installation
			SetDefaultUICulture();
			// SetDefaultUICulture must run first, because both this manager and the resources
			// applied in InitializeComponent look up strings for the current UI culture.
			rm = new ResourceManager("novaNet292Konfig.novaNet292KonfigText",this.GetType().Assembly);

			bSetup = false;
			bKonfig = false;
			// InitializeComponent must run before any line below that touches ColRepAnzahl or
			// GridView_novaVport, since those objects are created there.
			InitializeComponent();
			Text = Text=rm.GetString("IDS_APP_TITEL_KONFIG") + ", " + APP_SHOW_VERSION;
			// Item "0" of the repeat-count combo box is replaced with the localized unlimited
			// text, because UpdateData shows an iTCP_Repeat of 0 as that text and the combo box
			// must contain it.
			ColRepAnzahl.Items.RemoveAt(0);
			ColRepAnzahl.Items.Insert(0,rm.GetString("IDS_TEXT_UNLIMITED"));

			int		nRegisterError	= 0;
			// Element 0 is the program path, so real arguments start at index 1; the comparisons
			// ignore case.
			string[] arr = System.Environment.GetCommandLineArgs();
			if (arr.Length>1)
			{
				if (string.Compare(arr[1],"setup",true)==0)
					bSetup = true;
				
				if (arr.Length>2)
				{
					if (string.Compare(arr[2],APP_SHOW_VERSION,true)==0)
						nohardware = true;
				}

				if (string.Compare(arr[1],"novavport",true)==0)
				{
					bnovavport = true;
					bSetup = true;
				}

				if (string.Compare(arr[1],"config",true)==0)
				{
					bKonfig = true;
				}
			}

			nova292RegData		regData = new nova292RegData();
			ArrayList			RegData = new ArrayList();
			novaVPortReg		vPortRegOut = new novaVPortReg();
			// A return of 0 from ReadNetzInfo is treated as "nothing stored". With nohardware,
			// VERSION_12 is tried first and VERSION_10 only if that returns 0; otherwise only
			// VERSION_12 is read.
			if (nohardware)
			{
				nRegisterError = vPortRegOut.ReadNetzInfo(ref RegData, novaVportRegistry.novaVPortReg.enumRegistryVersion.VERSION_12);
				if (nRegisterError == 0)
					nRegisterError = vPortRegOut.ReadNetzInfo(ref RegData, novaVportRegistry.novaVPortReg.enumRegistryVersion.VERSION_10);
			}
			else
				nRegisterError = vPortRegOut.ReadNetzInfo(ref RegData, novaVportRegistry.novaVPortReg.enumRegistryVersion.VERSION_12);

			// Daten in Registry sind nicht angelgt
			if (nRegisterError == 0)
			{
				regData.ClearData();

				regData.iOrderNr					= 1;
				regData.iComPort					= 10;
				regData.IPAdress					= IPAddress.Parse("192.168.10.20");
				regData.strIPAddress				= "192.168.10.20";
				regData.iPort						= 51807;
				regData.iTCP_Auto					= 1;
				regData.iTCP_Sleep					= 30;
				RegData.Add(regData);
			}
			else
			{
				// This assigns a reference, not a copy, so RegDataCopy and the list passed to
				// UpdateData are the same ArrayList.
				RegDataCopy = RegData;
			}

			// --- Multi language installation
			Text = Text=rm.GetString("IDS_APP_TITEL_KONFIG_ALL") + " " + APP_SHOW_VERSION;

			// --- Set header
			GridView_novaVport.Columns[0].HeaderText = rm.GetString("IDS_TEXT_HEADER_1");
			GridView_novaVport.Columns[1].HeaderText = rm.GetString("IDS_TEXT_HEADER_2");
			GridView_novaVport.Columns[2].HeaderText = rm.GetString("IDS_TEXT_HEADER_3");
			GridView_novaVport.Columns[3].HeaderText = rm.GetString("IDS_TEXT_HEADER_4");
			GridView_novaVport.Columns[4].HeaderText = rm.GetString("IDS_TEXT_HEADER_5");
			GridView_novaVport.Columns[5].HeaderText = rm.GetString("IDS_TEXT_HEADER_6");
			GridView_novaVport.Columns[6].HeaderText = rm.GetString("IDS_TEXT_HEADER_7");
			GridView_novaVport.Columns[7].HeaderText = rm.GetString("IDS_TEXT_HEADER_8");
			// --- Wenn Wert auf null steht, wird OFF und unlimited und kein haekchen angezeigt
			GridView_novaVport.Columns[1].DefaultCellStyle.NullValue = false;
			GridView_novaVport.Columns[5].DefaultCellStyle.NullValue = false;
			GridView_novaVport.Columns[6].DefaultCellStyle.NullValue = rm.GetString("IDS_TEXT_UNLIMITED");

			// --- Update DataGridView novaVport
			UpdateData(RegData);
			
			

			// Start des Programms: in die Tabs der jewweiligen Konfig-Teile einteilen
			if (bSetup)
			{
				// Setup mode removes the hardware tab, leaving only the grid; the save button text
				// differs between "novavport" and "setup".
				tabPageKonfig292.Dispose();
				if (bnovavport == true)
					buttonSave.Text = rm.GetString("IDS_BUTTON_REG_SAVE_2");
				else
					buttonSave.Text = rm.GetString("IDS_BUTTON_REG_SAVE");
				Text = Text=rm.GetString("IDS_APP_TITEL_KONFIG_VPORT") + " " + APP_SHOW_VERSION;
			}
			if (bKonfig)
			{
				// Config mode removes the grid tab, narrows the form to 450 pixels and puts focus
				// on the read-address box.
				tabPageKonfigNovaVPort1.Dispose();
				Text = Text=rm.GetString("IDS_APP_TITEL_KONFIG") + " " + APP_SHOW_VERSION;
				this.Width = 450;
				textBoxTCPIPread.Select();
			}
		}

		//-------------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//-------------------------------------------------------------------
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDialogEdit292));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			this.tabCtrlKonfig = new System.Windows.Forms.TabControl();
			this.tabPageKonfig292 = new System.Windows.Forms.TabPage();
			this.buttonReset = new System.Windows.Forms.Button();
			this.textBoxEditGateway = new System.Windows.Forms.TextBox();
			this.labelGatway = new System.Windows.Forms.Label();
			this.textBoxEditPort291 = new System.Windows.Forms.TextBox();
			this.labelPort_novaVPort = new System.Windows.Forms.Label();
			this.textBoxEditPort292 = new System.Windows.Forms.TextBox();
			this.labelPortCASE = new System.Windows.Forms.Label();
			this.textBoxEditSubNet = new System.Windows.Forms.TextBox();
			this.labelSubnetz = new System.Windows.Forms.Label();
			this.textBoxEditTCPIP = new System.Windows.Forms.TextBox();
			this.labelTCPAdress2 = new System.Windows.Forms.Label();
			this.buttonSendReboot = new System.Windows.Forms.Button();
			this.buttonReadData292 = new System.Windows.Forms.Button();
			this.textBoxTCPIPread = new System.Windows.Forms.TextBox();
			this.labelTCPAdress1 = new System.Windows.Forms.Label();
			this.tabPageKonfigNovaVPort1 = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonSave = new System.Windows.Forms.Button();
			this.GridView_novaVport = new System.Windows.Forms.DataGridView();
			this.ColumVportNr = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColAutostart = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColCom = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColIPadress = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColTCPport = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColRepAktiv = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColRepAnzahl = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.ColRepWarte = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tabCtrlKonfig.SuspendLayout();
			this.tabPageKonfig292.SuspendLayout();
			this.tabPageKonfigNovaVPort1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.GridView_novaVport)).BeginInit();
			this.SuspendLayout();
			// 
			// tabCtrlKonfig
			// 
			this.tabCtrlKonfig.Controls.Add(this.tabPageKonfig292);
			this.tabCtrlKonfig.Controls.Add(this.tabPageKonfigNovaVPort1);
			resources.ApplyResources(this.tabCtrlKonfig, "tabCtrlKonfig");
			this.tabCtrlKonfig.Name = "tabCtrlKonfig";
			this.tabCtrlKonfig.SelectedIndex = 0;
			this.tabCtrlKonfig.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.tabCtrlKonfig_HelpRequested);
			// 
			// tabPageKonfig292
			// 
			this.tabPageKonfig292.CausesValidation = false;
			this.tabPageKonfig292.Controls.Add(this.buttonReset);
			this.tabPageKonfig292.Controls.Add(this.textBoxEditGateway);
			this.tabPageKonfig292.Controls.Add(this.labelGatway);
			this.tabPageKonfig292.Controls.Add(this.textBoxEditPort291);
			this.tabPageKonfig292.Controls.Add(this.labelPort_novaVPort);
			this.tabPageKonfig292.Controls.Add(this.textBoxEditPort292);
			this.tabPageKonfig292.Controls.Add(this.labelPortCASE);
			this.tabPageKonfig292.Controls.Add(this.textBoxEditSubNet);
			this.tabPageKonfig292.Controls.Add(this.labelSubnetz);
			this.tabPageKonfig292.Controls.Add(this.textBoxEditTCPIP);
			this.tabPageKonfig292.Controls.Add(this.labelTCPAdress2);
			this.tabPageKonfig292.Controls.Add(this.buttonSendReboot);
			this.tabPageKonfig292.Controls.Add(this.buttonReadData292);
			this.tabPageKonfig292.Controls.Add(this.textBoxTCPIPread);
			this.tabPageKonfig292.Controls.Add(this.labelTCPAdress1);
			resources.ApplyResources(this.tabPageKonfig292, "tabPageKonfig292");
			this.tabPageKonfig292.Name = "tabPageKonfig292";
			// 
			// buttonReset
			// 
			resources.ApplyResources(this.buttonReset, "buttonReset");
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
			// 
			// textBoxEditGateway
			// 
			resources.ApplyResources(this.textBoxEditGateway, "textBoxEditGateway");
			this.textBoxEditGateway.Name = "textBoxEditGateway";
			// 
			// labelGatway
			// 
			resources.ApplyResources(this.labelGatway, "labelGatway");
			this.labelGatway.Name = "labelGatway";
			// 
			// textBoxEditPort291
			// 
			resources.ApplyResources(this.textBoxEditPort291, "textBoxEditPort291");
			this.textBoxEditPort291.Name = "textBoxEditPort291";
			// 
			// labelPort_novaVPort
			// 
			resources.ApplyResources(this.labelPort_novaVPort, "labelPort_novaVPort");
			this.labelPort_novaVPort.Name = "labelPort_novaVPort";
			// 
			// textBoxEditPort292
			// 
			resources.ApplyResources(this.textBoxEditPort292, "textBoxEditPort292");
			this.textBoxEditPort292.Name = "textBoxEditPort292";
			// 
			// labelPortCASE
			// 
			resources.ApplyResources(this.labelPortCASE, "labelPortCASE");
			this.labelPortCASE.Name = "labelPortCASE";
			// 
			// textBoxEditSubNet
			// 
			resources.ApplyResources(this.textBoxEditSubNet, "textBoxEditSubNet");
			this.textBoxEditSubNet.Name = "textBoxEditSubNet";
			// 
			// labelSubnetz
			// 
			resources.ApplyResources(this.labelSubnetz, "labelSubnetz");
			this.labelSubnetz.Name = "labelSubnetz";
			// 
			// textBoxEditTCPIP
			// 
			resources.ApplyResources(this.textBoxEditTCPIP, "textBoxEditTCPIP");
			this.textBoxEditTCPIP.Name = "textBoxEditTCPIP";
			// 
			// labelTCPAdress2
			// 
			resources.ApplyResources(this.labelTCPAdress2, "labelTCPAdress2");
			this.labelTCPAdress2.Name = "labelTCPAdress2";
			// 
			// buttonSendReboot
			// 
			resources.ApplyResources(this.buttonSendReboot, "buttonSendReboot");
			this.buttonSendReboot.Name = "buttonSendReboot";
			this.buttonSendReboot.Click += new System.EventHandler(this.buttonSendReboot_Click);
			// 
			// buttonReadData292
			// 
			resources.ApplyResources(this.buttonReadData292, "buttonReadData292");
			this.buttonReadData292.Name = "buttonReadData292";
			this.buttonReadData292.Click += new System.EventHandler(this.buttonReadData292_Click);
			// 
			// textBoxTCPIPread
			// 
			resources.ApplyResources(this.textBoxTCPIPread, "textBoxTCPIPread");
			this.textBoxTCPIPread.Name = "textBoxTCPIPread";
			// 
			// labelTCPAdress1
			// 
			resources.ApplyResources(this.labelTCPAdress1, "labelTCPAdress1");
			this.labelTCPAdress1.Name = "labelTCPAdress1";
			// 
			// tabPageKonfigNovaVPort1
			// 
			this.tabPageKonfigNovaVPort1.CausesValidation = false;
			this.tabPageKonfigNovaVPort1.Controls.Add(this.label1);
			this.tabPageKonfigNovaVPort1.Controls.Add(this.buttonSave);
			this.tabPageKonfigNovaVPort1.Controls.Add(this.GridView_novaVport);
			resources.ApplyResources(this.tabPageKonfigNovaVPort1, "tabPageKonfigNovaVPort1");
			this.tabPageKonfigNovaVPort1.Name = "tabPageKonfigNovaVPort1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonSave
			// 
			resources.ApplyResources(this.buttonSave, "buttonSave");
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// GridView_novaVport
			// 
			this.GridView_novaVport.AllowDrop = true;
			this.GridView_novaVport.AllowUserToResizeColumns = false;
			this.GridView_novaVport.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
			this.GridView_novaVport.BackgroundColor = System.Drawing.SystemColors.Control;
			this.GridView_novaVport.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.GridView_novaVport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.GridView_novaVport.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumVportNr,
            this.ColAutostart,
            this.ColCom,
            this.ColIPadress,
            this.ColTCPport,
            this.ColRepAktiv,
            this.ColRepAnzahl,
            this.ColRepWarte});
			this.GridView_novaVport.EnableHeadersVisualStyles = false;
			resources.ApplyResources(this.GridView_novaVport, "GridView_novaVport");
			this.GridView_novaVport.MultiSelect = false;
			this.GridView_novaVport.Name = "GridView_novaVport";
			this.GridView_novaVport.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.GridView_novaVport.RowsDefaultCellStyle = dataGridViewCellStyle1;
			this.GridView_novaVport.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.GridView_novaVport_UserAddedRow);
			this.GridView_novaVport.UserDeletedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.GridView_novaVport_UserDeletedRow);
			this.GridView_novaVport.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.GridView_novaVport_HelpRequested);
			// 
			// ColumVportNr
			// 
			this.ColumVportNr.DataPropertyName = "OrderNr";
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
			this.ColumVportNr.DefaultCellStyle = dataGridViewCellStyle2;
			resources.ApplyResources(this.ColumVportNr, "ColumVportNr");
			this.ColumVportNr.MaxInputLength = 2;
			this.ColumVportNr.Name = "ColumVportNr";
			this.ColumVportNr.ReadOnly = true;
			this.ColumVportNr.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ColAutostart
			// 
			this.ColAutostart.DataPropertyName = "Autostart";
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.NullValue = false;
			this.ColAutostart.DefaultCellStyle = dataGridViewCellStyle3;
			this.ColAutostart.FalseValue = "-1";
			resources.ApplyResources(this.ColAutostart, "ColAutostart");
			this.ColAutostart.IndeterminateValue = "0";
			this.ColAutostart.Name = "ColAutostart";
			this.ColAutostart.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ColAutostart.TrueValue = "1";
			// 
			// ColCom
			// 
			this.ColCom.DataPropertyName = "ComPort";
			resources.ApplyResources(this.ColCom, "ColCom");
			this.ColCom.MaxInputLength = 3;
			this.ColCom.Name = "ColCom";
			this.ColCom.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ColIPadress
			// 
			this.ColIPadress.DataPropertyName = "IPArdess";
			resources.ApplyResources(this.ColIPadress, "ColIPadress");
			this.ColIPadress.MaxInputLength = 15;
			this.ColIPadress.Name = "ColIPadress";
			this.ColIPadress.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ColTCPport
			// 
			this.ColTCPport.DataPropertyName = "TCPPort";
			resources.ApplyResources(this.ColTCPport, "ColTCPport");
			this.ColTCPport.MaxInputLength = 6;
			this.ColTCPport.Name = "ColTCPport";
			this.ColTCPport.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// ColRepAktiv
			// 
			this.ColRepAktiv.DataPropertyName = "RepAktiv";
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle4.NullValue = false;
			this.ColRepAktiv.DefaultCellStyle = dataGridViewCellStyle4;
			this.ColRepAktiv.FalseValue = "0";
			resources.ApplyResources(this.ColRepAktiv, "ColRepAktiv");
			this.ColRepAktiv.IndeterminateValue = "0";
			this.ColRepAktiv.Name = "ColRepAktiv";
			this.ColRepAktiv.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ColRepAktiv.TrueValue = "1";
			// 
			// ColRepAnzahl
			// 
			this.ColRepAnzahl.DataPropertyName = "RepCount";
			resources.ApplyResources(this.ColRepAnzahl, "ColRepAnzahl");
			this.ColRepAnzahl.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
			this.ColRepAnzahl.Name = "ColRepAnzahl";
			this.ColRepAnzahl.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ColRepAnzahl.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// ColRepWarte
			// 
			this.ColRepWarte.DataPropertyName = "RepWait";
			resources.ApplyResources(this.ColRepWarte, "ColRepWarte");
			this.ColRepWarte.MaxInputLength = 5;
			this.ColRepWarte.Name = "ColRepWarte";
			this.ColRepWarte.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// FormDialogEdit292
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tabCtrlKonfig);
			this.HelpButton = true;
			this.Name = "FormDialogEdit292";
			this.tabCtrlKonfig.ResumeLayout(false);
			this.tabPageKonfig292.ResumeLayout(false);
			this.tabPageKonfig292.PerformLayout();
			this.tabPageKonfigNovaVPort1.ResumeLayout(false);
			this.tabPageKonfigNovaVPort1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.GridView_novaVport)).EndInit();
			this.ResumeLayout(false);

		}

		//-------------------------------------------------------------------
		[STAThread]
		static void Main() 
		{
			// STAThread on Main is needed because Windows Forms and its dialogs need a
			// single-threaded apartment.
			Application.Run(new FormDialogEdit292());
		}

		//-------------------------------------------------------------------
		private void buttonReadData292_Click(object sender, System.EventArgs e)
		{
			// The edit boxes stay disabled unless a read returns a complete ip.cfg. This ties the
			// send button to the values actually read from the device.
			System.Net.IPAddress IPadr = System.Net.IPAddress.None;
			EditBoxEnable(false);
			int	nZeile				= 0;
			bool bFileExist			= false;

			string strRead = textBoxTCPIPread.Text;
			strRead =  strRead.Trim();
			try
			{
				// On a parse failure the message is shown, focus returns to the box and nothing is
				// stored in IPadrOld.
				IPadr = IPAddress.Parse(strRead);
			}
			catch(Exception ex)
			{
				ex.ToString();
				MessageBox.Show(rm.GetString("IDS_ERROR_TCP_ADRESS"),rm.GetString("IDS_ERROR_EDIT"));
				textBoxTCPIPread.Select();
				DialogResult = DialogResult.None;
				return;
			}
			// Die alte solte erhalten bleiben
			IPadrOld = IPadr;

			// Each Update call repaints the button right away, because the FTP calls below block
			// the UI thread and no other repaint would happen.
			buttonReadData292.Text = rm.GetString("IDS_BUTTON_READ_TEST2");
			buttonReadData292.Update();

			// Port 0 is passed on purpose: OpenTCPIP treats the 0xffffffff return as success only
			// for port 0.
			if (OpenTCPIP(NOVA292_BENUTZER,NOVA292_PASSWORT , IPadr, 0))
			{
				// --- Mit Hilfe von Socketkommunikation auf VM-System schauen, ob ip.cfg existiert

				string	strDateipfad;
				strDateipfad = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
				strDateipfad = System.IO.Path.Combine(strDateipfad, "ip.cfg");

				// A return of 0 counts as a successful download. If the local copy is still
				// missing afterwards, the remote /app/ip.cfg is deleted and bFileExist stays
				// false, so the boxes stay disabled.
				if (m_p292Connection.FTP_FileRead("/app/ip.cfg", strDateipfad) == 0)
				{
					StreamReader myFile = null;
					string		 strLine;

					// All five boxes are emptied first, so values from an earlier read cannot
					// survive a shorter file.
					strLine = "";
					// Alle Componenten erstmal leeren
					textBoxEditTCPIP.Text		= strLine;
					textBoxEditPort291.Text		= strLine;
					textBoxEditPort292.Text		= strLine;
					textBoxEditSubNet.Text		= strLine;
					textBoxEditGateway.Text		= strLine;

					//
					// Con: FileExixts macht Problem auf NT-Server-Laufwerk und IIOP
					//
					if (File.Exists(strDateipfad))
					{
						//
						// Die Datei wurde als Readdata von der Steuerung kopiert
						//
						bFileExist = true;
						myFile = File.OpenText(strDateipfad);
						// Lines fill the boxes in order: address, port 291, port 292, subnet,
						// gateway. A blank line does not advance nZeile, so "A", "", "B" sets the
						// address box to A, briefly blanks port 291, then sets it to B.
						while ((strLine = myFile.ReadLine())!=null)
						{
							switch (nZeile)
							{
								case 0:
									textBoxEditTCPIP.Text		= strLine;
									break;
								case 1:
									textBoxEditPort291.Text		= strLine;
									break;
								case 2:
									textBoxEditPort292.Text		= strLine;
									// The port-292 line is also kept as the port for the later
									// upload connection; a non-numeric line makes Convert.ToInt32
									// throw here.
									iPortOld					= (uint)Convert.ToInt32(strLine);
									break;
								case 3:
									textBoxEditSubNet.Text		= strLine;
									break;
								case 4:
									textBoxEditGateway.Text		= strLine;
									break;
							}
							if (strLine.CompareTo("")!=0)
								nZeile++;
						}
						myFile.Close();
					}
					else
					{
						//
						// ip.cfg alltes loeschen
						//
						m_p292Connection.FTP_FileRemove("/app/ip.cfg");
					}
				}
				buttonReadData292.Text = rm.GetString("IDS_BUTTON_READ_TEST2")+"....";
				buttonReadData292.Update();
				buttonReadData292.Text = rm.GetString("IDS_BUTTON_READ_TEST2")+"........";
				buttonReadData292.Update();
				// The connection is closed whether or not the download worked; OpenTCPIP reopens
				// it before each use.
				m_p292Connection.FTP_ConnectCloseDirekt();
			}
			buttonReadData292.Text = rm.GetString("IDS_BUTTON_READ_TEST1");
			buttonReadData292.Update();


			if (bFileExist)
			{
				// At least four non-empty lines (address, two ports, subnet) are required; the
				// gateway line may be missing.
				if (nZeile<4)
				{
					MessageBox.Show(rm.GetString("IDS_ERROR_UPDATE"),rm.GetString("IDS_ERROR_TITEL_UPDATE"));
					EditBoxEnable(false);
					return;
				}
				EditBoxEnable(true);
			}
			else
			{
				EditBoxEnable(false);
			}
		}

		//-------------------------------------------------------------------
		private bool OpenTCPIP(string strUser, string strPass, System.Net.IPAddress IPadr, uint iPort)
		{

			// Every connection parameter is written onto the shared static connection object
			// before opening, so the read and the upload can reuse it with different targets.
			m_p292Connection.m_strUserName	= strUser;
			m_p292Connection.m_strPasswort	= strPass;
			m_p292Connection.m_iPort		= iPort;
			m_p292Connection.m_strServerName	= IPadr.ToString();
			m_p292Connection.CloseAutomatic		= true;


			UInt32 nRet;
			// The result is cast to UInt32, so a 0xffffffff code is accepted as success when iPort
			// is 0. Any other non-zero code shows the server name and GetErrorText and returns
			// false.
			nRet = (UInt32)m_p292Connection.FTP_ConnectOpen();

			// Wenn port == 0 ist, muss es immer gehen
			if ((iPort == 0)&&(nRet==0xffffffff))
			{
				return true;
			}

			// The error text names the server taken from m_strServerName, which was set just above
			// from IPadr.
			if (nRet != 0)
			{
				string mel;
				mel = rm.GetString("IDS_ERROR_OPENTCP_MESSAGE") + " " + m_p292Connection.m_strServerName + "\n" + m_p292Connection.GetErrorText();
				MessageBox.Show(mel, 
					rm.GetString("IDS_ERROR_OPENTCP_TITLE"));
				return false;
			}
			
			return true;
		}



		// ---------------------------------------------------------------
		public void EditBoxEnable(bool bEnable)
		{
			// Only the edit boxes and the send and reset buttons are toggled; the read-address box
			// and the read button stay usable, so a new read is always possible.
			textBoxEditSubNet.Enabled		= bEnable;
			textBoxEditTCPIP.Enabled		= bEnable;
			textBoxEditPort291.Enabled		= bEnable;
			textBoxEditPort292.Enabled		= bEnable;
			textBoxEditGateway.Enabled		= bEnable;
			buttonSendReboot.Enabled		= bEnable;
			buttonReset.Enabled				= bEnable;
			this.Update();
		}



		// -------------------------------------
		public void ConnectCallback(IAsyncResult ar)
		{
			// When the socket passed as AsyncState is connected, this starts an asynchronous
			// receive into m_byBuff and passes the same socket on as state to OnReceivedData.
			// Errors are shown in a message box and not rethrown.
			try
			{
				Socket Client = (Socket) ar.AsyncState;
				if (Client.Connected)
				{
					AsyncCallback receiveData = new AsyncCallback(OnReceivedData);
					Client.BeginReceive (m_byBuff, 0, m_byBuff.Length, SocketFlags.None, receiveData , Client);
				}
			}
			catch(Exception SocketException)
			{
				MessageBox.Show(this, SocketException.Message, "Setup Recieve callbackProc failed!");
			}
		}



		// ------------------------------------
		public void OnReceivedData(IAsyncResult ar)
		{
			// EndReceive is called only while connected; if it throws, iRx stays 0 and the code
			// falls into the disconnect branch below.
			Socket client = (Socket)ar.AsyncState;
			Int32	iRx = 0;

			try
			{
				if (client.Connected)
					iRx = client.EndReceive (ar);
			}
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message,"Information!");
			}

			if (iRx > 0)
			{
				System.Text.ASCIIEncoding encoding = new ASCIIEncoding();
				string msg=encoding.GetString(m_byBuff,0,iRx);

				int			i;
				char		CharVal;
				int			CharLen;
				byte[]		strNewMsg;


				msg="";
				// Line ends are normalized: each '\n' is dropped and each '\r' becomes "\r\n". For
				// example, bytes "A\r\nB" become "A\r\nB" once more, and a bare "A\nB" becomes
				// "AB".
				for (i=0;i<iRx;i++)
				{
					CharVal = Convert.ToChar(m_byBuff[i]);
					switch (CharVal)
					{
						// wird ignoriert
						case '\n':
							break;
						case '\r' :
							msg += "\r\n";
							break;
						default:
							msg += Convert.ToString(CharVal);
							break;
					}
				}				

				try
				{
					CharLen = msg.Length;
					if (CharLen==0)
						msg = "\r\n";
					// The string is turned back into bytes one char at a time. Every char came
					// from a single byte, so Convert.ToByte keeps each value, including 255 (IAC).
					strNewMsg = new Byte[CharLen];
					for (i=0;i<CharLen;i++)
					{
						strNewMsg[i]=Convert.ToByte(msg[i]);
					}
					ProcessOptions(strNewMsg);
					RespondToOptions(client);
					client.BeginReceive (m_byBuff, 0, m_byBuff.Length, SocketFlags.None, new AsyncCallback(OnReceivedData), client);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message,"Information!");
				}
			}
				//The server is disconnected
			else
			{
				// A receive of zero bytes, or a failed EndReceive, shuts the socket down in both
				// directions and closes it.
				try
				{
					if (client!=null)
					{
						client.Shutdown(SocketShutdown.Both);
						client.Close();
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message,"Information!");
				}
			}
		}

		// ------------------------------
		private string ProcessOptions(byte[] m_strLineToProcess)
		{
			// The bytes are turned into chars one by one, so values of 128 and above keep their
			// value and IAC (255) can be found with IndexOf.
			string		m_strOutputLine		= "";
			string		m_strUserData		= "";
			string		m_strOption			= "";
			string		msg					= "";
			bool		m_bCorrectBuffer	= false;
			int			m_nIndexOfIAC		= 0;
			int			j;
			char		CharVal;
			int			len;
			int			m_nIndexOfSubOpt;
			char		OptionChar;


			try
			{
				//
				// Bytearray umwandeln
				//
				for (j=0;j<m_strLineToProcess.Length;j++)
				{
					CharVal = Convert.ToChar(m_strLineToProcess[j]);
					m_strUserData += Convert.ToString(CharVal);
				}

				// The loop repeats until no IAC is left. Each pass moves the text before the IAC
				// into the output and removes one command from m_strUserData.
				while(m_bCorrectBuffer==false)
				{
					len= m_strUserData.Length;
					m_nIndexOfIAC=m_strUserData.IndexOf(Convert.ToString(IAC));
					if (m_nIndexOfIAC>len)
						m_nIndexOfIAC = m_strUserData.Length;
					if (m_nIndexOfIAC!=-1)
					{
						m_strOutputLine = m_strOutputLine + m_strUserData.Substring(0,m_nIndexOfIAC);
						// The byte after IAC picks the case; an IAC as the very last char makes
						// this index throw, which the catch below reports.
						OptionChar=m_strUserData[m_nIndexOfIAC+1];
						if ((OptionChar==DO)		|| 
							(OptionChar==DONT)		|| 
							(OptionChar==WILL)		|| 
							(OptionChar==WONT))
						{
							// A negotiation command is three chars: IAC, verb, option. For
							// example, 255,253,5 is listed as one option, and scanning resumes
							// right after it.
							m_strOption = m_strUserData.Substring(m_nIndexOfIAC,3);
							string strRem = m_strUserData.Substring(m_nIndexOfIAC+3);
							m_strOutputLine = m_strOutputLine + m_strUserData.Substring(0,m_nIndexOfIAC);
							m_ListOptions.Add(m_strOption);
							m_strUserData = strRem;
						}
						else if(OptionChar==IAC)
						{
							// IAC IAC is an escaped 255 data byte: one IAC goes to the output and
							// scanning continues after the second one.
							m_strOutputLine = m_strOutputLine + IAC;
							m_strUserData = m_strUserData.Substring(m_nIndexOfIAC+2);
						}
						else if(OptionChar==SB)
						{
							// A suboption runs from IAC SB up to the first SE; that part is listed
							// and the remaining text is kept from the SE onward.
							m_strOutputLine = m_strUserData.Substring(0,m_nIndexOfIAC);
							m_nIndexOfSubOpt=m_strUserData.IndexOf(Convert.ToString(SE));
							m_strOption = m_strUserData.Substring(m_nIndexOfIAC,m_nIndexOfSubOpt);
							m_ListOptions.Add(m_strOption);
							m_strUserData = m_strUserData.Substring(m_nIndexOfSubOpt);
						}
						else
						{
							// Any other command (NOP, GA, ...) is two chars and carries no option.
							m_strUserData = m_strUserData.Substring(m_nIndexOfIAC+2);
						}
					}
					else
					{
						// With no IAC left, the rest is plain data; the returned string is this
						// accumulated output.
						m_strOutputLine = m_strOutputLine + m_strUserData;
						m_bCorrectBuffer=true;
					}

				}
				msg=m_strOutputLine;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message,"Application Error!!!",MessageBoxButtons.OK,MessageBoxIcon.Hand);
			}
			return msg;
		}

		// ---------------------------------
		private void RespondToOptions(Socket client)
		{
			int			I;
			string		TempOption;

			try
			{
				// Each listed option adds its reply to m_strResp in list order. The reply is sent,
				// then both it and the list are cleared, so every batch starts empty.
				for (I=0;I<m_ListOptions.Count;I++)
				{
					TempOption = (string)m_ListOptions[I];
					ArrangeReply(TempOption);
				}
				if (!string.IsNullOrEmpty(m_strResp))
					client.Send(Encoding.GetEncoding(28591).GetBytes(m_strResp));
				m_strResp="";
				m_ListOptions.Clear();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(),"ERROR IN RESPOND OPTIONS");
			}
		}

		// --------------------------------
		private void ArrangeReply(string strOption)
		{
			try
			{

				char	CharOption;
				char	CharOptionType;
				char	CheckSBType;
				bool	bDefaultReply		= false;
				char	CharReply;

				// Sequences shorter than three chars carry no option code and are skipped without
				// adding anything, not even the IAC.
				if (strOption.Length<3)
				{
					return;
				}
				// Index 1 is the verb (DO, DONT, WILL, WONT, SB) and index 2 is the option code.
				CharOption=strOption[1];
				CharOptionType=strOption[2];

				// Typ bestimmen
				if (CharOptionType==(char) 1 || CharOptionType== (char) 3)
					bDefaultReply = true;
				else
					bDefaultReply = false;

				// Every reply built here starts with IAC, even when no verb below matches.
				m_strResp = m_strResp + IAC;
				if (bDefaultReply==true)
				{
					// Option codes 1 and 3 are agreed to by mirroring the verb: IAC DO 1 gets IAC
					// WILL 1, and IAC WILL 3 gets IAC DO 3.
					if (CharOption==DO)   // Anfordern der Option
					{
						CharReply = WILL;
						m_strResp = m_strResp + CharReply ;
						m_strResp = m_strResp + CharOptionType;
					}
					if (CharOption==DONT)
					{
						CharReply = WONT;
						m_strResp=m_strResp + CharReply ;
						m_strResp=m_strResp + CharOptionType;
					}
					if (CharOption==WILL)
					{
						CharReply = DO;
						m_strResp = m_strResp + CharReply ;
						m_strResp = m_strResp + CharOptionType;
					}
					if (CharOption==WONT)
					{
						CharReply = DONT;
						m_strResp=m_strResp + CharReply;
						m_strResp=m_strResp + CharOptionType;
					}
					// A suboption gets a reply only when the char after the option code is '1';
					// the reply is IAC SB option '0' IAC SE appended after the leading IAC.
					if (CharOption==SB)  // Option vom Typ SB
					{
						CheckSBType = strOption[3];
						if (CheckSBType=='1')
						{
							CharReply = SB;
							m_strResp=m_strResp + CharReply ;
							m_strResp=m_strResp + CharOptionType;
							m_strResp=m_strResp + '0';
							m_strResp=m_strResp + IAC;
							m_strResp=m_strResp + SE;
						}
					}
				}
				else
				{
					// Every other option is refused: DO and DONT get WONT, and WILL and WONT get
					// DONT. For example, IAC DO 5 gives IAC WONT 5.
					if (CharOption==DO)
					{
						CharReply = WONT;
						m_strResp=m_strResp + CharReply ;
						m_strResp=m_strResp + CharOptionType;
					}
					if (CharOption==DONT)
					{
						CharReply = WONT;
						m_strResp=m_strResp + CharReply ;
						m_strResp=m_strResp + CharOptionType;
					}
					if (CharOption==WILL)
					{
						CharReply = DONT;
						m_strResp=m_strResp + CharReply ;
						m_strResp=m_strResp + CharOptionType;
					}
					if (CharOption==WONT)
					{
						CharReply = DONT;
						m_strResp=m_strResp + CharReply ;
						m_strResp=m_strResp + CharOptionType;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,"Application Error!!!",MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		// --------------------------------
		private void buttonSendReboot_Click(object sender, System.EventArgs e)
		{
			// Checks run in order: new address, subnet, gateway, then both ports. Each failed
			// check sets bErrorDisplay to false, and only when it stays true is ip.cfg written,
			// uploaded and the restart sent.
			System.Net.IPAddress	IPadr		= null;
			EditBoxEnable(false);
			this.Update();

			bool			bError			= false;
			bool			bErrorDisplay	= true;
			string			strText;
			Regex			r;
			string[]		strSearch;
			Int32[]			nSubNetz		= new Int32[4];
			Int32[]			nTCPIP			= new Int32[4];
			Int32			i;
			Int32			nCompZahl		= 0;
			Int32			nPort			= 0;

			nTCPIP[0] = 0;
			nTCPIP[1] = 0;
			nTCPIP[2] = 0;
			nTCPIP[3] = 0;

			strText = textBoxEditTCPIP.Text;
			strText = strText.Trim();
			r = new Regex(@"\.");
			strSearch = r.Split(strText);
			// An address has four parts.
			if (strSearch.Length != 4)
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_TCP_ADRESS"),rm.GetString("IDS_ERROR_EDIT_IP"));
				bError = true;
			}

			// The address is split at dots and each part is checked in turn; once bError is set,
			// the loop stops at its next pass.
			for (i=0;i<strSearch.Length;i++)
			{
				if (bError)
					break;
				switch (i)
				{
					case 0:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to254"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						// Testen, ob nicht Zahl angegeben wurde
						nCompZahl = StringTestZahl(strSearch[i], true);
						if (nCompZahl<0)
						{
							bError = true;
							break;
						}

						// The octet is stored before the range checks because the subnet test
						// below uses nTCPIP. The first octet must be 1 to 223 and not 127.
						nTCPIP[i] = nCompZahl;
						// pruefen, 127.0.0.1 unzulaessig
						if (nCompZahl==127)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_127"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						// pruefen, nur von 1-223 zulassig
						if ((nCompZahl<1) || (nCompZahl>223))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_1to223"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
					case 1:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to254"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						// Testen, ob nicht Zahl angegeben wurde
						nCompZahl = StringTestZahl(strSearch[i], true);
						if (nCompZahl<0)
						{
							bError = true;
							break;
						}

						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nTCPIP[i]=nCompZahl;
						
						break;
					case 2:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						// Testen, ob nicht Zahl angegeben wurde
						nCompZahl = StringTestZahl(strSearch[i], true);
						if (nCompZahl<0)
						{
							bError = true;
							break;
						}

						nTCPIP[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
					case 3:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nCompZahl = StringTestZahl(strSearch[i], true);
						if (nCompZahl<0)
						{
							bError = true;
							break;
						}

						nTCPIP[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
				}
			}
			// On an address error, focus goes to the new-address box and the parse below is
			// skipped, leaving IPadr null.
			if (bError == true)
			{
				DialogResult	= DialogResult.None;
				textBoxEditTCPIP.Select();
				bErrorDisplay = false;
			}
			else
			{
				try
				{
					// The address parsed here is the one typed for reading, not the new one; it is
					// the target of the Dns lookup further down.
					IPadr = IPAddress.Parse(textBoxTCPIPread.Text);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
					textBoxTCPIPread.Select();
					DialogResult = DialogResult.None;
					bErrorDisplay = false;
				}
				
			}

			// include .Text = 255.255.255.0,Default-Wert eintragen, wenn
			// nichts vorgegeben wurde
			strText = textBoxEditSubNet.Text;
			strText = strText.Trim();
			if (strText.Length==0)
			{
				strText = "255.255.255.0";
				textBoxEditSubNet.Text = strText;
			}

			nSubNetz[0] = 0;
			nSubNetz[1] = 0;
			nSubNetz[2] = 0;
			nSubNetz[3] = 0;
			r = new Regex(@"\.");
			strSearch = r.Split(strText);
			// Each mask part is stored even when it is out of range, so the plausibility loop
			// below always sees four values (missing parts stay 0).
			for (i=0;i<strSearch.Length;i++)
			{
				switch (i)
				{
					case 0:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nCompZahl = StringTestZahl(strSearch[i], true);
						nSubNetz[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
					case 1:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nCompZahl = StringTestZahl(strSearch[i], true);
						nSubNetz[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
					case 2:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nCompZahl = StringTestZahl(strSearch[i], true);
						nSubNetz[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
					case 3:
						if (strSearch[i].Length>3)
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						nCompZahl = StringTestZahl(strSearch[i], true);
						nSubNetz[i] = nCompZahl;
						if ((nCompZahl<0) || (nCompZahl>255))
						{
							MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_IP"));
							bError = true;
							break;
						}
						break;
				}
			}
			bool	bSubnetError = false;

			// An all-255 mask is rejected because it leaves no host addresses.
			if ((nSubNetz[0]==255) && (nSubNetz[1]==255) && (nSubNetz[2]==255) && (nSubNetz[3]==255))
					bSubnetError = true;
			bool	bplausibelSubnet;
			// Each octet below 255 must be a valid mask value. In the first octet only 254, 252,
			// 248 and 128 are accepted; from the second octet on, 240, 224, 192 and 0 are accepted
			// as well.
			for (i=0;i<=3;i++)
			{
				bplausibelSubnet = false;
				if (nSubNetz[i] != 255)
				{
					if (nSubNetz[i]==254)
						bplausibelSubnet = true;
					if (nSubNetz[i]==252)
						bplausibelSubnet = true;
					if (nSubNetz[i]==248)
						bplausibelSubnet = true;
					if (nSubNetz[i]==128)
						bplausibelSubnet = true;

					if (i>0)
					{
						if (nSubNetz[i]==240)
							bplausibelSubnet = true;
						if (nSubNetz[i]==224)
							bplausibelSubnet = true;
						if (nSubNetz[i]==192)
							bplausibelSubnet = true;
						if (nSubNetz[i]==000)
							bplausibelSubnet = true;
					}
					
					if (!bplausibelSubnet)
						bSubnetError = true;

					// Test auf falsches Subnet
					Int32					DelSubnet;
					Int32					RestSubnet;

					// DelSubnet is the block size of this octet. For mask 0 and address .20: 256,
					// 20 mod 256 = 20, so it passes. With address .255, 255+1 = 256 matches and is
					// rejected as the broadcast address; with address .0 and mask 0 the equality
					// rejects it. A mask octet of 0 before the last one leaves the host part
					// spanning the next octets, so there .0 and .255 are valid.
					DelSubnet= 256 - nSubNetz[i];
					RestSubnet = (DelSubnet != 0) ? nTCPIP[i] % DelSubnet : 0;
					if ((nSubNetz[i] != 0 || i == 3) && ((RestSubnet+1 == DelSubnet) || (nSubNetz[i] == nTCPIP[i])))
					{
						MessageBox.Show(rm.GetString("IDS_ERROR_IP_SUBNET"),rm.GetString("IDS_ERROR_EDIT_IP"));
						bError = true;
					}
					
				}
				if (i>0)
				{
					if ( (bplausibelSubnet) && (nSubNetz[i] != 255) && (nSubNetz[i] != 0) && (nSubNetz[i-1] != 255))
						bSubnetError = true;
				}
			}
			// All mask faults are reported with one message, and bError makes the block below send
			// focus to the subnet box.
			if (bSubnetError)
			{
				MessageBox.Show (rm.GetString("IDS_ERROR_EWRONG_SUBNET"),rm.GetString("IDS_ERROR_EDIT_IP"));
				bError = true;
			}
			if (bError)
			{
				DialogResult	= DialogResult.None;
				textBoxEditSubNet.Select();
				bErrorDisplay = false;
			}
			else
			{
				try
				{
					// A final IPAddress.Parse catches forms the octet checks let through.
					IPAddress.Parse(textBoxEditSubNet.Text);
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString());
					textBoxTCPIPread.Select();
					DialogResult	= DialogResult.None;
					bErrorDisplay	= false;
				}
			}

			// Besondere Merkmale bearbeiten
			// test gateway
			strSearch.Initialize();
			strText = textBoxEditGateway.Text;
			strText = strText.Trim();
			// The gateway is optional: an empty box skips every gateway check and is written to
			// ip.cfg as an empty line.
			if (strText.Length != 0)
			{
				r = new Regex(@"\.");
				strSearch = r.Split(strText);
				for (i=0; i<strSearch.Length; i++)
				{
					switch (i)
					{
						case 0:
							if (strSearch[i].Length>3)
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to254"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
								break;
							}
							// Testen, ob nicht Zahl angegeben wurde
							// Da erlaubte Stellenanzahl übergeben wird, muss
							// bei Fehler die Nachricht explizit verlangt werden
							nCompZahl = StringTestZahl(strSearch[i], true);
							// A non-number gives -1 here, after StringTestZahl has already shown
							// its message; -1 then also fails the 1..223 check below.
							if (nCompZahl==127)
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_127"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
							}
							// pruefen, nur von 1-223 zulassig
							if ((nCompZahl<1) || (nCompZahl>223))
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_1to223"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
							}
							break;
						case 1:
							if (strSearch[i].Length>3)
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
								break;
							}
							// Testen, ob nicht Zahl angegeben wurde
							// Da erlaubte Stellenanzahl übergeben wird, muss
							// bei Fehler die Nachricht explizit verlangt werden
							nCompZahl = StringTestZahl(strSearch[i], true);
							if ((nCompZahl<0) || (nCompZahl>255))
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
							}
							break;
						case 2:
							if (strSearch[i].Length>3)
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
								break;
							}
							// Testen, ob nicht Zahl angegeben wurde
							// Hier ist keine Fehlermeldung erwünscht, da der Wert ggf.
							// auf Null gesetzt werden soll, also so tun als ob nichts übergeben worden ist
							nCompZahl = StringTestZahl(strSearch[i], false);
							if ((nCompZahl<0) || (nCompZahl>255))
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
							}
							break;
						case 3:
							if (strSearch[i].Length>3)
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
								break;
							}
							// Testen, ob nicht Zahl angegeben wurde
							// Da erlaubte Stellenanzahl übergeben wird, muss
							// bei Fehler die Nachricht explizit verlangt werden
							nCompZahl = StringTestZahl(strSearch[i], true);
							if ((nCompZahl<0) || (nCompZahl>255))
							{
								MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to255"),rm.GetString("IDS_ERROR_EDIT_GATEWAY"));
								bError = true;
							}
							break;
					}
				}
				if (bError == true)
				{
					DialogResult	= DialogResult.None;
					textBoxEditTCPIP.Select();
					bErrorDisplay = false;
				}
				else
				{
					try
					{
						IPAddress.Parse(textBoxEditGateway.Text);
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.ToString());
						textBoxEditGateway.Select();
						DialogResult = DialogResult.None;
						bErrorDisplay = false;
					}
				}
			}

			// --- Test auf gute Portnummern vom Anwender

			nPort = 0;
			// TestPortNummer returns -1 on a hard error and the port number otherwise; its second
			// argument only chooses the caption, 0 giving the 292 text.
			nPort = TestPortNummer(textBoxEditPort292.Text, nPort);
			if (nPort<0)
			{
				textBoxEditPort291.Select();
				DialogResult = DialogResult.None;
				bErrorDisplay = false;
			}

			
			// Test, doppelter Port
			int nPortTest = 1;
			// The 1 passed in selects the port-291 caption; after the call nPortTest holds the
			// parsed port or -1.
			nPortTest = TestPortNummer(textBoxEditPort291.Text, nPortTest);
			if (nPortTest<0)
			{
				textBoxEditPort291.Select();
				DialogResult = DialogResult.None;
				bErrorDisplay = false;
			}

			// The two ports must differ, but only when both parsed; for example, 51807 in both
			// boxes is rejected.
			if ((nPortTest == nPort) && (nPortTest >=0 ) && (nPort>=0))
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_EQ_PORT"),rm.GetString("IDS_ERROR_EDIT_IP"));
				textBoxEditPort291.Select();
				DialogResult = DialogResult.None;
				bErrorDisplay = false;
			}


			// bErrorDisplay is true only when every check passed, which also means IPadr was
			// parsed successfully above.
			if (bErrorDisplay)
			{
				IPHostEntry serveraliase;
				try
				{
					serveraliase = Dns.GetHostEntry(IPadr.ToString());
					string[] hostnamealias = serveraliase.Aliases;
					IPAddress[] serveraddress = serveraliase.AddressList;
				}
				catch (SocketException)
				{
					// An address without a reverse DNS entry is still sent to; the names are not used.
				}

				// Neue IP braucht die alte
				// Aufbauen der Verbindung mit der accoriganlen vmServer IP
				m_p292Connection.m_strUserName		= NOVA292_BENUTZER;
				// The connection goes to the address and port from the last read, not to the new
				// values, because the device still answers at the old ones until it restarts.
				m_p292Connection.m_strPasswort		= NOVA292_PASSWORT;
				m_p292Connection.m_iPort			= iPortOld;
				m_p292Connection.m_strServerName	= IPadrOld.ToString();
				if (OpenTCPIP(NOVA292_BENUTZER, NOVA292_PASSWORT, IPadrOld, iPortOld))
				{
					// Order matters: ip.cfg is written locally, uploaded to /app/ip.cfg, the
					// restart command is sent, and only then is the connection closed. On success
					// the edit boxes are left disabled.
					Write_IP_cfg();
					m_p292Connection.FTP_FileSendASCII("ip.cfg","/app/ip.cfg");
					m_p292Connection.SendCommand("NEW_START_NOVA292");
					m_p292Connection.FTP_ConnectCloseDirekt();
					return;
				}
				// The connection failed: the boxes and buttons are turned back on for a retry.
				EditBoxEnable(true);
			}
			else
			{
				// Any validation failure turns the boxes and buttons back on so the user can
				// correct the values and try again.
				EditBoxEnable(true);
				this.Update();
			}
		}



		//-------------------------------------------------------------------
		private Int32 Write_IP_cfg()
		{

			// The file is written to the current working directory, where FTP_FileSendASCII then
			// picks up "ip.cfg". The five lines use the same order that buttonReadData292_Click
			// reads back. The return value is always 1.
			string				strIP_cfg		= "ip.cfg";
			StreamWriter		fs				= new StreamWriter(strIP_cfg,false,System.Text.Encoding.ASCII);


			fs.WriteLine(textBoxEditTCPIP.Text);
			fs.WriteLine(textBoxEditPort291.Text);
			fs.WriteLine(textBoxEditPort292.Text);
			fs.WriteLine(textBoxEditSubNet.Text);
			fs.WriteLine(textBoxEditGateway.Text);


			fs.Close();
			return 1;
		}
		// --------------------------------
		private bool IFdoppelCOMport(ArrayList RegData, ref string strError, int TestComPort, int RowStart)
		{
			// Counts the rows other than RowStart that have autostart on and the same COM port,
			// and appends their one-based row labels to strError. For example, a match in rows 2
			// and 5 adds "<header> 2, <header> 5".
			int				i;
			bool			bCom			= false;
			int				nZaehler		= 0;
			nova292RegData	regData			= new nova292RegData();

			for (i=0;i<RegData.Count;i++)
			{
				if (RowStart!=i)
				{
					regData = (nova292RegData)RegData[i];
					if ((regData.iComPort==TestComPort)&&(regData.iAutoStart==1))
					{
						nZaehler++;
						bCom = true;
						if (nZaehler == 1)
							strError = strError + rm.GetString("IDS_TEXT_HEADER_1") + " " + (i+1).ToString();
						else
							strError = strError + ", " + rm.GetString("IDS_TEXT_HEADER_1") + " " + (i+1).ToString();
					}
				}
			}
			return bCom;
		}

		//-----------------------------------------
		private void buttonReset_Click(object sender, System.EventArgs e)
		{
			// Only fills the boxes with the device defaults; nothing is sent until the send button
			// is pressed.
			textBoxEditTCPIP.Text		= "192.168.10.20";
			textBoxEditPort291.Text		= "51807";
			textBoxEditPort292.Text		= "51806";
			textBoxEditSubNet.Text		= "255.255.255.0";
			textBoxEditGateway.Text		= "";
		}
		// ------------------------------------
		private Int32 TestPortNummer(string strPortNummer, Int32 nPort)
		{
			// Returns -1 for an empty value, more than five chars, a non-number (read as 0), or
			// anything outside 1..65535. Ports 1..1023 and 1024..49151 show a warning but are
			// still returned; for example, "80" warns and returns 80, and "50000" returns 50000
			// with no message.
			int		nTestCompZahl		= 0;
			string	strMessage	= rm.GetString("IDS_ERROR_PORT_A292");

			// Only nPort == 1 selects the port-291 caption; any other value uses the port-292
			// caption.
			if (nPort==1)
				strMessage	= rm.GetString("IDS_ERROR_PORT_A291");
			// Leerzeichen sind nicht erlaubt
			strPortNummer = strPortNummer.Trim();
			// nur 5 Stellen sind cool
			if (strPortNummer.Length>5 || strPortNummer.Length == 0)
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE"),strMessage);
				return -1;
			}
			// Testen, ob nicht Zahl angegeben wurde
			nTestCompZahl = StringTestZahl(strPortNummer, false);
			if ((nTestCompZahl<=0) || (nTestCompZahl>65535))
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE"),strMessage);
				return -1;
			}
			// Pruefe auf alte bekannte Ports
			if (nTestCompZahl<=1023)
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE_LOW"),strMessage);
				return nTestCompZahl;
			}
			// Pruefe auf registrierte Ports
			if ((nTestCompZahl>=1024) && (nTestCompZahl<=49151))
			{
				MessageBox.Show(rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE_HIGH"),strMessage);
				return nTestCompZahl;
			}

			return nTestCompZahl;
		}
		// -----------------------
		private Int32 StringTestZahl(string strTest, bool Message)
		{
			// Convert.ToInt32 accepts a sign, so "-5" returns -5. An unparsable string returns -1
			// with the 0..254 message when Message is true, and 0 with no message when it is
			// false.
			Int32 nCompZahl = -1;
			try
			{
				nCompZahl = Convert.ToInt32(strTest);
			}
			catch(Exception ex)
			{
				ex.ToString();
				if (Message)
				{
					MessageBox.Show(rm.GetString("IDS_ERROR_IP_0to254"),rm.GetString("IDS_ERROR_EDIT_IP"));
					nCompZahl = -1;
				}
				else
				{
					nCompZahl = 0;
				}
			}
			return nCompZahl;
		}

		// ---------------------------------------------------------
		private void UpdateData(ArrayList RegData)
		{
			// Appends one grid row per entry without clearing existing rows, then renumbers column
			// 0 from 1.
			string strRepeatText;

			for (int i=0;i<RegData.Count;i++)
			{
				nova292RegData regData = (nova292RegData)RegData[i];

				strRepeatText = "";
				// A repeat count of 0 is shown as the localized unlimited text; buttonSave_Click
				// maps that text back to 0.
				if (regData.iTCP_Repeat == 0)
				{
					strRepeatText = rm.GetString("IDS_TEXT_UNLIMITED");
				}
				else
				{
					strRepeatText = (regData.iTCP_Repeat).ToString();
				}

				// The values follow the grid's column order: number, autostart, COM, address, TCP
				// port, repeat on, repeat count, wait.
				GridView_novaVport.Rows.Add(regData.iOrderNr.ToString(),
											regData.iAutoStart,
											regData.iComPort.ToString(),
											regData.strIPAddress,
											regData.iPort.ToString(),
											regData.iTCP_Auto,
											strRepeatText,
											regData.iTCP_Sleep.ToString());
			}

			// --- Renumber grid rows
			RenumVport();
		}



		//-------------------------------------------------------------------
		private void SetDefaultUICulture()
		{
			// Lists the subfolders next to the executable whose names form a valid culture,
			// skipping "data". If none matches the first two letters of the current UI culture,
			// the UI culture is switched to "en"; otherwise it is left as it is.
			ArrayList		LangDir;
			int				iDefaultCultureIndex;
			CultureInfo		uiCulture;

			// --- Get language directories
			LangDir = new ArrayList();
			string strPath		= System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			string[] strFolder = System.IO.Directory.GetDirectories(strPath);
			uiCulture = Thread.CurrentThread.CurrentUICulture;
			string strCultureFull = uiCulture.Name.ToLower();
			for (int i=0;i<strFolder.GetLength(0);i++)
			{
				string strFolderTemp = strFolder[i];
				strFolderTemp = System.IO.Path.GetFileName(strFolderTemp).ToLower();
				if (strFolderTemp != "data")
				{
					try
					{
						uiCulture = new System.Globalization.CultureInfo(strFolderTemp);
					}
					catch(Exception)
					{
						continue;
					}
					string strDirNames = uiCulture.NativeName;
					LangDir.Add(strFolderTemp);
				}
			}

			// --- Evaluate default language
			iDefaultCultureIndex = -1;
			// Only the two-letter prefix is compared. For example, "de-DE" matches a folder named
			// "de", but not one named "de-de".
			strCultureFull = strCultureFull.Substring(0,2);
			for (int i=0;i<LangDir.Count;i++)
			{
				if (strCultureFull == (string)LangDir[i])
				{
					iDefaultCultureIndex = i;
					break;
				}
			}
			if (iDefaultCultureIndex<0)
			{
				uiCulture				 = new System.Globalization.CultureInfo("en");
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
		}

		//-------------------------------------------------------------------
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// Each row is checked into a new list, then COM ports and addresses are cross-checked.
			// Nothing is written if any error was found; warnings alone are shown and saving goes
			// ahead.
			nova292Data  vportData = new nova292Data();
			ArrayList	 vportDataCopy = new ArrayList();
			string		strCellValue = "";
			string		strDiag = "";
			string		strError = "";
			string		strErrorRow = "";
			System.Net.IPAddress		host		= IPAddress.None;
			bool		bErrorFound	= false;
			bool		bWarningFound = false;
			bool		bSaveError	= false;
			bool		bSaveWarning = false;
			int			nError = 0;
			int			nErrorCount = 0;


			// The rows are copied into an array once, so the checks and the wait-time write-back
			// below work through the same row objects.
			DataGridViewRow[] pRows = new DataGridViewRow[GridView_novaVport.RowCount];
			int						 pRowsMax;
			
			DataGridViewRowCollection  pCollRows;
			pRowsMax = GridView_novaVport.RowCount;
			pCollRows = GridView_novaVport.Rows;
			pCollRows.CopyTo(pRows,0);
			

			// --- Sanntiy check input parameter
			int		nRepeatWait;
			int		nPort;
			int		nVportRow;
			int		nRowIndex;
			nova292RegData	vprogData;
			int		xi;
			int		nRow = GridView_novaVport.RowCount;

			// --- Letzte Zeile = leere Zeile, die nicht beachtet werden darf.
			if (GridView_novaVport.AllowUserToAddRows)
			{
				// While adding is allowed the last row is the empty new-entry row and is skipped.
				// For example, 3 filled rows plus that row give RowCount 4 and nRow 3.
				nRow--;
			}

			for (nRowIndex=0; nRowIndex<nRow; nRowIndex++)
			{
				vprogData = new nova292RegData();
				strError = "";
				bSaveWarning = false;
				bSaveError = false;

				vprogData.ClearData();
				// Columns are handled in ascending order. The COM check in column 2 relies on
				// iAutoStart having been set from column 1 first.
				for (nVportRow=0;nVportRow<GridView_novaVport.ColumnCount;nVportRow++)
				{
					// --- Empty fields can result in an exception
					try
					{
						// A cell with no value makes ToString throw; the catch turns that into an
						// empty string, so empty cells follow the same path as blank text.
						strCellValue = pRows[nRowIndex].Cells[nVportRow].Value.ToString();
						strCellValue = strCellValue.Trim();
					}
					catch(Exception eTemp)
					{
						eTemp.ToString();
						strCellValue = "";
					}
					switch (nVportRow)
					{
						case 0: // Vorportnr, wird fuer Zaehler 1 vs005_3
							// The stored order number is zero-based, while the grid shows the row
							// position starting at 1.
							vprogData.iOrderNr = nRowIndex;
							break;
						
						case 1: // Autostart
							if (strCellValue.CompareTo("1")==0 || strCellValue.CompareTo(Boolean.TrueString)==0)
							{
								vprogData.iAutoStart = 1;
							}
							else
							{
								vprogData.iAutoStart = 0;
							}
							break;

						case 2: // COM-Port
							// A non-numeric COM entry reads as 0, which counts as an error only
							// when autostart is on.
							nPort = StringTestZahl(strCellValue, false);
							vprogData.iComPort = nPort;
							// Wenn etwas falsches eingelesen wurde
							if (nPort<0 || nPort>256)
							{
								bSaveError = true;
								strError += rm.GetString("IDS_ERROR_COM_PORT") + "\r\n";
							}
							if ((vprogData.iAutoStart==1) && (nPort == 0))
							{
								bSaveError = true;
								strError += rm.GetString("IDS_ERROR_COM_PORT_0") + "\r\n";
							}
							break;
						case 3: // TCP-Adresse
							vprogData.IPAdress = IPAddress.None;
							if (strCellValue!="")
							{
								Regex		rTestAdress		= new Regex(@"\.");
								string[]	strSearchAdress	= rTestAdress.Split(strCellValue);

								// The address must have exactly four dot-separated parts and also
								// parse with IPAddress.Parse; either failure marks the row, and
								// the address becomes IPAddress.None.
								if (strSearchAdress.Length != 4)
								{
									bSaveError				= true;
									vprogData.IPAdress	= IPAddress.None;
									strError += rm.GetString("IDS_ERROR_TCP_ADRESS") + "\r\n";

								}
								vprogData.strIPAddress	= strCellValue;
								try
								{
									vprogData.IPAdress = IPAddress.Parse(strCellValue);
								}
								catch
								{
									bSaveError			= true;
									vprogData.IPAdress	= IPAddress.None;
									strError += rm.GetString("IDS_ERROR_TCP_ADRESS") + "\r\n";
								}
							}
							else
							{
								bSaveError			= true;
								vprogData.IPAdress	= IPAddress.None;
								strError += rm.GetString("IDS_ERROR_TCP_ADRESS") + "\r\n";
							}
							break;
						case 4: // TCP-Port
							// The error codes of nova292Data.TestPortNummer are read as follows:
							// -1 is an error, and -2 and -3 are low and high range warnings that
							// still keep the port.
							nPort = vportData.TestPortNummer(strCellValue, ref nError);
							if (nError != 0)
							{
								if (nError==-1)
								{
									bSaveError				= true;
									strError += rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE") + "\r\n";
								}
								if (nError==-3)
								{
									bSaveWarning			= true;
									strError += rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE_HIGH") + "\r\n";
									// Die alten werden danach im Hintergrund geschrieben
									vprogData.iPort	= nPort;
								}
								if (nError==-2)
								{
									bSaveWarning			= true;
									strError +=  rm.GetString("IDS_ERROR_FAULT_NUMMER_RANGE_LOW") + "\r\n";
									vprogData.iPort	= nPort;
								}
							}
							else
							{
								vprogData.iPort = nPort;
							}
							break;
						case 5: // Repeated
							// A ticked cell holds the checkbox TrueValue "1" (Windows) or true (a click
							// under Mono); either enables the repeat.
							if (strCellValue.CompareTo("1")==0 || strCellValue.CompareTo(Boolean.TrueString)==0)
							{
								vprogData.iTCP_Auto = 1;
							}
							else
							{
								vprogData.iTCP_Auto = 0;
							}
							break;
						case 6: // maximale Wiederholungen
							nPort = 0;
							// --- Unlimited passt zu 0
							if (string.Compare(strCellValue,rm.GetString("IDS_TEXT_UNLIMITED"))==0)
							{
								// The localized unlimited text is stored as 0; other text is
								// parsed, with non-numbers becoming 0.
								nPort = 0;
							}
							else
							{
								nPort = StringTestZahl(strCellValue, false);
							}
							vprogData.iTCP_Repeat = nPort;
							break;
						case 7: // Repeat Wait
							nRepeatWait = StringTestZahl(strCellValue, false);
							// Waits over 3600 are clamped with a warning and written back into the
							// cell, so the grid shows the value actually saved; negative values
							// become 0.
							if (nRepeatWait > 3600) // 60 Minuten
							{
								nRepeatWait = 3600;
								bSaveWarning = true;
								strError += rm.GetString("IDS_WARNING_WAITTIME") + "\r\n";
								pRows[nRowIndex].Cells[nVportRow].Value = nRepeatWait.ToString();
							}
							if (nRepeatWait<0)
							{
								nRepeatWait = 0;
							}
							vprogData.iTCP_Sleep = nRepeatWait;
							break;

					}
					
				}

				// Rows with errors are still added, so the cross-checks below count rows by the
				// same index as the grid.
				vportDataCopy.Add(vprogData);
				vprogData = null;

				if (bSaveError || bSaveWarning)
				{
					// Only the first ten problem rows get text in the report, while nErrorCount
					// keeps counting so the summary line can say that more exist.
					if (nErrorCount < 10)
					{ 
						xi = nRowIndex + 1;
						strErrorRow =  rm.GetString("IDS_TEXT_HEADER_1") + xi.ToString();
						strErrorRow = string.Format(rm.GetString("IDS_ERROR_ROWNAME"),strErrorRow) + "\r\n";
						strDiag += strErrorRow;
						strDiag += strError + "\r\n";
					}
					nErrorCount++;
				}
				if (bSaveError)
				{
					bErrorFound = true;
				}
				if (bSaveWarning)
				{
					bWarningFound = true;
				}
			}

			// --- Gleiche COM-Ports bereits vorhanden?
			strError = "";
			bool	bError = false;
			nova292RegData	TestVprogData  = new nova292RegData();
			// Only rows with autostart on and a non-zero COM port take part in the duplicate
			// check.
			for (int tx=0;tx<vportDataCopy.Count;tx++)
			{
				TestVprogData = (nova292RegData)vportDataCopy[tx];
				if (TestVprogData.iAutoStart == 1)
				{
					if (TestVprogData.iComPort!=0)
					{
						string	strComTemp = "";
						// Each clashing pair is reported from both sides. For example, rows 1 and
						// 3 both on COM10 give one line for row 1 naming row 3 and one for row 3
						// naming row 1, adding 2 to nErrorCount.
						if (IFdoppelCOMport(vportDataCopy, ref strComTemp , TestVprogData.iComPort, tx))
						{
							if (nErrorCount < 10)
							{
								xi = tx + 1;
								string strTestComName = rm.GetString("IDS_TEXT_HEADER_1") + xi.ToString();
								strError += string.Format(rm.GetString("IDS_ERROR_COM_MULTIPLE"),strTestComName,TestVprogData.iComPort.ToString());
							
								strError += " " + strComTemp + "\r\n";
							}
							nErrorCount++;
							bError = true;
						}
					}
				}
			}
			// --- Hier erst muss die Fehlermeldung ueber diese Zeilen kommen
			if (bError)
			{
				if (nErrorCount < 10)
				{ 
					strDiag = strDiag + rm.GetString("IDS_ERROR_MULTIPLE_COM") + "\r\n";
					strDiag = strDiag + strError + "\r\n";
				}
				bErrorFound = true;
			}


			// --- Gleiche TCP-Adressen bereits vorhanden?
			strError = "";
			nova292RegData	TestVprogData1 = new nova292RegData();
			bError = false;
			// --- Zum suchen der Zeilen die gesamte Kopie der Tabllenzeilen durchsuchen
			for (int tx=0;tx<vportDataCopy.Count;tx++)
			{
				TestVprogData1 = (nova292RegData)vportDataCopy[tx];

				string	strTCPtemp = "";
				if (TestVprogData1.iAutoStart == 1)
				{
					if (IFdoppelTCPadress(vportDataCopy, ref strTCPtemp , TestVprogData1.IPAdress, tx))
					{
						if (nErrorCount < 10)
						{
							xi = tx + 1;
							string strTestTCPName = rm.GetString("IDS_TEXT_HEADER_1") + xi.ToString();
							strError += string.Format(rm.GetString("IDS_ERROR_TCP_MULTI"),strTestTCPName,TestVprogData1.IPAdress.ToString());
							strError += " " + strTCPtemp + "\r\n";
						}
						nErrorCount++;
						bError = true;
					}
				}
			}
			// --- Hier erst muss die Fehlermeldung ueber diese Zeilen kommen
			if (bError)
			{
				if (nErrorCount < 10)
				{ 
					strDiag = strDiag + rm.GetString("IDS_ERROR_MULTIPLE_TCP") + "\r\n";
					strDiag = strDiag + strError + "\r\n";
				}
				bErrorFound = true;
			}



			// -- Fehler und Warnungen und doppelte TCP und Com-Adressen
			// -- werden angezeigt
			if (nErrorCount>=10)
			{
				// This line is added once when ten or more problems were counted, after the first
				// ten have been listed.
				strDiag = strDiag + rm.GetString("IDS_ERROR_MULTIPLE_ERROR") + "\r\n";
			}


			// -- Warnungen nur anzeigen, wenn keine Fehler vorliegen
			if (bWarningFound && (!bErrorFound))
			{
				// Warnings are shown only when there is no error, because the error dialog below
				// would otherwise report the same text.
				strDiag = strDiag + rm.GetString("IDS_WARNING") + "\r\n";
				MessageBox.Show(strDiag,rm.GetString("IDS_WARNING_EDIT"));
			}

			if (bErrorFound)
			{
				// Setting DialogResult to None keeps the form open so the user can correct the
				// grid.
				strDiag = strDiag + rm.GetString("IDS_ERROR_DATA_NOSAVE") + "\r\n";
				MessageBox.Show(strDiag,rm.GetString("IDS_ERROR_EDIT"));
				DialogResult = DialogResult.None;
			}
							
			if (!bErrorFound)
			{
				int			nErrorRegisterRight		= 0;
				novaVPortReg	conVportReg		= new novaVPortReg();

				// The old autostart entries are removed first; a return of -2 is handled as
				// missing registry rights, and then nothing is written.
				nErrorRegisterRight = conVportReg.DeleteAutostartInfo();
				if (nErrorRegisterRight == -2)
				{
					MessageBox.Show(rm.GetString("IDS_ERROR_REGISTRY_TITEL"), rm.GetString("IDS_ERRPR_NO_RIGHTS"));
					// On missing rights the grid is emptied and filled again from the startup copy
					// of the registry data.
					vportDataCopy = RegDataCopy;
					GridView_novaVport.Rows.Clear();
					UpdateData(vportDataCopy);
				}
				else
				{
					// Stored port entries are deleted only after a row was deleted in this
					// session; in every other case WriteNetzInfo writes over them.
					if (bDeleteEntry)
					{
						nErrorRegisterRight = conVportReg.DeleteNetzInfo();
					}
					conVportReg.WriteNetzInfo(vportDataCopy);
					// z is the one-based row position and is passed as both arguments for each row
					// with autostart on.
					for(int z=1;z<=vportDataCopy.Count;z++)
					{
						vprogData = (nova292RegData)vportDataCopy[z-1];
						if(vprogData.iAutoStart == 1)
						{
							nErrorRegisterRight = conVportReg.WriteAutostartInfo(z , z);
						}
					}
				}

				// Hack, wenn aus batchsetup aufgerufen wurde
				if (bSetup)
				{
					// In setup mode the program ends after any save attempt that found no errors,
					// including the missing-rights case.
					Application.Exit();
				}
			}
		}	

		// ---------------------------
		private bool IFdoppelTCPadress(ArrayList RegData, ref string strErrorMessage, System.Net.IPAddress iPAddress, int TestRowCount)
		{
			// Works like IFdoppelCOMport but matches rows by IPAddress.Equals on the parsed
			// address, skipping the tested row and rows whose address is IPAddress.Broadcast.
			int				i;
			bool			bCom			= false;
			int				nZaehler		= 0;
			nova292RegData	vprogData		= new nova292RegData();

			for (i=0;i<RegData.Count;i++)
			{
				if (TestRowCount!=i)
				{
					vprogData = (nova292RegData)RegData[i];
					if (vprogData.IPAdress!=IPAddress.Broadcast)
					{
						if ((vprogData.IPAdress.Equals(iPAddress))&&(vprogData.iAutoStart==1))
						{
							nZaehler++;
							bCom = true;
							if (nZaehler == 1)
								strErrorMessage = strErrorMessage + rm.GetString("IDS_TEXT_HEADER_1") + " " + (i+1).ToString();
							else
								strErrorMessage = strErrorMessage + ", " + rm.GetString("IDS_TEXT_HEADER_1") + " " + (i+1).ToString();
						}
					}
				}
			}
			return bCom;
		}



		//-------------------------------------------------------------------
		private void GridView_novaVport_UserAddedRow(object sender, System.Windows.Forms.DataGridViewRowEventArgs e)
		{
			// Writes the one-based position into column 0 of the grid's last row as soon as a row
			// is added.
			DataGridViewCell cell;

			// --- Aktuelle Zeile mit Ordnungszahl fuellen
			int		GridRow = GridView_novaVport.RowCount-1;
			cell	= GridView_novaVport[0,GridRow];
			cell.Value = (GridRow+1).ToString();
		
			// Once the row count passes MAX_VPORT, the new-entry row is switched off so no further
			// rows can be added.
			if (GridView_novaVport.RowCount > MAX_VPORT)
			{
				GridView_novaVport.AllowUserToAddRows = false;
			}
		}

		//-------------------------------------------------------------------
		private void GridView_novaVport_UserDeletedRow(object sender, System.Windows.Forms.DataGridViewRowEventArgs e)
		{
			// Deleting a row brings the count back within MAX_VPORT, so adding is allowed again.
			if (GridView_novaVport.RowCount <= MAX_VPORT)
			{
				GridView_novaVport.AllowUserToAddRows = true;
			}

			// --- Remark for known deletion
			bDeleteEntry = true;
			RenumVport();
		}

		// ---------------------------------------------------------------
		private void RenumVport()
		{
			// Numbers every row from 1, including the new-entry row, so the number column always
			// matches row positions after an add or a delete.
			int		nOrderNr		= 0;
			DataGridViewCell cell;

			// --- Renumber first column (= VPort index)
			for (int i=0;i<GridView_novaVport.RowCount;i++)
			{
				nOrderNr = i+1;
				cell	= GridView_novaVport[0,i];
				cell.Value = nOrderNr.ToString();
			}
		}



		//-------------------------------------------------------------------
		private void tabCtrlKonfig_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			// The help file is looked up relative to the working directory, under a folder named
			// after the two-letter culture prefix, with "en" as the fallback.
			string	strFileName		= HELP_FILE;
			string	strCurrCulture	= CultureInfo.CurrentCulture.ToString();
				
			// --- Get language
			strCurrCulture		= strCurrCulture.Substring(0,2);
			string	strHelpFilePath = strCurrCulture + @"\" + strFileName;
			string	strHelp = "";
			string	strTest;
			// The topic depends on the selected tab: the hardware tab gives the hardware topic and
			// the port table gives the port-table topic.
			if (tabCtrlKonfig.SelectedTab == tabPageKonfig292)
			{
				strHelp			= HID_NOVANET292_HARDWARE.ToString();
			}
			else
			{
				strHelp			= HID_NOVANET292_KONFIG.ToString();
			}

			// If neither the culture folder nor "en" holds the file, a message shows the path
			// tried last.
			if (File.Exists(strHelpFilePath))
			{
				Help.ShowHelp(this, strHelpFilePath, HelpNavigator.TopicId, strHelp);
			}
			else
			{
				strTest = "en\\"+strFileName;
				if (File.Exists(strTest))
				{
					Help.ShowHelp(this, strTest, HelpNavigator.TopicId, strHelp);
				}
				else
				{
					MessageBox.Show("No Helpfile found\r\n" + strTest, "Foult Install",
									MessageBoxButtons.OK,
									MessageBoxIcon.Hand);
				}
			}
			// Marking the event handled stops the help request from passing on to the parent form.
			hlpevent.Handled = true;
		}

		//-------------------------------------------------------------------
		private void GridView_novaVport_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			// Uses the same file lookup as the tab handler but always opens the port-table topic.
			string	strFileName		= HELP_FILE;
			string	strCurrCulture	= CultureInfo.CurrentCulture.ToString();
				
			// --- Get language
			strCurrCulture		= strCurrCulture.Substring(0,2);
			string	strHelpFilePath = strCurrCulture + @"\" + strFileName;
			string	strHelp			= HID_NOVANET292_KONFIG.ToString();
			if (File.Exists(strHelpFilePath))
			{
				Help.ShowHelp(this, strHelpFilePath, HelpNavigator.TopicId, strHelp);
			}
			else
			{
				string	strTest = "en\\"+strFileName;
				if (File.Exists(strTest))
				{
					Help.ShowHelp(this, strTest, HelpNavigator.TopicId, strHelp);
				}
				else
				{
					MessageBox.Show("No Helpfile found\r\n" + strTest, "Foult Install",
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand);
				}
			}

			// Marking the event handled keeps tabCtrlKonfig_HelpRequested from also opening help
			// for the same F1 press.
			hlpevent.Handled = true;
		}
	}
}
