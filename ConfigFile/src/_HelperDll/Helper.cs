using System;
using System.Windows.Forms;

namespace _HelperDll
{
    /// <summary>
    /// Tells the user about a configuration or detection error.
    /// </summary>
    public static class Helper
    {
        // A message box while a Windows Forms program runs its message loop; else the text goes to standard error.
        public static void Show(string text)
        {
            if (Application.MessageLoop)
                MessageBox.Show(text);
            else
                Console.Error.WriteLine(text);
        }
    }
}
