/*
 * Describes a profile: a selection mode (default "normal"), a preselection flag and a list of
 * feature names. Its display name comes from GetProfileName. That uses the same culture, then
 * "en", then "iv", then internal-name fallback as InstallableObject, with kind "pr".
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace _ConfigFile {
    public class Profile {
        public Profile() {
            sInternalName    = "";
            sDisplayName     = "";
            isPreselected    = false;
            sSelectionMode   = "normal";

            // The feature list starts empty, never null, so entries can be added at once.
            profileFeatureList = new List<String>();
        }

        public string GetProfileName(string sCultureName) { return(GetLanguageSpecificInfo(sCultureName, "pr")); }

        /// <summary>
        /// Keys have the form lang.kind.internalName. For example, sLang "fr" with name "Full"
        /// tries "fr.pr.Full", "en.pr.Full" and "iv.pr.Full", then returns "Full".
        /// </summary>
        public string GetLanguageSpecificInfo(string sLang, string sKindOf) {
            String sValue;
            bool   isElement;

            isElement= (ConfigFileClass.displayNames.TryGetValue(sLang + "." + sKindOf + "." + sInternalName, out sValue));
            if (!isElement) {
                sLang= "en";
                isElement= (ConfigFileClass.displayNames.TryGetValue(sLang + "." + sKindOf + "." + sInternalName, out sValue));
            }
            if (!isElement) {                
                sLang = "iv";
                isElement= (ConfigFileClass.displayNames.TryGetValue(sLang + "." + sKindOf + "." + sInternalName, out sValue));
                // A failed TryGetValue leaves sValue null, so this branch is what stops an unknown
                // name returning null.
                if (!isElement) {
                    sValue = sInternalName;
                }
            }

            return(sValue);
        }

        public string sInternalName;
        public string sDisplayName;
        public bool isPreselected;
        public string sSelectionMode;
        public List<string> profileFeatureList;
    }
}
