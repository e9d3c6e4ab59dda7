/*
 * Loads an installer's XML configuration file into public lists and fields that the rest of the
 * program reads. The constructor first fills fixed lists of launch-condition names and
 * common-program names, and the file may only refer to those names. ReadConfigFile clears earlier
 * results and then runs a fixed chain of section readers: header, UI options, launch conditions,
 * remove-before-install GUIDs, families, common programs, the feature tree, profiles and
 * translation copy commands. Each reader reports a problem through Helper.Show and returns false,
 * which stops the chain. CheckConfigFileConsistency then cross-checks the names, and only after a
 * fully successful read is the GUID lookup table built.
 */
using System;
using System.Xml;
using System.IO;
using _HelperDll;
using System.Collections.Generic;

namespace _ConfigFile 
{
    public class ConfigFileClass 
    {
        public enum KindOfVerboseMode {verbose, passive, quiet};
        /// <summary>
        /// Set only from the InstallType tag in UIOptions; each of the four standalone values also
        /// sets standaloneType.
        /// </summary>
        public enum InstallationType {programs, programPatch, standalone, unknown};
        public enum StandaloneType {singleFile, cd, independent, unknown, singleFileLight};

        /// <summary>
        /// Filled from the Header section. It must end up greater than zero, or
        /// CheckConfigFileConsistency rejects the whole file.
        /// </summary>
        public int majorVersion;
        public int minorVersion;
        public string sPackageVersion;
        public string sFullVersion;
        public string sVersionName;
        /// <summary>
        /// ReadConfigFile sets this to true before parsing, so it turns false only when
        /// ShowLicenseAgreement holds non-empty text other than "yes".
        /// </summary>
        public bool showLicenseAgreement;
        /// <summary>
        /// Reset to quiet by both GetHeaderInfo and GetOptionsInfo; only a VerboseMode tag with a
        /// recognised value changes it.
        /// </summary>
        public KindOfVerboseMode verboseMode; 
        public string sBanner;

        /// <summary>
        /// Set once by the constructor; it decides whether DebugTrace shows its messages at all.
        /// </summary>
        private bool m_bDebugging;

        // the different types of lines in config file
        public string sTypeProfile = "pr";
        /// <summary>
        /// These kind codes form the middle part of every displayNames key. For example, "io" marks
        /// installable objects and "pa" marks per-language CD paths. They are public fields, so
        /// changing one changes every key written after that.
        /// </summary>
        public string sTypeInstallableObject = "io";
        public string sTypePath = "pa";
        public string sTypeLaunchCondition = "lc";

        // general information
        private int treeLevel = -1;
        /// <summary>
        /// Not reset by ReadConfigFile, so a file without a LicenseVersion tag keeps the value from
        /// the previous read.
        /// </summary>
        public string sLicenseVersion = "";

        // ui-options-information
        public static Dictionary<string,string> displayNames = new Dictionary<string, string>(150);

        /// <summary>
        /// True only when DebuggingInfo is exactly "#yes"; most other yes/no tags compare against
        /// plain "yes".
        /// </summary>
        public bool showDebugInfo = false;
        /// <summary>
        /// Neither type field is reset by ReadConfigFile. standaloneType stays unknown unless
        /// InstallType names one of the standalone variants.
        /// </summary>
        public InstallationType installationType = InstallationType.unknown;
        public StandaloneType standaloneType = StandaloneType.unknown;

        /// <summary>
        /// The default title, kept until a Title tag in UIOptions replaces it.
        /// </summary>
        public string sInstallationTitle = "CASE Suite";
        public string m_sDefaultLibPath = "";
        /// <summary>
        /// Set from PreselectLibraries and true only for the exact text "yes".
        /// </summary>
        public bool m_bPreselectLibraries = false;

        // objects needed for installation
        public List<InstallableObject>  knownCommonPrograms = new List<InstallableObject>();
        /// <summary>
        /// Holds the common programs first and then the features in document pre-order, with each
        /// parent ahead of its nested features. The name, GUID and process lookups scan this list
        /// from the start and return the first match.
        /// </summary>
        public List<InstallableObject>  installablePrograms = new List<InstallableObject>();

        /// <summary>
        /// A fixed list built by the constructor. GetActiveLaunchConditionsInfo looks names up here
        /// and sets isSelected on the matching entry, and the uniqueness check only looks at
        /// selected entries.
        /// </summary>
        public List<LaunchCondition>    knownLaunchConditions = new List<LaunchCondition>();
        public List<LaunchCondition>    activeLaunchConditions = new List<LaunchCondition>();
        
        public List<Profile>            profileList = new List<Profile>();
        /// <summary>
        /// Gets one entry per File node per language folder found on disk, built by
        /// GetNationalTranslationInfo.
        /// </summary>
        public List<CopyCommand>        copyCommands = new List<CopyCommand>();

        /// <summary>
        /// Built by CreateGuidDirectoryInfo only after a fully successful read; when two objects
        /// share a GUID, the first one keeps the key.
        /// </summary>
        public Dictionary<string, InstallableObject>  guidDict = new Dictionary<string, InstallableObject>(30);

        /// <summary>
        /// Raw GUID texts from RemoveBeforeInstall in document order; empty texts and duplicates
        /// are kept as they are.
        /// </summary>
        public List<string> removeBeforeInstallList = new List<string>();
        /// <summary>
        /// Each TargetVersion tag appends one entry, so several target versions are allowed.
        /// </summary>
        public List<string> targetVersions = new List<string>();

        /// <summary>
        /// One inner list per Family element; each list holds the inner text of that family's child
        /// nodes.
        /// </summary>
        public List<List<string>> families = new List<List<string>>();
        /// <summary>
        /// Points at the list added to families most recently. It stays null until a Family is
        /// read, and ReadConfigFile does not clear it.
        /// </summary>
        public List<string> familyMembers = null;




