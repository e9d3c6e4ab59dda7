using System.Windows.Forms;

namespace novaVPort
{
    /// <summary>
    /// Shows a problem message on a thread of its own (ZeigMeldung), so that the caller's loop goes
    /// on; bMessageIsShow is true while the message is up.
    /// </summary>
    public class novaVPortShowMessage
    {
        public string strProblemTitle = "";
        public string strProblemMessage = "";
        public volatile bool bMessageIsShow = false;

        public void ZeigMeldung()
        {
            bMessageIsShow = true;
            try
            {
                MessageBox.Show(strProblemMessage, strProblemTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                bMessageIsShow = false;
            }
        }
    }
}
