/*
 * Holds one launch condition. Names start empty, it is unselected, and its type is the string
 * marker "#stop" by default rather than an enum value.
 */
#region Using Directives


#endregion

namespace _ConfigFile {
    public class LaunchCondition {
        public LaunchCondition() {
            sInternalName = "";
            sDisplayName  = "";
            isSelected    = false;
            sType         = "#stop";
        }

        public string sInternalName;
        public string sDisplayName;
        public bool isSelected;
        public string sType;
    }
}