        //
        // constructor: initialization
        // 
        public ConfigFileClass(bool bDebugging) 
        {
            // Used only by DebugTrace to decide whether to show traced messages.
            m_bDebugging = bDebugging;

            // general launch conditions
            LaunchCondition oLC;

            // The names registered here are the only launch-condition names a configuration file
            // may select. Matching is an exact, case-sensitive comparison, and the order of
            // registration fixes the indexes that GetLaunchConditionIndexFromInternalName returns.
            oLC = new LaunchCondition();
            oLC.sInternalName = "W2K+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "W2KSP4+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Not_XP64";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "XP+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "XPPro";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "XPSP2";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "XPSP2+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "XPSP3+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Not_Vista";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "VistaBusinessPlus";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Not_Server2008";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Win7ProPlus";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Server2008R2";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "Server2003SP2+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "dotNetFramework11";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "dotNetFramework20";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "dotNetFramework35";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "dotNetFramework35_SP1";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "dotNetFramework40";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "AdminRights";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "CorelDraw12+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "IE6+";
            this.knownLaunchConditions.Add(oLC);

            oLC = new LaunchCondition();
            oLC.sInternalName = "IIS6";
            this.knownLaunchConditions.Add(oLC);

            // known common programs
            InstallableObject o = new InstallableObject();
            // Every CommonPrograms entry in a file must carry one of these names exactly, or
            // CheckConfigFileConsistency fails. dotNetFramework35_SP1 and dotNetFramework40 also
            // exist as launch-condition names, which matters for the uniqueness check.
            o.sInternalName = "dotNetFramework35_SP1";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "dotNetFramework40";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "WindowsInstaller";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "JavaRuntime";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "AdobeReader";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Mdac28";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "AccessRuntime";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "VC2008Redist";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "VC2010Redist";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "SQLServerCompact";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "SQLServerCompact64";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "SQLServerCompact_40";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "SQLServerCompact64_40";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "MSChartDotNet35";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "HaspDriver";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEMonitorDataServer";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEMonitorWebServer";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEBasis_2.1";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEBasis_2.2";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEBasis_2.5";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEBasis_2.6";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASEBasis_3.0";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "CASE-Sun_Web_2.0";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Bonjour 1.0.05";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Bonjour 1.0.06";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Bonjour 1.0.06 (64 Bit)";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Bonjour 2.0.2.0";
            this.knownCommonPrograms.Add(o);

            o = new InstallableObject();
            o.sInternalName = "Bonjour 2.0.2.0 (64 Bit)";
            this.knownCommonPrograms.Add(o);
        }



        //
        // Read the configuration file
        // 
        public bool ReadConfigFile(string sConfigPath) {
            // Every per-file list and both version numbers are reset so that a second call does
            // not mix in results of the first. Launch-condition isSelected flags, displayNames and
            // several option fields are not reset here.
            XmlDocument xmlDoc = null;
            this.treeLevel = -1;
            this.majorVersion = 0;
            this.minorVersion = 0;
            this.installablePrograms.Clear();
            this.targetVersions.Clear();
            this.profileList.Clear();
            this.removeBeforeInstallList.Clear();
            this.families.Clear();
            this.copyCommands.Clear();
            this.guidDict.Clear();
            this.showLicenseAgreement = true;

            try {
                xmlDoc = new XmlDocument();
                // XmlDocument.Load throws on an unreadable path or malformed XML, and the catch
                // below turns that into the corrupt-file message.
                xmlDoc.Load(sConfigPath);

                XmlNode xmlChildNode;	
                XmlElement root = xmlDoc.DocumentElement;	
                string sName= root.Name;

                //  get header info
                xmlChildNode = root.SelectSingleNode("/" + sName);

                // The absolute path "/" plus the root's own name selects the document element
                // itself; for example, a root named Setup gives "/Setup". The readers run in this
                // order, and the first false return ends the read, keeping whatever was filled so
                // far. Common programs are read before features, so they sit at the front of
                // installablePrograms.
                if (!this.GetHeaderInfo(xmlChildNode)) return false;
                if (!this.GetOptionsInfo(xmlChildNode)) return false;
                if (!this.GetActiveLaunchConditionsInfo(xmlChildNode)) return false;
                if (!this.GetRemoveBeforeInstallInfo(xmlChildNode)) return false;
                if (!this.GetFamilyInfo(xmlChildNode)) return false;
 
                //  get commmon programs info
                if (!this.GetCommonProgramsInfo(xmlChildNode)) return false;

                //  get features info
                if (!this.GetFeaturesInfo(xmlChildNode)) return false;
                
                // get info about profiles
                if (!this.GetProfileInfo(xmlChildNode)) return false;

                //  get national information
                if (!this.GetNationalTranslationInfo(xmlChildNode)) return false;

                //  check the config file
                if (!this.CheckConfigFileConsistency()) return false;
            } 
            catch (Exception ex) {
                // Any exception raised by a reader lands here, shown with its message, and the
                // read fails. Examples are Convert.ToInt32 on non-numeric text or a required
                // section that is missing.
                Helper.Show(ConfigTexts.IDS_CONFIGFILE_CORRUPT + " " + ex.Message);
                return false;
            }
            // Runs only after all readers and the consistency check succeeded. It sits outside the
            // try, and its duplicate-GUID messages do not fail the read.
            this.CreateGuidDirectoryInfo();

            return true;
        }




