/*
 * Runs a tray-resident status window that bridges a SerialNET virtual COM port and a TCP
 * connection to the controller. Bytes read from the COM port are buffered, split into complete
 * telegrams and sent over the socket, and each reply is checked and written back to the COM port.
 * The Load handler reads the port entry from the registry or the command line, creates the virtual
 * port and starts a BackgroundWorker whose loop in WatchVirtCom does all polling, socket opening,
 * keep-alive VERSION and LIVE queries and reconnect waits. The worker never touches controls: it
 * reports enumDefineMessage codes through ReportProgress, and the UI thread updates text boxes and
 * buttons. The buttons and the worker share state through static flags such as bSocketHandOpen,
 * bSocketHandClose and bSocketIsOpen, and events go to a log file per COM port that is rotated by
 * size.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using SerialNET;
using novaVPort;
using Talnodor.novaNet292Konfig;
using Talnodor.novaVportRegistry;

namespace Talnodor.novaVPort
{
	/// <summary>
	/// Statusfenster des virtuellen COM-Ports.
	/// </summary>
	public class novaVPortStatus : System.Windows.Forms.Form
	{
		// Konstanten für Hilfe
		private const int HID_NOVANET292_VPORTAUSWAHL = 1002 * 1000;
		/// <summary>
		/// Help topic ids are the form number times 1000; only the status value, 1003000, is passed
		/// to Help.ShowHelp in this form.
		/// </summary>
		private const int HID_NOVANET292_VPORTSTATUS  = 1003 * 1000;
		private const int HID_NOVANET292_HARDWARE     = 1004 * 1000;
		private const int HID_NOVANET292_KONFIG       = 1005 * 1000;

		// globale Daten
		private const int MAX_ANZAHL_SOCKET_OPEN = 100;

		/// <summary>
		/// Relative path appended to the install path and language folder in
		/// novaVPortStatus_HelpRequested.
		/// </summary>
		private const string HELP_FILE = "doc\\novaNet292.chm";

		private const string APP_SHOW_VERSION = "2.6.0";
		private const string MIN_VERSION_nova292 = "1.2.0.0";

		// Steuerelement-Variablen
		private System.Windows.Forms.TextBox textBoxCom;
		private System.Windows.Forms.TextBox textBoxComStatus;
		private System.Windows.Forms.TextBox textBoxTCPIP;
		private System.Windows.Forms.TextBox textBoxTcpPort;
		private System.Windows.Forms.TextBox textBoxTCPIPStatus;
		private System.Windows.Forms.TextBox textBoxStatus292;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NotifyIcon notifyIconApp;
		private System.Windows.Forms.ContextMenu contextMenuClose;
		private System.Windows.Forms.MenuItem menuItemClose;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Created in VorbereiteStart after the port is set up; its DoWork runs WatchVirtCom for
		/// the whole life of the program.
		/// </summary>
		private System.ComponentModel.BackgroundWorker backgroundWatchCom;

		// Use for connect from Class menuCloseApp to class / thread ZeigMeldung
		private static novaVPortShowMessage	threadShowMessage = null;

		/// <summary>
		/// Single socket wrapper used by the worker thread and the UI thread (Socket_Close,
		/// buttonCloseTCP_Click); set to null after every close and created again before the next
		/// open attempt.
		/// </summary>
		private static novaVPortSocket novaVPSock = null;

		/// <summary>
		/// Disposed and recreated through initFransonVPort each time the worker sees the COM port
		/// close.
		/// </summary>
		private static SerialNET.VPort vport = null;

		/// <summary>
		/// Number of valid bytes currently held in bar_VonCom; reset to 0 whenever a telegram is
		/// sent or a fragment is discarded.
		/// </summary>
		private static int	 iLesePointer = 0;
		// erstes zu testendes Byte ist SWIN aktuell: iNextTestByte = 8
		private static int	iNextTestByte = 8;	// erstes zu testendes Byte nach loop-back (0)
													// Start muss bei 8 sein

		private static System.DateTime TimeComDataIn   = System.DateTime.Now;
		private static System.DateTime TimeTCPIPDataIn = System.DateTime.Now;
		private static System.DateTime TimeTCPIPopen   = System.DateTime.Now;
		/// <summary>
		/// Time the first byte of the current partial telegram arrived; WatchVirtCom discards a
		/// fragment older than 500 ms.
		/// </summary>
		private static System.DateTime TimeNewInput    = System.DateTime.Now;
		/// <summary>
		/// Last COM state from vport.PortStatus, written by the worker and read by the close menu
		/// handler to refuse quitting while a client holds the port.
		/// </summary>
		private static bool	 bIsOpenCom = false;
		/// <summary>
		/// Set by the Open button and cleared by Close; while set, the worker keeps requesting a
		/// socket open whenever the socket is closed.
		/// </summary>
		private static bool	 bSocketHandOpen = false;
		/// <summary>
		/// Set by the Close button; the worker consumes it, cancels any reconnect wait, reports
		/// SocketClose and then clears it.
		/// </summary>
		private static bool	 bSocketHandClose = false;
		/// <summary>
		/// True only between a successful VPortOpenSocket in the worker and the next close; both
		/// SendDataSocket overloads refuse to send while it is false.
		/// </summary>
		private static bool	 bSocketIsOpen = false;

		private int iPort;

		private string strDescription;

		/// <summary>
		/// Static because the static WriteLogFile needs it to build the names of rotated trace
		/// files.
		/// </summary>
		private static int iComPort;
		/// <summary>
		/// Taken from the registry value iTCP_Auto == 1; enables automatic reopening of the socket
		/// after a failure.
		/// </summary>
		private bool bTCP_Auto;
		private bool bTCP_StartAuto;
		/// <summary>
		/// Maximum number of open attempts in auto mode; 0 means retry without limit, shown as
		/// IDS_TXT_CONTINUE.
		/// </summary>
		private int iTCP_Repeat;
		/// <summary>
		/// Seconds the worker waits before a reconnect attempt.
		/// </summary>
		private int iTCP_Sleep;
		private TextBox textBoxTCP_Sleep;
		private TextBox textBoxTCP_Repeat;
		private GroupBox Verbindung;
		private GroupBox groupBox1;
		private TextBox textBoxTCPAutoVerbind;
		private Label labelTCP_Repeat;
		private Label labelTCP_Sleep;
		private TextBox textBoxDecription;
		private IPAddress ip_IPAdress;

		/// <summary>
		/// Reply text of the last VERSION query, or the no-answer text after a failure; displayed
		/// by UpdateStatus292.
		/// </summary>
		private static string str_nova292Version;
		/// <summary>
		/// Receives the raw reply of a query sent with warteAufAntwort.
		/// </summary>
		private static string strAntwortFrage292;

		/// <summary>
		/// Decides whether Dispose really disposes or only hides the form; set to true only on
		/// paths that end the program.
		/// </summary>
		private bool bAppClosing;

		// Wird per Switch angegeben ob Trace-File geschrieben wird
		private static bool	bAppLogbuch = true;
		/// <summary>
		/// Read from the registry in VorbereiteStart; when true, telegrams are hex-dumped to the
		/// log and the log rotates through numbered trace files instead of a single .bak file.
		/// </summary>
		private static bool bDatenTrace = false;
		/// <summary>
		/// Number of the current trace file, cycling from 1 to iTraceFileAnz.
		/// </summary>
		public static int iTraceFileCount = 0;
		public static int iTraceFileAnz = 1;

		public static string strProblemTitle = null;
		public static string strProblemMessage = null;

		// Eingangsbuffer f. Daten von com-Port
		private static byte[] bar_VonCom;

		/// <summary>
		/// Built in VorbereiteStart as LogFileNovaVPort_&lt;COM&gt;.txt in the program folder;
		/// while it is null, WriteLogFile writes nothing.
		/// </summary>
		public static string strLogFileName;
		public static string	strExePath;
		public static string	strLogFileName_Bak;
		/// <summary>
		/// Size limit in bytes for the plain log, 102400 as set in VorbereiteStart; trace files
		/// rotate at 150 times this value.
		/// </summary>
		public static int	iLogFileLength;
		/// <summary>
		/// Selects how SendDataSocket(string, ...) treats the reply: NurSenden reads none, every
		/// later value reads one reply, and EYTelegramm also forwards it to the COM port.
		/// </summary>
		private enum enumSendCommand { NurSenden, EYTelegramm, Livetest, Versionsabfrage, CloseConnnect, warteAufAntwort };

        /// <summary>
        /// Culture name from -applicationLanguage, handed on to the port selection dialog.
        /// </summary>
        public  string StartWithLangwitch;
		/// <summary>
		/// Codes passed as the ProgressPercentage of ReportProgress to tell
		/// backgroundWatchCom_ProgressChanged what to update; SocketIsOpen has no explicit value
		/// and therefore is 42.
		/// </summary>
		private enum enumDefineMessage: int {	showStatus292 = 1,
                                         		shownormalText = 2,
												COMPortIsOpen = 10,
												COMPortIsClose = 20,
												ButtonClose = 30,
												ButtonOpen = 31,
												StatusTCP_Open = 40,
												StatusTCP_Close = 41,
												SocketIsOpen,
												SocketClose = 50,
												SocketRepOpenError = 55
											}
		private GroupBox groupBox2;
		private Label label4;
		private Button buttonOpenTCP;
		private Button buttonCloseTCP;
		private Label label6;
		private Label label5;
		#region Ressource Manager
		/// <summary>
		/// Loads the localized strings of novaVPortText for the UI culture chosen in the
		/// constructor.
		/// </summary>
		private ResourceManager rm;

		#endregion

		/// <summary>
		/// Return codes of SendDataSocket(byte[]): 0 sent and answered, -1 no socket or send
		/// failure, -2 sent but no reply in time.
		/// </summary>
		private enum SendDataSocketError: int { SEND_OK = 0, SEND_WRONG = -1, SEND_OK_NO_RESPONSE= -2,}
		private enum enumCompareVersion: int { NOVA292_PRG_VERSION_UP_TO_DATE = 0,
											NOVA292_PRG_VERSION_NEWER = 1,
											NOVA292_PRG_VERSION_OLDER = 2,
											NOVA292_PRG_VERSION_ERROR = 3, }

		#region Code vom Designer generiert
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(novaVPortStatus));
			this.textBoxTCPIP = new System.Windows.Forms.TextBox();
			this.textBoxCom = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxTCPIPStatus = new System.Windows.Forms.TextBox();
			this.textBoxComStatus = new System.Windows.Forms.TextBox();
			this.textBoxTCP_Sleep = new System.Windows.Forms.TextBox();
			this.textBoxTCP_Repeat = new System.Windows.Forms.TextBox();
			this.Verbindung = new System.Windows.Forms.GroupBox();
			this.textBoxDecription = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.buttonOpenTCP = new System.Windows.Forms.Button();
			this.buttonCloseTCP = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxTCPAutoVerbind = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBoxStatus292 = new System.Windows.Forms.TextBox();
			this.labelTCP_Repeat = new System.Windows.Forms.Label();
			this.labelTCP_Sleep = new System.Windows.Forms.Label();
			this.textBoxTcpPort = new System.Windows.Forms.TextBox();
			this.Verbindung.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxTCPIP
			// 
			resources.ApplyResources(this.textBoxTCPIP, "textBoxTCPIP");
			this.textBoxTCPIP.Name = "textBoxTCPIP";
			this.textBoxTCPIP.ReadOnly = true;
			// 
			// textBoxCom
			// 
			resources.ApplyResources(this.textBoxCom, "textBoxCom");
			this.textBoxCom.Name = "textBoxCom";
			this.textBoxCom.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// textBoxTCPIPStatus
			// 
			resources.ApplyResources(this.textBoxTCPIPStatus, "textBoxTCPIPStatus");
			this.textBoxTCPIPStatus.Name = "textBoxTCPIPStatus";
			this.textBoxTCPIPStatus.ReadOnly = true;
			// 
			// textBoxComStatus
			// 
			resources.ApplyResources(this.textBoxComStatus, "textBoxComStatus");
			this.textBoxComStatus.Name = "textBoxComStatus";
			this.textBoxComStatus.ReadOnly = true;
			// 
			// textBoxTCP_Sleep
			// 
			resources.ApplyResources(this.textBoxTCP_Sleep, "textBoxTCP_Sleep");
			this.textBoxTCP_Sleep.Name = "textBoxTCP_Sleep";
			this.textBoxTCP_Sleep.ReadOnly = true;
			// 
			// textBoxTCP_Repeat
			// 
			resources.ApplyResources(this.textBoxTCP_Repeat, "textBoxTCP_Repeat");
			this.textBoxTCP_Repeat.Name = "textBoxTCP_Repeat";
			this.textBoxTCP_Repeat.ReadOnly = true;
			// 
			// Verbindung
			// 
			resources.ApplyResources(this.Verbindung, "Verbindung");
			this.Verbindung.Controls.Add(this.textBoxDecription);
			this.Verbindung.Controls.Add(this.label6);
			this.Verbindung.Controls.Add(this.label5);
			this.Verbindung.Controls.Add(this.buttonOpenTCP);
			this.Verbindung.Controls.Add(this.buttonCloseTCP);
			this.Verbindung.Name = "Verbindung";
			this.Verbindung.TabStop = false;
			// 
			// textBoxDecription
			// 
			resources.ApplyResources(this.textBoxDecription, "textBoxDecription");
			this.textBoxDecription.Name = "textBoxDecription";
			this.textBoxDecription.ReadOnly = true;
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// buttonOpenTCP
			// 
			resources.ApplyResources(this.buttonOpenTCP, "buttonOpenTCP");
			this.buttonOpenTCP.Name = "buttonOpenTCP";
			this.buttonOpenTCP.Click += new System.EventHandler(this.buttonOpenTCP_Click);
			// 
			// buttonCloseTCP
			// 
			resources.ApplyResources(this.buttonCloseTCP, "buttonCloseTCP");
			this.buttonCloseTCP.Name = "buttonCloseTCP";
			this.buttonCloseTCP.Click += new System.EventHandler(this.buttonCloseTCP_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.textBoxTCP_Sleep);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.textBoxTCP_Repeat);
			this.groupBox1.Controls.Add(this.textBoxTCPAutoVerbind);
			this.groupBox1.Controls.Add(this.labelTCP_Repeat);
			this.groupBox1.Controls.Add(this.labelTCP_Sleep);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// textBoxTCPAutoVerbind
			// 
			resources.ApplyResources(this.textBoxTCPAutoVerbind, "textBoxTCPAutoVerbind");
			this.textBoxTCPAutoVerbind.Name = "textBoxTCPAutoVerbind";
			this.textBoxTCPAutoVerbind.ReadOnly = true;
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// textBoxStatus292
			// 
			this.textBoxStatus292.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxStatus292, "textBoxStatus292");
			this.textBoxStatus292.Name = "textBoxStatus292";
			this.textBoxStatus292.ReadOnly = true;
			// 
			// labelTCP_Repeat
			// 
			resources.ApplyResources(this.labelTCP_Repeat, "labelTCP_Repeat");
			this.labelTCP_Repeat.Name = "labelTCP_Repeat";
			// 
			// labelTCP_Sleep
			// 
			resources.ApplyResources(this.labelTCP_Sleep, "labelTCP_Sleep");
			this.labelTCP_Sleep.Name = "labelTCP_Sleep";
			// 
			// textBoxTcpPort
			// 
			resources.ApplyResources(this.textBoxTcpPort, "textBoxTcpPort");
			this.textBoxTcpPort.Name = "textBoxTcpPort";
			this.textBoxTcpPort.ReadOnly = true;
			// 
			// novaVPortStatus
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.textBoxStatus292);
			this.Controls.Add(this.textBoxTcpPort);
			this.Controls.Add(this.textBoxTCPIPStatus);
			this.Controls.Add(this.textBoxComStatus);
			this.Controls.Add(this.textBoxTCPIP);
			this.Controls.Add(this.textBoxCom);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Verbindung);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "novaVPortStatus";
			this.ShowInTaskbar = false;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Load += new System.EventHandler(this.novaVPortStatus_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.novaVPortStatus_HelpRequested);
			this.Verbindung.ResumeLayout(false);
			this.Verbindung.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public novaVPortStatus()
		{
			// The UI culture is chosen first, from the language folders and then from the command
			// line, so that the ResourceManager and the ApplyResources calls in
			// InitializeComponent load the right language.
			SetDefaultUICulture();
			//Read Switch
			this.ReadStartArguments();

			rm = new ResourceManager("novaVPort.novaVPortText", GetType().Assembly);

			System.Windows.Forms.Application.EnableVisualStyles();

			InitializeComponent();
			// Overrides the size from the designer resources; the tray double-click sets its own
			// size.
			this.ClientSize = new Size(688,360);
		}

		/// <summary>
		/// Accepts 'port N [open]' and '-applicationLanguage culture' in any order; N is 1-based
		/// into the registry list, so 'port 2' loads entry 1, and 'port 0' also loads entry 0.
		/// </summary>
		private void ReadStartArguments()
		{
			string [] argA;
			// Get commands
			argA = Environment.GetCommandLineArgs();

			ArrayList DatenArray = new ArrayList();
			nova292RegData				reg292Data;
			novaVPortReg				vPortReg;

			vPortReg = new novaVPortReg();
			// Reads every configured port entry so the port argument can index into it.
			vPortReg.ReadNetzInfo(ref DatenArray, novaVPortReg.enumRegistryVersion.VERSION_13);

			int ii;
			ii = 1;
			// Index 0 holds the program path, so parsing starts at 1.
			if(argA.Length > 1)
			{
				do
				{
					if(string.Compare(argA[ii], "port", true) == 0)
					{
						ii++;
						int iPortInfo;
						// A missing or non-numeric value throws here; the exception reaches Main,
						// which shows its message.
						iPortInfo = Convert.ToInt32(argA[ii]);

						// TCP wird ggf geöffnet wenn bTCP_Auto = true
						if(argA.Length > ii+1)
						{
							ii++;
							if(string.Compare(argA[ii], "open", true) == 0)
							{
								bTCP_StartAuto = true;
							}
						}
						// Converts the 1-based port number to a list index.
						if(iPortInfo > 0) iPortInfo--;
						// A number beyond the list makes the ArrayList indexer throw.
						reg292Data = (nova292RegData) DatenArray[iPortInfo];
						iPort = reg292Data.iPort;
						// A nonzero COM port set here makes VorbereiteStart skip the selection
						// dialog.
						iComPort = reg292Data.iComPort;
						ip_IPAdress = reg292Data.IPAdress;
						iTCP_Sleep = reg292Data.iTCP_Sleep;
						iTCP_Repeat = reg292Data.iTCP_Repeat;
						strDescription = reg292Data.strDescription;
						if(reg292Data.iTCP_Auto == 1) bTCP_Auto = true;
						else bTCP_Auto = false;
					}
					//Which Language?
					if(string.Compare(argA[ii], "-applicationLanguage", true) == 0)
					{
						if(argA.Length > ii+1)
						{
							ii++;
							StartWithLangwitch = argA[ii];
							CultureInfo newCulture = new CultureInfo(argA[ii]);
							// Overrides the culture picked by SetDefaultUICulture; a name that is
							// not a culture throws.
							Thread.CurrentThread.CurrentUICulture = newCulture;
						}
					}

					// Steps past the current token; the branches above have already stepped past
					// their values.
					ii++;
				}
				while(ii < argA.Length);
			}
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Closing the form only hides it in the tray unless bAppClosing is set, so the worker
			// keeps running; a real shutdown hides the tray icon before disposing the components.
			if(bAppClosing)
			{
				if( disposing )
				{
					notifyIconApp.Visible = false;
					if (components != null)
					{
						components.Dispose();
					}
					base.Dispose( disposing );
				}
			}
			else
			{
				this.Visible = false;
				WindowState = FormWindowState.Minimized;
			}
		}

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				// Any exception from construction or from the message loop ends the program with a
				// plain message box.
				System.Windows.Forms.Application.Run(new novaVPortStatus());
			}
			catch(Exception ex)
			{
				// Fehlermeldung anzeigen, wenn das Programm nicht gestartet werden konnte
				MessageBox.Show(ex.Message.ToString());
			}
			// Ends the process with the worker still in its loop, as Windows does; under Mono a
			// return from Main would abort the worker, whose catch then shows the abort in a box.
			Environment.Exit(0);
		}

		/// <summary>
		/// Wires the worker events; must run after the worker is created and before RunWorkerAsync,
		/// and progress reporting is needed because all UI updates go through ProgressChanged.
		/// </summary>
		private void InitializeBackgroundWorker()
		{
			backgroundWatchCom.DoWork += new DoWorkEventHandler(backgroundWatchCom_DoWork);
			backgroundWatchCom.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWatchCom_RunWorkerCompleted);
			backgroundWatchCom.ProgressChanged += new ProgressChangedEventHandler(backgroundWatchCom_ProgressChanged);
			backgroundWatchCom.WorkerReportsProgress = true;
			backgroundWatchCom.WorkerSupportsCancellation = true;
		}
		private void backgroundWatchCom_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			WatchVirtCom(worker, e);
		}
		/// <summary>
		/// e.Error is set only when an exception leaves WatchVirtCom; its loop catches exceptions
		/// inside each pass.
		/// </summary>
		private void backgroundWatchCom_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			WriteLogFile("WorkEvent RunWorkerCompleted\n");
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message);
			}
		}
		/// <summary>
		/// Runs on the UI thread and translates each enumDefineMessage code from WatchVirtCom into
		/// control updates; code 1 (showStatus292) displays str_nova292Version, the others use
		/// UserState or fixed resource strings.
		/// </summary>
		private void backgroundWatchCom_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			int ii = e.ProgressPercentage;
			switch (ii)
			{
				case (int)enumDefineMessage.showStatus292:
					UpdateStatus292();
					break;
				case (int)enumDefineMessage.shownormalText:
					textBoxStatus292.ResetText();
					string strMeld = e.UserState.ToString();
					if(strMeld != null)
					{
						textBoxStatus292.Text=e.UserState.ToString();
						textBoxStatus292.Update();
					}
					break;
				case (int)enumDefineMessage.COMPortIsOpen:
					textBoxComStatus.Text = rm.GetString("IDS_TXT_OPEN");
					textBoxComStatus.Update();
					// While a client holds the COM port both socket buttons are disabled.
					buttonCloseTCP.Enabled = false;
					buttonOpenTCP.Enabled = false;
					break;
				case (int)enumDefineMessage.COMPortIsClose:
					textBoxComStatus.Text = rm.GetString("IDS_TXT_CLOSE");
					textBoxComStatus.Update();
					textBoxStatus292.Text = rm.GetString("IDS_TXT_CLOSE");
					textBoxStatus292.Update();
					buttonOpenTCP.Enabled = true;
					break;
				case (int)enumDefineMessage.ButtonClose:
					buttonOpenTCP.Enabled = false;
					// Close stays enabled only for a connection the user opened with the button.
					if(bSocketHandOpen) buttonCloseTCP.Enabled = true;
					else buttonCloseTCP.Enabled = false;
					break;
				case (int)enumDefineMessage.ButtonOpen:
					buttonOpenTCP.Enabled = true;
					buttonCloseTCP.Enabled = false;
					break;
				case (int)enumDefineMessage.StatusTCP_Open:
					textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_OPEN");
					textBoxTCPIPStatus.Update();
					break;
				case (int)enumDefineMessage.StatusTCP_Close:
					textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_CLOSE");
					textBoxTCPIPStatus.Update();
					break;
				// Code 42, sent after a successful socket open.
				case (int)enumDefineMessage.SocketIsOpen:
					if(!bIsOpenCom)
					{
						if (bSocketHandOpen)
						{
							buttonCloseTCP.Enabled = true;
						}
						else
						{
							buttonCloseTCP.Enabled = false;
						}
					}
					buttonOpenTCP.Enabled = false;
					break;
				case (int)enumDefineMessage.SocketRepOpenError:
					// The message is shown from its own thread so neither the UI thread nor the
					// worker blocks; it is skipped while threadShowMessage.bMessageIsShow is set.
					if(threadShowMessage == null)
					{
						threadShowMessage=new novaVPortShowMessage();
					}
					if(!threadShowMessage.bMessageIsShow)
					{
						strProblemTitle = rm.GetString("IDS_ERROR_OPENTCP_TITLE");
						strProblemMessage = string.Format(
							"{0}\r\n{1}\r\n",
							rm.GetString("IDS_ERROR_OPENTCP_NOT_ERROR"),
							strLogFileName );
						threadShowMessage.strProblemTitle = rm.GetString("IDS_ERROR_OPENTCP_TITLE");
						threadShowMessage.strProblemMessage = string.Format(
							"{0}\r\n{1}\r\n",
							rm.GetString("IDS_ERROR_OPENTCP_NOT_ERROR"),
							strLogFileName );
						Thread ShowproblemThread =	new Thread(new ThreadStart(threadShowMessage.ZeigMeldung));
						ShowproblemThread.Start();
					}
					break;
				case (int)enumDefineMessage.SocketClose:
					// The close runs here on the UI thread because Socket_Close also writes
					// textBoxTCPIPStatus.
					Socket_Close();
					textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_CLOSE_TCP");
					textBoxStatus292.Update();
					if(bSocketHandOpen)
					{
						buttonCloseTCP.Enabled = true;
						buttonOpenTCP.Enabled = false;
					}
					else
					{
						buttonCloseTCP.Enabled = false;
						buttonOpenTCP.Enabled = true;
					}
					break;
			}
		}
		private void backgroundWatchCom_ProgressChanged(ProgressChangedEventArgs e)
		{
			textBoxStatus292.Text = e.ProgressPercentage.ToString();
		}

		/// <summary>
		/// Called once from Load: builds the tray icon and menu, resolves which port entry to use,
		/// fills the display, creates the virtual port, sets the log file names and finally starts
		/// the worker. Each failure path sets bAppClosing before Close so that Dispose really
		/// disposes instead of hiding.
		/// </summary>
		private void VorbereiteStart()
		{
			Thread.Sleep(500);

			// Hides the window whenever it is minimized so it lives only in the tray.
			this.Resize += new EventHandler (this.Form_Resize);
			//
			// Create all menu entry
			//
			// Set the component
			components = new System.ComponentModel.Container();
			// Create the context menu & sub menu
			this.contextMenuClose = new System.Windows.Forms.ContextMenu();
			this.menuItemClose = new System.Windows.Forms.MenuItem();
			// Initialize contextMenu
			this.contextMenuClose.MenuItems.AddRange(	new System.Windows.Forms.MenuItem[] { this.menuItemClose});
			this.menuItemClose.Index = 0;
			this.menuItemClose.Text = rm.GetString("IDS_MENUITEM_1");
			// Set the clickhandler

			this.menuItemClose.Click += new System.EventHandler(this.menuCloseApp_Click);
			// Create notifyIcon for status call
			this.notifyIconApp = new System.Windows.Forms.NotifyIcon(this.components);
			string cMyLocation = System.Windows.Forms.Application.ExecutablePath;
			string cMyIconPath = Path.GetDirectoryName(cMyLocation) + "\\novaVPort.ico";
			// The icon file must sit next to the executable; without it the program ends.
			try
			{
				this.notifyIconApp.Icon = new System.Drawing.Icon( cMyIconPath);
			}
			catch
			{
				// Application wird geschlossen wenn keine Ikona vorhanden ist
				MessageBox.Show(	rm.GetString("IDS_APPLICATION_RUN_NO_SYMBOL")+ "\r\n"+cMyIconPath,
					rm.GetString("IDS_ERROR_APPLICATON"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				bAppClosing = true;
				Close();
			}
			this.notifyIconApp.ContextMenu = contextMenuClose;
			this.notifyIconApp.Text = "nova292 VPort" + string.Format(" (COM{0})", iComPort);
			this.notifyIconApp.Visible = true;
			this.notifyIconApp.DoubleClick += new EventHandler(this.notifyIconApp_DoubleClick);

			this.Text = rm.GetString("IDS_APP_TITEL_VPORT");

			//Read Local Registry Data
			novaVPortReg				vPortReg;
			ArrayList DatenArray = new ArrayList();
			nova292RegData				reg292Data = new nova292RegData();

			vPortReg = new novaVPortReg();
			int iCountPort;
			// iCountPort sizes the index map below; the trace switch and the number of trace files
			// also come from the registry.
			iCountPort = vPortReg.ReadNetzInfo(ref DatenArray, novaVPortReg.enumRegistryVersion.VERSION_13);
			iTraceFileAnz = vPortReg.ReadTraceInfo(ref bDatenTrace);

			bool bGetSelectData;
			bGetSelectData = false;
			// No port came from the command line, so the user picks one of the entries that has a
			// COM port assigned.
			if(iComPort == 0)
			{

				//Select Port Data
				novaVPortSelect vPortSelect = new novaVPortSelect();
				vPortSelect.StartWithLangwitch = this.StartWithLangwitch;
				vPortSelect.listBoxPort.ResetText();
				int[] iSelectPort;
				iSelectPort = new int[iCountPort];
				int ii = 0;
				for(int jj=0; jj<DatenArray.Count;jj++)
				{
					// Hier die ganzen Com Datenports rausfiltern
					reg292Data = (nova292RegData)DatenArray[jj];
					if(reg292Data.iComPort != 0)
					{
						string strDataFormat;
						strDataFormat = string.Format("{0} {1}\t",
								rm.GetString("IDS_TXT_COM"),
								reg292Data.iComPort.ToString());
						strDataFormat += string.Format("{0} {1}",
								rm.GetString("IDS_TXT_TCPIP"),
								reg292Data.IPAdress.ToString());
						strDataFormat += string.Format("\t{0}",
								reg292Data.strDescription);
						vPortSelect.listBoxPort.Items.Add(strDataFormat);
						// Maps list row to registry index: with entries for COM 0, COM 3 and COM
						// 5, rows 0 and 1 map to indexes 1 and 2.
						iSelectPort[ii] = jj;
						ii++;
					}
				}
				if(ii == 0) // Keine Daten
				{
					MessageBox.Show(	rm.GetString("IDS_APPLICATION_RUN_NO_DATA"),
						rm.GetString("IDS_ERROR_APPLICATON"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					bAppClosing = true;
					Close();
					return;
				}

				vPortSelect.listBoxPort.SelectedIndex = 0;
				// Cancelling the dialog leaves bGetSelectData false, which ends the program below.
				vPortSelect.ShowDialog(this);
				if(vPortSelect.DialogResult == DialogResult.OK)
				{
					int idxData;
					idxData = vPortSelect.listBoxPort.SelectedIndex;
					reg292Data = (nova292RegData) DatenArray[iSelectPort[idxData]];
					iPort = reg292Data.iPort;
					iComPort = reg292Data.iComPort;
					ip_IPAdress = reg292Data.IPAdress;
					iTCP_Sleep = reg292Data.iTCP_Sleep;
					iTCP_Repeat = reg292Data.iTCP_Repeat;
					strDescription = reg292Data.strDescription;
					if(reg292Data.iTCP_Auto == 1) bTCP_Auto = true;
					else bTCP_Auto = false;
					// The tooltip is set again because the chosen COM port only became known now.
					this.notifyIconApp.Text =  "nova292 VPort" + string.Format(" (COM{0})", iComPort);
					bGetSelectData = true;
				}
			}
			else bGetSelectData = true;

			// Close in the icon or no-data branch does not leave this method, so it returns here.
			if(bAppClosing) return;
			if(!bGetSelectData)
			{
				bAppClosing = true;
				Close();
				return;
			}
			this.textBoxCom.Text = iComPort.ToString();
			this.textBoxTCPIP.Text = ip_IPAdress.ToString();
			this.textBoxTcpPort.Text = iPort.ToString();
			this.textBoxDecription.Text = strDescription;
			if(bTCP_Auto)
			{
				this.textBoxTCPAutoVerbind.Text = rm.GetString("IDS_TXT_YES");
				labelTCP_Sleep.Visible = true;
				labelTCP_Repeat.Visible = true;
				this.textBoxTCP_Sleep.Visible = true;
				this.textBoxTCP_Repeat.Visible = true;
				this.textBoxTCP_Sleep.Text = iTCP_Sleep.ToString();
				// Zero repeats means retry without limit.
				if(iTCP_Repeat > 0) this.textBoxTCP_Repeat.Text = iTCP_Repeat.ToString();
				else this.textBoxTCP_Repeat.Text = rm.GetString("IDS_TXT_CONTINUE");
			}
			else
			{
				this.textBoxTCPAutoVerbind.Text = rm.GetString("IDS_TXT_NO");
				labelTCP_Sleep.Visible = false;
				labelTCP_Repeat.Visible = false;
				this.textBoxTCP_Sleep.Visible = false;
				this.textBoxTCP_Repeat.Visible = false;
			}
			this.textBoxComStatus.Text = rm.GetString("IDS_TXT_CLOSE");
			this.textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_CLOSE");
			str_nova292Version = "";

			// The program ends if the virtual COM port cannot be created.
			if(!initFransonVPort())
			{
				bAppClosing = true;
				Close();
				return;
			}
			// Logbuch-Dateiname
			strExePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			// One log per COM port, so instances for different ports write separate files; nothing
			// is logged before this name is set.
			strLogFileName = string.Format(
								"{0}\\LogFileNovaVPort_{1}.txt",
								strExePath, iComPort);
			strLogFileName_Bak = string.Format(
								"{0}\\LogFileNovaVPort_{1}.bak",
								strExePath, iComPort);
			iLogFileLength = 1024 * 100;

			// Start Lock-Buch entry
			WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_PRG_START"));

			// Start threadShowMessage
			novaVPortShowMessage thShowMessage = new novaVPortShowMessage();

			// BackgroundWorker
			backgroundWatchCom = new System.ComponentModel.BackgroundWorker();
			InitializeBackgroundWorker();
			// The worker must start last because it reads vport, bar_VonCom and the connection
			// settings prepared above.
			backgroundWatchCom.RunWorkerAsync();
			if(bTCP_StartAuto) bSocketHandOpen = true;
		}

		// ********************************************
		// *** com-Port intialisieren
		// Rückgabewert	true -> alles OK
		//				false -> Fehler
		// ********************************************
		public bool initFransonVPort()
		{
			// Creates the SerialNET virtual port for iComPort and allocates a new 2048-byte COM
			// input buffer; called at start and again by the worker after each COM close. Returns
			// false after showing a message if the port cannot be created.
			bool ret= true;
			// License freischalten
			SerialNET.License lic = new SerialNET.License();
			lic.LicenseKey = "YOUR_SERIALNET_LICENSE_KEY";

			// com-Port-Objekt erzeugen
			try
			{
				vport = new SerialNET.VPort();
				vport.Parent = null;
				vport.Timeout = 0;
				vport.ComPort =  iComPort;
				vport.BufferSize = 0;
				// Created is also read by the worker to decide whether to poll the port.
				vport.Created = true;
			}
			catch(Exception e)
			{
				string strException = e.Message.ToString();
				strException = rm.GetString("IDS_ERROR_OPEN_COM") +
							string.Format(" (COM{0})\r\n", iComPort)+
								e.Message.ToString();
				MessageBox.Show(strException,rm.GetString("IDS_ERROR_COM_INIT"));
				if (vport != null)
					vport.Created = false;
				ret = false;
			}

			// Bytebuffer-Buffer zuweisen
			bar_VonCom = new byte[2048];
			return (ret);
		}

		/// <summary>
		/// Asks the controller to close with a CLOSE command and closes the socket directly when
		/// that send fails; either way the wrapper is dropped so the next open creates a new one.
		/// Writes textBoxTCPIPStatus, so it must run on the UI thread.
		/// </summary>
		private void Socket_Close()
		{
			if(novaVPSock != null)
			{
				if(novaVPSock.bIsTCPconnect)
				{
					string str_sendFrage10 = null;
					if(novaVPSock.VPortSendCommand("CLOSE", ref str_sendFrage10) < 0)
					{
						if(novaVPSock != null)
						{
							WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_CLOSE_DIRECT"));
							novaVPSock.VPortCloseDirekt();
						}
					}
					else
					{
						WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_CLOSE"));
					}
				}
				novaVPSock = null;
			}
			textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_CLOSE");
			bSocketIsOpen = false;
		}
		// ********************************************
		// *** Kommando an Socket senden
		// Rückgabewert	true -> OK
		//				false -> Fehler
		// ********************************************
		private static bool SendDataSocket(string str_sendData292, novaVPortStatus.enumSendCommand eFrageType, ref string strRetAntwort)
		{

			// Sends a text command and, depending on eFrageType, reads and checks one text reply.
			// Returns false when no socket is open or the read yields nothing; LIVE needs 'MESSAGE
			// LIVE OK\n', CloseConnnect needs 'MESSAGE ROUTER CONNECTION CLOSE\n', and
			// Versionsabfrage hands the reply back in strRetAntwort.
			bool b_AntwortGedraeht = false;
			bool retvalue = true;
			int notDel;
			notDel = 0;
			if(novaVPSock == null) return(false);
			if(!bSocketIsOpen) return (false);
			if(bDatenTrace)
			{
				// Trace mode logs both the outgoing command and the reply.
				WriteLogFile(str_sendData292);
			}
			if(novaVPSock.VPortSendCommand(str_sendData292, ref  strRetAntwort) < 0)
			{
				return (false);
			}

			if(eFrageType == enumSendCommand.EYTelegramm) b_AntwortGedraeht = true;
			string str_sendFrage292 = "";
			string strAntwort = "";
			// Every type after NurSenden waits for one reply.
			if(eFrageType > enumSendCommand.NurSenden)
			{
				notDel = novaVPSock.VPortReadStr(ref strAntwort);
				if(bDatenTrace)
				{
					WriteLogFile(strAntwort);
				}
				if(notDel <= 0)
				{
					return (false);
				}
				// Round trip through bytes and back; this string is what gets written to the COM
				// port for EYTelegramm.
				byte[] bar_Von292Buffer = new byte [strAntwort.Length];
				bar_Von292Buffer = Port.StringToByteArray(strAntwort);
				str_sendFrage292 = Port.ByteArrayToString(bar_Von292Buffer);

				// General failure checks that the type-specific cases below may override.
				if(strAntwort.StartsWith("ERROR"))			retvalue = false;
				if(strAntwort.Length == 0) 					retvalue = false;
				if(string.Compare(strAntwort, "MESSAGE ROUTER CONNECTION CLOSE\n", true) == 0)	retvalue = false;

				switch (eFrageType)
				{
					case enumSendCommand.Livetest:
						if(string.Compare(strAntwort, "MESSAGE LIVE OK\n", true) == 0) retvalue = true;
						else retvalue = false;
						break;
					case enumSendCommand.CloseConnnect:
						if(string.Compare(strAntwort, "MESSAGE ROUTER CONNECTION CLOSE\n", true) == 0) retvalue = true;
						else retvalue = false;
						break;
					case enumSendCommand.Versionsabfrage:
						if(strAntwort.Length == 0)
						{
							retvalue = false;
							str_nova292Version = "";
						}
						else strRetAntwort = str_sendFrage292;
						break;
					case enumSendCommand.warteAufAntwort:
						strAntwortFrage292 = strAntwort;
						break;
					default:
						retvalue = false;
						break;
				}
			}

			try
			{
				bool bIsOpenCom;
				// Forwards only while a client holds the COM port.
				bIsOpenCom = vport.PortStatus(true, 100);
				if(b_AntwortGedraeht)
				{
					if(bIsOpenCom) vport.DataToPort(str_sendFrage292);
				}
			}
			catch(Exception e)
			{
				string strException = e.ToString();
				WriteLogFile(strException);
				retvalue = false;
			}
			return (retvalue);
		}

		/// <summary>
		/// Sends one complete telegram, waits for the controller's reply and copies it to the COM
		/// port. Up to three attempts: a reply that fails CheckAntwortFormat counts as one, and so
		/// does each pass after 30 seconds since the first send. Returns 0 on success, -1 if the
		/// socket is missing, closed or the send fails, and -2 when no reply arrived in time.
		/// </summary>
		private static int SendDataSocket(byte[] sendData292)
		{
			// Reply buffer of 20480 bytes, reused across the retries.
			byte[] ar_In = new byte[1024 * 20];
			string strRet = null;
			if(novaVPSock == null)	return(-1);
			if(!bSocketIsOpen) return (-1);

			try
			{
				if(bDatenTrace)
				{
					string str = "";
					for(int jj = 0; jj < sendData292.Length; jj++)
					{
						 // Builds a hex dump such as ' 55 55 55 55 F4' for the log.
						 str = str + " " + sendData292[jj].ToString("X02");
					}
					WriteLogFile(str);
				}


				int iCount=0;
				bool iDataOK= false;
				int iDataCount= -1;
				int iRetVal = 0;
				System.DateTime TimeSend = System.DateTime.Now;
				do
				{
					iRetVal = novaVPSock.VPortSendCommand(sendData292, ref strRet);
					if(iRetVal > 0)
					{
						iDataCount = novaVPSock.VPortRead(ref ar_In, ref strRet);
						if(iDataCount > 0)
						{
							if(!CheckAntwortFormat(ar_In, sendData292))
							{
								iCount++;
								WriteLogFile("Repeat sending Sendbuffer");
								if(bDatenTrace)
								{
									WriteLogFile("ERROR wrong Format\n");
									byte[] arTestString;
									arTestString = new byte[iDataCount];
									Array.Copy(ar_In, 0, arTestString, 0, iDataCount);
									string	 strTestdata=Port.ByteArrayToString(arTestString);
									string str = "";
									for(int jj = 0; jj < strTestdata.Length; jj++)
									{
										 str = str + " " + arTestString[jj].ToString("X02");
									}
									WriteLogFile(str);
								}
							}
							else
							{
								iDataOK = true;
							}
						}
					}
					else
					{
						return (-1);
					}
					TimeSpan diff;
					diff = DateTime.Now.Subtract(TimeSend);
					// Checked after every attempt, so once 30 seconds have passed since the first
					// send each further pass counts as a failed attempt.
					if(diff.TotalSeconds > 30)
					{
						iCount++;
						WriteLogFile("ERROR Timeout waiting >30 Sec to Data from 292\n");
						iDataCount = -1;
					}
				} while(iCount < 3				// 3 Leseversuche
						&& !iDataOK);			// keine Antwort erhalten

				// ERROR Datenanfrage an 292
				if(iDataCount == -1 || !iDataOK)
				{
					// iDataCount is -1 when the loop ended through the 30-second timeout; three
					// malformed replies end it without a valid one either.
					return (-2);  // OK-No Response by nova292
				}

				byte[] bar_Von292Buffer; // Show in Debug
				string str_sendFrage292;
				try
				{
					bool bIsOpenCom;
					bar_Von292Buffer = new byte[iDataCount];
					Array.Copy(ar_In, 0, bar_Von292Buffer, 0, iDataCount);
					str_sendFrage292 = Port.ByteArrayToString(bar_Von292Buffer);
					// Show Debug
					bIsOpenCom = vport.PortStatus(true, 10);
					if(bDatenTrace)
					{
						 string str = "";
						 for(int jj = 0; jj < str_sendFrage292.Length; jj++)
						 {
							str = str + " " + bar_Von292Buffer[jj].ToString("X02");
						 }
						 WriteLogFile(str);
					}
					if(bIsOpenCom)
					{
						iRetVal = vport.DataToPort(str_sendFrage292);
						if(iRetVal != str_sendFrage292.Length) WriteLogFile("ERROR wrong send to COM");
					}
				}
				catch(Exception e)
				{
					strRet = e.ToString();
					WriteLogFile(strRet);
				}
				return (0); // OK
			}
			catch(System.Net.Sockets.SocketException ex2)
			{
				strRet = ex2.ToString();
				WriteLogFile(strRet);
				return (-1);
			}
			catch(Exception ex)
			{
				strRet = ex.ToString();
				WriteLogFile(strRet);
				return (-1);
			}
		}

		/// <summary>
		/// Appends newly read COM data to bar_VonCom and walks it element by element to find where
		/// a telegram ends. A telegram starts with four 0x55 bytes; elements begin at offset 8, or
		/// 10 when byte 4 is 0xF4, and the top two bits of each element header give the step: 00 is
		/// 5 bytes, 10 is 2, 01 is 6, and 11 ends the telegram. Returns true when the buffer was
		/// consumed, sent or discarded, and false while more bytes are needed; iSendStatus receives
		/// the result of SendDataSocket(byte[]).
		/// </summary>
		private static bool ZerlegUndSendData(string strGelesen, ref int iSendStatus)
		{
			bool retval = false;
			int iCount = 0;

			try
			{
				byte[] cGelesen = Port.StringToByteArray(strGelesen);
				// Appends at the current fill level; bar_VonCom, iLesePointer and iNextTestByte
				// carry a partial telegram across calls.
				Array.Copy(cGelesen, 0, bar_VonCom, iLesePointer, cGelesen.Length);

				// Startzeit merken
				if((iLesePointer == 0) && (strGelesen.Length >0))
				{
					// Only the first chunk of a telegram stamps the time, so the 500 ms limit in
					// WatchVirtCom measures the whole telegram.
					TimeNewInput = DateTime.Now;
				}
				// Lesepointer = Datenlänge
				iLesePointer += (strGelesen.Length);
				// erstes zu testendes Byte ist SWIN aktuell
				// Start muss bei 8 sein
				// Wenn iNextTestByte bereits geliefert dann immer mehr Daten
				if(iNextTestByte >= iLesePointer) return(retval);

				// Dann abbruch und Frage zuende
				if(iLesePointer > 1000)
				{
					// More than 1000 bytes without a terminator: the fill level is reset and true
					// returned so the caller resets its state too.
					iLesePointer = 0;
					iNextTestByte = 8;
					strGelesen = "";
					cGelesen.Initialize();
					bar_VonCom.Initialize();
					retval = true;
					return(retval);
				}

				// Check START CHR
				bool bCHR_is_Ok = true;
				if(iLesePointer > 4)
				{
					// Drops leading bytes one at a time until the buffer starts with 0x55 0x55
					// 0x55 0x55, so 0A 55 55 55 55 F4 becomes 55 55 55 55 F4.
					while((bar_VonCom[0] != 0x55
						|| bar_VonCom[1] != 0x55
						|| bar_VonCom[2] != 0x55
						|| bar_VonCom[3] != 0x55
						)
						&& iLesePointer > 4
						)
					{
						Array.Copy(bar_VonCom, 1, bar_VonCom, 0, iLesePointer+1);
						iLesePointer--;
						if(iLesePointer < 4)
						{
							break;
						}
						// Array kleiner 5 Bytes
						if(bar_VonCom.Length < 4)
						{
							iLesePointer = 0;
							iNextTestByte = 8;
							strGelesen = "";
							bar_VonCom.Initialize();
							retval = true;
						}
					}
					// \n löschen von der 2 Telegrammierung
					bool bErrorStartByteLoop;
					// Counts the run of leading 0x55 bytes; while there are more than four, one is
					// dropped, so 55 55 55 55 55 F4 is trimmed to exactly four.
					do
					{
						bErrorStartByteLoop = false;
						int iCountByte = 0;
						do
						{
							iCountByte++;
						}
						while(bar_VonCom[iCountByte] == 0x55);
						if(iCountByte > 4)
						{
							bCHR_is_Ok = false;
							Array.Copy(bar_VonCom, 1, bar_VonCom, 0, iLesePointer+1);
							iLesePointer--;

						}
						else
						{
							bErrorStartByteLoop = true;
						}
					}
					while((iLesePointer >= 4) && !bErrorStartByteLoop);

					// Check Telegram
					if(!bCHR_is_Ok)
					{
						// After trimming, the first element offset is recomputed from the new byte
						// 4.
						if(bar_VonCom[4] == 0xF4)
						{
							iNextTestByte = 10;
						}
						else
						{
							iNextTestByte = 8;
						}
					}
				}

				// Not enough bytes yet to read the first element header.
				if(iNextTestByte >= iLesePointer)
				{
					// warten auf Datenrest
					return(retval);
				}

				// eigentliche Leseschleife
				do
				{
					// Bounds the loop at iLesePointer passes even if the offsets stop moving
					// forward.
					iCount++;	// Zähler, der übermäßige Durchläufe der Fragenschleife zählt
					// A telegram with 0xF4 at byte 4 has two more header bytes before its
					// elements.
					if(iNextTestByte == 8)
					{
						if(bar_VonCom[4] == 0xF4)
						{
							iNextTestByte = 10;
						}
					}

					// Abbruchbedingung für Schleife: Zähler iNextTestByte überschreitet
					// die Anzahl des in diesem Durchlauf gelesenen Bytes iLesePointer
					if(iNextTestByte >= iLesePointer) break;

					int iEindeutig;		// Var für Kennzeichnung des eindeutigen Telegrammtyps
					// Only the two top bits classify the element.
					iEindeutig = (bar_VonCom[iNextTestByte] & 0xC0);

					switch(iEindeutig)
					{
						// Byte mit SWIN = 11000-2
						// in diesem Fall wird der Geamte Datensaz ohne
						// Zerlegung direkt gesendet
						case 0xC0:
							// Terminator at iNextTestByte, so the telegram is bytes 0 up to it:
							// with 0x3A at offset 8 (type 00, next header at 13) and 0xC5 at 13,
							// iEnde is 14 and bytes 0 to 13 are sent.
							int iEnde;
							iEnde = iNextTestByte + 1;
							// When a new run of four 0x55 bytes follows the terminator, the first
							// telegram is shifted out of the buffer without being sent and parsing
							// restarts at offset 8 of the next one.
							if(  bar_VonCom[iEnde]== 0x55
								&& bar_VonCom[iEnde+1] == 0x55
								&& bar_VonCom[iEnde+2] == 0x55
								&& bar_VonCom[iEnde+3] == 0x55
								)
							{
								Array.Copy(bar_VonCom, iEnde, bar_VonCom, 0, bar_VonCom.Length - iEnde);
								iNextTestByte = 8;
								iLesePointer -= iEnde;
							}
							else
							{
								byte[] bar_Temp = new byte[iEnde];
								Array.Copy(bar_VonCom, 0, bar_Temp, 0, iEnde);
								// Sends the whole telegram and resets the parse state; the loop
								// then ends because iLesePointer is 0.
								iSendStatus = SendDataSocket(bar_Temp);
								iLesePointer = 0;
								iNextTestByte = 8;
								strGelesen = "";
								bar_VonCom.Initialize();
								retval = true;
							}
							break;
						// Byte mit einem Zeichen = 00xxxxxx
						case 0x00:
							iNextTestByte += 5;
							break;

						// Byte mit einer Zahl = 10000000
						case 0x80:
							iNextTestByte += 2;
							break;

						// Byte mit einer Liste = 01000000
						case 0x40:
							iNextTestByte += 6;
							break;
					}
				} while((iNextTestByte < iLesePointer) && (iCount < iLesePointer));
			}
			catch(Exception e)
			{
				string strException = e.ToString();
				// Exceptions are only logged; the bytes already appended stay counted in
				// iLesePointer.
				WriteLogFile(strException);
			}
			return(retval);
		}

		// ******************************************************
		// **** Überwachung von COM-Port und TCP/IP-Verbindung
		// ******************************************************
		//	Rückgabewert:	-1 nach Abbruch
		private	int WatchVirtCom(BackgroundWorker worker,DoWorkEventArgs WorkEvent)
		{
			// Worker loop that runs until cancellation. Each pass schedules VERSION and LIVE
			// queries while the socket is open, polls the COM state and recreates the port after a
			// close, feeds COM data to ZerlegUndSendData, closes the socket on errors and in auto
			// mode waits iTCP_Sleep seconds, and finally opens the socket when requested. All UI
			// changes leave through worker.ReportProgress.
			bool			bIsOpenCom_old		= false;
			bool			bStopCont;
			bool			bSocketNeuOpen		= false;
			bool			bSocketOpenIntern	= false;
			bool			bTCP_OpenWait		= false;
			bool			bTCP_Senden			= false;
			bool			bErrorNoData292;

			// iTCP_open_count is the keep-alive step; iSocketConnect_old holds the step already
			// acted on, so each step triggers only once.
			int				iSocketConnect_old		= 0;
			int				iCount					= 0;
			int				iTCP_open_count			= 0;
			int				iTCP_OpenTry			= 0;

			DateTime TimenowForCompare;
			DateTime TimeTCPopenWrite		= System.DateTime.Now;

			TimeSpan diff			= TimeSpan.Zero;
			TimeSpan diffComIn		= TimeSpan.Zero;

			string str_sendFrage292 = null;
			WriteLogFile("WorkEvent Start\n");
			if(worker.CancellationPending == true)
			{
				WriteLogFile("WorkEvent Cancellation\n");
				WorkEvent.Cancel = true;
			}

			bStopCont = false;
			do
			{
				bErrorNoData292 = false;
				try
				{
					if(bSocketIsOpen)
					{
						diff = DateTime.Now.Subtract(TimeTCPopenWrite);
						// Steps 1 to 4 come 15 s apart and later steps 30 s apart, timed from
						// TimeTCPopenWrite, which each query resets. Steps 1 to 4 and 6 send
						// VERSION, step 5 does the LIVE check, and 6 falls back to 4, so once
						// settled the two alternate every 30 s.
						if(iTCP_open_count < 4)
						{
							if(diff.TotalSeconds > 15) iTCP_open_count++;
						}
						else if(diff.TotalSeconds > 30) iTCP_open_count ++;
						if(iTCP_open_count != iSocketConnect_old)
						{
							switch(iTCP_open_count)
							{
								case 1:	// etwas spät
									bStopCont = true;
									break;
								case 2: // etwas spät aufgelaufen
									bStopCont = true;
									break;
								case 3: // später aufgelaufen
									bStopCont = true;
									break;
								case 4:
									bStopCont = true;
									break;
								case 5:
									// Schreib/Lese-Timeot erreicht
									bTCP_Senden = true;
									break;
								case 6:
									bStopCont = true;
									iTCP_open_count = 4;
									break;
								case 0:
									break;
								default:
									iTCP_open_count = 4;
									break;
							}
							iSocketConnect_old = iTCP_open_count;
						}
						else
						{
							// A deferred VERSION request (bStopCont) stays for the next pass.
							bTCP_Senden = false;
						}
						// bSocketNeuOpen asks for an immediate VERSION query right after a
						// successful open.
						if(bStopCont == true || bSocketNeuOpen == true)
						{
							bSocketNeuOpen = false;
							// No query is sent while a COM telegram is half received, since the
							// reply would arrive on the same socket; the request is kept for later
							// passes and dropped after more than 25 deferrals.
							if(iLesePointer == 0)
							{
								bStopCont = false;
								iCount = 0;
								bool bAnswer;
								bAnswer = SendDataSocket("VERSION", enumSendCommand.Versionsabfrage, ref str_sendFrage292);
								if(bAnswer == false)
								{
									WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION"));
									str_nova292Version = rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION");
									bErrorNoData292 = true;
								}
								else str_nova292Version = str_sendFrage292;
								TimeTCPopenWrite = System.DateTime.Now;
								// Progress code 1 is showStatus292, which displays
								// str_nova292Version.
								worker.ReportProgress(1, str_nova292Version);
							}
							else
							{
								WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOSEND_VERSION"));
								iCount ++;
								diff = DateTime.Now.Subtract(TimeTCPopenWrite);
								if(iCount > 25 || diff.Seconds > 5)
								{
									bStopCont = false;
									iCount = 0;
									TimeTCPopenWrite = System.DateTime.Now;
								}
							}
						}
						if(bTCP_Senden)
						{
							TimeTCPopenWrite = System.DateTime.Now;
							bTCP_Senden = false;
							// The LIVE query is skipped while COM data arrived within the last 30
							// seconds.
							diffComIn = DateTime.Now.Subtract(TimeComDataIn);
							// entspricht 30 Sekunden
							if(diffComIn.TotalSeconds > 30)
							{
								WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOINPUT_COM"));
								string str_sendFrage10 = null;
								bool bAnswer;
								bAnswer = SendDataSocket("LIVE", enumSendCommand.Livetest, ref str_sendFrage10);
								if(bAnswer == false)
								{
									WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION"));
									str_nova292Version = rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION");
									bErrorNoData292 = true;
								}
							}
						}
					}
					else
					{
						// entspricht 100 mSek
						TimenowForCompare = DateTime.Now;
						do
						{
							Thread.Sleep(25);
							diff = DateTime.Now.Subtract(TimenowForCompare);
						}
						while(diff.Milliseconds < 100);
					} // Timeout
					if(vport.Created)
					{
						// The result is treated as the COM-open state and stored in the shared
						// bIsOpenCom field.
						bIsOpenCom = vport.PortStatus(true, 25);
						if(!bSocketIsOpen)
						{
							TimenowForCompare = DateTime.Now;
							do
							{
								Thread.Sleep(25);
								diff = DateTime.Now.Subtract(TimenowForCompare);
							}
							while(diff.TotalMilliseconds < 200);
						}
					}
					else
					{
						bIsOpenCom = false;
					}
					// Acts only on a change of the COM state.
					if(bIsOpenCom_old != bIsOpenCom)
					{
						if(bIsOpenCom)
						{
							WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_OPEN"));
							worker.ReportProgress((int)enumDefineMessage.shownormalText,
								rm.GetString("IDS_TXT_OPEN_COM"));
							worker.ReportProgress((int)enumDefineMessage.COMPortIsOpen,
								rm.GetString("IDS_TXT_OPEN"));
							TimeComDataIn = System.DateTime.Now;
							try
							{
								if(!bSocketIsOpen)
								{
									// A client opening the COM port requests a socket open later
									// in this pass.
									bSocketOpenIntern = true;
								}
								TimeTCPopenWrite = System.DateTime.Now;
							}
							catch(System.Net.Sockets.SocketException ex2)
							{
								// Bei einer Windows-Anwendung mit Option /EMBEDDING ist eine
								// MessageBox nicht möglich
								WriteLogFile(ex2.Message.ToString());
								bErrorNoData292 = true;
							}
							catch(Exception eAdd)
							{
								string strException;
								strException = string.Format("{0} {1}",
									eAdd.ToString(),
									rm.GetString("IDS_ERROR_OPENTCP_TITLE"));
								WriteLogFile(strException);
							}
						}
						if(!bIsOpenCom)
						{
							WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_CLOSE"));
							TimenowForCompare = DateTime.Now;
							bTCP_OpenWait = false;
							bSocketOpenIntern = false;
							worker.ReportProgress((int)enumDefineMessage.COMPortIsClose,
									rm.GetString("IDS_TXT_CLOSE"));
							// The port is disposed and, after a pause, recreated by
							// initFransonVPort; an open socket is closed as well, through the UI
							// thread.
							vport.Dispose();
							// warten weil am ComPort einen Reset gemacht werden dadurch
							// wird immer wieder neu geschrieben ob der Port inaktiv ist.
							TimenowForCompare = DateTime.Now;
							do
							{
								Thread.Sleep(100);
								diff = DateTime.Now.Subtract(TimenowForCompare);
							}
							while(diff.Milliseconds < 750);
							initFransonVPort();

							if(bSocketIsOpen)
							{
								worker.ReportProgress((int)enumDefineMessage.SocketClose, "TCP Close");
							}
						}
						bIsOpenCom_old = bIsOpenCom;
					}
					// COM data is read only when both sides are up and no error is pending.
					if(bIsOpenCom && !bErrorNoData292  && bSocketIsOpen  )
					{
						string strGelesen = null;
						int iCountInput = 0;
						int iMaxInput = 10;
						do
						{
							try
							{
								iCountInput ++;
								// A second read follows only when the first one threw.
								strGelesen = vport.DataFromPort(0, iMaxInput);
							}
							catch(System.Net.Sockets.SocketException ex2)
							{
								// Bei einer Windows-Anwendung mit Option /EMBEDDING ist eine
								// MessageBox nicht möglich
								WriteLogFile(ex2.Message.ToString());
								bErrorNoData292 = true;
							}
							catch(Exception ex)
							{
								// An exception on the first read is tolerated; on the second the
								// port status decides between a full COM close, the same sequence
								// as above, and logging a read error.
								iCountInput ++;
								if(iCountInput > 1)
								{
									WriteLogFile(ex.Message.ToString());
									// Das ganze wird nochmals probiert, weil auch bei einem Reset am
									// Serielen-Port eine Exception abgefangen wird
									bIsOpenCom = vport.PortStatus(true, 25);
									// Es muss ein Kommunikations-Problem sein, Comport wird geschlossen
									if(!bIsOpenCom)
									{
										TimenowForCompare = DateTime.Now;
										bTCP_OpenWait = false;
										bSocketOpenIntern = false;
										worker.ReportProgress((int)enumDefineMessage.COMPortIsClose,
												rm.GetString("IDS_TXT_CLOSE"));
										vport.Dispose();
										TimenowForCompare = DateTime.Now;
										do
										{
											Thread.Sleep(100);
											diff = DateTime.Now.Subtract(TimenowForCompare);
										}
										while(diff.Milliseconds < 750);
										initFransonVPort();

										if(bSocketIsOpen)
										{
											worker.ReportProgress((int)enumDefineMessage.SocketClose, "TCP Close");
										}
										bIsOpenCom_old = bIsOpenCom;
										WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_CLOSE"));
									}
									else
									{
										WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_READ_ERROR"));
										string strException;
										strException = string.Format("{0} {1}\r\n",
											ex.ToString(),
											rm.GetString("IDS_ERROR_OPENTCP_TITLE"));
										WriteLogFile(strException);
									}
								}
								TimenowForCompare = DateTime.Now;
								do
								{
									diff = DateTime.Now.Subtract(TimenowForCompare);
									Thread.Sleep(25);
								} while(diff.Milliseconds < 100);
								// After an error parsing restarts at offset 8 and the next read
								// uses a limit of 1.
								strGelesen = null;
								iNextTestByte = 8;
								iMaxInput = 1;
							}
							// lesen bis Ende strGelesen == null || strGelesen.Length < 1
						} while(iCountInput < 2 && (strGelesen == null && bIsOpenCom)) ;
						// Echooff ES
						if((strGelesen != null) &&
							strGelesen.Length > 0)
						{
							// A '?\n' from the client is answered with a fixed identification
							// string instead of being forwarded.
							if(strGelesen.CompareTo("?\n") == 0)
							{
								vport.DataToPort("Talnodor VPort");
							}
							else
							{
								Trace.Write("loop --> Data in \r\n");
								TimeComDataIn = DateTime.Now;
								int iRetSendData = 0;
								bool	bTest;
								if(bSocketIsOpen)
								{
									iRetSendData = 0;
									// iRetSendData is nonzero when the telegram could not be sent
									// or got no reply in time, which closes the socket below.
									bTest = ZerlegUndSendData(strGelesen, ref iRetSendData);
								}
								else
								{
									bar_VonCom.Initialize();
									bTest = false;
									iNextTestByte = 8;
								}
								if(iRetSendData != 0)
								{
									bErrorNoData292 = true;
								}
								if(bTest)
								{
									Trace.Write("loop --> Data send \r\n");
									bar_VonCom.Initialize();
									iNextTestByte = 8;
								}
								else
								{
									Trace.Write("loop --> Data NOT send \r\n", strGelesen);
									TimeSpan diffNewInput;
									// A partial telegram older than 500 ms, counted from its first
									// byte, is discarded and logged, with a hex dump in trace
									// mode.
									diffNewInput = DateTime.Now.Subtract(TimeNewInput);
									// Frage geht nicht korrekt bei Zeit über 500
									if(diffNewInput.TotalMilliseconds > 500 &&
										iLesePointer > 0)
									{
										Trace.Write("loop --> Data CLEAR \r\n");
										WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_ERROR_COM_INBUFFER"));
										if(bDatenTrace)
										{
											int jj;
											string str_sendFrage = "";
											for(jj = 0; jj < bar_VonCom.Length; jj++)
											{
												str_sendFrage = str_sendFrage + " " + bar_VonCom[jj].ToString("X02");
											}
											WriteLogFile(str_sendFrage);
										}
										iLesePointer = 0;
										iNextTestByte = 8;
										strGelesen = string.Empty;
										bar_VonCom.Initialize();
									}
								}
							}
						}
					}
					// Error path: the socket is closed through the UI thread, the worker pauses
					// and then marks it closed; with auto reconnect a wait and a new open are
					// scheduled, otherwise only a message is shown.
					if(bErrorNoData292)
					{
						WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NO_DATA_292"));
						if(bSocketIsOpen)
						{
							worker.ReportProgress((int)enumDefineMessage.SocketClose, "TCP Close");
							TimenowForCompare = DateTime.Now;
							do
							{
								Thread.Sleep(100);
								diff = DateTime.Now.Subtract(TimenowForCompare);
							}
							while(diff.Milliseconds < 500);
							bSocketIsOpen = false;
						}
						// weiterhin TCP Neuverbinden - wenn AUTO-Option aktiv
						if(bTCP_Auto)
						{
							bTCP_OpenWait = true;
							bSocketOpenIntern = true;
						}
						else
						{
							// ggf einmalig Anzeige Datensyncro-Fehler
							worker.ReportProgress((int)enumDefineMessage.shownormalText,
								rm.GetString("IDS_ERROR_TCPIP"));
						}
						bErrorNoData292 = false;
					}

					// Verbindung aufbauen wenn am Anfang nicht geklappt
					if(bSocketHandOpen && !bSocketOpenIntern && bSocketIsOpen == false)
					{
						// After the Open button, a closed socket is reopened on every pass until
						// an open succeeds or Close is pressed.
						bSocketOpenIntern = true;
					}
					// A pending Close cancels any reconnect wait on this pass.
					if(bSocketHandClose)
					{
						bTCP_OpenWait = false;
						bSocketHandOpen = false;
					}
					// Reconnect wait of iTCP_Sleep seconds: shows the elapsed whole seconds
					// whenever that value changes, stops early on Close, and keeps reading the COM
					// port in the meantime.
					if(bTCP_OpenWait)
					{
						if(bDatenTrace)
						{
							WriteLogFile("Warteschleife für Wiederöffnung der Verbindung");
						}
						// Lets the Close button act on the socket during the wait, since it checks
						// bTCPconnecting.
						if(novaVPSock != null) novaVPSock.bTCPconnecting = true;
						TimenowForCompare = DateTime.Now;
						int iSecAdd=0;
						do
						{
							diff = DateTime.Now.Subtract(TimenowForCompare);
							Thread.Sleep(0);
							if(diff.Seconds != iSecAdd)
							{
								ulong	iSecwait;
								iSecwait = (ulong) diff.TotalSeconds;
								string strMess = string.Format("{0} {1}\r\n",
													rm.GetString("IDS_MESSAGE_WARTE"),
													iSecwait.ToString()	);
								worker.ReportProgress((int)enumDefineMessage.shownormalText, strMess);
								iSecAdd = diff.Seconds;
							}
							// als bei Clear Port rest am INPUT
							if(bSocketHandClose) break;

							if(vport != null)
							{
								try
								{
									bool bIsOpenComWait;
									bIsOpenComWait = vport.PortStatus(true, 100);
									if(bIsOpenComWait)
									{
										vport.DataFromPort(0, 10);
									}
								}
								catch(System.Net.Sockets.SocketException ex2)
								{
									// Bei einer Windows-Anwendung mit Option /EMBEDDING ist eine
									// MessageBox nicht möglich
									WriteLogFile(ex2.Message.ToString());
									bErrorNoData292 = true;
								}
								catch(Exception ex)
								{
									WriteLogFile(ex.Message.ToString());
									bErrorNoData292 = true;
								}
							}
						}
						while(diff.TotalSeconds  < iTCP_Sleep);
						TimeTCPopenWrite = System.DateTime.Now;
						bTCP_OpenWait = false;
					}

					// Consumes the Close request: clears the open flags and has the UI thread
					// close the socket and reset the buttons.
					if(bSocketHandClose)
					{
						bSocketHandOpen = false;
						bSocketHandClose = false;
						bSocketOpenIntern = false;
						worker.ReportProgress((int)enumDefineMessage.shownormalText, "");
						worker.ReportProgress((int)enumDefineMessage.SocketClose, "TCP Close");
					}

					if(bSocketOpenIntern)
					{
						int ii;
						int iSocketConnect = 0;
						string str=null;
						// Counts attempts since the last success; with unlimited retries
						// (iTCP_Repeat 0) the error box is requested after 100 failures, and only
						// if threadShowMessage does not exist yet.
						iTCP_OpenTry ++;
						if(iTCP_Repeat == 0 && iTCP_OpenTry > MAX_ANZAHL_SOCKET_OPEN)
						{
							// ggf einmalig Anzeige Datensyncro-Fehler
							if(threadShowMessage == null)
							{
								worker.ReportProgress((int)enumDefineMessage.SocketRepOpenError, "OPEN Error");
							}
						}
						if(novaVPSock == null) novaVPSock = new novaVPortSocket();
						string str_message;
						str_message = string.Format("{0} {1}\r\n",
													rm.GetString("IDS_MESSAGE_OPEN_TCP"),
													iTCP_OpenTry.ToString()	);
						worker.ReportProgress((int)enumDefineMessage.StatusTCP_Open, "TCP Open");
						worker.ReportProgress((int)enumDefineMessage.shownormalText, str_message);
						if(bDatenTrace)
						{
							WriteLogFile("Socket versuchen zu öffnen");
							WriteLogFile(str_message);
						}
						// A nonzero result means the open failed; str then holds the reason, which
						// is logged and shown.
						ii = novaVPSock.VPortOpenSocket(ip_IPAdress, iPort, ref iSocketConnect, ref str );
						if(ii !=0)
						{
							worker.ReportProgress((int)enumDefineMessage.StatusTCP_Close, "TCP Close");
							if(novaVPSock.bIsTCPconnect)	novaVPSock.VPortCloseDirekt();
							str = string.Format("{0} {1}\r\n{2}",
													rm.GetString("IDS_ERROR_OPENTCP_MESSAGE"),
													ip_IPAdress.ToString(),
													str	);
							WriteLogFile("NEW LINE");
							WriteLogFile(str);
							worker.ReportProgress((int)enumDefineMessage.shownormalText, str);
							// Pauses 2 seconds after each failure before the next pass.
							Thread.Sleep(2000);
							bSocketIsOpen = false;
							if(bTCP_Auto)
							{
								bTCP_OpenWait = true;
								bSocketOpenIntern = true;
							}
							else
							{
								bSocketOpenIntern = false;
							}
							if(bTCP_Auto)
							{
								// With a limit, e.g. iTCP_Repeat 3, the fourth failure stops
								// automatic reconnecting.
								if(iTCP_Repeat > 0 &&
									iTCP_OpenTry > iTCP_Repeat)
								{
									bTCP_OpenWait = false;
									bSocketOpenIntern = false;
									if(threadShowMessage == null)
									{
										// ggf einmalig Anzeige Datensyncro-Fehler
										worker.ReportProgress((int)enumDefineMessage.SocketRepOpenError, "OPEN Error");
										worker.ReportProgress((int)enumDefineMessage.SocketClose, "TCP Close");
									}
								}
							}
						}
						else
						{
							worker.ReportProgress((int)enumDefineMessage.StatusTCP_Open, "TCP Open");
							worker.ReportProgress((int)enumDefineMessage.shownormalText,
								rm.GetString("IDS_MESSAGE_OPEN_TCP"));
							worker.ReportProgress((int)enumDefineMessage.SocketIsOpen, "TCP Open");
							if(!bTCP_Auto)
							{
								worker.ReportProgress((int)enumDefineMessage.ButtonOpen, "TCP Close");
							}
							WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_ISOPEN"));
							TimeTCPIPopen = System.DateTime.Now;
							// From here the keep-alive schedule restarts at step 0 and
							// bSocketNeuOpen triggers the first VERSION query.
							bSocketIsOpen = true;
							bSocketOpenIntern = false;
							bTCP_OpenWait = false;
							bSocketNeuOpen = true;
							iTCP_OpenTry = 0;
							iTCP_open_count = 0;
						}
					}
				} // try
				catch(System.Net.Sockets.SocketException ex2)
				{
					// Bei einer Windows-Anwendung mit Option /EMBEDDING ist eine
					// MessageBox nicht möglich
					WriteLogFile(ex2.Message.ToString());
					bErrorNoData292 = true;
					WorkEvent.Cancel = false;
				}
				catch(Exception ex)
				{
					// Other exceptions show a box from the worker thread and the loop goes on.
					MessageBox.Show(ex.ToString());
				}
				// BackgroundWorker-Check
				if(worker.CancellationPending == true)
				{
					// Cancellation is checked once per pass; the close menu calls CancelAsync.
					WriteLogFile("WorkEvent Cancellation\n");
					WorkEvent.Cancel = true;
				}
			} while(WorkEvent.Cancel != true); // **********************************************

			WriteLogFile("WorkEvent Cancel\n");
			return(-1);
		}
		// **********************************************

		private void UpdateStatus292()
		{
			try
			{
				// Shows the version reply line by line, leaving out empty lines and lines starting
				// with 'Bad telegram' or 'Telegram error'.
				if(str_nova292Version != null)
				{
					textBoxStatus292.ResetText();
					Regex regex = new Regex("\n");
					string[] blankline = regex.Split(str_nova292Version);
					for(int ii=0; ii< blankline.Length; ii++)
					{
						if(!blankline[ii].StartsWith("Bad telegram") &&
							!blankline[ii].StartsWith("Telegram error") &&
							blankline[ii].Length != 0)
						{
							textBoxStatus292.AppendText(blankline[ii]);
							textBoxStatus292.AppendText("\r\n");
						}
					}
					textBoxStatus292.Update();
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}

		/// <summary>
		/// Click on the notify-menu
		/// </summary>
		private void notifyIconApp_DoubleClick(Object Sender, EventArgs e)
		{
			// Double-click toggles between the tray-only state and a visible window of 550 by 665.
			if(WindowState == FormWindowState.Minimized)
			{
				this.Size = new Size(550, 665);
				WindowState = FormWindowState.Normal;
				this.Visible = true;
				this.Activate();
			}
			else
			{
				this.Visible = false;
				WindowState = FormWindowState.Minimized;
			}
		}
		/// <summary>
		/// Menue close entry
		/// </summary>
		private void menuCloseApp_Click(Object Sender, EventArgs e)
		{
			// Refuses to quit while the socket or a COM client is open and shows a notice from its
			// own thread instead.
			if(bSocketIsOpen || bIsOpenCom)
			{
				// Start w/ novaVPortShowMessage

				if(threadShowMessage == null)
				{
					threadShowMessage=new novaVPortShowMessage();
				}
				threadShowMessage.strProblemTitle   = rm.GetString("IDS_OPEN_PORT_TITLE");
				threadShowMessage.strProblemMessage = rm.GetString("IDS_OPEN_PORT_MESSAGE");
				Thread ShowproblemThread =	new Thread(new ThreadStart(threadShowMessage.ZeigMeldung));
				ShowproblemThread.Start();
				bAppClosing = false;
				return;
			}
			else bAppClosing = true;
			// Stops the worker loop; Close then goes through Dispose, which disposes because
			// bAppClosing is set.
			backgroundWatchCom.CancelAsync();
			if (bAppClosing)
			{
				WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_PRG_STOP"));
				this.Close();
			}
		}

		/// <summary>
		/// Fenster wird beim Minimieren im Tray versteckt
		/// </summary>
		private void Form_Resize(object sender, EventArgs e)
		{
			if(WindowState == FormWindowState.Minimized)
			{
				this.Visible = false;
			}
		}

		private void buttonOpenTCP_Click(object sender, EventArgs e)
		{
			// Only sets flags and buttons; the worker opens the socket on its next pass.
			bSocketHandOpen = true;
			bSocketHandClose = false;
			textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_OPEN_TCP");
			textBoxStatus292.Update();
			buttonOpenTCP.Enabled = false;
			buttonCloseTCP.Enabled = true;
		}

		private void buttonCloseTCP_Click(object sender, EventArgs e)
		{
			// Sets the flag the worker consumes: between two of its passes it has the socket
			// closed (SocketClose), so the socket is never closed under a send or an open of the
			// worker.
			bSocketHandClose = true;
			bSocketHandOpen = false;
			buttonCloseTCP.Enabled =false;
		}

		private void novaVPortStatus_Load(object sender, EventArgs e)
		{
			VorbereiteStart();
		}


	/// <summary>
	/// Appends one line, stamped with the current culture's full date and time pattern, to
	/// strLogFileName and rotates by size. A plain log over 102400 bytes becomes the .bak file,
	/// replacing the old one. In trace mode, above 150 times that size the name switches to
	/// LogFileNovaVPort_&lt;COM&gt;_File&lt;n&gt;.txt, n cycling 1 to iTraceFileAnz, and an
	/// existing file of that name is deleted so it starts empty. Returns true after an append and
	/// false on any exception.
	/// </summary>
	public static bool WriteLogFile(string strWriteString)
	{
		if(!bAppLogbuch) return (true);
		if(strLogFileName == null) return (true);
		string strWriteFile;
		// 'NEW LINE' is a marker that writes an empty line instead of a stamped entry.
		if(string.Equals(strWriteString, "NEW LINE"))
		{
			strWriteFile = "\r\n";
		}
		else
		{
			string strTimeInfo;
			strTimeInfo = CultureInfo.CurrentCulture.ToString();
			DateTimeFormatInfo TFormat = new CultureInfo(strTimeInfo, true).DateTimeFormat;
			DateTime datum = DateTime.Now;

			strTimeInfo = datum.ToString("F", TFormat);
			strWriteFile = string.Format("{0} -> {1}", strTimeInfo, strWriteString);
		}
		try
		{
			if(System.IO.File.Exists(strLogFileName))
			{
				System.IO.StreamWriter sw = System.IO.File.AppendText(strLogFileName);
				// Write Lock-entry zum Log-File...
				sw.WriteLine(strWriteFile);
				sw.Close();

				// Wenn LogFile zu groß wird, altes  Logfile.bak löschen
				// dann logfile.log zu logfile.bak umbenennen
				// bei Trace file anders....
				System.IO.FileInfo fileSize;
				fileSize = new System.IO.FileInfo(strLogFileName);
				if(bDatenTrace)
				{
					if(fileSize.Length > iLogFileLength * 150)
					{
						// eine Zeil kommt Ungefähr 40-120 Bytes
						iTraceFileCount++;
						// With iTraceFileAnz 2 the names go _File1, _File2, _File1 and so on.
						if(iTraceFileCount > iTraceFileAnz) iTraceFileCount = 1;
						strLogFileName = string.Format(
											"{0}\\LogFileNovaVPort_{1}_File{2}.txt",
											strExePath, iComPort, iTraceFileCount);
						if(System.IO.File.Exists(strLogFileName))
						{
							System.IO.File.Delete(strLogFileName);
						}
					}
				}
				else if(fileSize.Length > iLogFileLength)
				{
					if(System.IO.File.Exists(strLogFileName_Bak))
					{
						System.IO.File.Delete(strLogFileName_Bak);
					}
					fileSize.MoveTo(strLogFileName_Bak);
				}
				return(true);
			}
			else
			{
				// A new file starts with a header line before the first entry.
				System.IO.StreamWriter sw = System.IO.File.CreateText(strLogFileName);
				// We start writing to the file...
				sw.WriteLine("This is a NovaVPort Log File");
				sw.WriteLine(strWriteFile);
				sw.Close();
			}
		}
		catch (Exception e)
		{
			e.ToString();
			return(false);
		}
		return (false);
	}
		/// <summary>
		/// Checks a controller reply against the sent telegram. Byte 1 of the reply must equal byte
		/// 4 of the request; otherwise both are hex-logged, pending socket data is read off and
		/// false returned. Then, from offset 5 in steps of 5, the header bits under mask 0x4F must
		/// count 1, 2, 3 and on, wrapping after 63 to 0, until a header with both top bits set ends
		/// the check: 0x01 at 5, 0x02 at 10 and 0xC0 at 15 pass.
		/// </summary>
		private static bool CheckAntwortFormat(byte[] bar_Von292Buffer, byte[] sendData292)
		{
			int ii = 1; // first reply in TP70-SIM 1-Echo //2-First-Answer
			int iDataStart = 5;
			bool bFound = false;
			bool bRetvalue =true;

			if(sendData292[4] != bar_Von292Buffer[1])
			{
				WriteLogFile("ERROR input from nova292 wrong AnswerType");
				int jj;
				string str_sendFrage = "sendData: ";
				for(jj=0; jj < sendData292.Length; jj++)
				{
					str_sendFrage += string.Format("{0:X2} ",sendData292[jj]);
				}
				WriteLogFile(str_sendFrage);

				str_sendFrage = "Von292: ";
				for(jj=0; jj < 40; jj++)
				{
					str_sendFrage += string.Format("{0:X2} ",bar_Von292Buffer[jj]);
				}
				WriteLogFile(str_sendFrage);
				// Clear all pending data from 292
				str_sendFrage = "";
				int iCountInput;
				do
				{
					// Reads until the socket returns nothing, so the next attempt in
					// SendDataSocket(byte[]) does not pick up an earlier reply.
					iCountInput = novaVPSock.VPortRead(ref bar_Von292Buffer, ref str_sendFrage);
					if(iCountInput > 0)
					{
						for(jj=0; jj < 25; jj++)
						{
							str_sendFrage +=string.Format("{0:X2} ",bar_Von292Buffer[jj]);
						}
						WriteLogFile("Clear In Buffer nova292\r\n");
					}
				} while(iCountInput > 0);
				return(false);
			}

			do
			{
				int iEindeutig = bar_Von292Buffer[iDataStart] & 0xC0;
				// Zielpunktdaten oder Datenanforderung
				if(iEindeutig == 0xC0)
				{
					bFound = true;
					bRetvalue = true;
				}
				else
				{
					int iCHR = bar_Von292Buffer[iDataStart] & 0x4F;
					if(iCHR != ii) bRetvalue = false;
					iDataStart +=5;
					ii ++;
					if(ii >= 64) ii = 0;

				}
			} while(iDataStart < bar_Von292Buffer.Length &&
					!bFound);
			if(!bRetvalue) WriteLogFile("ERROR input from nova292 wrong Delemiter/Terminator");


			return(bRetvalue);
		}

		private void novaVPortStatus_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			// Looks for the help file under the install path followed by the two-letter culture
			// name, then under a relative en folder, and opens topic 1003000; if neither exists a
			// message names the last path tried.
			string strHilfeTopic;
			strHilfeTopic = HELP_FILE;
			string strChangeLanguageHelp;
			strChangeLanguageHelp = CultureInfo.CurrentCulture.ToString();
			strChangeLanguageHelp = strChangeLanguageHelp.Substring(0, 2);
			novaVPortReg vPortReg;
			string strFilePathInstall;
			vPortReg = new novaVPortReg();
			strFilePathInstall = vPortReg.ReadInstPath();
			string strHilfeFile;
			strHilfeFile = strFilePathInstall+strChangeLanguageHelp+"\\"+strHilfeTopic;
			if(File.Exists(strHilfeFile))
			{
				System.Windows.Forms.Help.ShowHelp(this,
												strHilfeFile,
												HelpNavigator.TopicId,
												HID_NOVANET292_VPORTSTATUS.ToString() );
			}
			else
			{
				// Try start with "en.ch.."
				strHilfeFile = "en\\"+strHilfeTopic;
				if(File.Exists(strHilfeFile))
				{
					System.Windows.Forms.Help.ShowHelp(this,
													strHilfeFile,
													HelpNavigator.TopicId,
													HID_NOVANET292_VPORTSTATUS.ToString() );
				}
				else
				{
					MessageBox.Show("No Helpfile found\r\n"+strHilfeFile, "Foult Install", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

		}

		private void SetDefaultUICulture()
		{
			// Collects the names of subfolders of the program folder that parse as culture names,
			// skipping 'data'. If none equals the two-letter prefix of the current UI culture,
			// e.g. 'de' for 'de-DE', the UI culture is set to English. Folder names are compared
			// whole and in lower case, so a folder 'de-at' does not match 'de'.
			ArrayList DatenCulturInfo = new ArrayList();

			string appInstPath;
			// Sprachen aus den Unterverzeichnissen der Anwendung auslesen
			appInstPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			string[] arrayLang;
			arrayLang = Directory.GetDirectories(appInstPath);
			// Current Language
			CultureInfo	CurrLanguage	= System.Threading.Thread.CurrentThread.CurrentUICulture;
			string CurrLanguageS = CurrLanguage.Name.ToLower();
			for(int ii=0; ii < arrayLang.GetLength(0); ii++)
			{
				string strlName = arrayLang[ii];
				strlName = System.IO.Path.GetFileName(strlName).ToLower();
				if(strlName == "data") continue;
                try
				{
					CurrLanguage =	new System.Globalization.CultureInfo(strlName);
				}
				catch (Exception )
				{
					continue;
				}
				DatenCulturInfo.Add(strlName);
			}

			// Defaultsprache Englisch setzen, wenn die aktuelle Sprache nicht vorhanden ist
			int iEng;
			iEng = -1;
			CurrLanguageS = CurrLanguageS.Substring(0, 2);
			for(int ii=0; ii< DatenCulturInfo.Count;ii++)
			{
				if(CurrLanguageS == (string)DatenCulturInfo[ii])
				{
					iEng = ii;
					break;
				}
			}
			if(iEng < 0)
			{
				//Set Default English
				CurrLanguage = new CultureInfo("en");
				System.Threading.Thread.CurrentThread.CurrentUICulture = CurrLanguage;
			}
		}
	}
}
