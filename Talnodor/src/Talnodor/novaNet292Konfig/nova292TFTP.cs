/*
 * Starts and stops an external TFTP server executable as a hidden child process and tracks whether
 * it is running. strPath must be set before TftpOpen, which starts the process only if that file
 * exists. A single Process object is reused, and TftpClose falls back to TftpKill.
 */
using System.Diagnostics;
using System.IO;

namespace Talnodor.novaNet292Konfig
{
	class nova292TFTP
	{
		private bool m_isFtpStartet;
		private Process m_proFTP;
		private string m_strPath;

		public nova292TFTP()
		{
			// The property returns the field itself, so this assigns the field its own default of
			// false.
			m_isFtpStartet = isFtpStartet;
			m_proFTP = new Process();
		}

		public bool isFtpStartet
		{
			get
			{
				return m_isFtpStartet;				
			}
		}

		public string strPath
		{
			get
			{
				return m_strPath;
			}
			set
			{
				m_strPath = value;
			}
		}

		public bool TftpOpen()
		{
			if (File.Exists(m_strPath))
			{
				m_proFTP.StartInfo.FileName = m_strPath;
				m_proFTP.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				m_proFTP.StartInfo.ErrorDialog = true;
				m_proFTP.StartInfo.UseShellExecute = false;
				m_proFTP.StartInfo.RedirectStandardOutput = true;
				m_proFTP.StartInfo.CreateNoWindow = false;
				m_proFTP.Start();
				m_isFtpStartet = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void TftpClose()
		{
			// the hidden server has no main window to close: it is ended
			if (!m_proFTP.CloseMainWindow())
			{
				TftpKill();
				return;
			}
			m_proFTP.Close();
			m_isFtpStartet = false;
		}

		public void TftpKill()
		{
			try
			{
				// Exceptions from Kill, such as a process that never started or has already
				// exited, are ignored so that Close and the flag reset still run.
				m_proFTP.Kill();
			}
			catch
			{
			}
			m_proFTP.Close();
			m_isFtpStartet = false;
		}
	}
}