        // 
        // GetHeaderInfo()
        // 
        private bool GetHeaderInfo(XmlNode rootNode) {
            // Version numbers are reset here as well, so a missing MajorVersion leaves 0, which
            // the consistency check rejects.
            this.majorVersion = 0;
            this.minorVersion = 0;
            this.verboseMode = KindOfVerboseMode.quiet;
            // The Header section is required. When it is absent, SelectSingleNode returns null,
            // the loop below throws, and ReadConfigFile reports the file as corrupt. The
            // descendant axis picks the first Header found anywhere under the root.
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::Header");

            for (int i=0; i<oNodeList.ChildNodes.Count; i++) {
                XmlNode oNode = oNodeList.ChildNodes[i];
                switch (oNode.Name) {
                case "MajorVersion":    
                    // Empty text keeps 0 and so fails later. Non-numeric text makes
                    // Convert.ToInt32 throw a FormatException, which ReadConfigFile catches.
                    if (oNode.InnerText.Length > 0) this.majorVersion = Convert.ToInt32(oNode.InnerText);
                    break;
                case "MinorVersion":    
                    if (oNode.InnerText.Length > 0) this.minorVersion = Convert.ToInt32(oNode.InnerText);
                    break;
                case "PackageVersion":  
                    this.sPackageVersion = oNode.InnerText;  
                    break;
                case "Version":  
                    this.sFullVersion = oNode.InnerText;  
                    break;
                case "VersionName":  
                    this.sVersionName = oNode.InnerText;  
                    break;
                case "LicenseVersion":  
                    this.sLicenseVersion = oNode.InnerText;  
                    break;
                // XML comments arrive as children named "#comment" and are skipped. Any other
                // child fails the read, including text placed directly inside Header, whose node
                // name is "#text".
                case "#comment":        
                    break;
                default         : 
                    Helper.Show (ConfigTexts.IDS_UNKNOWN_HEADER_TAG + ": " + oNode.Name); 
                    return false;
                }
            }
            return true;
        }



        //
        // private bool GetOptionsInfo()
        // 
        private bool GetOptionsInfo(XmlNode rootNode) {
            this.verboseMode = KindOfVerboseMode.quiet;
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::UIOptions");
            // The UIOptions section is optional; without it the defaults and the values already
            // set stay.
            if (oNodeList == null) return true;

            for (int i=0; i<oNodeList.ChildNodes.Count; i++) {
                XmlNode oNode = oNodeList.ChildNodes[i];
                switch (oNode.Name) {
                case "ShowLicenseAgreement":    
                    // An empty tag keeps the true default set by ReadConfigFile; any non-empty
                    // text other than "yes" turns the agreement off.
                    if (oNode.InnerText.Length > 0) this.showLicenseAgreement = (oNode.InnerText == "yes");
                    break;
                case "VerboseMode":             
                    // "#quiet" and "#silent" both map to quiet. A value matching none of these
                    // checks leaves the quiet mode set at the top.
                    if (oNode.InnerText == "#quiet")    this.verboseMode = KindOfVerboseMode.quiet;
                    if (oNode.InnerText == "#silent")   this.verboseMode = KindOfVerboseMode.quiet;
                    if (oNode.InnerText == "#passive")  this.verboseMode = KindOfVerboseMode.passive;
                    if (oNode.InnerText == "#userInterface" || oNode.InnerText == "#verbose") this.verboseMode = KindOfVerboseMode.verbose;
                    break;
                case "DebuggingInfo":           
                    this.showDebugInfo = (oNode.InnerText == "#yes");
                    break;
                case "InstallType":
                    // Unlike an unknown tag, an unrecognised InstallType value is reported but
                    // does not stop the read; the earlier type values stay.
                    switch (oNode.InnerText) {
                    case "#programs"                : 
                        this.installationType = InstallationType.programs; 
                        break;
                    case "#programpatch"            : 
                        this.installationType = InstallationType.programPatch; 
                        break;
                    case "#singleFileStandalone"    : 
                        this.installationType = InstallationType.standalone; 
                        this.standaloneType = StandaloneType.singleFile;
                        break;
                    case "#singleFileStandaloneLight": 
                        this.installationType = InstallationType.standalone; 
                        this.standaloneType = StandaloneType.singleFileLight;
                        break;
                    case "#cdStandalone"            : 
                        this.installationType = InstallationType.standalone; 
                        this.standaloneType = StandaloneType.cd;
                        break;
                    case "#independentStandalone"   : 
                        this.installationType = InstallationType.standalone; 
                        this.standaloneType = StandaloneType.independent;
                        break;
                    default                         : Helper.Show (ConfigTexts.IDS_WRONG_INSTALL_TYPE + ": " + oNode.InnerText); break;
                    }
                    break;
                case "LibraryRoot":             
                    this.m_sDefaultLibPath = oNode.InnerText;
                    break;
                case "PreselectLibraries":      
                    this.m_bPreselectLibraries = (oNode.InnerText == "yes");
                    break;
                case "Banner":                  
                    this.sBanner = oNode.InnerText;
                    break;
                case "Title":                   
                    this.sInstallationTitle = oNode.InnerText;
                    break;
                case "TargetVersion":           
                    // Appends rather than replaces, so each TargetVersion tag adds one entry.
                    this.targetVersions.Add (oNode.InnerText);
                    break;
                case "#comment":                
                    break;
                default                         : 
                    // Any child tag not listed above stops the whole read.
                    Helper.Show (ConfigTexts.IDS_UNKNOWN_UI_TAG + ": " + oNode.Name); 
                    return false;
                }
            }
            return true;
        }



        //
        // private bool GetActiveLaunchConditionsInfo()
        // 
        private bool GetActiveLaunchConditionsInfo(XmlNode rootNode) {
            // This section has no null check, so LaunchConditions is required just like Header.
            // Each child is one condition, and its own children give Name, DisplayName and Type.
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::LaunchConditions");

            for (int i=0; i<oNodeList.ChildNodes.Count; i++) {
                // oLC starts as null for every condition, so values never carry over from the
                // previous condition.
                XmlNode oChildNode = null;
                LaunchCondition  oLC = null;

                XmlNode oNode = oNodeList.ChildNodes[i];
                // Name must come first among a condition's children, because the later cases use
                // oLC, which only the Name case assigns. For example, a DisplayName before Name is
                // reported as an error.
                for (int j=0; j<oNode.ChildNodes.Count; j++) {
                    oChildNode = oNode.ChildNodes[j];
                    switch (oChildNode.Name) {
                    case "Name"         : 
                        // Naming the same condition twice just selects it again. The uniqueness
                        // check does not flag this, because it scans the known list, where each
                        // name occurs once.
                        int iIndex = this.GetLaunchConditionIndexFromInternalName (oChildNode.InnerText);
                        if (iIndex >= 0) {
                            oLC = knownLaunchConditions[iIndex];
                            oLC.isSelected = true;
                        } else {
                            Helper.Show ("Unknown Launch Condition: " + oChildNode.InnerText); 
                            return false;
                        }
                        break;
                    // The display text is stored under kind code "lc" and the condition's internal
                    // name; a DisplayName arriving before Name fails the read.
                    case "DisplayName"  : if (oLC != null) {ReadLanguageSpecificInfo (oChildNode, sTypeLaunchCondition, oLC.sInternalName);} else {Helper.Show ("Error in Launch Condition: " + oChildNode.InnerText); return false;}break;
                    case "Type"         : 
                        oLC.sType = oChildNode.InnerText;
                        break;
                    case "#comment"     : 
                        break;
                    default             : Helper.Show (ConfigTexts.IDS_UNKNOWN_LAUNCH_CONDITION_TAG + ": " + oChildNode.Name); return false;
                    }
                }
            }
            return true;
        }



