/*
 * Pairs a CD path with an install path; the constructor starts both as empty strings, not null.
 */
#region Using Directives


#endregion

namespace _ConfigFile {
    public class GroupObject {
        public GroupObject() {
            this.sCDPath      = "";
            this.sInstallPath = "";
        }

        public string sCDPath;
        public string sInstallPath;
    }
}
