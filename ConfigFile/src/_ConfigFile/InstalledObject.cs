/*
 * Groups the data found for an already installed program. One set of fields is prefixed sMS, with
 * major and minor version numbers. The other set is prefixed sCS and ends in a FileVersionInfo.
 */
#region Using Directives

using System.Diagnostics;

#endregion

namespace _ConfigFile {
    public class InstalledObject {
        public InstalledObject() {
            sMSGuid            = "";
            sMSDisplayName     = "";
            sMSDisplayVersion  = "";
            sMSInstallDate     = "";
            sMSInstallLocation = "";
            sMSUninstallString = "";
            // Both versions start at -1 rather than 0, so an unread version differs from a real
            // version 0.
            majorVersion       = -1;
            minorVersion       = -1;

            sCSPgmVersion      = "";
            sCSInstallPath     = "";
            sCSFullPath        = "";
            // oCSFileVersion starts null and is the only field without a non-null default, so
            // readers must check it before use.
            oCSFileVersion     = null;
        }

        public string sMSGuid;
        public string sMSDisplayName;
        public string sMSDisplayVersion;
        public string sMSInstallDate;
        public string sMSInstallLocation;
        public string sMSUninstallString;
        public int  majorVersion;
        public int  minorVersion;

        public string sCSPgmVersion;
        public string sCSInstallPath;
        public string sCSFullPath;
        public FileVersionInfo oCSFileVersion;
    }
}