        //
        // private bool GetRemoveBeforeInstallInfo()
        // 
        private bool GetRemoveBeforeInstallInfo(XmlNode rootNode) {
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::RemoveBeforeInstall");
            // The RemoveBeforeInstall section is optional.
            if (oNodeList == null) return true;

            foreach (XmlNode oNode in oNodeList.ChildNodes) {
                switch (oNode.Name) {
                case "Guid"     : 
                    try {
                        // The GUID text is added without any format check.
                        this.removeBeforeInstallList.Add (oNode.InnerText);
                    }
                    catch (Exception) {
                    }
                    break;
                case "#comment" : break;
                default         : Helper.Show ("Unknown 'Remove Before Install' Tag: " + oNode.Name); return false;
                }
            }
            return true;
        }



        //
        // private bool GetFamilyInfo()
        // 
        private bool GetFamilyInfo(XmlNode rootNode) {
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::Families");
            if (oNodeList == null) return true;
            
            foreach (XmlNode oNode in oNodeList.ChildNodes) {
                switch (oNode.Name) {
                case "Family"   : 
                    // Each Family gets a fresh list, which becomes the new familyMembers. The
                    // children's tag names are not checked, so every child node, a comment
                    // included, adds its inner text as a member.
                    this.familyMembers = new List<string>();
                    this.families.Add (this.familyMembers);
                    foreach (XmlNode oMember in oNode) {
                        this.familyMembers.Add (oMember.InnerText);
                    }
                    break;
                case "#comment" : break;
                // Any child other than Family or a comment stops the read with a generic message.
                default         : Helper.Show ("Error in 'Family nodes'"); return false;
                }
            }
            return true;
        }



        // 
        // GetCommonProgramsInfo() 
        //
        private bool GetCommonProgramsInfo (XmlNode rootNode) {
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::CommonPrograms");
            // The CommonPrograms section is optional; when it is present, each of its children is
            // parsed by GetCommonProgramNodeInfo.
            if (oNodeList == null) return true;
            return (this.GetCommonProgramNodeInfo (oNodeList));
        }



        // 
        // GetProfileInfo() 
        //
        private bool GetProfileInfo (XmlNode rootNode) {
            // The loop starts at the first Profile found anywhere and walks its following
            // siblings. So every later sibling is parsed as a profile, whatever its tag name.
            // Comments have no children and are skipped by GetProfileNodeInfo. Without any
            // Profile, the list stays empty and the step succeeds.
            XmlNode oNode = rootNode.SelectSingleNode("descendant::Profile");

            while (oNode != null) {
                if (!this.GetProfileNodeInfo (oNode)) return false;
                oNode = oNode.NextSibling;
            }
            return true;
        }



        // 
        // bool GetProfileNodeInfo()
        // 
        private bool GetProfileNodeInfo(XmlNode profileNode) {
            // A node without children adds nothing and still succeeds.
            if (profileNode.HasChildNodes) {
                XmlNode oNode;
                Profile oProfile = new Profile();

                for (int i=0; i<profileNode.ChildNodes.Count; i++) {
                    oNode = profileNode.ChildNodes[i];
                    switch (oNode.Name) {
                    case "Name" : 
                        oProfile.sInternalName = oNode.InnerText; 
                        break;
                    case "DisplayName" : 
                        // Name must come before DisplayName, because the display-text key uses the
                        // internal name read so far.
                        this.ReadLanguageSpecificInfo (oNode, this.sTypeProfile, oProfile.sInternalName); 
                        break;
                    case "Selection"        : 
                        // The selection mode is only validated later, and only for profiles that
                        // list "#allFeatures".
                        oProfile.sSelectionMode = oNode.InnerText; 
                        break;
                    case "isPreselected"    : 
                        oProfile.isPreselected = (oNode.InnerText == "yes"); 
                        break;
                    case "ProfileFeature"   : 
                        string sInternalName = oNode.InnerText;
                        // Feature names are not checked here; CheckConfigFileConsistency later
                        // requires each one to exist in installablePrograms.
                        oProfile.profileFeatureList.Add (sInternalName);
                        break;
                    case "#comment"         : 
                        break;
                    default                 : 
                        Helper.Show (ConfigTexts.IDS_UNKNOWN_PROFILE_TAG + ": " + oNode.Name); 
                        return false;
                    }
                }
                // The profile is added only after every child tag was accepted.
                this.profileList.Add (oProfile);
            }
            return true;
        }



        // 
        // private bool GetFeaturesInfo()
        //
        private bool GetFeaturesInfo (XmlNode rootNode) {
            // The Features section is required: a null node throws inside GetFeaturesNodeInfo.
            // treeLevel starts at -1 so that direct children of Features run at depth 0.
            XmlNode oNodeList = rootNode.SelectSingleNode("descendant::Features");
            this.treeLevel = -1;
            if (!this.GetFeaturesNodeInfo (oNodeList)) return false;
            else return true;
        }



