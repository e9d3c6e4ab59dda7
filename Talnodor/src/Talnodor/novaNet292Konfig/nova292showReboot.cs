/*
 * Shows a device's restart log in a list box by reading status lines from a serial port until a
 * set final line arrives. Callers set strComPort and EndMessage, then call UeberwacheReboot, which
 * tests the connection, reads and lists lines, keeps the reported IP in strIPadress, and closes
 * the connection. If the connection test fails, it sets bExistCom to false and reads nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;


namespace Talnodor.novaNet292Konfig
{
    public class nova292showReboot : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBoxUpdate;

        public bool bExistCom = true;
        public string EndMessage = "";
        public string strIPadress = "";
        public string strComPort = "COM1";

        public nova292showReboot()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(nova292showReboot));
            this.listBoxUpdate = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBoxUpdate
            // 
            this.listBoxUpdate.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxUpdate, "listBoxUpdate");
            this.listBoxUpdate.Name = "listBoxUpdate";
            // 
            // nova292showReboot
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBoxUpdate);
            this.Name = "nova292showReboot";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returns false only when the port test fails; otherwise it returns true once the end
        /// message is seen.
        /// </summary>
        public bool UeberwacheReboot()
        {
            bool bOk = true;
            string strMessage = string.Empty;
            nova292KonfigCom  objCom = new nova292KonfigCom();

            objCom.strComPort = this.strComPort;
            bool bReady = objCom.TestKomuVerbind();
            if (!bReady)
            {
                bExistCom = false;
                bOk = false;
                return bOk;
            }
             
            do
            {
                strMessage = objCom.ReadMessage();
                strMessage = strMessage.Replace("\r", "");
                strMessage = strMessage.Replace("\t", "");
                listBoxUpdate.Items.Add(strMessage);
                // Selecting the newest entry scrolls it into view, and Update repaints at once
                // because this loop holds the UI thread.
                listBoxUpdate.SelectedIndex = listBoxUpdate.Items.Count - 1;
                listBoxUpdate.Update();
                        
                // Both checks below see lowercased text, so EndMessage must be lowercase to match.
                strMessage = strMessage.ToLower();
                if (strMessage.Contains("ip einstellen"))
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("=");
                    string[] strWords = regex.Split(strMessage);
                    if (strWords.Length >1)
                    {
                        strIPadress = strWords[1];
                    }
                    else
                    {
                        strIPadress = "";
                    }
                }
            }
            while (!strMessage.Contains(EndMessage));


            objCom.CloseKomuVerbind();
            return bOk;
        }

    }
}    
