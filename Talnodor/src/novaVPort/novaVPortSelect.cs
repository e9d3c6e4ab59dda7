/*
 * Fixed-size port chooser with a list and OK/Cancel buttons. Enter and Esc act as OK and Cancel,
 * and the button pressed becomes the DialogResult.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace novaVPort
{
    /// <summary>
    /// Modal dialog that lists the configured ports; the caller fills listBoxPort, preselects a row
    /// and reads SelectedIndex after OK.
    /// </summary>
    public class novaVPortSelect : System.Windows.Forms.Form
    {
        public System.Windows.Forms.ListBox listBoxPort;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Culture given with -applicationLanguage; the dialog runs in it when set.
        /// </summary>
        public string StartWithLangwitch;

        public novaVPortSelect()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.listBoxPort = new System.Windows.Forms.ListBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.listBoxPort.Location = new System.Drawing.Point(12, 12);
            this.listBoxPort.Size = new System.Drawing.Size(420, 160);
            this.listBoxPort.Name = "listBoxPort";
            this.listBoxPort.TabIndex = 0;
            this.listBoxPort.UseTabStops = true;
            this.buttonOK.Location = new System.Drawing.Point(246, 184);
            this.buttonOK.Size = new System.Drawing.Size(90, 26);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonCancel.Location = new System.Drawing.Point(342, 184);
            this.buttonCancel.Size = new System.Drawing.Size(90, 26);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(444, 222);
            this.Controls.Add(this.listBoxPort);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "novaVPortSelect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "novaVPort - COM port";
            this.Load += new System.EventHandler(this.novaVPortSelect_Load);
            this.ResumeLayout(false);
        }

        private void novaVPortSelect_Load(object sender, EventArgs e)
        {
            // Only an empty or null value skips the switch. The UI culture stays changed on this
            // thread after the dialog closes.
            if (!string.IsNullOrEmpty(StartWithLangwitch))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(StartWithLangwitch);
        }
    }
}