        // 
        // private bool GetFeaturesNodeInfo()
        //
        private bool GetFeaturesNodeInfo (XmlNode featureNode) {
            XmlNode oNode;

            for (int i=0; i<featureNode.ChildNodes.Count; i++) {
                oNode = featureNode.ChildNodes[i];
                // Each non-comment child of Features is parsed as a feature, whatever its tag
                // name.
                if (oNode.Name == "#comment") continue;
                if (!this.GetFeatureNodeInfo (oNode)) {
                    // This message follows the one already shown by the inner parser and names the
                    // top-level node that contained the failure.
                    Helper.Show (ConfigTexts.IDS_UNKNOWN_FEATURE_TAG + ": " + oNode.Name); 
                    return false;
                }
            }
            return true;
        }



        // 
        // private bool GetFeatureNodeInfo()
        //
        private bool GetFeatureNodeInfo(XmlNode featureNode) {
            XmlNode oNode;

            // The object is added before its children are read, so a parent precedes its nested
            // features. For example, Features > A > Feature B yields [..., A, B] in
            // installablePrograms.
            InstallableObject oInstallable = new InstallableObject();
            this.installablePrograms.Add(oInstallable);
            // treeLevel tracks nesting depth while parsing: 0 for a direct child of Features and 1
            // for a Feature nested inside it.
            this.treeLevel ++;

            for (int i=0; i<featureNode.ChildNodes.Count; i++) {
                oNode = featureNode.ChildNodes[i];
                if (!this.GetInstallNodeInfo (oInstallable, oNode)) {
                    Helper.Show (ConfigTexts.IDS_UNKNOWN_FEATURE_TAG + ": " + oNode.Name); 
                    return false;
                }
            }
            // isSelected is set only when every child tag was accepted; a failed feature stays in
            // the list unselected.
            oInstallable.isSelected = true;
            this.treeLevel --;
            return true;
        }



        // 
        // private bool GetCommonProgramNodeInfo()
        // 
        private bool GetCommonProgramNodeInfo (XmlNode commonPgmsNode) {
            XmlNode oNode, oChildNode;

            for (int iIndex = 0; iIndex < commonPgmsNode.ChildNodes.Count; iIndex ++) {
                InstallableObject oInstallable = new InstallableObject();
                oNode  = commonPgmsNode.ChildNodes[iIndex];
                // Comments are skipped by node type. Every other child is taken as a common
                // program, whatever its tag name.
                if (oNode.NodeType == XmlNodeType.Comment) continue;
                
                // Marking the object as a common program makes CheckConfigFileConsistency require
                // a non-empty install path and a name from knownCommonPrograms.
                oInstallable.kindOfFeature = InstallableObject.KindOfFeature.commonProgram;
                this.installablePrograms.Add(oInstallable);
                for (int i=0; i<oNode.ChildNodes.Count; i++) {
                    oChildNode = oNode.ChildNodes[i];
                    // Common programs share the tag parser with features, so the same tag set and
                    // the same ordering rules apply to them.
                    if (!this.GetInstallNodeInfo (oInstallable, oChildNode)) {
                        Helper.Show (ConfigTexts.IDS_UNKNOWN_COMMON_PGM_TAG + ": " + oChildNode.Name); 
                        return false;
                    }
                }
            }
            return true;
        }



