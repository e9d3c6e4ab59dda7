/*
 * Describes one installable feature: its identity, install options, selection state and a nested
 * record of what is already installed. The constructor fills every list and most strings, so
 * callers can add to the lists without creating them first. sGuid, sPackageVersion and sCondition
 * are not set there and stay null. Display text comes from the shared dictionary
 * ConfigFileClass.displayNames through GetLanguageSpecificInfo. That lookup falls back from the
 * requested culture to "en", then "iv", and finally to the internal name.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace _ConfigFile {
    public class InstallableObject {
        public enum KindOfFeature {
            csTool=0,
            commonProgram,
            csLibrary,
            unknown
        };

        #region --------- enum KindOfInstallAction -----------------

        public enum KindOfInstallAction {
            install=0, 
            deinstallOnly
        };

        #endregion -------- enum KindOfInstallAction -----------------

        #region --------- enum KindOfReboot -----------------

        public enum KindOfReboot {
            immediate=0, 
            delayed, 
            noReboot
        };

        #endregion -------- enum KindOfReboot -----------------

        public InstallableObject() {
            this.sInternalName       = "";
            this.sExecutableName     = "";
            this.sRegistryName       = "";
            this.sProcessName        = "";
            this.isIndependentProgram= false;
            this.isTool              = false;
            this.isCaseSuiteProgram  = false;
            // sCmdLine and sInstallPath start as the marker "#default" rather than empty, so an
            // unset value and an explicitly empty one hold different strings.
            this.sCmdLine            = "#default";
            this.sInstallPath        = "#default";
            this.kindOfReboot        = InstallableObject.KindOfReboot.noReboot;
            this.sNewPgmVersion      = "";
            this.isPreselected       = false;
            this.isAlreadyInstalled  = false;
            this.copyToTemp          = false;
            this.uninstallTime       = 30;
            this.installTime         = 30;
            // The CD is kept as the string "2", not a number.
            this.sCD                 = "2";
            this.ErrorLevel          = 0;
            this.showInTree          = true;

            commonPgmList            = new List<String>();
            this.sCompatiblePackages = new List<String>();
            pgmList                  = new List<String>();
            pgmLanguageList          = new List<String>();
            groupList                = new List<GroupObject>();

            isAlreadyInstalled       =false;
            kindOfFeature            = KindOfFeature.unknown;
            isSelected               = false;
            sCDPath                  = "";

            // oInstalled is created here, so it is never null after construction. Its own fields
            // start empty, with versions at -1.
            oInstalled               = new InstalledObject();
            
            showInAlreadyInstalled   =true;
            // sInstallMode and sInstallLanguage start as the markers "#new" and "---" rather than
            // empty strings.
            sInstallMode            = "#new";
            sInstallLanguage        = "---";
            sInstallError           = "";

            doRegistryOnly          = false;
        }

        /// <summary>
        /// "io" and "pa" are the kind parts of the lookup key that select display name and CD path.
        /// </summary>
        public string GetDisplayName(string sCultureName) { return(GetLanguageSpecificInfo(sCultureName, "io")); }
        public string GetCDPath(string sCultureName) { return(GetLanguageSpecificInfo(sCultureName, "pa")); }

        /// <summary>
        /// Builds keys of the form lang.kind.internalName and tries three cultures in order. For
        /// example, sLang "de", kind "io" and internal name "Tool" try "de.io.Tool", then
        /// "en.io.Tool", then "iv.io.Tool", and return "Tool" if none exists. Reassigning sLang
        /// only changes the local copy. If sInternalName is null, the concatenation treats it as
        /// empty, so the key ends in "io.".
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
                // A failed TryGetValue leaves sValue null, so this final branch gives the internal
                // name and the method returns null only when sInternalName is null.
                if (!isElement) {
                    sValue = sInternalName;
                }
            }

            return(sValue);
        }


        /// <summary>
        /// Serves as the suffix of every display-name lookup key, so changing it changes which
        /// texts are found.
        /// </summary>
        public string sInternalName;
        public string sGuid;
        public string sPackageVersion;
        public List<string> sCompatiblePackages;
        public string sExecutableName;
        public string sRegistryName;
        public string sProcessName;
        public bool isCaseSuiteProgram;
        public bool isIndependentProgram;
        public bool isTool;
        public string sCondition;
        public string sCmdLine;
        public string sInstallPath;
        public KindOfReboot kindOfReboot;
        public string sNewPgmVersion;
        public bool isPreselected;
        public bool copyToTemp;
        public int uninstallTime;
        public int installTime;
        public string sCD;
        public int ErrorLevel;

        public List<string> commonPgmList;
        
        public List<string> pgmList;
        public List<string> pgmLanguageList;
        public List<GroupObject> groupList;

        public bool isAlreadyInstalled;
        public KindOfFeature kindOfFeature;
        public bool isSelected;
        public string sCDPath;

        public bool showInAlreadyInstalled;
        public bool showInTree;

        public string sInstallMode;
        public string sInstallLanguage;
        public string sInstallError;

        public InstalledObject oInstalled;
        public bool doRegistryOnly;
    }
}
