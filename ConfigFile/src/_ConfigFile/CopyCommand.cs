/*
 * Holds the settings of one copy step as public fields, with no logic or defaults.
 */
#region Using Directives


#endregion

namespace _ConfigFile {
    public class CopyCommand  {
        public string sProject;
        public string sSource;
        public string sDestination;
        public string sFileName;
        public string sLanguage;
        public bool isWin32Mode;
    }
}