        // 
        // private bool GetInstallNodeInfo()
        // 
        private bool GetInstallNodeInfo(InstallableObject oInstallable, XmlNode node) {
            string sTemp;
            GroupObject    oGroup;
            XmlNode oGroupNode;

            // Handles one child tag of a feature or common program. Name must precede DisplayName
            // and CDPath, because both build their keys from the current internal name.
            switch (node.Name) {
            case "Name"                 : 
                oInstallable.sInternalName = node.InnerText;  
                break;
            case "PackageVersion"       : 
                oInstallable.sPackageVersion = node.InnerText;  
                break;
            case "Guid"                 : 
                oInstallable.sGuid = node.InnerText;  
                break;
            case "DisplayName"          : 
                ReadLanguageSpecificInfo (node, this.sTypeInstallableObject, oInstallable.sInternalName);
                break;
            case "ExecutableName"       : 
                oInstallable.sExecutableName = node.InnerText;  
                break;
            case "RegistryName"         : 
                oInstallable.sRegistryName = node.InnerText;  
                break;
            case "ProcessName"          : 
                oInstallable.sProcessName = node.InnerText;  
                break;
            case "IsCaseSuiteProgram"          :
                if (node.InnerText == "yes") {
                    // This flag is only ever set to true here; any other text leaves it as it was.
                    oInstallable.isCaseSuiteProgram = true;
                }
                break;
            case "IsIndependentProgram" : 
                oInstallable.isIndependentProgram = (node.InnerText == "yes");  
                break;
            case "IsTool" : 
                oInstallable.isTool = (node.InnerText == "yes");  
                break;
            case "Condition"            : 
                oInstallable.sCondition = node.InnerText;  
                break;
            case "isPreselected"        : 
                oInstallable.isPreselected = (node.InnerText == "yes");  
                break;
            case "CmdLine"              : 
                oInstallable.sCmdLine = node.InnerText;
                break;
            case "InstallPath"          : 
                oInstallable.sInstallPath = node.InnerText;
                break;
            case "CDPath"               : 
                // The path text is stored in displayNames under kind "pa", and the returned
                // language is added to pgmLanguageList. Only an untagged CDPath, which yields
                // "iv", also sets sCDPath. For example, a CDPath with Lang="de" adds only "de",
                // while a plain CDPath holding "y" adds "iv" and sets sCDPath to "y". A bad
                // attribute set returns "", which is still added.
                sTemp = ReadLanguageSpecificInfo (node, this.sTypePath, oInstallable.sInternalName);
                oInstallable.pgmLanguageList.Add (sTemp);
                if (sTemp == "iv") oInstallable.sCDPath = node.InnerText;
                break;
            case "CD"                   : 
                oInstallable.sCD = node.InnerText;
                break;
            case "Reboot"               : 
                // Only the exact values "no", "delayed" and "immediately" are accepted; any other
                // text fails the read.
                switch (node.InnerText) {
                case "no"           : 
                    oInstallable.kindOfReboot = InstallableObject.KindOfReboot.noReboot; 
                    break;
                case "delayed"      : 
                    oInstallable.kindOfReboot = InstallableObject.KindOfReboot.delayed; 
                    break;
                case "immediately"  : 
                    oInstallable.kindOfReboot = InstallableObject.KindOfReboot.immediate; 
                    break;
                case "#comment"     : break;
                default             : 
                    Helper.Show (ConfigTexts.IDS_UNKNOWN_REBOOT_TAG + ": " + node.InnerText); 
                    return false;
                }
                break;
            case "CopyToTemp"               : 
                // Set to true only for the exact text "yes".
                oInstallable.copyToTemp = node.InnerText == "yes";
                break;
            case "Version" : oInstallable.sNewPgmVersion = node.InnerText; break;
            // RegisterExtension, SpaceC and SpaceD are accepted so they don't count as unknown
            // tags, but their values are ignored.
            case "RegisterExtension" : break;
            case "UninstallTime" :
            // Both tag names fill the same field. Non-numeric text makes Convert.ToInt32 throw,
            // which ReadConfigFile reports as a corrupt file.
            case "DeInstallTime"        : 
                oInstallable.uninstallTime = Convert.ToInt32 (node.InnerText);
                break;
            case "InstallTime"          : 
                oInstallable.installTime = Convert.ToInt32 (node.InnerText);
                break;
            case "SpaceC"               : 
                break;
            case "SpaceD"               : 
                break;
            case "ErrorLevel"          : 
                // Must be numeric, like the time values above.
                oInstallable.ErrorLevel = Convert.ToInt32 (node.InnerText);
                break;
    
            case "ShowInTree"           : 
                oInstallable.showInTree = (node.InnerText == "yes");
                break;
            case "NeedsCommonProgram"   : 
                // Each entry must later match the internal name of some installable object, or the
                // consistency check fails.
                oInstallable.commonPgmList.Add (node.InnerText);
                break;
            case "NeedsProgram"         : 
                // NeedsProgram entries are collected but not checked by
                // CheckConfigFileConsistency.
                oInstallable.pgmList.Add (node.InnerText);
                break;
            case "Group"                : 
                // Each Group tag adds one group, even an empty one with no paths. Unknown tags
                // inside a group are ignored silently rather than failing the read.
                oGroup = new GroupObject();
                if (node.HasChildNodes) {
                    for (int i=0; i<node.ChildNodes.Count; i++) {
                        oGroupNode = node.ChildNodes[i];
                        switch (oGroupNode.Name) {
                        case "CDPath"                  : 
                            oGroup.sCDPath = oGroupNode.InnerText;
                            break;
                        case "InstallPath"             : 
                            oGroup.sInstallPath = oGroupNode.InnerText;
                            break;
                        case "#comment"     : 
                            break;
                        }
                        
                    }
                }
                oInstallable.groupList.Add (oGroup);
                break;
			case "Feature"              : 
                // A nested Feature recurses into GetFeatureNodeInfo. It becomes its own entry in
                // installablePrograms, one level deeper in treeLevel.
                if (!this.GetFeatureNodeInfo (node)) return false;
                break;
            case "#comment"             : 
                break;
            default                     : 
                // An unknown tag fails the read; the callers then show a second message naming the
                // tag.
                Helper.Show (ConfigTexts.IDS_UNKNOWN_INSTALLNODE_TAG + ": " + node.Name); 
                return false;
            }
            return true;
        }



        // 
        // GetNationalTranslationInfo() 
        // private bool 
        //
        private bool GetNationalTranslationInfo (XmlNode rootNode) {
            XmlNode oNodeList;
            XmlNode oNode;
            XmlNode oMainNode;
            XmlNode oFileNode;
            string sProject, sSource, sDestination, sFile;
            // Declared outside the loops, but every File node sets it before the copy commands
            // that use it are built.
            bool isWin32 = false;

            // The CopyNationalTranslations section is optional.
            oNodeList = rootNode.SelectSingleNode("descendant::CopyNationalTranslations");
            if (oNodeList == null) return true;

            for (int i=0; i<oNodeList.ChildNodes.Count; i++) {
                // This per-child try swallows exceptions and only traces them in debug mode, then
                // moves on to the next CopyProject. Examples are a missing Project attribute, a
                // missing translations folder, or a File with attributes but no mode. Commands
                // already added for the failing project stay.
                try {
                    oNode = oNodeList.ChildNodes[i];
                    switch (oNode.Name) {
                    case "CopyProject":     
                        sProject = oNode.Attributes["Project"].Value;
                        string sTempFolder = Path.GetTempPath();
                        // For example, project "Tools" gives <temp>\national
                        // translations\Tools\_translations. Each subfolder there counts as one
                        // language, named after the folder.
                        string sLangDir = Path.Combine (sTempFolder, "national translations");
                        sLangDir = Path.Combine (sLangDir, sProject);
                        sLangDir = Path.Combine (sLangDir, "_translations");
                        // Directory.GetDirectories throws DirectoryNotFoundException when the
                        // folder does not exist; the catch below handles it, and the project is
                        // skipped.
                        string[] sLanguages = Directory.GetDirectories (sLangDir);
                        for (int iCounter = 0; iCounter < oNode.ChildNodes.Count; iCounter ++) {
                            oMainNode = oNode.ChildNodes[iCounter];
                            switch (oMainNode.Name) {
                            case "Copy":
                                try {
                                    // A Copy needs both Source and Destination attributes. A
                                    // missing one throws here, and the return below fails the
                                    // whole read despite the outer try.
                                    sSource = oMainNode.Attributes["Source"].InnerText;
                                    sDestination = oMainNode.Attributes["Destination"].InnerText;
                                }
                                catch (Exception ex) {
                                    Helper.Show ("wrong Copy command: " + ex.Message);
                                    return false;
                                }
                                break;
                            case "#comment":
                                // This continue applies to the inner for loop, so a comment under
                                // CopyProject skips straight to the next child without building
                                // any commands.
                                continue;
                            default : 
                                Helper.Show ("Wrong Copy node: " + oMainNode.Name);
                                return false;
                            }
                            
                            for (int j = 0; j < oMainNode.ChildNodes.Count; j ++) {
                                sFile = "";
                                oFileNode = oMainNode.ChildNodes[j];
                                switch (oFileNode.Name) {
                                case "File": 
                                    sFile = oFileNode.InnerText;
                                    // A File without attributes is non-win32. Otherwise it needs a
                                    // "mode" attribute, and it is win32 only when that value is
                                    // exactly "win32".
                                    if (oFileNode.Attributes.Count == 0) 
                                        isWin32 = false;
                                    else {
                                        string sMode = oFileNode.Attributes["mode"].Value;
                                        isWin32 = sMode == "win32";
                                    }
                                    break;
                                case "#comment":
                                    continue;
                                default:
                                    Helper.Show ("Wrong File node: " + oFileNode.Name);
                                    return false;
                                }
                                
                                // Builds one command per language folder. For example, 2 folders
                                // and 3 File nodes give 6 commands. With no language folders,
                                // nothing is added and no message is shown.
                                foreach (string oLangPath in sLanguages) {
                                    CopyCommand oCopyCommand = new CopyCommand();
                                    oCopyCommand.sProject = sProject;
                                    oCopyCommand.sSource = sSource;
                                    oCopyCommand.sFileName = sFile;
                                    oCopyCommand.sDestination = sDestination;
                                    oCopyCommand.sLanguage = Path.GetFileName(oLangPath);
                                    oCopyCommand.isWin32Mode = isWin32;
                                    copyCommands.Add (oCopyCommand);
                                }
                            }
                        }
                        break;
                    case "#comment":     
                        continue;
                    // An unknown child fails the read; the return leaves the method even inside
                    // the try.
                    default : Helper.Show ("Wrong CopyProject node: " + oNode.Name); return false;
                    }
                }
                catch (Exception ex) {
                    // Only visible in debug mode; otherwise the failing project is skipped
                    // silently.
                    this.DebugTrace (ex.Message);
                }
            }
            return true;
        }



