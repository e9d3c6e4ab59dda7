/*
 * Bridges a SerialNET virtual COM port to a networked controller through an FCom.CFComIPOpen
 * connection, and runs as a tray form. On Load, VorbereiteStart reads the port configurations from
 * the registry and picks one from the command line or a selection dialog. It then creates the
 * virtual port, prepares the log file and starts a BackgroundWorker that runs WatchVirtCom. That
 * loop polls whether local software has the port open and reads incoming bytes. ZerlegUndSendData
 * assembles the bytes into telegrams, and SendTCPIP forwards each telegram and writes the checked
 * answer back to the port. The loop also schedules VERSION/LIVE queries and asks the UI thread
 * through ReportProgress codes to open, close or reopen TCP, because those methods update
 * controls. Connection, port, receive buffer, read pointer and open flags are static fields shared
 * by both threads.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Resources;
using System.Security.Permissions;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.ComponentModel.Design;
using System.Security;
using Microsoft.Win32;
using System.Net.Security;
using System.Net.Sockets;
using System.Text.RegularExpressions;



using SerialNET;
using novaNet292Konfig;
using novaVportRegistry;


namespace novaVPort
{
    

    /// <summary>
    /// Summary form novaBasisStatus.
    /// </summary>
    public class novaVPortStatus : System.Windows.Forms.Form
    {

        // Online-Hilfe, Help-Ressourcen und Nummern für prod-Seiten
        private const int HID_NOVANET292_VPORTAUSWAHL    = 1002000;
        /// <summary>
        /// Topic id passed to Help.ShowHelp by novaVPortStatus_HelpRequested for this status
        /// window.
        /// </summary>
        private const int HID_NOVANET292_VPORTSTATUS     = 1003000;
        private const int HID_NOVANET292_HARDWARE        = 1004000;
        private const int HID_NOVANET292_KONFIG          = 1005000;
        // -------------------------------------------------------------

        const string NOVA292_BENUTZER = "root";
        /// <summary>
        /// Credentials assigned to every new connection object in OpenTCPIP and TCP_Open before
        /// FTP_ConnectOpen is called.
        /// </summary>
        const string NOVA292_PASSWORT = "YOUR_DEVICE_PASSWORD";

        /// <summary>
        /// Relative path placed under a two-letter culture folder, so the help lookup tries for
        /// example de\doc\novaNet292.chm and then en\doc\novaNet292.chm.
        /// </summary>
        private const string HELP_FILE = "doc\\novaNet292.chm";

        /// <summary>
        /// Created lazily by TCP_OpenRepeat after 100 failed reconnect attempts. Its ZeigMeldung
        /// runs on a separate thread, and a new thread is started only while its bMessageIsShow
        /// flag is false.
        /// </summary>
        static private novaVPortShowMessage threadShowMessage=null;

        /// <summary>
        /// Appended to the localized window title in VorbereiteStart.
        /// </summary>
        const string APP_SHOW_VERSION = "1.2";

      

        private System.Windows.Forms.TextBox textBoxCom;
        private System.Windows.Forms.TextBox textBoxComStatus;
        private System.Windows.Forms.TextBox textBoxTCPIP;
        private System.Windows.Forms.TextBox textBoxTcpPort;
        private System.Windows.Forms.TextBox textBoxTCPIPStatus;
        private System.Windows.Forms.TextBox textBoxStatus292;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Created in VorbereiteStart rather than in InitializeComponent. Dispose hides it before
        /// disposing the components container it is registered with.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        /// <summary>
        /// Assigned in VorbereiteStart so that the tray icon can register with it; Dispose releases
        /// it only on a real shutdown.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// Created and started at the end of VorbereiteStart. It runs WatchVirtCom until
        /// menuItem1_Click calls CancelAsync.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWatchCom;
        

        // FRANSON Objekte
        static private FCom.CFComIPOpen m_pConnection = null;

        /// <summary>
        /// The virtual COM port, shared by the UI thread and the worker loop and recreated by
        /// initFransonVPort and COM_Close. Created reports whether the port object exists, while
        /// PortStatus is used as the test whether local software currently has the port open.
        /// </summary>
        static private SerialNET.VPort vport = null;

        /// <summary>
        /// Index in bar_VonCom of the next byte that ZerlegUndSendData classifies. It starts at 8,
        /// becomes 10 for telegrams whose byte 4 is 0xF4, and goes back to 8 whenever the buffer is
        /// discarded or a telegram is sent.
        /// </summary>
        static private int iNextTestByte = 8;


        /// <summary>
        /// Number of valid bytes in bar_VonCom. The worker sends a VERSION query only while this is
        /// 0, so a status request never cuts into a telegram that is half assembled.
        /// </summary>
        static private int iLesePointer=0;

        /// <summary>
        /// Last time bytes arrived from the COM port. The LIVE test runs only when this is more
        /// than 30 seconds old, and the stale-buffer check measures against it.
        /// </summary>
        static private DateTime TimeComDataIn = System.DateTime.Now;
        static private DateTime TimeTCPIPDataIn = System.DateTime.Now;
        /// <summary>
        /// Set when a connection has opened successfully in OpenTCPIP or TCP_Open.
        /// </summary>
        static private DateTime TimeTCPIPopen = System.DateTime.Now;





        /// <summary>
        /// Written by the worker loop when the port open state changes, and read on the UI thread
        /// by Dispose, TCP_Open and TCP_OpenRepeat.
        /// </summary>
        static private bool bIsOpenCom = false;          //Ist der Com-Port offen ??
        static private bool bIsOpenTCPIP = false;     // Ist der TCPIP offen ??
        static private bool bUpdateStatus292 = false; // Update fältig für Statusanzeige 

        /// <summary>
        /// When false, WriteLogFile returns true without touching the file.
        /// </summary>
        static private bool bAppLogbuch = true;         // Ist das LogBuch aktiv?

        /// <summary>
        /// Connection settings copied from the chosen nova292RegData entry in VorbereiteStart and
        /// only read afterwards.
        /// </summary>
        private int iPort;
        private int iComPort;
        private bool bTCP_Auto;
        /// <summary>
        /// True while TCP_OpenRepeat is inside its retry loop. The worker and the ProgressChanged
        /// handler check it so that a second retry sequence is not started.
        /// </summary>
        private bool bTCP_AutoWork;
        private bool bTCP_StartAuto;  // Soll gleiche beim  Start den TCP öffnen??

        /// <summary>
        /// Retry budget for TCP_OpenRepeat. A value of 0 never increases the attempt counter, so
        /// the loop retries without limit; the UI shows the localized continue text for values of 0
        /// or less.
        /// </summary>
        private int iTCP_Repeat;
        /// <summary>
        /// Number of roughly one-second waits before each reconnect attempt; 0 skips the waiting
        /// entirely.
        /// </summary>
        private int iTCP_Sleep;




        private System.Net.IPAddress ip_IPAdress;
        /// <summary>
        /// Controller text shown by UpdateStatus292. VERSION answers fill it, and a failed query
        /// replaces it with the localized no-answer message.
        /// </summary>
        private static string  str_nova292Version;
        /// <summary>
        /// Raw answer stored by SendTCPIPstr for warteAufAntwort requests.
        /// </summary>
        private static string strAntwortFrage292;

        /// <summary>
        /// Guards Dispose: while false, a dispose request only hides the window to the tray. It is
        /// set by the tray menu and by the startup failure paths.
        /// </summary>
        private bool bAppClosing;


        /// <summary>
        /// Message codes the worker passes as ProgressPercentage.
        /// backgroundWatchCom_ProgressChanged switches on them on the UI thread, so the values only
        /// need to be distinct.
        /// </summary>
        private enum enumDefineMessage
        {
            showStatus292 = 1,
            shownormalText,
            COMPortIsOpen = 10,
            COMPortIsClose = 20,
            TCPPortIsOpen = 30,
            TCPPortIsClose = 40,
            TCPOpenPort = 50,
            TCPClosePort = 51,
            TCPPortRepOpen = 55
        }

        /// <summary>
        /// Receive buffer for COM bytes waiting to be assembled into a telegram, allocated with
        /// 2048 bytes in initFransonVPort. ZerlegUndSendData starts filling it again at index 0
        /// when data would pass 1000 bytes.
        /// </summary>
        static private byte[] bar_VonCom;

        // LogBuchInfos
        static public string strLogFileName;
        /// <summary>
        /// Rotation target: once the log grows past iLogFileLength, any old .bak file is deleted
        /// and the log file is moved here.
        /// </summary>
        static public string strLogFileName_Bak;
        static public int iLogFileLength;

        /// <summary>
        /// Filled together with the same-named fields of threadShowMessage just before the message
        /// thread starts.
        /// </summary>
        public static string strProblemTitle = null;
        public static string strProblemMessage = null;
        



        private System.Windows.Forms.TextBox textBoxTCP_Sleep;
        private System.Windows.Forms.TextBox textBoxTCP_Repeat;


        private System.Windows.Forms.GroupBox Verbindung;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxTCPAutoVerbind;
        private System.Windows.Forms.Label labelTCP_Repeat;
        private System.Windows.Forms.Label labelTCP_Sleep;
        private System.Windows.Forms.Button buttonOpenTCP;
        private System.Windows.Forms.Button buttonCloseTCP;
        private System.Windows.Forms.GroupBox groupBox2;
        private Label label4;
        /// <summary>
        /// Localized string source, created in the constructor after SetDefaultUICulture so that
        /// lookups use the UI culture chosen there.
        /// </summary>
        private ResourceManager rm;

        /// <summary>
        /// Selects how SendTCPIPstr treats the answer. NurSenden sends without reading, EYTelegramm
        /// makes the answer text go back to the COM port, and the remaining values validate or
        /// store the answer.
        /// </summary>
        private enum enumSendCommand
        { 
            NurSenden,
            EYTelegramm,
            Livetest,
            Versionsabfrage,
            CloseConnnect,
            warteAufAntwort
        }
        

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated layout: creates the read-only status boxes, labels and group boxes,
        /// applies localized positions and texts from the form resources, wires the Open/Close
        /// clicks, Load and HelpRequested, and starts the form minimized and out of the taskbar.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(novaVPortStatus));
			this.textBoxCom = new System.Windows.Forms.TextBox();
			this.textBoxTCPIP = new System.Windows.Forms.TextBox();
			this.textBoxComStatus = new System.Windows.Forms.TextBox();
			this.textBoxTCPIPStatus = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxTcpPort = new System.Windows.Forms.TextBox();
			this.textBoxStatus292 = new System.Windows.Forms.TextBox();
			this.buttonOpenTCP = new System.Windows.Forms.Button();
			this.buttonCloseTCP = new System.Windows.Forms.Button();
			this.textBoxTCP_Sleep = new System.Windows.Forms.TextBox();
			this.textBoxTCP_Repeat = new System.Windows.Forms.TextBox();
			this.labelTCP_Repeat = new System.Windows.Forms.Label();
			this.labelTCP_Sleep = new System.Windows.Forms.Label();
			this.Verbindung = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxTCPAutoVerbind = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxCom
			// 
			resources.ApplyResources(this.textBoxCom, "textBoxCom");
			this.textBoxCom.Name = "textBoxCom";
			this.textBoxCom.ReadOnly = true;
			// 
			// textBoxTCPIP
			// 
			resources.ApplyResources(this.textBoxTCPIP, "textBoxTCPIP");
			this.textBoxTCPIP.Name = "textBoxTCPIP";
			this.textBoxTCPIP.ReadOnly = true;
			// 
			// textBoxComStatus
			// 
			resources.ApplyResources(this.textBoxComStatus, "textBoxComStatus");
			this.textBoxComStatus.Name = "textBoxComStatus";
			this.textBoxComStatus.ReadOnly = true;
			// 
			// textBoxTCPIPStatus
			// 
			resources.ApplyResources(this.textBoxTCPIPStatus, "textBoxTCPIPStatus");
			this.textBoxTCPIPStatus.Name = "textBoxTCPIPStatus";
			this.textBoxTCPIPStatus.ReadOnly = true;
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
			// textBoxTcpPort
			// 
			resources.ApplyResources(this.textBoxTcpPort, "textBoxTcpPort");
			this.textBoxTcpPort.Name = "textBoxTcpPort";
			this.textBoxTcpPort.ReadOnly = true;
			// 
			// textBoxStatus292
			// 
			this.textBoxStatus292.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxStatus292, "textBoxStatus292");
			this.textBoxStatus292.Name = "textBoxStatus292";
			this.textBoxStatus292.ReadOnly = true;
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
			// Verbindung
			// 
			resources.ApplyResources(this.Verbindung, "Verbindung");
			this.Verbindung.Name = "Verbindung";
			this.Verbindung.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.textBoxTCPAutoVerbind);
			this.groupBox1.Controls.Add(this.labelTCP_Repeat);
			this.groupBox1.Controls.Add(this.labelTCP_Sleep);
			resources.ApplyResources(this.groupBox1, "groupBox1");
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
			// novaVPortStatus
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.textBoxTCP_Sleep);
			this.Controls.Add(this.textBoxTCP_Repeat);
			this.Controls.Add(this.textBoxStatus292);
			this.Controls.Add(this.textBoxTcpPort);
			this.Controls.Add(this.textBoxTCPIPStatus);
			this.Controls.Add(this.textBoxComStatus);
			this.Controls.Add(this.textBoxTCPIP);
			this.Controls.Add(this.textBoxCom);
			this.Controls.Add(this.buttonCloseTCP);
			this.Controls.Add(this.buttonOpenTCP);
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
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.novaVPortStatus_HelpRequested);
			this.Load += new System.EventHandler(this.novaVPortStatus_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// Order matters here: the UI culture is chosen first so that both the resource manager and
		/// the ApplyResources calls in InitializeComponent load the matching language.
		/// </summary>
		public novaVPortStatus()
        {
            SetDefaultUICulture();


            // Ressourcenmanager für geladenes Objekt erzeugen
            rm = new ResourceManager("novaVPort.novaVPortText", this.GetType().Assembly);

            // Für XP Windows 7
            Application.EnableVisualStyles();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // While bAppClosing is false, a dispose request only hides the window and keeps the
            // bridge running in the tray.
            if (bAppClosing==false)
            {
                Visible = false;
                WindowState= FormWindowState.Minimized;
                return;
            }


			if( disposing )
			{
                // Shutdown is refused while the COM port or the TCP link is open: the user gets a
                // warning, bAppClosing is cleared again so the next request also only hides the
                // window, and nothing is disposed.
                if ((bIsOpenTCPIP) || (bIsOpenCom))
                {
                    MessageBox.Show(rm.GetString("IDS_OPEN_PORT_MESSAGE"), 
                        rm.GetString("IDS_OPEN_PORT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    bAppClosing = false;
                    return;
                }

                // Removes the tray icon before the container is disposed, so no icon stays in the
                // notification area.
                notifyIcon1.Visible = false;

				if(components != null)
				{
					components.Dispose();
				}
				base.Dispose( disposing );

			}
		}

        
        // Main-Prozedur
		[STAThread]
		static void Main() 
		{
            try
            {
                // Any exception that escapes the message loop is shown as full text, after which
                // the process ends.
                Application.Run(new novaVPortStatus());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            // Ends the process with the worker still in its loop, as Windows does; under Mono a
            // return from Main would abort the worker, whose catch then shows the abort in a box.
            Environment.Exit(0);
        }


        /////////////////////////////////////////////////////////////////
        //
        //           THREAD Methoden
        //
        /////////////////////////////////////////////////////////////////




        // Programmstart
        void InitializeBackgroundWorker()
        {
            // For Thread Manager
            backgroundWatchCom.DoWork +=
                new DoWorkEventHandler(backgroundWatchCom_DoWork);
            // The worker runs WatchVirtCom. Its progress reports carry enumDefineMessage codes
            // that are handled on the UI thread, and all control updates from the loop go through
            // them.
            backgroundWatchCom.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(
            backgroundWatchCom_RunWorkerCompleted);
            backgroundWatchCom.ProgressChanged +=
                new ProgressChangedEventHandler(
            backgroundWatchCom_ProgressChanged);

            // To report Progress from background worker thread
            backgroundWatchCom.WorkerReportsProgress = true;

            // To enable cancellation from a UI thread
            backgroundWatchCom.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. WatchVirtCom loops until cancellation, so this handler
        /// returns only after CancelAsync.
        /// </summary>
        void backgroundWatchCom_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            WatchVirtCom(worker, e);
        }

        void backgroundWatchCom_RunWorkerCompleted(
            object sender,
            RunWorkerCompletedEventArgs e)
        {
            // An exception thrown out of WatchVirtCom arrives here as e.Error and is only
            // displayed; the worker is not started again.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                // Next, handle the case where the user canceled the
                // operation.
                // Note that due to a race condition in
                // the DoWork event handler, the Cancelled
                // flag may not have been set, even though
                // CancelAsync was called.
            }

        }

        void backgroundWatchCom_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries an enumDefineMessage code rather than a percentage, and
            // UserState carries optional text.
            int iMessage = e.ProgressPercentage;

            switch (iMessage)
            {
                // While local software holds the COM port, both manual TCP buttons are disabled,
                // so only the worker's requests open or close the link.
                case ((int)enumDefineMessage.COMPortIsOpen):
                    textBoxComStatus.Text = rm.GetString("IDS_TXT_OPEN");
                    textBoxComStatus.Update();
                    buttonCloseTCP.Enabled = false;
                    buttonOpenTCP.Enabled=false;
                    break;

                // Only the Open button is re-enabled; the Close button keeps the state set by the
                // TCP cases.
                case ((int)enumDefineMessage.COMPortIsClose):
                    textBoxComStatus.Text = rm.GetString("IDS_TXT_CLOSE");
                    textBoxComStatus.Update();
                    buttonOpenTCP.Enabled=true;
                    break;

                case (int)enumDefineMessage.TCPPortIsOpen:
                    textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_OPEN_TCP");
                    textBoxStatus292.Update();
                    buttonOpenTCP.Enabled = false;
                    buttonCloseTCP.Enabled = true;
                    break;

                case (int)enumDefineMessage.TCPPortIsClose:
                    textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_CLOSE_TCP");
                    textBoxStatus292.Update();
                    buttonOpenTCP.Enabled = true;
                    buttonCloseTCP.Enabled = false;
                    break;


                // Redraws from str_nova292Version, which the worker updated just before reporting;
                // UserState is not used here.
                case ((int)enumDefineMessage.showStatus292):
                    UpdateStatus292();
                    break;

                // Replaces the status box with the text passed as UserState.
                case ((int)enumDefineMessage.shownormalText):
                    textBoxStatus292.ResetText();
                    string Status_str = e.UserState.ToString();
                    if (Status_str != null)
                    {
                        textBoxStatus292.Text = e.UserState.ToString();
                        textBoxStatus292.Update();
                    }
                    break;

                // The TCP open itself runs here on the UI thread and blocks it. With automatic
                // reconnect configured and no retry loop already active it goes through
                // TCP_OpenRepeat; otherwise TCP_Open makes a single attempt.
                case (int)enumDefineMessage.TCPOpenPort:
                    if (bTCP_Auto && !bTCP_AutoWork)
                    {
                        TCP_OpenRepeat();
                    }
                    else
                    {
                        TCP_Open();
                    }
                    break;

                // Closes the link and resets the buttons so that a manual open is possible again.
                case (int)enumDefineMessage.TCPClosePort:
                    TCP_Close();
                    textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_CLOSE_TCP");
                    textBoxStatus292.Update();
                    buttonOpenTCP.Enabled = true;
                    buttonCloseTCP.Enabled = false;
                    break;

                // Reconnect request after a TCP fault. It is ignored when automatic reconnect is
                // off or when TCP_OpenRepeat is already running.
                case (int)enumDefineMessage.TCPPortRepOpen:
                    if (bTCP_Auto)
                    {
                        if (!bTCP_AutoWork)
                        {
                            TCP_OpenRepeat();
                        }
                    }
                    break;


            }
        }

        /// <summary>
        /// Writes the numeric progress code as text into the status box.
        /// </summary>
        void backgroundWatchCom_ProgressChanged(ProgressChangedEventArgs e)
        {
            textBoxStatus292.Text = e.ProgressPercentage.ToString();
        }



        /// <summary>
        /// Startup sequence run from Load: it builds the tray icon and menu, chooses a port
        /// configuration, shows it, creates the virtual port, sets up the log and starts the watch
        /// worker. Every failure path sets bAppClosing before Close so that Dispose really tears
        /// the form down instead of hiding it.
        /// </summary>
        private void VorbereiteStart()
        {

            // Both flags start cleared; bTCP_StartAuto is set only by an "open" command-line
            // argument.
            bTCP_StartAuto = false;
            bTCP_AutoWork  = false;


            Thread.Sleep(500);   // Warte ein wenig zwecks Entlastung wenn MS-Worde auch gerade gestartet wurde
 
            // Minimizing hides the form, so that it exists only as a tray icon.
            this.Resize += new System.EventHandler(this.Form_Resize);


            // The container is created here rather than in InitializeComponent so that the tray
            // icon built below can register with it.
            components = new System.ComponentModel.Container();
            contextMenu1 = new ContextMenu();
            menuItem1 = new MenuItem();

            // Initialize contextMenu1
            contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.menuItem1 });

            // Initialize menuItem1
            menuItem1.Index = 0;
            // The single tray menu entry shuts the application down through menuItem1_Click.
            menuItem1.Text = rm.GetString("IDS_MENUITEM_1");
            menuItem1.Click += new System.EventHandler(this.menuItem1_Click);


             // Same client size that notifyIcon1_DoubleClick sets again when the window is
             // restored.
             this.ClientSize = new System.Drawing.Size(688, 360);

             notifyIcon1 = new NotifyIcon(this.components);

            // Ändert das Icon im Tray
            string str_appdir  = Application.ExecutablePath;

            // The tray icon file must sit next to the executable; if it cannot be loaded, startup
            // ends.
            string str_IconFile = Path.GetDirectoryName(str_appdir) + "\\novaVPort.ico";

            try
            {
                notifyIcon1.Icon = new Icon(str_IconFile);
            }
            catch
            {
                MessageBox.Show(rm.GetString("IDS_APPLICATION_RUN_NO_SYMBOL"),
                    rm.GetString("IDS_ERROR_APPLICATON"), MessageBoxButtons.OK, MessageBoxIcon.Stop);

                // Marks a real shutdown. Execution still continues into the configuration block,
                // and the bAppClosing check after that block ends startup.
                bAppClosing = true;
                Close();
            }

            notifyIcon1.ContextMenu = contextMenu1;
            notifyIcon1.Text = "nova292 VPort (Virtual COM)";
            notifyIcon1.Visible = true;
            notifyIcon1.DoubleClick += new EventHandler(notifyIcon1_DoubleClick);


            // Titeltext
            this.Text = string.Format("{0} {1}",
                rm.GetString("IDS_APP_TITEL_VPORT"), APP_SHOW_VERSION);


            #region LESEN KONFIG

            // ReadNetzInfo fills alInfo with nova292RegData entries. Its return value sizes the
            // row-to-entry map built below.
            novaVportRegistry.novaVPortReg NetzInfo = new novaVportRegistry.novaVPortReg();
            ArrayList alInfo = new ArrayList();
            nova292RegData nInfo = new nova292RegData();

             int iKonfig = NetzInfo.ReadNetzInfo(ref alInfo, novaVPortReg.enumRegistryVersion.VERSION_12);
             
             bool bGet = false; 

            // prüfe ob Kommandozeilen-Paramter übergeben wurden
             string[] param = System.Environment.GetCommandLineArgs();

             // Command-line form: port <n> [open], compared without regard to case. n is one-based
             // (0 behaves like 1) and indexes the registry list directly, including entries
             // without a COM port. "open" connects TCP right after startup, and any other first
             // argument, or "port" without a number, leaves bGet false, so the application closes.
             if (param.Length > 1)
             {
                 if( String.Compare(param[1], "port", true)==0 && param.Length > 2 && int.TryParse(param[2], out int iIndex))
                 {   
                    // entnehme Port-Konfiguration 

                    if (param.Length > 3)
                    {
                        if (String.Compare(param[3],"open",true)==0)
                        {
                            bTCP_StartAuto = true;
                        }
                    }

                    if (iIndex > 0)
                        iIndex--;

                    nInfo = (nova292RegData)alInfo[iIndex];
                    iPort = nInfo.iPort;
                    iComPort = nInfo.iComPort;
                    ip_IPAdress = nInfo.IPAdress;
                    iTCP_Sleep = nInfo.iTCP_Sleep;
                    iTCP_Repeat = nInfo.iTCP_Repeat;

                    // Automatic reconnect is stored as an integer, and only the value 1 enables
                    // it.
                    if (nInfo.iTCP_Auto == 1)
                        bTCP_Auto = true;
                    else
                        bTCP_Auto = false;

                    bGet = true;

                    // The tray tooltip shows the COM number, for example "nova292 VPort (COM5)"
                    // for port 5.
                    notifyIcon1.Text = "nova292 VPort" + String.Format(" (COM{0})", iComPort);
                 }
             }
             else
             {
               

                 // entwickle einzelne Strings für die Auswahl Box
                 novaVPortSelect selectPort = new novaVPortSelect();

                 selectPort.listBoxPort.ResetText();

                 // rueckabbild maps a list-box row back to its index in alInfo, because entries
                 // with COM port 0 are not listed. Example: if entries 0 and 2 have COM ports and
                 // entry 1 does not, rows 0 and 1 map to 0 and 2.
                 int[] rueckabbild = new int[iKonfig];

                 int itemp = 0;
                 string item;
                 for (int i = 0; i < alInfo.Count; i++)
                 {
                     nInfo = (nova292RegData)alInfo[i];

                     // schaue ob überhaupt COM-Port vergeben wurde
                     if (nInfo.iComPort != 0)
                     {
                         // Each row shows the localized COM label and number, a tab, then the
                         // TCP/IP label and the controller address.
                         item = string.Format("{0} {1}\t",
                             rm.GetString("IDS_TXT_COM"), nInfo.iComPort.ToString());

                         item += string.Format("{0} {1}",
                             rm.GetString("IDS_TXT_TCPIP"), nInfo.IPAdress.ToString());

                         selectPort.listBoxPort.Items.Add(item);
                         rueckabbild[itemp] = i;
                         itemp++;
                     }
 

                 }

                 // No entry has a COM port: the user is told and startup ends.
                 if (itemp == 0)
                 {
                     MessageBox.Show(
                    rm.GetString("IDS_APPLICATION_RUN_NO_DATA"),
                    rm.GetString("IDS_ERROR_APPLICATON"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                     // Es wurden keine gültigen Portes in Reg/File gefunden 
                     
                     bAppClosing = true;
                     Close();
                     return;  
                 }

                 // Row 0 is preselected, so an OK always returns a valid row index.
                 selectPort.listBoxPort.SelectedIndex = 0;
                 selectPort.ShowDialog(this);

                 // Cancel leaves bGet false, and the check below then closes the application.
                 if (selectPort.DialogResult == DialogResult.OK)
                 {
                     itemp = selectPort.listBoxPort.SelectedIndex;
                     nInfo = (nova292RegData)alInfo[rueckabbild[itemp]];
                     iPort = nInfo.iPort;
                     iComPort = nInfo.iComPort;
                     ip_IPAdress = nInfo.IPAdress;
                     iTCP_Sleep = nInfo.iTCP_Sleep;
                     iTCP_Repeat = nInfo.iTCP_Repeat;

                     if (nInfo.iTCP_Auto == 1)
                         bTCP_Auto = true;
                     else
                         bTCP_Auto = false;



                     notifyIcon1.Text = "nova292 VPort" + String.Format(" (COM{0})", iComPort);

                     bGet = true;

                 }

             }

            #endregion

            // Set by the icon failure above or by the empty-list case; startup must not continue.
            if (bAppClosing)
            {
                return;
            }

            // No configuration was chosen, either through a dialog cancel or an unknown
            // command-line argument.
            if (!bGet)
            {
                bAppClosing = true;
                Close();
                return;
            }


            textBoxCom.Text = iComPort.ToString();
            textBoxTCPIP.Text = ip_IPAdress.ToString();
            textBoxTcpPort.Text = iPort.ToString();

            // The retry settings are shown only when automatic reconnect is on. A repeat count of
            // 0 or less is displayed as the localized continue text.
            if (bTCP_Auto)
            {
                textBoxTCPAutoVerbind.Text = rm.GetString("IDS_TXT_YES");
                labelTCP_Sleep.Visible = true;
                labelTCP_Repeat.Visible = true;
                textBoxTCP_Sleep.Visible = true;
                textBoxTCP_Repeat.Visible = true;
                textBoxTCP_Sleep.Text = iTCP_Sleep.ToString();

                if (iTCP_Repeat > 0)
                { textBoxTCP_Repeat.Text = iTCP_Repeat.ToString(); }
                else
                { textBoxTCP_Repeat.Text = rm.GetString("IDS_TXT_CONTINUE"); }
            }
            else
            {
                textBoxTCPAutoVerbind.Text = rm.GetString("IDS_TXT_NO");
                labelTCP_Sleep.Visible = false;
                labelTCP_Repeat.Visible = false;
                textBoxTCP_Sleep.Visible = false;
                textBoxTCP_Repeat.Visible = false;
            }
            


             textBoxComStatus.Text =   rm.GetString("IDS_TXT_CLOSE");
             textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_CLOSE");

             // Starts with an empty controller text; UpdateStatus292 skips only a null value.
             str_nova292Version = "";

            // Initialisiert den Port  (VirtCom SerialNet)

             if (initFransonVPort() == false)
             {
                 // Without a virtual port there is nothing to bridge, so the application shuts
                 // down.
                 bAppClosing = true;
                 Close();
                 return;
             }


            // Logbuch vorbereiten


                // read Assembly taget directory (the place for saving Logfile)
			    string tempPath  = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath); 


                // Log names include the COM number, for example LogFileNovaVPort_5.txt and
                // LogFileNovaVPort_5.bak for COM 5, so instances for different ports keep separate
                // logs.
                strLogFileName = string.Format("{0}\\LogFileNovaVPort_{1}.txt", tempPath,iComPort);
                strLogFileName_Bak = string.Format("{0}\\LogFileNovaVPort_{1}.bak", tempPath,iComPort);

                // WriteLogFile rotates the file into the .bak name once it grows past this many
                // bytes.
                iLogFileLength = 100000;        // Max 100KB for LogFile (wegen startklemme-Windows Box)


            
            // First log entry. Before this point strLogFileName was null, so earlier WriteLogFile
            // calls wrote nothing.
            WriteLogFile( rm.GetString("IDS_ENTRY_LOCK_PRG_START"));


            //New Meldungsthread initialisieren
        
             new novaVPortShowMessage();  
        
            // Main Wachthund in den Sack
             backgroundWatchCom = new System.ComponentModel.BackgroundWorker( );
             // The handlers must be attached before RunWorkerAsync. From here on WatchVirtCom
             // polls the port in the background.
             InitializeBackgroundWorker();
             backgroundWatchCom.RunWorkerAsync();

             // With the "open" argument the first connection is attempted at once on the UI
             // thread, before any COM activity.
             if (bTCP_StartAuto)
             {
                 TCP_Open();
             }

        }


        /// <summary>
        /// Creates the SerialNET virtual port for iComPort; setting Created to true is the step
        /// that brings the port into existence. An exception is reported to the user and makes the
        /// method return false, which aborts startup.
        /// </summary>
        public bool initFransonVPort()
        {
            bool bReturn = true;
            // Lizenz-Key für VirtCom
            SerialNET.License licv = new SerialNET.License();
            // The SerialNET license key is set before any VPort is constructed.
            licv.LicenseKey = "YOUR_SERIALNET_LICENSE_KEY";

            try
            {

                    vport = new VPort();
                    vport.Parent = null;
                    vport.Timeout = 0;
                    vport.ComPort = iComPort;
                    vport.BufferSize = 0;                   // Default speichender Bufferpuffer
                    vport.Created = true;

            }
            catch (Exception e1)
            {
                string sError1 = e1.Message.ToString();
                sError1 = rm.GetString("IDS_ERROR_OPEN_COM") + String.Format(" (COM{0})\r\n", iComPort) + e1.Message.ToString();

               MessageBox.Show(sError1, rm.GetString("IDS_ERROR_COM_INIT"));
               vport.Created = false;
               bReturn = false;	
            }

            // The receive buffer is allocated on both paths, so it exists whenever startup
            // continues to the worker.
            bar_VonCom =new byte[2048];


            return bReturn;

        }


        /// <summary>
        /// Tears down the virtual port and recreates it, retrying every 250 ms until Created
        /// reports true. It updates controls and blocks while retrying, so it runs on the UI
        /// thread.
        /// </summary>
        private void COM_Close()
        {
            novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_CLOSE"));

            // Setze in das Feld Stats "close" 
            textBoxComStatus.Text = rm.GetString("IDS_TXT_CLOSE");
            textBoxComStatus.Update();

            // Code nur zur Sicherheit doppelt ausführen
            vport.Created = false;
            vport.Created = false;
            // The old port is disposed before a new VPort for the same COM number is created in
            // the loop.
            vport.Dispose();


            do
            {    // versuche zu schließen


                Thread.Sleep(250);

                try
                {

                    
                    vport = new VPort();
                    vport.Parent = null;
                    vport.Timeout = 0;
                    vport.ComPort = iComPort;
                    vport.BufferSize = 0;                   // Default speichender Bufferpuffer
                    vport.Created = true;


                }
                catch (Exception e1)
                {
                    // Creation failures only change the status text; the loop keeps trying until
                    // the port exists.
                    e1.ToString();                      //ignore 


                    textBoxComStatus.Text = rm.GetString("IDS_ERROR_COM_RESET");
                    textBoxComStatus.Update();
                }

            } while (vport.Created == false);


          

        }

        /// <summary>
        /// Stops TCPIP Connection 
        /// </summary>
        private void TCP_Close()
        {

            // A CLOSE request is sent only while the connection reports connected. It counts as
            // success only if the controller answers with the router-close message; otherwise the
            // link is dropped directly.
            if (m_pConnection != null && m_pConnection.Is_FTP_Connect())
            {
                // Schicke erst einen Trennauftrag an das Netz
                // wenn es nichts gelingt (weil eventuell das Netz nicht da)
                // direkte Trennung
                if (SendTCPIPstr("CLOSE",enumSendCommand.CloseConnnect) == false)
                {
                    if (m_pConnection != null)
                    {
                        WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_CLOSE_DIRECT"));
                        m_pConnection.FTP_ConnectCloseDirekt();
                    }
                }
                else
                {
                    WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_CLOSE"));
                }
            }

            // The flag and status text are reset even when no connection existed, so repeated
            // calls end in the same state.
            textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_CLOSE");
            bIsOpenTCPIP = false;

        }


        /// <summary>
        /// öffnet TCPIP Connection 
        /// </summary>
        private bool OpenTCPIP(ref string strError)
        {

            // Used by the retry loop: same steps as TCP_Open, but it leaves the status boxes alone
            // and returns the error text through strError.
            bool bReturn = true;
            int iError;
            string Min_Version = "1.0.1.0";


            // A new connection object with a fresh GUID replaces any previous one in the shared
            // static field. SendTCPIPstr and SendTCPIP always use whichever object is stored
            // there.
            m_pConnection = new FCom.CFComIPOpen(System.Guid.NewGuid());
           
            m_pConnection.m_iPort = (uint)iPort;
            m_pConnection.m_strServerName = ip_IPAdress.ToString();
            m_pConnection.m_strPasswort = NOVA292_PASSWORT;
            m_pConnection.m_strUserName = NOVA292_BENUTZER;
            m_pConnection.m_iNovaMaster_Adress = 31744u;
            m_pConnection.CloseAutomatic = false;
            m_pConnection.MinVersion = Min_Version;


                WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_OPEN"));

                // Try to Connect
                iError = m_pConnection.FTP_ConnectOpen();

                // A nonzero result from FTP_ConnectOpen means failure. A half-open connection is
                // closed directly, and the error plus the library's error text are logged after a
                // blank line.
                if (iError != 0)
                {
                    bIsOpenTCPIP = m_pConnection.Is_FTP_Connect();
                    if (bIsOpenTCPIP)
                    {
                        m_pConnection.FTP_ConnectCloseDirekt();
                    }

                    // Schicke Fehlertext weiter

                    strError = string.Format("{0} {1}", rm.GetString("IDS_ERROR_OPENTCP_MESSAGE"), m_pConnection.m_strServerName);

                    novaVPortStatus.WriteLogFile("NEW LINE");
                    novaVPortStatus.WriteLogFile(strError);
                    novaVPortStatus.WriteLogFile(m_pConnection.GetErrorText());


                    strError = rm.GetString("IDS_ERROR_OPENTCP_TITLE")
                        + "\r\n" + strError + "\r\n" + m_pConnection.GetErrorText();

                    bIsOpenTCPIP = false;
                    bReturn = false;

                }
                else
                {
                    // Connecting alone is not enough: bIsOpenTCPIP becomes true only after the
                    // controller answers the VERSION query, which also fills str_nova292Version.
                    WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_ISOPEN"));

                    TimeTCPIPopen = System.DateTime.Now;


                    // Hole den Versions-Identifikations string

                    if (SendTCPIPstr("VERSION",enumSendCommand.Versionsabfrage) == true)
                    {
                        bReturn = true;
                        bIsOpenTCPIP = true;
                    }
                    else
                    {
                        // irgendwas ist faul im Staate Dänemark
                        bReturn = false;
                        m_pConnection.FTP_ConnectCloseDirekt();
                    }
                }

            return bReturn;

        }   //Ende Funktion OpenTCPIP


        /// <summary>
        /// UI-thread open used by the Open button, the startup "open" argument and worker requests.
        /// It follows the same steps as OpenTCPIP and reports progress and errors in the status
        /// boxes.
        /// </summary>
        private bool TCP_Open()
        {
            bool bReturn = true;
            int iError;
            string Min_Version = "1.0.1.0";
            string sError1 = null;


            
            m_pConnection = new FCom.CFComIPOpen(System.Guid.NewGuid());

            m_pConnection.m_iPort = (uint)iPort;
			m_pConnection.m_strPasswort = NOVA292_PASSWORT;
            m_pConnection.m_strUserName = NOVA292_BENUTZER;   
            m_pConnection.m_strServerName = ip_IPAdress.ToString();
            m_pConnection.m_iNovaMaster_Adress = 31744u;
            m_pConnection.CloseAutomatic = false;
            m_pConnection.MinVersion = Min_Version;


                WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_OPEN"));

                // Update repaints right away, because FTP_ConnectOpen blocks the UI thread and the
                // text would otherwise not appear until it returns.
                textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_OPEN_TCP");
                textBoxStatus292.Update();
                // Try to Connect
                iError = m_pConnection.FTP_ConnectOpen();

                if (iError != 0)
                {
                    bIsOpenTCPIP = m_pConnection.Is_FTP_Connect();
                    if (bIsOpenTCPIP)
                    {
                        m_pConnection.FTP_ConnectCloseDirekt();
                    }

                    // Schicke Fehlertext weiter
                    sError1 = string.Format("{0} {1}", rm.GetString("IDS_ERROR_OPENTCP_MESSAGE"), m_pConnection.m_strServerName);

                    novaVPortStatus.WriteLogFile("NEW LINE");
                    novaVPortStatus.WriteLogFile(sError1);
                    novaVPortStatus.WriteLogFile(m_pConnection.GetErrorText());
                    
                    textBoxStatus292.Text = rm.GetString("IDS_ERROR_OPENTCP_TITLE")
                        + "\r\n" + sError1 + "\r\n" + m_pConnection.GetErrorText();

                    textBoxStatus292.Update();
                    bIsOpenTCPIP = false;
                    bReturn = false;

                }
                else
                {
                    WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_TCPIP_ISOPEN"));
                    TimeTCPIPopen = System.DateTime.Now;

                    // The TCP/IP status shows open as soon as the connection is made, before the
                    // VERSION check.
                    textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_OPEN");


                    // Hole den Versions-Identifikations string

                    if (SendTCPIPstr("VERSION", enumSendCommand.Versionsabfrage) == true)
                    {
                        UpdateStatus292();
                        // The Close button is enabled only while no local program holds the COM
                        // port, matching the rule in the COMPortIsOpen progress case.
                        if (bIsOpenCom == false)
                            buttonCloseTCP.Enabled = true;

                        bReturn = true;
                        bIsOpenTCPIP = true;

                    }
                    else
                    {
                        // irgendwas ist faul im Staate Dänemark
                        bReturn = false;

                        // sError1 is still null on this path, and concatenating it gives an empty
                        // line between the title and the library's error text.
                        textBoxStatus292.Text = rm.GetString("IDS_ERROR_OPENTCP_TITLE")
                            + "\r\n" + sError1 + "\r\n" + m_pConnection.GetErrorText();

                        textBoxStatus292.Update();
                        m_pConnection.FTP_ConnectCloseDirekt();

                    }
                }

            return bReturn;

        }   //Ende Funktion TCP_Open



        // ------------------------------------------------------------------------------
        // Methode :    SendTCPIPstr
        // Aufgabe :    Prüt formale Bed. und sendet den String mit den paramtern
        // Parameter  : str_sendData292 string   String der gesendet werden soll
        // ------------------------------------------------------------------------------
        static private bool SendTCPIPstr(string str_sendData292, enumSendCommand eFrageType)
        {
            // bReturn only decides whether the answer is written back to the COM port
            // (EYTelegramm). The method's result is bLocalReturn.
            bool bReturn = false;
            bool bLocalReturn = true;
            
            
            
            // prüft ob Class überhaupt gültig
            if (m_pConnection == null)
                return false;

            
            // nun Send vom TCPIP Port an 292
            m_pConnection.SendCommand(str_sendData292);

            if (eFrageType == enumSendCommand.EYTelegramm)
                bReturn = true; // Send nur über COM

            // Warte eine vernünftige Antwort ab
            string strLocalText = "";
            string str_ChangeANSW;
            byte[] bar_LocalAnsw;

            // Every type except NurSenden waits for an answer through ReadAnswer(5). An empty
            // answer or one starting with ERROR counts as a failure unless the switch below
            // overrides it.
            if (eFrageType != enumSendCommand.NurSenden)
            {
                // Warte auf Antwort 

                str_ChangeANSW = m_pConnection.ReadAnswer(5);

                // The answer is converted to bytes and back with SerialNET's Port helpers;
                // strLocalText is the text that is compared and forwarded.
                bar_LocalAnsw = new byte[str_ChangeANSW.Length];
                bar_LocalAnsw = Port.StringToByteArray(str_ChangeANSW);

                strLocalText = Port.ByteArrayToString(bar_LocalAnsw);


                if (str_ChangeANSW.StartsWith("ERROR"))
                {
                    bLocalReturn = false;
                }

                if (str_ChangeANSW.Length == 0)
                     bLocalReturn = false;

                switch (eFrageType)
                {
                    case enumSendCommand.Livetest:
                        // The expected reply includes the trailing newline, and the comparison
                        // ignores case.
                        if (String.Compare(strLocalText, "MESSAGE LIVE OK\n", true) == 0)
                        {
                            bLocalReturn = true;
                        }
                        else
                        {
                            bLocalReturn = false;
                        }
                        break;

                    case (enumSendCommand.CloseConnnect):
                        // The CLOSE request counts as done only on this exact reply, which decides
                        // in TCP_Close between a logged close and a direct drop.
                        if (String.Compare(strLocalText, "MESSAGE ROUTER CONNECTION CLOSE\n", true) == 0)
                        {
                            bLocalReturn = true;
                        }
                        else
                        {
                            bLocalReturn = false;
                        }
                        break;

                    case (enumSendCommand.Versionsabfrage):
                        // Any non-empty answer becomes the version text, even one starting with
                        // ERROR, which still returns false because of the check above.
                        if (str_ChangeANSW.Length == 0)
                        {
                            bLocalReturn = false;
                            str_nova292Version = "";
                        }
                        else
                        {
                            str_nova292Version = strLocalText;
                        }
                        break;


                    case (enumSendCommand.warteAufAntwort):
                        // The raw answer is kept both for the caller and for the status display.
                        strAntwortFrage292 = str_ChangeANSW;
                        str_nova292Version = str_ChangeANSW;
                        break;

                    // EYTelegramm ends up here, so its result is false even when its answer is
                    // forwarded to the port.
                    default:
                        bLocalReturn = false;
                        break;
                }

            }
            

            // The port status is queried on every call, but data is written only for EYTelegramm
            // while local software has the port open. An exception from the port makes the result
            // false.
            try
            {
                bool bStatus;

                bStatus = vport.PortStatus(true, 100);

                if (bReturn)
                {
                    if (bStatus)
                    {
                        vport.DataToPort(strLocalText);
                    }
                }
            }
            catch (Exception e1)
            {
                e1.ToString();
                bLocalReturn = false;
            }

            return bLocalReturn;

        }

        /// <summary>
        /// Diese Methode ist super wichtig um allgemeinen Bytes zu versenden !!
        /// </summary>
        /// <param name="sendData292"></param>
        /// <returns></returns>
        static private int SendTCPIP(byte[] sendData292)
        {
            // prüft ob Class überhaupt gültig
            if (m_pConnection == null)
                return -1;

            int i;

            // nun Send vom TCPIP Port an 292
            m_pConnection.SendCommand(sendData292);


            // Warte eine vernünftige Antwort ab
            byte[] bAnswer = new byte[20480];
            // ReadAnswerByte fills bAnswer and returns the number of bytes read. A return of -1 is
            // passed on, and WatchVirtCom treats it as a TCP fault.
            int iRead = m_pConnection.ReadAnswerByte(3, bAnswer);

            if (iRead == -1)
            {
                return -1;
            }


            // Results: 1 when the answer passed CheckAntwortFormat and was offered to the COM
            // port, 0 when nothing came back or the answer was rejected, and -1 when there is no
            // connection or the read failed.
            if (iRead > 0)
            {
                bool bFormat;
                bFormat=CheckAntwortFormat(bAnswer, sendData292);
                if (bFormat)
                {

                    try
                    {

                        // Only the iRead received bytes are copied, and then turned into text
                        // because DataToPort takes a string.
                        byte[] bLocal = new byte[iRead];
                        Array.Copy(bAnswer, 0, bLocal, 0, iRead);

                        string strLocalText = Port.ByteArrayToString(bLocal);

                        bool bStatus;
                        bStatus = vport.PortStatus(true, 10);

                        if (bStatus)
                        {
                            i = vport.DataToPort(strLocalText);

                            // A short write is only logged; the result stays 1.
                            if (i != strLocalText.Length)
                            {
                                novaVPortStatus.WriteLogFile("ERROR wrong send to COM");
                            }

                        }
                    }
                    catch (Exception e1)
                    {
                        // A port exception is swallowed, and the telegram still counts as
                        // answered.
                        e1.ToString();
                    }

                    return 1;

                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }   //Ende Funktion SendTCPIP





        /// <summary>
        /// Appends a chunk of COM text to bar_VonCom and walks it to find one complete telegram:
        /// four 0x55 sync bytes, a header, then blocks whose top two bits set the step to the next
        /// block, ending at a byte with both top bits set. A complete telegram goes to SendTCPIP,
        /// whose code comes back in iSendStatus, and the buffer is reset. Returns true when a
        /// telegram was sent or the buffer was discarded.
        /// </summary>
        static private bool ZerlegUndSendData
                            (string strGelesen, ref int iSendStatus)
        {
            int iNext;

       

            bool bReturn = false;
            
            try
            {

                byte[] bar_Gelesen = Port.StringToByteArray(strGelesen);


                // Size guard: if this chunk would push the buffer past 1000 bytes, filling
                // restarts at index 0. strGelesen is cleared, so the pointer below stays 0 and the
                // copied chunk is not counted, and the call returns true with an empty buffer.
                if (iLesePointer + strGelesen.Length > 1000)
                {
                    iLesePointer = 0;
                    iNextTestByte = 8;
                    strGelesen = "";
                    bar_Gelesen.Initialize();
                    bReturn = true;
                }

                // New bytes are placed directly after the ones kept from earlier calls.
                Array.Copy(bar_Gelesen, 0, bar_VonCom, iLesePointer, bar_Gelesen.Length);

                iLesePointer += strGelesen.Length;


                bool bTestDelimiter = true;

                // With more than four bytes buffered, leading bytes are shifted out one at a time
                // until the buffer starts with 55 55 55 55 or fewer than four remain. Example: 00
                // 55 55 55 55 … is shifted once.
                if (iLesePointer > 4) 
                {   // Zunächst prüfen ob der Telegramalfang stimmt, "55 55 55 55"
                    while (   (bar_VonCom[0] != 0x55)
                            ||(bar_VonCom[1] != 0x55)
                            ||(bar_VonCom[2] != 0x55)
                            ||(bar_VonCom[3] != 0x55)  )
                    {
                        // Falsch: SYNC löschen
                        Array.Copy(bar_VonCom,1, bar_VonCom,0,iLesePointer);
                        
                        // lies Pointer verkleinern
                        iLesePointer--;
                        // A shift happened, so byte 4 of the realigned buffer decides the header
                        // length.
                        bTestDelimiter = false;


                        if (iLesePointer < 4)
                            break;


                    }
                    // SYnc ist richtig, nun prüfen wie telegramm ist auswerten
                    if (bTestDelimiter == false)
                    {
                        // Byte 4 equal to 0xF4 means two more header bytes, so block scanning
                        // starts at index 10 instead of 8.
                        if (bar_VonCom[4] == 0xF4)
                        {   // Das Telegram ist im EY4-Format
                            
                            // next für Abarbeitungz sind nun 2 Byte mehr nehmen
                            iNextTestByte = 10;
                        }
                        else
                        {
                            iNextTestByte = 8;
                        }
                    }

                }


                // Sind das eigentlich zu wenig Bytes gefunden worden ??
                if (iLesePointer < iNextTestByte)
                {
                    // Too few bytes to read the first block marker; they are kept for the next
                    // chunk.
                    return bReturn;
                }


                // The scan continues while the next block index lies inside the received data. If
                // a telegram is incomplete, iNextTestByte stays where it stopped and the next call
                // continues from there.
                do
                {
                    // Es sind genug Bytes im Puffer
                    // Prüfen ob "Delimiter 55 55 55 55" noch relevant
                    if ((iNextTestByte == 8) && (bar_VonCom[4] == 0xF4))
                    {
                        // vollständigkeitsprüfung
                        iNextTestByte = 10;
                        // A 0xF4 telegram needs at least 11 bytes before index 10 can be read.
                        if (iLesePointer < (iNextTestByte + 1))  //Array-Nummer beginnt mit Zählung bei 0
                        {
                            return bReturn;
                        }

                    }

                    //Zähle die einzelnen Bytes ab 8 um als gültiges Echo zu werten
                    int iTemp = bar_VonCom[iNextTestByte] & 0xC0;
                    // The top two bits of the byte at iNextTestByte classify it: 0xC0 ends the
                    // telegram, 0x00 moves 5 bytes on, 0x40 moves 6 and 0x80 moves 2. Example with
                    // an 8-byte header: 0x01 at index 8 gives 0x00, so the next check is at 13;
                    // 0xC5 there gives 0xC0, so the telegram is bytes 0 to 13.
                    switch (iTemp)
                    {
                        case (0xC0):
                            iNext  = iNextTestByte +1;
                            // If a new 55 55 55 55 sync follows straight after the end byte, the
                            // bytes from there are moved to the front, the read pointer shrinks
                            // by as many, and scanning restarts at 8 without sending; iSendStatus
                            // is 0.
                            if (  (bar_VonCom[iNext] == 0x55)
                                &&(bar_VonCom[iNext+1]==0x55)
                                &&(bar_VonCom[iNext+2]==0x55)
                                &&(bar_VonCom[iNext+3]==0x55)
                                )
                            {   // Das Endbyte ist an falscher Stelle 
                                // nach vorn verschieben
                                Array.Copy(bar_VonCom, iNext, bar_VonCom, 0, bar_VonCom.Length-iNext);
                                iLesePointer     -= iNext;

                                iNextTestByte    = 8;

                                iSendStatus = 0;


                            }
                            else
                            {
                                //Endbyte gefunden.
                                byte[] byArrRespond = new byte[iNext];
                                // Otherwise bytes 0 to iNext-1 form the telegram. It is sent and
                                // the whole buffer counts as consumed, so any bytes after the end
                                // byte in the same chunk are dropped.
                                Array.Copy(bar_VonCom, 0, byArrRespond, 0, iNext);

                                iSendStatus = SendTCPIP(byArrRespond);

                                iLesePointer     = 0;
                                iNextTestByte    = 8;
                                strGelesen = "";
                                bReturn             = true;
                            }
                            break;
                        case (0x00):
                            iNextTestByte += 5;
                            break;
                        case (0x80):
                            iNextTestByte += 2;
                            break;

                        case (0x90):
                            iNextTestByte += 2;
                            break;

                        case (0xA0):
                            iNextTestByte += 2;
                            break;

                        case (0xB0):
                            iNextTestByte += 2;
                            break;
                        case (0x40):
                            iNextTestByte += 6;
                            break;
                        default:
                            break;
                    }
                } while (iNextTestByte < iLesePointer);
            }

            catch (Exception e1)
            {
                // Exceptions are swallowed, and the flag gathered so far is returned.
                e1.ToString();
            }

            return bReturn;
   
        }






        /// <summary>
        /// Worker-thread main loop. Each pass polls the virtual port, runs the keep-alive schedule,
        /// forwards COM data and handles TCP faults. Control updates and TCP open/close go to the
        /// UI thread through ReportProgress.
        /// </summary>
        private int WatchVirtCom(BackgroundWorker worker, DoWorkEventArgs WorkEvent)
        {
            bool bloc_Status;
            bool bPortStatus = false;
            bool bInfo = true;
            bool bLocal_Data_In = false;
            bool bSendInput;
            bool bTCP_Fehler = false;

            // iCount_SendVersOld counts keep-alive ticks and iCount_SendVersNew is the last tick
            // acted on, so each tick triggers its action only once.
            int iCount_SendVersOld = 0;
            int iCount_SendVersNew = 0;
            int iCount_SendVersNoAnsw = 0;

            DateTime TimeComStart = System.DateTime.Now;
            DateTime TimeTCPIPStart = System.DateTime.Now;
            DateTime TimeLastWatchdog = System.DateTime.Now;

            TimeSpan GetTimeDiffTCPIP = TimeSpan.Zero;
            TimeSpan GetTimeDiffCom = TimeSpan.Zero;


            // Prüfe ob Process gekillt wird ??
            if (worker.CancellationPending)
            {
                WorkEvent.Cancel = true;
            }

            bUpdateStatus292 = false;

            do
            {

                

                int Local_Version = 0;
                bInfo = true;
                bTCP_Fehler = false;


                try
                {
                    // PortStatus serves as the test whether the port is open. Without a TCP link
                    // each pass sleeps 200 ms so the loop does not spin.
                    if (vport.Created == true)
                    {
                        // Status Prüfung virtCom
                        // Lese Steuerbits

                        bloc_Status = vport.PortStatus(true, 25);

                        if (!bIsOpenTCPIP)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    else
                    {
                        bloc_Status = false;
                    }

                    // Wenn der TCPIP offen ist, dann Lebensanfrage starten
                    if (bIsOpenTCPIP)
                    {
                        // Time since the last keep-alive action; the VERSION and LIVE paths below
                        // reset TimeTCPIPStart.
                        GetTimeDiffTCPIP = System.DateTime.Now.Subtract(TimeTCPIPStart);

                        // versuche die zeit zu verkürzen
                        if (iCount_SendVersOld < 4)
                        {
                            // A tick comes after more than 15 seconds for the first four ticks and
                            // after more than 30 seconds later on.
                            if (GetTimeDiffTCPIP.TotalSeconds > 15)
                            {
                                iCount_SendVersOld++;
                            }
                        }
                        else
                        {
                            if (GetTimeDiffTCPIP.TotalSeconds > 30)
                            {
                                iCount_SendVersOld++;
                            }
                        }


                        if (iCount_SendVersOld != iCount_SendVersNew)
                        {
                            // Ticks 1 to 4 request a VERSION query, tick 5 requests the live
                            // check, and tick 6 requests another VERSION query and sets the count
                            // back to 4. After the start the loop therefore alternates between
                            // live check and VERSION.
                            switch (iCount_SendVersOld)
                            {
                                case 1:
                                    bUpdateStatus292 = true;
                                    break;
                                case 2:
                                    bUpdateStatus292 = true;
                                    break;
                                case 3:
                                    bUpdateStatus292 = true;
                                    break;
                                case 4:
                                    bUpdateStatus292 = true;
                                    break;
                                case 5:
                                    bLocal_Data_In = true;
                                    break;
                                case 6:
                                    bUpdateStatus292 = true;
                                    iCount_SendVersOld = 4;
                                    break;

                                case 0:
                                    break;

                                default:
                                    iCount_SendVersOld = 4;
                                    break;

                            }
                            iCount_SendVersNew = iCount_SendVersOld;
                        }
                        if (!bIsOpenTCPIP)
                        {
                            bLocal_Data_In = false;
                            bUpdateStatus292 = false;
                        }
                        bInfo = true;
                        if (bUpdateStatus292 && bIsOpenTCPIP)
                        {
                            // VERSION is sent only when no COM telegram is half assembled.
                            // Otherwise the deferral is logged and the request stays pending;
                            // after more than 50 deferrals it is dropped and the timer restarts.
                            if (iLesePointer == 0)
                            {
                                bUpdateStatus292 = false;
                                iCount_SendVersNoAnsw = 0;

                                bInfo = SendTCPIPstr("VERSION", novaVPortStatus.enumSendCommand.Versionsabfrage);

                                if (bInfo == false)
                                {
                                    novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION"));
                                    str_nova292Version = rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION");

                                    // A missing VERSION answer is handled as a TCP fault at the
                                    // end of this pass.
                                    bTCP_Fehler = true;
                                    //Verbindung ist gestört let´s go

                                }

                                TimeTCPIPStart = System.DateTime.Now;
                                // showStatus292 makes the UI thread reread str_nova292Version,
                                // which now holds either the answer or the no-answer text.
                                worker.ReportProgress((int)enumDefineMessage.showStatus292, str_nova292Version);
                            }
                            else
                            {

                                novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOSEND_VERSION"));
                                iCount_SendVersNoAnsw++;

                                // Die Serielle Kommunikation ist anscheinend durcheinander geraten
                                // versuche nach einer gewissen zeit einen reset
                                if (iCount_SendVersNoAnsw > 50)
                                {
                                    bUpdateStatus292 = false;
                                    iCount_SendVersNoAnsw = 0;
                                    TimeTCPIPStart = System.DateTime.Now;
                                }
                            }
                        }


                        // Lebenswatchdog
                        if (bLocal_Data_In && bIsOpenTCPIP)
                        {
                            TimeTCPIPStart = System.DateTime.Now;
                            bLocal_Data_In = false;

                            // Lebensstatus von 292 nur prüfen, wenn vom COM-Port
                            // seit mehr als 30 Sek. nichts mehr kam
                            GetTimeDiffCom = System.DateTime.Now.Subtract(TimeComDataIn);

                            // LIVE is sent only if nothing has come from COM for more than 30
                            // seconds; otherwise the tick passes without a query.
                            if (GetTimeDiffCom.TotalSeconds > 30)
                            {
                                bLocal_Data_In = false;
                                novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOINPUT_COM"));

                                bInfo = SendTCPIPstr("LIVE", novaVPortStatus.enumSendCommand.Livetest);

                                if (bInfo == false)
                                {
                                    novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION"));
                                    str_nova292Version = rm.GetString("IDS_ENTRY_LOCK_NOANSWER_VERSION");

                                    bTCP_Fehler = true;
                                }
                            }
                        }
                    }



                    // Edge detection on the COM open state: bPortStatus holds the last value seen,
                    // so open and close actions run once per change.
                    if (bPortStatus != bloc_Status)
                    {
                        if (bloc_Status == true)
                        {
                            worker.ReportProgress((int)enumDefineMessage.COMPortIsOpen, rm.GetString("IDS_TXT_OPEN"));
                            worker.ReportProgress((int)enumDefineMessage.shownormalText, rm.GetString("IDS_TXT_OPEN_COM"));
                            DateTime TimeComOpen = System.DateTime.Now;
                            TimeComDataIn = System.DateTime.Now;
                            bIsOpenCom = true;
                            bPortStatus = true;

                            try
                            {
                                if (bIsOpenTCPIP == false)
                                {
                                    // The TCP open is only posted to the UI thread; the loop
                                    // continues without waiting for its result.
                                    worker.ReportProgress((int)enumDefineMessage.TCPOpenPort,
                                        "TCP Open");
                                }

                                TimeTCPIPStart = System.DateTime.Now;
                            }
                            catch (Exception e1)
                            {
                                string sError1;

                                sError1 = string.Format("{0} {1}",
                                    e1.ToString(),  rm.GetString("IDS_ERROR_OPENTCP_TITLE"));

                                MessageBox.Show(sError1);
                                novaVPortStatus.WriteLogFile(sError1);
                            }
                        }

                        if (bloc_Status == false)
                        {

                            bIsOpenCom = false;
                            DateTime TimeComClose = System.DateTime.Now;
                            worker.ReportProgress((int)enumDefineMessage.COMPortIsClose, rm.GetString("IDS_TXT_CLOSE"));

                            // Beende die Serielle Kommunikation 
                            if (bIsOpenTCPIP)
                            {
                                // When local software releases the port, an open TCP link is
                                // closed as well. As on a TCP fault, the flag is cleared here at
                                // once so that later passes send nothing while the UI closes it.
                                worker.ReportProgress((int)enumDefineMessage.TCPClosePort, "TCP Close");
                                bIsOpenTCPIP = false;
                            }
                        }
                        bPortStatus = bloc_Status;

                    }   // ende Statuswechsel Com Port auf/zu

                    // Data is read only while the port is open and no TCP fault has been found in
                    // this pass.
                    if (bloc_Status && !bTCP_Fehler)
                    // port ist offen 
                    // alles ist gut und ordnungsgemäß
                    {
                        string Local_DataIn = "";
                        try
                        {
                            Local_DataIn = vport.DataFromPort(0, 10);
                        }

                        catch (Exception e1)
                        {

                            // A read failure is treated as the port closing for this pass: the
                            // close text is shown and the telegram index is reset.
                            string sError1 = string.Format(
                                "{0} {1}", e1.ToString(), rm.GetString("IDS_ERROR_OPENTCP_TITLE"));


                            novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_COM_CLOSE_READ"));

                            sError1 = rm.GetString("IDS_TXT_CLOSE_COM");
                            worker.ReportProgress((int)enumDefineMessage.shownormalText, sError1);

                            Local_DataIn = "";
                            bloc_Status = false;

                            iNextTestByte = 8;
                        }


                        // LOCAL_DATA_IN enthält alle Daten die von Com-Port kommen 
                        // und gesendet werden umüssen

                        if ((Local_DataIn != null) && (Local_DataIn.Length > 0))
                        {
                            Trace.Write("loop --> Data in \r\n");

                            // The time counts from the first byte that the buffer holds unsent.
                            if (iLesePointer == 0)
                                TimeComDataIn = System.DateTime.Now;
                            bSendInput = false;

                            // Without a TCP link the incoming bytes are not forwarded, and the
                            // parser index goes back to 8 so the next telegram is searched from
                            // the start.
                            if (bIsOpenTCPIP)
                            {
                                // Let´s go COM-Werte an nova292 senden
                                // Local_DataIn --> str_Data

                                Local_Version = 0;

                                bSendInput = ZerlegUndSendData(Local_DataIn, ref Local_Version);
                            }
                            else
                            {   // Empfangene Bytes zwar empfangen aber nicht an TCP weiterschieben
                                // Puffer "leeren"
                                bar_VonCom.Initialize();
                                bSendInput = false;
                                bInfo = true;

                                // Fehler wenn bei Inbetriebnahme TCP nicht geöffnet
                                // wird eine endlos Schleife in den Methode produziert
                                // Darum Zerleg-Variable wieder auf Grundzustand initial
                                iNextTestByte = 8;
                            }


                            // -1 from SendTCPIP (no connection or a failed read) becomes a TCP
                            // fault, handled at the end of the pass.
                            if (Local_Version == -1)
                            {
                                bTCP_Fehler = true;
                            }

                                    // ZerlegUndSendData hat bandIdle gestellt, Buffer löschen 
                            if (bSendInput == true)
                            {
                                Trace.Write("loop --> Data send \r\n");

                                bar_VonCom.Initialize();
                                iNextTestByte = 8;
                            }
                            else
                            {
                                Trace.Write("loop --> Data NOT send \r\n", Local_DataIn);

                                // Müll in Eingabeport ??
                                // prüfe die Zeit, ob das OK ist seit eingabetest


                                GetTimeDiffCom = System.DateTime.Now.Subtract(TimeComDataIn);


                                // Bytes left in the buffer without a complete telegram for more
                                // than 2 seconds since TimeComDataIn are discarded and logged.
                                if ((GetTimeDiffCom.TotalMilliseconds > 2000) && (iLesePointer > 0))
                                {
                                    Trace.Write("loop --> Data CLEAR \r\n");

                                    novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_ERROR_COM_INBUFFER"));
                                    iLesePointer = 0;
                                    iNextTestByte = 8;
                                }
                            }






                        }
                    }





                    // TCP fault handling. The close is posted to the UI thread and the flag is
                    // cleared here at once so that later passes stop sending. With automatic
                    // reconnect a retry is requested unless one is already running; otherwise a
                    // close is requested and the error text shown.
                    if (bTCP_Fehler)
                    {
                        bTCP_Fehler = false;
                        novaVPortStatus.WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_NO_DATA_292"));

                        // Wohl im Trouble me Brother 

                        if (bIsOpenTCPIP)
                        {
                            worker.ReportProgress((int)enumDefineMessage.TCPClosePort, "TCP Close");
                            bIsOpenTCPIP = false;
                        }

                        if (bTCP_Auto)
                        {
                            if (!bTCP_AutoWork)
                            {
                                // Sende TCP-Fehler an Logbuch
                                worker.ReportProgress((int)enumDefineMessage.shownormalText, rm.GetString("IDS_ERROR_TCPIP"));

                                worker.ReportProgress((int)enumDefineMessage.TCPPortRepOpen, "RepOpen");
                            }
                        }
                        else
                        {
                            DateTime TimeComClose = System.DateTime.Now;

                            worker.ReportProgress((int)enumDefineMessage.TCPClosePort, "TCP Close");

                            worker.ReportProgress((int)enumDefineMessage.shownormalText,
                                rm.GetString("IDS_ERROR_TCPIP"));
                        }
                    }

                // Ende Fehlerbehandlung TCPIP ??

            }
            catch (Exception e1)
            {
                // An exception in a pass is shown from the worker thread, and the loop then
                // carries on with the next pass.
                MessageBox.Show(e1.ToString());
            }

            // Prüfe ob Process gekillt wird ??
            if (worker.CancellationPending)
            {
                // Cancellation takes effect only at the end of a pass.
                WorkEvent.Cancel = true;
            }

            } while (WorkEvent.Cancel == false);


            return -1;
            // Selection of Background Worker completed
        }




       /// <summary>
       /// Writes str_nova292Version into the status box line by line, leaving out empty lines and
       /// lines starting with "Bad telegram" or "Telegram error". It updates controls, so it is
       /// called only on the UI thread.
       /// </summary>
       private void UpdateStatus292()
        {
            try
            {
                if (str_nova292Version != null)
                {

                    textBoxStatus292.ResetText();

                    // Splits on "\n" and writes each line back with "\r\n". Example: "A\n\nBad
                    // telegram x\nB\n" shows as "A" and "B".
                    Regex regexLines = new Regex(@"\n");
                    String[] PureText = regexLines.Split(str_nova292Version);

                    for (int i = 0; i < PureText.Length; i++)
                    {
                        if (   !PureText[i].StartsWith("Bad telegram")
                            && !PureText[i].StartsWith("Telegram error")
                            && (PureText[i].Length!=0))
                        {
                            textBoxStatus292.AppendText(PureText[i]);
                            textBoxStatus292.AppendText("\r\n");
                        }
                    }

                    textBoxStatus292.Update();

                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }



        private void notifyIcon1_DoubleClick(Object Sender, EventArgs e)
        {
            // Double-clicking the tray icon toggles the window: a minimized window is restored
            // maximized and activated, and a visible one is hidden again.
            if (WindowState == FormWindowState.Minimized)
            {
                this.ClientSize = new System.Drawing.Size(688, 360);
                WindowState = System.Windows.Forms.FormWindowState.Maximized;

                Visible = true;
                Activate();
            }
            else
            {
                Visible = false;
                WindowState = System.Windows.Forms.FormWindowState.Minimized;

            }
        }

        private void menuItem1_Click(Object Sender, EventArgs e)
        {
            // Ending is refused while the COM port or the TCP link is open: the user gets a
            // warning, and the bridge, the COM port and the tray icon stay.
            if ((bIsOpenTCPIP) || (bIsOpenCom))
            {
                MessageBox.Show(rm.GetString("IDS_OPEN_PORT_MESSAGE"),
                    rm.GetString("IDS_OPEN_PORT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The only user path that sets bAppClosing before Close.
            bAppClosing = true;

            // Cancellation is only requested; the worker stops at the end of its current pass.
            backgroundWatchCom.CancelAsync();
            WriteLogFile(rm.GetString("IDS_ENTRY_LOCK_PRG_STOP"));
            Close();
        }


        private void Form_Resize(object sender, System.EventArgs e)
        {
            // Keeps a minimized window out of sight, so it exists only in the tray.
            if (WindowState == FormWindowState.Minimized)
            {
                Visible = false;
            }
        }


        private void buttonOpenTCP_Click(object sender, EventArgs e)
        {
            // TCP_Open blocks until it finishes, and the buttons then follow the resulting
            // bIsOpenTCPIP.
            TCP_Open();
            if (bIsOpenTCPIP == false)
            {
                buttonOpenTCP.Enabled = true;
                buttonCloseTCP.Enabled = false;
            }
            else
            {
                buttonOpenTCP.Enabled = false;
                buttonCloseTCP.Enabled = true;

            }
        }

        private void buttonCloseTCP_Click(object sender, EventArgs e)
        {
            // Acts only while a connection object exists and reports connected.
            if (m_pConnection != null && m_pConnection.Is_FTP_Connect())
            {
                TCP_Close();
                textBoxStatus292.Text = rm.GetString("IDS_MESSAGE_CLOSE_TCP");
                textBoxStatus292.Update();
                buttonOpenTCP.Enabled = true;
                buttonCloseTCP.Enabled = false;
            }
        }
        /// <summary>
        /// Blocking reconnect loop on the UI thread, run only while local software holds the COM
        /// port. It closes the old link, waits iTCP_Sleep one-second steps before each attempt
        /// while polling the port, and calls OpenTCPIP. It repeats until connected, until the retry
        /// budget is used up or until the COM port closes.
        /// </summary>
        private void TCP_OpenRepeat()
        {
            bool bBlockComStatus = bIsOpenCom;

            DateTime TimeTCPIP_Zero = System.DateTime.Now;
            TimeSpan GetTimeDiffTCPIP = TimeSpan.Zero;

            if (bBlockComStatus)
            {
                // Set before closing so that the worker and the ProgressChanged handler do not
                // start a second loop while this one runs.
                bTCP_AutoWork = true;
                TCP_Close();

                int iCount_Times = 0;
                int iCount = 0;
                int iCount1;
                string strWait;


                do
                {
                    iCount1 = 0;
                    if (iTCP_Sleep > 0)
                    {
                        do
                        {

                            TimeTCPIP_Zero = System.DateTime.Now;

                            // One wait step lasts about one second, in 100 ms slices, and ends
                            // early if the COM port closes.
                            do
                            {
                                Thread.Sleep(100);
                                GetTimeDiffTCPIP = System.DateTime.Now.Subtract(TimeTCPIP_Zero);
                                bBlockComStatus = vport.PortStatus(true, 10);
                            } while ((GetTimeDiffTCPIP.TotalMilliseconds <= 1000) && (bBlockComStatus != false));

                            // The COM port closed during the wait: reconnecting stops and the flag
                            // is cleared before returning.
                            if (bBlockComStatus == false)
                            {
                                textBoxComStatus.Text = rm.GetString("IDS_TXT_CLOSE");
                                textBoxComStatus.Update();

                                strWait = rm.GetString("IDS_TXT_CLOSE_COM");
                                bTCP_AutoWork = false;
                                return;
                            }

                            iCount1++;

                            // Shows a countdown line such as the localized wait text followed by
                            // 1, 2, 3 for iTCP_Sleep 3.
                            strWait = rm.GetString("IDS_MESSAGE_WARTE") + " " + iCount1.ToString() + "\r\n";

                            textBoxStatus292.ResetText();
                            textBoxStatus292.AppendText(strWait);
                            textBoxStatus292.Update();
                            Thread.Sleep(100);


                        } while ((iCount1 < iTCP_Sleep) && (bBlockComStatus != false));
                    }
                    else
                    {
                        // Without a wait the COM port is still polled once per attempt.
                        bBlockComStatus = vport.PortStatus(true, 10);
                    }

                    if (bBlockComStatus)
                    {
                        textBoxStatus292.AppendText(rm.GetString("IDS_MESSAGE_OPEN_TCP"));
                        textBoxStatus292.Update();
                        string strError = "";
                        if (OpenTCPIP(ref strError) == false)
                        {
                            textBoxStatus292.ResetText();
                            textBoxStatus292.AppendText(rm.GetString("IDS_ERROR_CONNECT"));
                            textBoxStatus292.Update();
                        }
 
                        // iCount counts every attempt for the 100-attempt alarm; iCount_Times
                        // counts only when a limit is set. Example: iTCP_Repeat 2 gives counts 1,
                        // 2, 3, and the loop stops after the third attempt and shows the repeat
                        // message.
                        iCount++;
                        if (iTCP_Repeat > 0)
                        {
                            iCount_Times++;
                        }

                    }

                    // schicke eine Fehlermeldung rum "System steht"

                    if (iCount >= 100)
                    {
                        // schicke einen Thread Message raus

                        if (threadShowMessage == null)
                        {
                            // The message object is created only on the first alarm and reused
                            // afterwards.
                            threadShowMessage = new novaVPortShowMessage();
                        }
                        

                        // The message runs on its own thread so that this loop keeps retrying; a
                        // new one is started only while bMessageIsShow is false.
                        if ((threadShowMessage.bMessageIsShow == false))
                        {
                            strProblemTitle = rm.GetString("IDS_ERROR_OPENTCP_TITLE");
                            strProblemMessage = string.Format("{0}\r\n{1}\r\n", 
                                rm.GetString("IDS_ERROR_OPENTCP_NOT_ERROR"), 
                                strLogFileName);

                            threadShowMessage.strProblemTitle =
                                rm.GetString("IDS_ERROR_OPENTCP_TITLE");
                            threadShowMessage.strProblemMessage =
                                String.Format("{0}\r\n{1}\r\n",
                                rm.GetString("IDS_ERROR_OPENTCP_NOT_ERROR"),
                                strLogFileName);
 


                             Thread showMessageThread =
                                     new Thread(new ThreadStart(threadShowMessage.ZeigMeldung));
                             showMessageThread.Start();
                        }
                   
                        
                        
                        // The counter restarts, so the alarm can come again after every further
                        // 100 failed attempts.
                        iCount = 0;

                    }

                } while ((bIsOpenTCPIP == false) && (iCount_Times <= iTCP_Repeat) && (bBlockComStatus != false));

                // TCP kann nicht geöffnet werden

                if ((iCount_Times > iTCP_Repeat) && (bIsOpenTCPIP == false))
                {
                    MessageBox.Show(
                    rm.GetString("IDS_ERROR_OPEN_REPEAT"),
                    rm.GetString("IDS_ERROR_OPENTCP_TITLE"));
                }

                // cleanup Invalid Byte in buffer ??
                bar_VonCom.Initialize();

            }
            // The flag is cleared on every exit except the early return above, which clears it
            // itself.
            bTCP_AutoWork = false;

            if (bIsOpenTCPIP)
            {
                textBoxTCPIPStatus.Text = rm.GetString("IDS_TXT_OPEN");
                textBoxTCPIPStatus.Update();
            }

        }


        private void novaVPortStatus_Load(object sender, System.EventArgs e)
        {
            // All startup work runs here rather than in the constructor, so that Close and the
            // message boxes act on a loaded form.
            VorbereiteStart();
        }


        /// <summary>
        /// Public-Method to Write a Line to the LogFile 
        /// The worker and the UI thread both log, so one call writes at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static bool WriteLogFile(string strWriteString)
        {

             // Logging is off or no file name is set yet (before VorbereiteStart sets it): nothing
             // is written and true is returned.
             if (bAppLogbuch==false)
                 return true;
                // Wenn nicht gewünscht, nicht machen
             
             if (strLogFileName == null)
             {
                 return true;
             }

            
            String strLocalString;
			DateTime	dtMonitor;

            // The text "NEW LINE" writes a bare line break instead of a timestamped entry.
            if (string.Equals(strWriteString, "NEW LINE"))
            {
                strLocalString = "\r\n";
            }
            else
            {
                dtMonitor = DateTime.Now;

                // "U" is the universal full date/time pattern. With the invariant culture the
                // timestamps read the same in every UI language.
                string s = dtMonitor.ToString("U", DateTimeFormatInfo.InvariantInfo);
                strLocalString = string.Format("{0} {1}", s, strWriteString);
            }

			StreamWriter	LogFileSw;
            
			// An existing file is appended to and then rotated if it has grown past
			// iLogFileLength. Example: 99,990 bytes plus a 40-byte line exceeds 100,000, so the
			// file becomes the .bak and the next call creates a new log.
			if (File.Exists(strLogFileName))
			{

					// File exist and is valid so...
                    // Append new information to logfile

					using (LogFileSw = File.AppendText(strLogFileName))
					{
						// write line to LogFile
						LogFileSw.WriteLine(strLocalString);
					}

                    
                    FileInfo fileinfo = new FileInfo(strLogFileName);

                    if (fileinfo.Length > iLogFileLength)
                    {
                        if (File.Exists(strLogFileName_Bak))
                        {
                            File.Delete(strLogFileName_Bak);
                        }

                        fileinfo.MoveTo(strLogFileName_Bak);
                    }

					return(true);

			}
			
			// Datei neu anlegen
			using (LogFileSw = File.CreateText(strLogFileName))
			{
				// A missing file is created with a header line; this is the only case that
				// returns false.
				LogFileSw.WriteLine("This is a NovaVPort Lock File");
				LogFileSw.WriteLine(strLocalString);
			}
			return(false);

        }







        /// <summary>
        /// Checks an answer against the sent telegram. Byte 4 of the request must equal byte 1 of
        /// the answer. From index 5, every fifth byte must count 1, 2, 3 and so on in its low seven
        /// bits, wrapping to 0 after 63, until a byte with both top bits set is found. Finding that
        /// end byte sets the result to true, so earlier mismatches count only when no end byte is
        /// found within the whole buffer.
        /// </summary>
        static private bool CheckAntwortFormat(byte[] bar_Von292Buffer, byte[] sendData292)
        {
            int i = 1;
            int jj = 5;
            bool bReturn = false;
            bool bReturnTemp = true;



            if (sendData292[4] != bar_Von292Buffer[1])
            {
                bReturnTemp = false;
            }

            do
            {


                int lTemp = bar_Von292Buffer[jj] & 0xC0;
                if (lTemp == 0xC0)
                {
                    bReturn = true;
                    bReturnTemp = true;

                }
                else
                {
                    int lTemp2 = bar_Von292Buffer[jj] & 0x7F;
                    if (lTemp2 != i)
                    {
                        bReturnTemp = false;

                    }

                    jj = jj + 5;
                    i++;

                    // The block counter wraps from 63 back to 0.
                    if (i >= 64)
                    {
                        i = 0;
                    }
                }

            } while ((jj < bar_Von292Buffer.Length) && (bReturn == false));


            if (bReturnTemp == false)
            {
                // A rejected answer is logged here, and SendTCPIP then returns 0 without writing
                // anything to the port.
                novaVPortStatus.WriteLogFile("ERROR input from nova292 wrong Delemiter/Terminator");
            }

            return bReturnTemp;
        }



        /// <summary>
        /// Looks for the help file under the two-letter current culture, for example
        /// de\doc\novaNet292.chm for de-DE, and then under en. Both paths are relative, so they are
        /// resolved against the process's current directory.
        /// </summary>
        private void novaVPortStatus_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {

            // Get the CurrentCulture property. If doesn't exist ,use defaultculture
            String helpfile = HELP_FILE,
                   currentCulture = CultureInfo.CurrentCulture.ToString(),
                   culture = currentCulture.Substring(0, 2) ;

            helpfile = culture + "\\" + helpfile;

            if (File.Exists(helpfile))
            {
                Help.ShowHelp(this, helpfile, HelpNavigator.TopicId,
                              HID_NOVANET292_VPORTSTATUS.ToString());
            }
            else {
                // get help file in default language
                culture = "en" ;        // default
                helpfile = culture + "\\" + HELP_FILE;
                if (File.Exists(helpfile))
                {
                    Help.ShowHelp(this, helpfile, HelpNavigator.TopicId,
                              HID_NOVANET292_VPORTSTATUS.ToString());
                }
                else {
                    MessageBox.Show("No Helpfile found\r\n" + helpfile, "Foult Install", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }




             /// <summary>
             /// Scans the executable's folder for subfolders whose names CultureInfo accepts,
             /// skipping "data". The current UI culture is kept only if its two-letter prefix
             /// equals one of those folder names; otherwise the UI thread switches to English.
             /// Example: de-AT with a "de" folder stays de-AT, while with only "en" and "fr"
             /// folders it becomes en. A folder named "de-ch" would not match.
             /// </summary>
             private void SetDefaultUICulture()
             {
                 // das Vorgehen ist denkbar einfach.
                 // Die Directory auf Programmebene wird nach Verzeichnisse durchsucht
                 // die aussehen wie eine gültige Culture.(de-CH) 
                 // Wenn die  Culture übereinstimmt und die Kultur ist gültig, wird dieses im Projekt verwendet
                 // gibt es keinen Driectort für ingendeine Kultur wird die Kultur "en" verwendet


                 // erstelle einen leere Sammelobjekt
                 ArrayList cultureParentDirs = new ArrayList();

                 // entnehme das Ausführungsdirectory vom Assemblyfile
                 string mydir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);


                 // erstelle die Liste mit allen vorhandenen Directorys
                 string[] all = System.IO.Directory.GetDirectories(mydir);


                 // Lese aktuell eingestellte Culture aus dem System
                 CultureInfo currCulture = Thread.CurrentThread.CurrentUICulture;
                 // The name is lowercased to match the folder names, which are lowercased as well.
                 string cultureString = currCulture.Name.ToLower();


                 // Bilde als erstes die Liste der noch gültigen Culture Directorys
                 for (int i = 0; i < all.GetLength(0); i++)
                 {
                     string dir = all[i];

                     //Hole den String mit dem Sublevel-Dir-Namen
                     dir = System.IO.Path.GetFileName(dir).ToLower();

                     //lasse Data-Directory aus Cultur Werten aus
                     if (dir == "data")
                         continue;



                     // Es wird jedes Sub-Dir-Objekt durch getestet 
                     // ob ein zweistelliger ISO-Standard Key möglich ist wenn nicht
                     // dann breche ab und fange wieder von vorne an

                     try
                     {
                         // Folder names that are not valid culture names throw and are skipped.
                         currCulture = new CultureInfo(dir);
                     }
                     catch (Exception)
                     {
                         // ignore
                         continue;
                     }

                     // hole Culture der aufgefundenen Directory
                     string name = currCulture.NativeName;

                     // Add in Liste
                     cultureParentDirs.Add(dir);

                 } //foreach

                 // Index of the matching folder, or -1 when none matches.
                 int setToDefaultCulture = -1;
                 
                 //prüfe den zweistelligen Standard und versuche, eine Culture Zuzuordnen
                 cultureString  = cultureString.Substring(0, 2);

                 for (int i = 0; i < cultureParentDirs.Count; i++)
                 {
                     //prüfe ob diese Sprache vorhanden ist
                     if (cultureString == (string)cultureParentDirs[i])
                     {
                         // sprache ist vorhanden
                         setToDefaultCulture = i;
                         break;
                     }
                 }

                 if (setToDefaultCulture < 0)
                 {
                     //Sprache ist nicht vorhanden, also weise auf Englisch um
                     currCulture = new CultureInfo("en");
                     // Only the UI culture changes; the formatting culture stays as the system set
                     // it.
                     Thread.CurrentThread.CurrentUICulture = currCulture;

                 }

            }


    }
}