        // 
        // ReadLanguageSpecificInfo() 
        // Read the language specific infos of the configuration-file
        //
        private string ReadLanguageSpecificInfo (XmlNode node, string sKindOf, string sInternalName) {
            string sLanguage;
            XmlAttributeCollection attributes = node.Attributes;

            // Without attributes, the default language code "iv" is used. Exactly one attribute
            // named Lang gives the language. Anything else is reported and returns "" without
            // storing a text.
            if (attributes.Count == 0) {
                sLanguage  = "iv";
            }
            else {
                if (attributes.Count == 1) {
                    if (attributes[0].Name == "Lang") {
                        sLanguage = attributes[0].Value;
                    }
                    else {
                        Helper.Show ("wrong DisplayName-Tag: " + node.InnerXml);
                        return "";
                    }
                }
                else {
                    Helper.Show ("wrong DisplayName-Tag: " + node.InnerXml);
                    return "";
                }
            }
            // For example, Lang="DE", kind "io" and name "Editor" give the key "de.io.Editor".
            // Only the language part is lowercased. displayNames is static, so it is shared by all
            // instances and not cleared between reads, and a repeated key overwrites the earlier
            // text.
            displayNames[sLanguage.ToLower() + "." + sKindOf + "." + sInternalName] = node.InnerText;
            return sLanguage;
        }



        // 
        // GetInstallableObjectFromInternalName() 
        //
        public InstallableObject GetInstallableObjectFromInternalName (string internalName) {
            InstallableObject oInstallable;
            
            // A linear scan with an exact, case-sensitive comparison that returns the first match
            // or null.
            for (int i=0; i<this.installablePrograms.Count; i++) {
                oInstallable = installablePrograms[i];
                if (oInstallable.sInternalName == internalName) {
                    return oInstallable;
                }
            }
            return null;
        }



        // 
        // GetInstallableObjectFromGuid() 
        //
        public InstallableObject GetInstallableObjectFromGuid (string sGuid) {
            InstallableObject oInstallable;
            
            for (int i=0; i<this.installablePrograms.Count; i++) {
                oInstallable = installablePrograms[i];
                // GUIDs are compared as plain strings, so the same GUID written with different
                // case or braces does not match.
                if (oInstallable.sGuid == sGuid) {
                    return oInstallable;
                }
            }
            return null;
        }



        // 
        // GetInstallableObjectFromProcessName() 
        //
        public InstallableObject GetInstallableObjectFromProcessName (string sName) {
            foreach (InstallableObject oInstallable in this.installablePrograms) {
                // Both sides are lowercased, so this match ignores case; the first match in list
                // order wins.
                if (oInstallable.sProcessName.ToLower() == sName.ToLower()) {
                    return oInstallable;
                }
            }
            return null;
        }



        // 
        // CheckConfigFileConsistency()
        // 
        public bool CheckConfigFileConsistency() {
            // ReadConfigFile and GetHeaderInfo reset the version to 0, so a missing or empty
            // MajorVersion fails here.
            if (this.majorVersion <= 0) {
                Helper.Show ("Configuration-file: the version number is missing or not correct");
                return false;
            }

            for (int i=0; i<this.installablePrograms.Count; i++) {
                InstallableObject oInstallable = this.installablePrograms[i];
                if (oInstallable.kindOfFeature == InstallableObject.KindOfFeature.commonProgram) {
                    // A common program needs an install path and one of the names registered in
                    // the constructor.
                    if (oInstallable.sInstallPath == "") {
                        Helper.Show ("Configuration-file: Common Program: missing install-path: " + oInstallable.sInternalName);
                        return false;
                    }
                    if (!this.IsKnownCommonProgram (oInstallable.sInternalName)) {
                        Helper.Show ("Configuration-file: unknown Common Program: " + oInstallable.sInternalName);
                        return false;
                    }
                }
                else {
                    // Required common programs are looked up among all installable objects, so a
                    // name matching a feature also passes.
                    if (oInstallable.commonPgmList != null) {
                        for (int j=0; j<oInstallable.commonPgmList.Count; j++) {
                            string sCommonPgmInternalName = oInstallable.commonPgmList[j];
                            if (this.GetInstallableObjectFromInternalName (sCommonPgmInternalName) == null) {
                                Helper.Show ("Configuration-file, Features: unknown Common Program: " + oInstallable.sInternalName + ", " + sCommonPgmInternalName);
                                return false;
                            }
                        }
                    }
                }
            }

            for (int i=0; i<this.profileList.Count; i++) {
                Profile oProfile = this.profileList[i];
                if (oProfile.profileFeatureList != null) {
                    for (int j=0; j<oProfile.profileFeatureList.Count; j++) {
                        string sFeature = oProfile.profileFeatureList[j];
                        // "#allFeatures" is allowed only with the selection modes "#allFeatures",
                        // "#checkboxes" or "#checkboxesChecked". Every other entry must name an
                        // existing installable object.
                        if (sFeature == "#allFeatures") {
                            if (oProfile.sSelectionMode != "#allFeatures" && oProfile.sSelectionMode != "#checkboxes" && oProfile.sSelectionMode != "#checkboxesChecked") {
                                Helper.Show ("Configuration-file, Profiles: wrong selection mode: " + oProfile.sInternalName + ", " + oProfile.sSelectionMode);
                                return false;
                            }
                        }
                        else {
                            if (this.GetInstallableObjectFromInternalName (sFeature) == null) {
                                Helper.Show ("Configuration-file, Profiles: unknown feature: " + oProfile.sInternalName + ", " + sFeature);
                                return false;
                            }
                        }
                    }
                }
            }

            // check wether all internal names are unique
            Dictionary<string,string> list = new Dictionary<string,string>();
            // Selected launch conditions, installable objects and profiles share one name space,
            // and the dictionary is used only for its keys. For example, selecting the launch
            // condition dotNetFramework40 and also declaring a common program with that name makes
            // the second insert fail.
            for (int i=0; i<this.knownLaunchConditions.Count; i++) {
                LaunchCondition oLC = this.knownLaunchConditions[i];
                if (!oLC.isSelected) continue;
                if (!list.ContainsKey (oLC.sInternalName)) {
                    list.Add (oLC.sInternalName, "");
                }
                else {
                    string sMessage = ConfigTexts.IDS_NAMES_MUST_BE_UNIQUE;
                    // string.Format inserts the clashing name into the localized message text.
                    sMessage = string.Format (sMessage, oLC.sInternalName);
                    Helper.Show (sMessage);
                    return false;
                }
            }
            for (int i=0; i<this.installablePrograms.Count; i++) {
                InstallableObject oInstallable = this.installablePrograms[i];
                if (!list.ContainsKey (oInstallable.sInternalName)) {
                    list.Add (oInstallable.sInternalName, "");
                }
                else {
                    string sMessage = ConfigTexts.IDS_NAMES_MUST_BE_UNIQUE;
                    sMessage = string.Format (sMessage, oInstallable.sInternalName);
                    Helper.Show (sMessage);
                    return false;
                }
            }
            // Profiles are checked last, so a profile named like a feature or a selected launch
            // condition is reported here.
            for (int i=0; i<this.profileList.Count; i++) {
                Profile oProfile = this.profileList[i];
                if (!list.ContainsKey (oProfile.sInternalName)) {
                    list.Add (oProfile.sInternalName, "");
                }
                else {
                    string sMessage = ConfigTexts.IDS_NAMES_MUST_BE_UNIQUE;
                    sMessage = string.Format (sMessage, oProfile.sInternalName);
                    Helper.Show (sMessage);
                    return false;
                }
            }
            return true;
        }



        // 
        // GetLaunchConditionIndexFromInternalName()
        //  
        public int GetLaunchConditionIndexFromInternalName (string sInternalName) {
            // Returns the position of the name in knownLaunchConditions, or -1 when it is absent;
            // the comparison is exact and case-sensitive.
            for (int i=0; i<this.knownLaunchConditions.Count; i++) {
                LaunchCondition oLC = this.knownLaunchConditions[i];
                if (sInternalName == oLC.sInternalName) return i;
            }
            return -1;
        }



        // 
        // IsKnownLaunchCondition()
        //  
        public bool IsKnownLaunchCondition (string sInternalName) {
            return (-1 != this.GetLaunchConditionIndexFromInternalName (sInternalName));
        }



        /// <summary>
        /// Checks the name against the fixed list from the constructor, comparing exactly and
        /// case-sensitively.
        /// </summary>
        public bool IsKnownCommonProgram (string sInternalName) {
            for (int i=0; i<this.knownCommonPrograms.Count; i++) {
                InstallableObject oInstallable = this.knownCommonPrograms[i];
                if (sInternalName == oInstallable.sInternalName) return true;
            }
            return false;
        }



        // 
        // CreateGuidDirectoryInfo()
        //  
        private void CreateGuidDirectoryInfo() {
            // Objects without a GUID are skipped. Dictionary.Add throws ArgumentException on a
            // duplicate key, which is caught and reported, so the first object keeps the GUID and
            // the loop goes on.
            foreach (InstallableObject oInstallable in this.installablePrograms) {
                try {
                    if (oInstallable.sGuid != null) this.guidDict.Add(oInstallable.sGuid, oInstallable);
                }
                catch (Exception) {
                    Helper.Show (oInstallable.sInternalName + ": guid already exists");
                }
            }
        }



		/// <summary>
		/// Shows the message only when the debugging flag passed to the constructor was true.
		/// </summary>
		private void DebugTrace (string sMessage) {
			if (this.m_bDebugging) {
                Helper.Show (sMessage);
			}
		} // DebugTrace()



    } // class
} // namespace
