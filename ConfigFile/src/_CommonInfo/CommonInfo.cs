/*
 * Gathers what the installer needs to know about the machine and about the programs listed in the
 * configuration. The CommonInfo constructor stores the configuration in the static cfg and then
 * builds one probe object per topic: OS version, runtimes, drivers, suite programs, permissions
 * and hardware. Each probe reads the registry, files or Win32 calls in its own constructor and
 * keeps the results in public fields. UninstallableInfoClass fills the static
 * actuallyUninstallablePrograms and actuallyAvailableVersions lists and links configured programs
 * to their uninstall entries; CaseBasisInfoClass reads those lists afterwards.
 * GetInstalledCSPrograms later walks the configured programs and sets their installed flags and
 * versions from the probe results, the uninstall-key list and the suite's own registry tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using _ConfigFile;
using _HelperDll;
using System.Data.OleDb;
using System.Diagnostics;

namespace _CommonInfo
{
    /// <summary>
    /// CommonInfo
    /// </summary>
    public class CommonInfo
    {
        /// <summary>
        /// Package versions offered for uninstall. UninstallableInfoClass.GetUninstallableVersions
        /// clears and refills this list, and it checks Contains before each add, so each version
        /// appears at most once.
        /// </summary>
        public static List<string> actuallyAvailableVersions = new List<string>();	// Versions actually uninstallable

        /// <summary>
        /// UninstallableInfoClass.GetUninstallablePrograms fills this with configured entries
        /// matched to uninstall-key GUIDs. It is static, so every CommonInfo instance shares it and
        /// each rebuild clears it. CaseBasisInfoClass reads it, so it must be filled before that
        /// probe is created.
        /// </summary>
        public static List<InstallableObject> actuallyUninstallablePrograms = new List<InstallableObject>();	// Programs actually uninstallable

        /// <summary>
        /// Static so that nested probe classes (CaseMonitorInfoClass, CaseBasisInfoClass,
        /// UninstallableInfoClass) can reach the configuration while they run. Creating a second
        /// CommonInfo replaces it for all of them.
        /// </summary>
        public static ConfigFileClass cfg;

        // Fill information for the various programs (installed or installable)
        public OSInfo osInfo;
        public DotNetInfoClass dotNetInfoClass;
        public WindowsInstallerInfoClass windowsInstallerInfoClass;
        public IEInfoClass ieInfoClass;
        public IISInfoClass iisInfoClass;
        public MDACInfoClass mdacInfoClass;
        public SQLInfoClass sqlInfoClass;
        public JavaInfoClass javaInfoClass;
        public AdobeReaderInfoClass adobeReaderInfoClass;
        public AccessInfoClass accessInfoClass;
        public VCRedistClass vcRedistClass;
        public SQLServerCompactClass sqlServerCompactClass;
        public MSChartDotNet35Class msChartDotNet35Class;
        public HaspDriverInfoClass haspDriverInfoClass;
        public CaseMonitorInfoClass caseMonitorInfoClass;
        public CorelDrawInfoClass corelDrawInfoClass;
        public PermissionsInfoClass permissionsInfoClass;
        public SystemInfoClass systemInfoClass;
        public UninstallableInfoClass uninstallableInfoClass;
        // End information for the various programs (installed or installable)

        public CaseBasisInfoClass caseBasisInfoClass;
        public BonjourInfoClass bonjourInfoClass;

        /// <summary>
        /// Constructor to call for CommonInfoClass() loader
        /// </summary>
        /// <param name="cfg"></param>
        public CommonInfo(ConfigFileClass cfg)
        {
            // cfg must be assigned before GetCommonInfo, because several probe constructors read
            // CommonInfo.cfg during construction.
            CommonInfo.cfg = cfg;
            GetCommonInfo();
        }

        /// <summary>
        /// Creates every probe, and each constructor does its detection at once, so the order
        /// matters: uninstallableInfoClass must come before caseBasisInfoClass, which checks
        /// actuallyUninstallablePrograms. Returns true whenever it completes. Probes without their
        /// own try block, such as SQLServerCompactClass and SystemInfoClass, let exceptions escape
        /// to the caller of the CommonInfo constructor.
        /// </summary>
        private bool GetCommonInfo()
        {
            osInfo = new OSInfo();
            dotNetInfoClass = new DotNetInfoClass();
            windowsInstallerInfoClass = new WindowsInstallerInfoClass();
            ieInfoClass = new IEInfoClass();
            iisInfoClass = new IISInfoClass();
            mdacInfoClass = new MDACInfoClass();
            sqlInfoClass = new SQLInfoClass();
            javaInfoClass = new JavaInfoClass();
            adobeReaderInfoClass = new AdobeReaderInfoClass();
            accessInfoClass = new AccessInfoClass();
            vcRedistClass = new VCRedistClass();
            sqlServerCompactClass = new SQLServerCompactClass();
            msChartDotNet35Class = new MSChartDotNet35Class();
            haspDriverInfoClass = new HaspDriverInfoClass();
            caseMonitorInfoClass = new CaseMonitorInfoClass();
            corelDrawInfoClass = new CorelDrawInfoClass();
            permissionsInfoClass = new PermissionsInfoClass(); 
            systemInfoClass = new SystemInfoClass();
            uninstallableInfoClass = new UninstallableInfoClass();
            caseBasisInfoClass = new CaseBasisInfoClass();
            bonjourInfoClass = new BonjourInfoClass();
            return true; 
        }

        /// <summary>
        /// Replaces the contents of the caller's list with the non-empty sProcessName values of the
        /// configured programs, in configuration order. Duplicate names are kept.
        /// </summary>
        public void GetProcessNamesList(List<string> processNames)
        {
            processNames.Clear();

            InstallableObject oInst;
            string sTmp;

            for (int ix = 0; ix < cfg.installablePrograms.Count; ix++)
            {
                oInst = cfg.installablePrograms[ix];
                sTmp = oInst.sProcessName;
                if (sTmp != "")
                    processNames.Add(sTmp);
            }
        }

        /// <summary>
        /// Sets isAlreadyInstalled, showInAlreadyInstalled and the displayed version
        /// (oInstalled.sCSPgmVersion) for each configured program. It first builds a fresh
        /// uninstall-key list and lets AddInfoFromCSRegistry fill suite install details. It then
        /// dispatches on sInternalName, mostly copying results that the probes computed when they
        /// were built. Cases that write into oInst.oInstalled assume it is non-null. A null one
        /// throws, and the outer catch shows the message and stops the loop for all remaining
        /// programs. The method returns true either way.
        /// </summary>
        public bool GetInstalledCSPrograms()
        {
            List<InstalledObject> installedProgramsListMsi = new List<InstalledObject>();	// Used to list installed programs.
            GetInstalledProgramsListMsi(installedProgramsListMsi);

            // Runs before the switch so that later cases, such as the one reading version.txt,
            // find oInst.oInstalled.sCSInstallPath already filled from the suite registry.
            AddInfoFromCSRegistry();

            try
            {
                InstallableObject oInst;
                InstalledObject oInstalled;
                int mdacMajorVersion;
                int mdacMinorVersion;

                for (int ix = 0; ix < cfg.installablePrograms.Count; ix++)
                {
                    oInst = cfg.installablePrograms[ix];
                    // An entry without an internal name cannot match any case, so it is skipped.
                    if (string.IsNullOrEmpty(oInst.sInternalName))
                        continue;

                    switch (oInst.sInternalName)
                    {
                        case "Bonjour 2.0.2.0":
                            oInst.isAlreadyInstalled = bonjourInfoClass.isInstalled;
                            break;

                        case "WindowsInstaller":
                            oInst.showInAlreadyInstalled = false;
                            int wiMajorVersion = windowsInstallerInfoClass.majorVersion;
                            int wiMinorVersion = windowsInstallerInfoClass.minorVersion;
                            // Major and minor are folded into one number for a threshold test.
                            // Version 3.1 gives 3*10+1 = 31 and passes, 3.0 gives 30 and fails,
                            // and 4.5 gives 45 and passes.
                            oInst.isAlreadyInstalled = (wiMajorVersion * 10 + wiMinorVersion >= 31);
                            oInst.oInstalled.sCSPgmVersion = windowsInstallerInfoClass.sVersion;
                            break;

                        case "JavaRuntime":
                            // Folds the four version parts from JavaInfoClass into one number. The
                            // subkey 1.6.0_05 parses to 1, 6, 0 and 5, giving 10000+6000+0+5 =
                            // 16005, the lowest value accepted; 1.6.0_04 gives 16004 and is not
                            // marked installed. This case only ever sets the flag to true.
                            int javaSum = javaInfoClass.majorVersion * 10000
                                + javaInfoClass.minorVersion * 1000
                                + javaInfoClass.version3 * 100
                                + javaInfoClass.version4;
                            if (javaSum >= 16005)
                                oInst.isAlreadyInstalled = true;
                            // The registry subkey uses an underscore before the update number, so
                            // 1.6.0_05 is shown as 1.6.0.05.
                            if (javaInfoClass.sVersion.Length > 0)
                                oInst.oInstalled.sCSPgmVersion = javaInfoClass.sVersion.Replace("_", ".");
                            break;

                        case "AdobeReader":
                            // A positive major version from the registry scan counts as installed.
                            // If the scan found nothing, the uninstall DisplayVersion already on
                            // oInst.oInstalled is tried next.
                            oInst.isAlreadyInstalled = (adobeReaderInfoClass.majorVersion > 0);
                            oInst.oInstalled.sCSPgmVersion = adobeReaderInfoClass.sVersion;

                            if (!oInst.isAlreadyInstalled)	// Check number two
                            {
                                // Any non-empty uninstall DisplayVersion is enough here, and it
                                // also replaces the version string copied just above.
                                if (oInst.oInstalled.sMSDisplayVersion != "")
                                {
                                    oInst.isAlreadyInstalled = true;
                                    oInst.oInstalled.sCSPgmVersion = oInst.oInstalled.sMSDisplayVersion;
                                }
                            }
                            break;

                        case "Mdac28":
                            oInst.showInAlreadyInstalled = false;
                            mdacMajorVersion = mdacInfoClass.majorVersion;
                            mdacMinorVersion = mdacInfoClass.minorVersion;
                            // The minor part is weighted by one and compared as a whole number. A
                            // registry value of 2.81.1117.0 gives 2 and 81, so 2*100+81 = 281
                            // passes, and 2.80 gives exactly 280.
                            if (mdacMajorVersion * 100 + mdacMinorVersion >= 280)
                                oInst.isAlreadyInstalled = true;
                            // The OSInfo flag marks the component present whatever the registry
                            // holds. Both checks only ever set true, so either one is enough.
                            if (osInfo.isXPSP2Plus)
                                oInst.isAlreadyInstalled = true;
                            oInst.oInstalled.sCSPgmVersion = mdacInfoClass.sVersion;
                            break;

                        case "AccessRuntime":
                            oInst.showInAlreadyInstalled = false;
                            // Looks for an exact display-name match in the fresh uninstall list.
                            // On a hit it copies that entry's DisplayVersion into its
                            // sCSPgmVersion, makes the entry the new oInst.oInstalled and stops at
                            // the first match.
                            for(int ix1=0; ix1 < installedProgramsListMsi.Count; ix1++)
                            {
                                oInstalled = installedProgramsListMsi[ix1];
                                if (oInstalled.sMSDisplayName == "Microsoft Access 2002 Runtime")
                                {
                                    oInst.isAlreadyInstalled = true;
                                    oInstalled.sCSPgmVersion = oInstalled.sMSDisplayVersion;
                                    oInst.oInstalled = oInstalled;
                                    break;
                                }
                            }
                            break;

                        case "SQLServerCompact":
                            // The four compact-database cases copy flags from
                            // SQLServerCompactClass. That class only tests whether a fixed
                            // uninstall GUID key has a VersionMajor value, and its 64-bit flags
                            // stay false unless RegistryFunctions.Is64Bit is true.
                            oInst.isAlreadyInstalled = sqlServerCompactClass.isInstalled32;
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "SQLServerCompact64":
                            oInst.isAlreadyInstalled = sqlServerCompactClass.isInstalled64;
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "SQLServerCompact_40":
                            oInst.isAlreadyInstalled = sqlServerCompactClass.isInstalled32_40;
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "SQLServerCompact64_40":
                            oInst.isAlreadyInstalled = sqlServerCompactClass.isInstalled64_40;
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "VC2010Redist":
                            // VCRedistClass provides these flags through the same kind of
                            // fixed-GUID presence test.
                            oInst.isAlreadyInstalled = (vcRedistClass.isInstalledVC2010Redist);
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "VC2008Redist":
                            oInst.isAlreadyInstalled = (vcRedistClass.isInstalledVC2008Redist);
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "MSChartDotNet35":
                            // Only hides the entry; isAlreadyInstalled keeps whatever value the
                            // configuration object already had.
                            oInst.showInAlreadyInstalled = false;
                            break;

                        case "HaspDriver":
                            oInst.showInAlreadyInstalled = false;
                            // HaspDriverInfoClass.isInstalled is true only for driver versions
                            // 5.20 and above, so an older driver leaves the program marked as not
                            // installed.
                            if (!haspDriverInfoClass.isInstalled)
                            {
                                break;
                            }
                            oInst.isAlreadyInstalled = true;
                            int hdMajorVersion = haspDriverInfoClass.majorVersion;
                            int hdMinorVersion = haspDriverInfoClass.minorVersion;

                            oInst.oInstalled.sCSPgmVersion = haspDriverInfoClass.sVersion;
                            break;


                        case "CASEMonitorDataServer":
                            // Unlike the exact match used by the AccessRuntime case, this is a
                            // substring test. The loop does not break, so when several uninstall
                            // entries contain the text the last one wins. Each hit looks up the
                            // install path and reads the server executable's file version.
                            string sSearchString = "CASE-Monitor DataServer";
                            for (int ix2 = 0; ix2 < installedProgramsListMsi.Count; ix2++)
                            {
                                oInstalled = installedProgramsListMsi[ix2];
                                if (sSearchString.Length > 0 &&
                                    oInstalled.sMSDisplayName.IndexOf(sSearchString) >= 0)
                                {
                                    oInst.oInstalled = oInstalled;
                                    oInst.isAlreadyInstalled = true;

                                    string rKey = @"Software\Talnodor\CASE-Monitor\1.0\";
                                    string sTmpInstallPath;

                                    // If the registry value is missing or the file can't be read,
                                    // sCSPgmVersion keeps the DisplayVersion copied from the
                                    // uninstall entry. File errors are swallowed so that one bad
                                    // path does not end the outer loop.
                                    if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, rKey, "InstallPathDataServer", out sTmpInstallPath))
                                    {
                                        try
                                        {
                                            string serverPath = Path.Combine(sTmpInstallPath, "IBSDataServer.exe");
                                            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(serverPath);
                                            // File version strings may use commas as separators,
                                            // and these are turned into dots, so 1,2,0,5 becomes
                                            // 1.2.0.5.
                                            oInst.oInstalled.sCSPgmVersion = fvi.FileVersion.Replace(",", ".");
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            break;

                        case "CASEMonitorWebServer":
                            // Same pattern as the data-server case, with a different search text
                            // and registry value, and a file under the install path's bin folder.
                            sSearchString = "CASE-Monitor WebServer";

                            for (int ix2 = 0; ix2 < installedProgramsListMsi.Count; ix2++)
                            {
                                oInstalled = installedProgramsListMsi[ix2];
                                if (sSearchString.Length > 0 &&
                                    oInstalled.sMSDisplayName.IndexOf(sSearchString) >= 0)
                                {
                                    oInst.oInstalled = oInstalled;
                                    oInst.isAlreadyInstalled = true;

                                    string rKey = @"Software\Talnodor\CASE-Monitor\1.0\";
                                    string sTmpInstallPath;

                                    if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, rKey, "InstallPathWebServer", out sTmpInstallPath))
                                    {
                                        try
                                        {
                                            string serverPath = Path.Combine(sTmpInstallPath, @"bin\IBS.dll");
                                            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(serverPath);
                                            oInst.oInstalled.sCSPgmVersion = fvi.FileVersion.Replace(",", ".");
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            break;

                        case "CASEOffer":
                            // Only entries flagged as suite programs get the database version
                            // lookup. GetCOInfo and GetCBInfo differ only in the display-name text
                            // they search for and their error prefix.
                            if (oInst.isCaseSuiteProgram)
                                GetCOInfo(oInst, installedProgramsListMsi);
                            break;

                        case "CASEBuilder":
                            if (oInst.isCaseSuiteProgram)
                                GetCBInfo(oInst, installedProgramsListMsi);
                            break;

                        case "CorelDrawMacros":
                            // Copies the result of CorelDrawInfoClass, which reports macros only
                            // when the uninstall entry, the macro package file and a non-empty
                            // version.txt are all found.
                            if (corelDrawInfoClass.isInstalledCorelMacros)
                            {
                                oInst.isAlreadyInstalled = true;
                                oInst.oInstalled.sCSPgmVersion = corelDrawInfoClass.sCorelMacroVersion;
                            }
                            break;

                        // get info from CS registry for installed TPC
                        case "TPC":
                            string sTmpVersion = "";
                            try
                            {
                                // With no uninstall display name there is nothing to read. break
                                // leaves the switch from inside the try.
                                if (string.IsNullOrEmpty(oInst.oInstalled.sMSDisplayName))
                                    break;

                                string sTmpPath = Path.Combine(oInst.oInstalled.sCSInstallPath, @"color\version.txt");
                                StreamReader reader = new StreamReader(sTmpPath);
                                string sVersion = reader.ReadLine();
                                reader.Close();
                                string[] sTmp = sVersion.Split(' ');

                                sTmpVersion = sTmp[3];

                                int ivCheck = CompareVersions(sTmpVersion, sTmpVersion);
                                if (ivCheck != 0)
                                    throw new Exception("String cannot be converted");

                                oInst.isAlreadyInstalled = true;
                                oInst.oInstalled.sCSPgmVersion = sTmpVersion;
                            }
                            catch (Exception) { }
                            break;

                        // These internal names, and any name not listed, are left unchanged by
                        // this method.
                        case "CASEBasis_2.5":
                        case "CASEBasis_2.2":
                        case "CASEBasis_2.1":
                        case "CASEBasis_2.0":
                            break;

                        case "CASE-Sun_Web_2.0":
                            break;
                                
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops processing of the remaining programs and is shown to the
                // user. The method still returns true.
                Helper.Show("Error: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Marks the installable as installed when any uninstall entry's display name contains the
        /// search text, then reads the program's version from its Jet database. The first matching
        /// entry wins. oInstallable.oInstalled is replaced only when it was null, but the install
        /// path used below always comes from the matched entry. A missing path or a missing .mdw or
        /// .mde file gives the version ?. Any other failure, such as a database open error, is
        /// shown through Helper.Show and leaves the version as it was.
        /// </summary>
        private void GetCOInfo(InstallableObject oInstallable, List<InstalledObject> installedProgramsListMsi)
        {
            InstalledObject oInstalled = null;
            bool found = false;
            try
            {
                // Check if found in installedProgramsListMsi
                for (int ix = 0; ix < installedProgramsListMsi.Count; ix++)
                {
                    oInstalled = installedProgramsListMsi[ix];
                    if (oInstalled.sMSDisplayName.IndexOf("CASE-Offer") >= 0)
                    {
                        found = true;
                        if (oInstallable.oInstalled == null)
                            oInstallable.oInstalled = oInstalled;
                        oInstallable.isAlreadyInstalled = true;
                        break;
                    }
                }
                if (found)
                {
                    string sInstallPath = oInstalled.sCSInstallPath;
                    if (sInstallPath == "")
                    {
                        oInstallable.oInstalled.sCSPgmVersion = "?";
                        return;
                    }
                    // Get version info from database of mde
                    string sPathMdw = Path.Combine(sInstallPath, "CASE.mdw");
                    string sPathMde = Path.Combine(sInstallPath, "CASE.mde");
                    if (!File.Exists(sPathMdw) || !File.Exists(sPathMde))
                    {
                        oInstallable.oInstalled.sCSPgmVersion = "?";
                        return;
                    }
                    // Opens the .mde as the data source, with the .mdw as the Jet workgroup file,
                    // under a fixed user ID and no password. The Jet OLEDB 4.0 provider is
                    // available only to 32-bit processes, so this open succeeds only when the
                    // process runs as 32-bit.
                    string sConnectionString = @"Provider=""Microsoft.Jet.OLEDB.4.0"";User ID=CASE;Jet OLEDB:System database=""" + sPathMdw + @""";Data Source=""" + sPathMde + @""";";
                    using (OleDbConnection oDBConnection = new OleDbConnection(sConnectionString))
                    {
                        oDBConnection.Open();
                        string sSql = "SELECT * FROM Info";
                        OleDbCommand oDBCommand = new OleDbCommand(sSql, oDBConnection);
                        OleDbDataReader oDBReader = oDBCommand.ExecuteReader();
                        // The Info table is read as name/value rows, and its first column must be
                        // a string. Every row named Version overwrites the result, so the last
                        // such row wins.
                        while (oDBReader.Read())
                        {
                            string name = oDBReader.GetString(0);
                            string value = oDBReader.GetValue(1).ToString();
                            if (name == "Version")
                                oInstallable.oInstalled.sCSPgmVersion = value;
                        }
                        oDBReader.Close();
                        oDBConnection.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                Helper.Show("Get CASE-Offer info: " + ex.Message);
            }
        }

        /// <summary>
        /// Matches GetCOInfo step for step: the same uninstall-list match, the same database file
        /// names and the same Info table. Only the display-name text and the error prefix differ.
        /// </summary>
        private void GetCBInfo(InstallableObject oInstallable, List<InstalledObject> installedProgramsListMsi)
        {
            InstalledObject oInstalled = null;
            bool found = false;
            try
            {
                // Check if found in installedProgramsListMsi
                for (int ix = 0; ix < installedProgramsListMsi.Count; ix++)
                {
                    oInstalled = installedProgramsListMsi[ix];
                    if (oInstalled.sMSDisplayName.IndexOf("CASE-Builder") >= 0)
                    {
                        found = true;
                        if (oInstallable.oInstalled == null)
                            oInstallable.oInstalled = oInstalled;
                        oInstallable.isAlreadyInstalled = true;
                        break;
                    }
                }
                if (found)
                {
                    string sInstallPath = oInstalled.sCSInstallPath;
                    if (sInstallPath == "")
                    {
                        oInstallable.oInstalled.sCSPgmVersion = "?";
                        return;
                    }
                    // Get version info from database of mde
                    string sPathMdw = Path.Combine(sInstallPath, "CASE.mdw");
                    string sPathMde = Path.Combine(sInstallPath, "CASE.mde");
                    if (!File.Exists(sPathMdw) || !File.Exists(sPathMde))
                    {
                        oInstallable.oInstalled.sCSPgmVersion = "?";
                        return;
                    }
                    string sConnectionString = @"Provider=""Microsoft.Jet.OLEDB.4.0"";User ID=CASE;Jet OLEDB:System database=""" + sPathMdw + @""";Data Source=""" + sPathMde + @""";";
                    using (OleDbConnection oDBConnection = new OleDbConnection(sConnectionString))
                    {
                        oDBConnection.Open();
                        string sSql = "SELECT * FROM Info";
                        OleDbCommand oDBCommand = new OleDbCommand(sSql, oDBConnection);
                        OleDbDataReader oDBReader = oDBCommand.ExecuteReader();
                        while (oDBReader.Read())
                        {
                            string name = oDBReader.GetString(0);
                            string value = oDBReader.GetValue(1).ToString();
                            if (name == "Version")
                                oInstallable.oInstalled.sCSPgmVersion = value;
                        }
                        oDBReader.Close();
                        oDBConnection.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                Helper.Show("Get CASE-Builder info: " + ex.Message);

            }
        }

        /// <summary>
        /// Fills the list with the programs registered in the uninstall key.
        /// </summary>
        /// <param name="installedProgramsListMsi"></param>
        /// <returns></returns>
        public static bool GetInstalledProgramsListMsi(List<InstalledObject> installedProgramsListMsi)
        {
            // Clears the caller's list, then adds one InstalledObject for each uninstall subkey
            // that has a non-empty DisplayName and whose key name contains {, meaning GUID-named
            // entries. Keys named any other way are ignored. If the uninstall key cannot be
            // enumerated, it returns false and leaves the list empty.
            installedProgramsListMsi.Clear();
            string[] subKeys;

            string KEY_UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

            bool found = RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL, out subKeys);
            if (!found)
            {
                return false;
            }

            string sDisplayName;
            string path;
            string SubKey;

            int nItems = subKeys.GetLength(0);
            for (int ix = 0; ix < nItems; ix++)
            {
                SubKey = subKeys[ix];
                // KEY_UNINSTALL already ends with a backslash, so plain concatenation gives a
                // valid subkey path.
                path = KEY_UNINSTALL + SubKey;
                bool found1 = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, path, "DisplayName", out sDisplayName);

                if (found1)
                    if (sDisplayName != "")
                        if (SubKey.IndexOf("{") >= 0)
                        {
                            InstalledObject oInstalled = new InstalledObject();
                            oInstalled.sMSGuid = SubKey;
                            // GetInstalledObjectProperties returns true in every path, so every
                            // qualifying key is added. DisplayName is then assigned again from the
                            // value read above.
                            bool bFound = GetInstalledObjectProperties(oInstalled, sDisplayName);
                            if (bFound)
                            {
                                oInstalled.sMSDisplayName = sDisplayName;
                                installedProgramsListMsi.Add(oInstalled);
                            }
                        }
            }
            return true;
        }

        /// <summary>
        /// Copies the standard uninstall values into oInstalled, each only when present.
        /// UninstallString is lowercased. DisplayVersion goes into both sMSDisplayVersion and
        /// sCSPgmVersion. InstallLocation loses a trailing backslash, so C:\App\ becomes C:\App.
        /// VersionMajor and VersionMinor are stored as integers. Fields with no value keep what the
        /// object already held.
        /// </summary>
        private static bool GetInstalledObjectProperties(InstalledObject oInstalled, string sExecutableName)
        {
            string KEY_UNINSTALL_GUID = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + oInstalled.sMSGuid;

            if (KEY_UNINSTALL_GUID != "")
            {
                string sValue;
                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "UninstallString", out sValue))
                {
                    oInstalled.sMSUninstallString = sValue.ToLower();
                }

                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "DisplayName", out sValue))
                {
                    oInstalled.sMSDisplayName = sValue;
                }

                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "DisplayVersion", out sValue))
                {
                    oInstalled.sCSPgmVersion = oInstalled.sMSDisplayVersion = sValue;
                }

                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "InstallDate", out sValue))
                {
                    oInstalled.sMSInstallDate = sValue;
                }

                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "InstallLocation", out sValue))
                {
                    if (sValue.EndsWith(@"\"))
                        oInstalled.sMSInstallLocation = sValue.Substring(0, sValue.Length - 1);
                    else
                        oInstalled.sMSInstallLocation = sValue;
                }

                int ic;
                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "VersionMajor", out ic))
                {
                    oInstalled.majorVersion = ic;
                }

                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, KEY_UNINSTALL_GUID, "VersionMinor", out ic))
                {
                    oInstalled.minorVersion = ic;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// For each configured suite program that is already linked to an uninstall entry with an
        /// InstallLocation, reads install details from the suite's registry tree through
        /// GetInstallDetails. Other programs are left alone. The per-program results are ignored,
        /// and the method always returns true.
        /// </summary>
        private bool AddInfoFromCSRegistry()
        {
            InstallableObject oInstallable;
            string sTmpInstallPath;
            bool isErrorFree = true;

            string KEY_CS = @"Software\Talnodor\CASE";

            for(int ix = 0; ix < cfg.installablePrograms.Count; ix ++)
            {
                oInstallable = cfg.installablePrograms[ix];
                if (oInstallable.oInstalled != null)
                {
                    sTmpInstallPath = oInstallable.oInstalled.sMSInstallLocation;
                    if (oInstallable.isCaseSuiteProgram)
                    {
                        if (sTmpInstallPath != "")
                        {
                            GetInstallDetails(KEY_CS, oInstallable);
                        }
                    }
                }
            }
            return isErrorFree;
        }

        /// <summary>
        /// Reads install path and version of the program from the suite's registry key.
        /// </summary>
        /// <param name="sRegKey"></param>
        /// <param name="oInstallable"></param>
        /// <returns></returns>
        public bool GetInstallDetails(string sRegKey, InstallableObject oInstallable)
        {
            // Searches sRegKey for a program subkey whose name contains
            // oInstallable.sRegistryName. When that subkey's ProductCode matches the uninstall
            // GUID (case-insensitive), it copies the install path and the executable's file
            // version into oInstallable.oInstalled, which must be non-null. It returns true as
            // soon as the first name-matching program key has been handled, whether or not a
            // ProductCode matched. It returns false when the key cannot be enumerated or no key
            // name matches.
            string sPackageVersion;
            string sKey1;
            string[] programKeys;
            string[] subKeys;
            string sProgramKey = "";
            string sTmpVersion = "";
            string sTmpInstallPath = "";
            string sTmpPackage = "";
            if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sRegKey, out programKeys))
            {
                InstalledObject oInstalled;
                for (int ix = 0; ix < programKeys.GetLength(0); ix++)
                {
                    sProgramKey = programKeys[ix];
                    if (sProgramKey.ToLower() == "tools")
                    {
                        // A tools subkey is searched recursively with the same program, and the
                        // recursive result is ignored. Path.Combine works here because registry
                        // paths use backslashes like file paths.
                        GetInstallDetails(Path.Combine(sRegKey, "tools"), oInstallable);
                    }
                    else
                    {
                        if (sProgramKey.IndexOf(oInstallable.sRegistryName) < 0)
                            continue;

                        string tmp = Path.Combine(sRegKey, sProgramKey);
                        bool found = false;
                        // When enumeration of the program key succeeds, a version subkey is chosen
                        // by package version. When it fails, the program key itself is read for
                        // InstallPath and ProductCode.
                        if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, tmp, out subKeys))
                        {
                            List<String> selectedKeys = new List<string>();
                            string key;
                            if (subKeys != null && subKeys.Length > 0)
                            {
                                foreach (string subKey in subKeys)
                                {
                                    key = subKey;
                                    try
                                    {
                                        RegistryKey xKey = RegistryFunctions.GetRegKey(RegistryFunctions.Regkind.hklm, Path.Combine(tmp, key));
                                        if (xKey != null)
                                        {
                                            sPackageVersion = "";
                                            bool blnTmp = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, Path.Combine(tmp, key), "Package", out sPackageVersion);
                                            // A subkey without a Package value is accepted if its
                                            // own name equals the wanted package version, or in
                                            // every case for the entry registered under the
                                            // suite's own name. A subkey with a Package value is
                                            // accepted when that value equals the wanted version
                                            // or, read as a ;-separated list, contains it: Package
                                            // 3.0;3.1 matches 3.1, but 3.10 does not.
                                            if (!blnTmp || sPackageVersion == null || sPackageVersion.Length <= 0)
                                            {
                                                if (key == oInstallable.sPackageVersion || oInstallable.sRegistryName == "CASE-Suite")
                                                    selectedKeys.Add(key);
                                            }
                                            else
                                                if (sPackageVersion == oInstallable.sPackageVersion)
                                                {
                                                    selectedKeys.Add(key);
                                                }
                                                else
                                                {
                                                    List<string> splitPackageVersions = new List<string>(sPackageVersion.Split(';'));
                                                    if (splitPackageVersions.Contains(oInstallable.sPackageVersion))
                                                        selectedKeys.Add(key);
                                                }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }

                            // Candidates are checked in enumeration order, and the first whose
                            // ProductCode equals the uninstall GUID wins. If none matches, found
                            // stays false, and the temporaries, which hold the last candidate's
                            // values, go unused.
                            foreach (string subKey in selectedKeys)
                            {
                                key = subKey;
                                sTmpInstallPath = "";
                                sTmpVersion = "";
                                sTmpPackage = "";
                                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, Path.Combine(tmp, key), "InstallPath", out sKey1))
                                    sTmpInstallPath = sKey1;
                                if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, Path.Combine(tmp, key), "ProductCode", out sKey1))
                                    sTmpPackage = sKey1;

                                if (sTmpPackage.ToLower() == oInstallable.oInstalled.sMSGuid.ToLower())
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            sTmpInstallPath = "";
                            sTmpVersion = "";
                            sTmpPackage = "";
                            if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, tmp, "InstallPath", out sKey1))
                                sTmpInstallPath = sKey1;

                            if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, tmp, "ProductCode", out sKey1))
                            {
                                sTmpPackage = sKey1;
                                if (sTmpPackage.ToLower() == oInstallable.oInstalled.sMSGuid.ToLower())
                                    found = true;
                            }
                        }

                        // On a match sCSPgmVersion is first set to the empty sTmpVersion, since no
                        // registry value fills it. The executable's file version then replaces it
                        // below.
                        oInstalled = oInstallable.oInstalled;
                        if (found == true)
                        {
                            oInstalled.sCSInstallPath = sTmpInstallPath;
                            oInstalled.sCSPgmVersion = sTmpVersion;
                            if (oInstallable.sExecutableName != "")
                            {
                                try
                                {
                                    // If InstallPath already ends with \ plus the executable name
                                    // (compared case-insensitively), it is used as the full path;
                                    // otherwise the name is appended. Doubled backslashes are then
                                    // collapsed to one.
                                    if (!sTmpInstallPath.ToLower().EndsWith(@"\" + oInstallable.sExecutableName.ToLower()))
                                        oInstalled.sCSFullPath = Path.Combine(sTmpInstallPath, oInstallable.sExecutableName);
                                    else
                                        oInstalled.sCSFullPath = sTmpInstallPath;
                                    oInstalled.sCSFullPath = oInstalled.sCSFullPath.Replace(@"\\", @"\");
                                    // GetFileVersion returns null for a missing file. Reading
                                    // FileVersion then throws, the empty catch absorbs it, and the
                                    // version stays empty so the fallback below applies.
                                    FileVersionInfo fv = GetFileVersion(oInstalled.sCSFullPath);
                                    oInstalled.oCSFileVersion = fv;
                                    if (fv.FileVersion != "")
                                        oInstalled.sCSPgmVersion = fv.FileVersion.Replace(",", ".");
                                    oInstalled.sCSInstallPath = sTmpInstallPath;
                                }
                                catch (Exception) { }
                            }
                        }
                        // Falls back to the uninstall DisplayVersion, then removes all spaces, so
                        // 1. 2. 0 becomes 1.2.0.
                        if (oInstalled.sCSPgmVersion == null || oInstalled.sCSPgmVersion.Length <= 0)
                            oInstalled.sCSPgmVersion = oInstalled.sMSDisplayVersion;
                        if (oInstalled.sCSPgmVersion.Contains(" "))
                            oInstalled.sCSPgmVersion = oInstalled.sCSPgmVersion.Replace(" ", "");
                        return true;		// OK if you don't find it or have the rest of the info.
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null instead of throwing for an empty path, a missing file or any lookup error.
        /// Callers must handle the null.
        /// </summary>
        private FileVersionInfo GetFileVersion(string sPgmPath)
        {
            FileVersionInfo fv = null;
            try
            {
                if (sPgmPath != "")
                {
                    if (File.Exists(sPgmPath))
                    {
                        fv = FileVersionInfo.GetVersionInfo(sPgmPath);
                    }
                }
            }
            catch (Exception) { }
            return fv;
        }

        private bool GetExecutableFullPath(InstalledObject oInstalled)
        {
            string sPath = oInstalled.sCSInstallPath;
            return true;
        }

        /// <summary>
        /// Depth-first, case-insensitive search for a file name. Files in the current folder are
        /// checked before any subfolder, subfolders are visited in the order
        /// Directory.GetDirectories returns them, and the first hit's full path is returned. An
        /// unreadable folder makes only that branch return the empty string, which the parent
        /// treats as not found before moving on to the next folder.
        /// </summary>
        private string TreeSearch(string sInstallPath, string sExecName)
        {
            try
            {
                sExecName = sExecName.ToLower();
                string[] sFiles = Directory.GetFiles(sInstallPath);
                string sPath;
                for (int ix = 0; ix < sFiles.GetLength(0); ix++)
                {
                    sPath = sFiles[ix];
                    if (Path.GetFileName(sPath).ToLower() == sExecName)
                    {
                        return sPath;
                    }
                }
                string[] sDirs = Directory.GetDirectories(sInstallPath);
                string sDir;
                for (int ix = 0; ix < sDirs.GetLength(0); ix++)
                {
                    sDir = sDirs[ix];
                    string sFullPath = TreeSearch(sDir, sExecName);
                    if (sFullPath != "")
                        return sFullPath;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public int CompareVersions(string sVersionInstallable,
            int v1, int v2, int v3, int v4)
        {
            string sVersionInstalled = v1.ToString() + "." + v2.ToString()
                + "." + v3.ToString() + "." + v4.ToString();

            return CompareVersions(sVersionInstallable, sVersionInstalled);
        }


        public int CompareVersions(string sVersionInstallable, string sVersionInstalled)
		{
			int installable;
			int installed;
			string[] sArray;
			int maxitems;

			// Installable
			try
			{
				installable = 0;
				sArray = sVersionInstallable.Split('.');
				maxitems = sArray.GetLength(0);
				if (maxitems == 0)
				{
					return -1;
				}
				if (maxitems > 4) maxitems = 4;
				for (int ix = 0; ix < maxitems; ix++)
				{
					switch (ix)
					{
						case 0: installable = Convert.ToInt32(sArray[0]) * 1000000; break;
						case 1: installable += Convert.ToInt32(sArray[1]) * 10000; break;
						case 2: installable += Convert.ToInt32(sArray[2]) * 100; break;
						case 3: installable += Convert.ToInt32(sArray[3]); break;
					}
				}
			}
			catch (Exception)
			{
				return -1;
			}

			try
			{
				installed = 0;
				string[] sArray1 = sVersionInstalled.Split('.');
				maxitems = sArray1.GetLength(0);
				if (maxitems == 0)
				{
					return 1;
				}
				if (maxitems > 4) maxitems = 4;
				for (int ix = 0; ix < maxitems; ix++)
				{
					switch (ix)
					{
						case 0: installed = Convert.ToInt32(sArray1[0]) * 1000000; break;
						case 1: installed += Convert.ToInt32(sArray1[1]) * 10000; break;
						case 2: installed += Convert.ToInt32(sArray1[2]) * 100; break;
						case 3: installed += Convert.ToInt32(sArray1[3]); break;
					}
				}
			}

			catch (Exception)
			{
                return 1;
			}

			if (installable == installed)
				return 0;
			if (installable < installed)
				return -1;
			return 1;
		}

		/// <summary>
		/// Works out the Windows version, edition and service pack once, when the object is built,
		/// and exposes them as boolean flags. The major and minor numbers plus the product type
		/// from GetVersionEx select one base flag. The Plus flags group those into
		/// this-version-or-later sets. For 6.0 and 6.1 client systems, GetProductInfo and
		/// GetNativeSystemInfo add edition and 64-bit processor flags. All values come from what
		/// GetVersionEx reports to this process, which compatibility settings can change.
		/// </summary>
		public class OSInfo
		{
			/// <summary>
			/// Field order and sizes follow the native OSVERSIONINFOEX. sCSDVersion is marshalled
			/// as a fixed 128-character buffer, so the size written into OSVersionInfoSize depends
			/// on this declaration.
			/// </summary>
			public struct OSVERSIONINFOEX
			{
				public int OSVersionInfoSize;
				public int MajorVersion;
				public int MinorVersion;
				public int BuildNumber;
				public int PlatformId;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public String sCSDVersion;
				public Int16 wServicePackMajor;
				public Int16 wServicePackMinor;
				public Int16 wSuiteMask;
				public Byte wProductType;
				public Byte wReserved;
			}
            /// <summary>
            /// Layout of the native SYSTEM_INFO. The pointer-sized fields are IntPtr, so the
            /// marshalled size follows the process bitness.
            /// </summary>
            public struct SYSTEM_INFO
            {
                public ushort ProcessorArchitecture;
                public ushort Reserved;
                public uint PageSize;
                public IntPtr MinimumApplicationAddress;
                public IntPtr MaximumApplicationAddress;
                public IntPtr ActiveProcessorMask;
                public uint NumberOfProcessors;
                public uint ProcessorType;
                public uint AllocationGranularity;
                public ushort ProcessorLevel;
                public ushort ProcessorRevision;
            }

			/// <summary>
			/// The caller ignores the result. If the call fails, osEnv keeps its zeroed fields and
			/// every version flag ends up false.
			/// </summary>
			[DllImport("kernel32.dll")]
            public static extern short GetVersionEx(ref OSVERSIONINFOEX osviex); // returns 0 on failure

            [DllImport("kernel32.dll")]
            public static extern void GetNativeSystemInfo(ref SYSTEM_INFO sysinfo);

            /// <summary>
            /// Writes the edition code for the given OS and service-pack numbers into ProductType.
            /// The caller compares it against fixed codes.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern short GetProductInfo(int OSMajorVersion, int OSMinorVersion, int SpMajorVersion, int SpMinorVersion, ref int ProductType);

            private int majorVersion;
			private int minorVersion;
			/// <summary>
			/// Service-pack major number, taken from the last two characters of the CSD string, or
			/// from wServicePackMajor when those don't parse.
			/// </summary>
			private int nSPMajorVersion;
			private PlatformID platform;
			/// <summary>
			/// True for any wProductType other than 1. Only isW2KServer uses it; the other server
			/// tests read wProductType directly.
			/// </summary>
			private bool isServer;

			public bool is95 = false;			// W95
			public bool is98 = false;			// Me. 98?
			public bool isMe = false;
			public bool isNt = false;			// NTetc
			public bool isW2K = false;			// W2KBase
			public bool isW2KServer = false;	// W2KServer
			public bool isXP = false;			// XP (neither XP 64Bit, XP Pro or enhanced mode)
			public bool isXPPro = false;		// XP Pro
			public bool isXP64 = false;			// XP 64Bit
			public bool isServer2003 = false;	// Windows Server 2003
            public bool isServer2003SP2Plus = false;
			public bool isNtPlus = false;		// NTetc or W2KBase or W2KServer or XP or isServer2003 or isVista or isWin7
			public bool isW2KPlus = false;		// W2KBase or W2KServer or XP or isServer2003 or isVista or isWin7
            public bool isW2KSP4Plus = false;
			public bool isXPPlus = false;		// XP or isServer2003 or isVista or isWin7
			public bool isXPSP2 = false;		// XP or XP Pro (not wirk on isServer2003)
			public bool isXPSP2Plus = false;	// XP or isServer2003 or isVista or isWin7
			public bool isXPSP3Plus = false;	// XP or isServer2003 or isVista or isWin7
			public bool isVista = false;		// Vista
			public bool isVistaHome = false;	// Vista Home Basic & Premium
			public bool isVistaHomeBasic = false;	// Vista Home Basic
			public bool isVistaHomePremium = false;	// Vista Home Premium
			public bool isVistaBusiness = false;	// Vista Business
			public bool isVistaEnterprise = false;	// Vista Enterprise
			public bool isVistaUltimate = false;	// Vista Ultimate
			public bool isVistaBusinessPlus = false; // Vista Business / Enterprise / Ultimate
			public bool isWin7 = false;		// Win7
            public bool isWin7Home = false;  //Win7Home
            public bool isServer2008 = false;
            public bool isServer2008R2 = false;
            public bool isFutureVersion = false;  //Win8High             
            public string sServicePack;
			public bool is64BitProcessor;


			public OSInfo()
			{
				is64BitProcessor = false;
				GetOsVersionInfo();
			}
			
			/// <summary>
			/// Sets every flag in one pass. An exception is shown through Helper.Show and returns
			/// false, keeping the flags already set.
			/// </summary>
			private bool GetOsVersionInfo()
			{
				try
				{
					OperatingSystem OSInfo = Environment.OSVersion;
					Version OSVersion = Environment.Version;
					string userName = Environment.UserName;
					string machineName = Environment.MachineName;
					String servicepack = OSInfo.ServicePack;
					OSVERSIONINFOEX osEnv;
					osEnv = new OSVERSIONINFOEX();
					// GetVersionEx needs the size field set to the marshalled struct size before
					// the call. The size also tells it whether it may fill the extended fields.
					osEnv.OSVersionInfoSize = Marshal.SizeOf(osEnv);
                    GetVersionEx(ref osEnv);
                    majorVersion = osEnv.MajorVersion;
					minorVersion = osEnv.MinorVersion;
					sServicePack = osEnv.sCSDVersion;
					isServer = ( osEnv.wProductType != 1 );
                    
					platform = OSInfo.Platform;

					// The version numbers pick one family. 4.0 is 95 on Win32Windows and NT on
					// Win32NT, 4.10 is 98, 4.90 is Me and 5.0 is 2000. 5.1 or higher with product
					// type 1 is XP, which also covers a 5.2 workstation.
					is95 = (majorVersion == 4 && minorVersion == 0 && platform == PlatformID.Win32Windows);
					is98 = (majorVersion == 4 && minorVersion == 10);
					isMe = (majorVersion == 4 && minorVersion == 90);
					isNt = (majorVersion == 4 && minorVersion == 0 && platform == PlatformID.Win32NT);
					isW2K = (majorVersion == 5 && minorVersion == 0);
					isXP = (majorVersion == 5 && minorVersion >= 1 && osEnv.wProductType == 1);
					
					// isXP64 adds RegistryFunctions.Is64Bit to the XP test; the 64-bit rule itself
					// lives in that helper.
					isXP64 = (isXP && RegistryFunctions.Is64Bit());

					try
					{
						string SPVERSION;
                        try
                        {
                            // The last two characters of Service Pack 2 are " 2", which
                            // Convert.ToInt32 accepts as 2. An empty string makes Substring throw,
                            // and a non-numeric tail makes Convert throw; both fall back to
                            // wServicePackMajor.
                            SPVERSION = sServicePack.Substring(sServicePack.Length - 2);
                            nSPMajorVersion = Convert.ToInt32(SPVERSION);
                        }
                        catch
                        {
                            nSPMajorVersion = osEnv.wServicePackMajor;
                        }
					}
					catch { }
					// Exactly SP2; the Plus flags below use at-least comparisons instead.
					isXPSP2 = (isXP && nSPMajorVersion == 2);
					// Server 2003 is 5.2 with a product type other than 1. Its SP2-or-later flag
					// uses the same parsed service-pack number.
					isServer2003 = (majorVersion == 5 && minorVersion == 2 && osEnv.wProductType != 1);
					if (isServer2003)
						if (nSPMajorVersion >= 2)
							isServer2003SP2Plus = true;
					// 6.0 and 6.1 split by product type into client (Vista, Win7) and server
					// (2008, 2008 R2). Every version above 6.1 only sets isFutureVersion.
					isVista = (majorVersion == 6 && minorVersion == 0 && osEnv.wProductType == 1);
					isWin7 = (majorVersion == 6 && minorVersion == 1 && osEnv.wProductType == 1);
                    isServer2008 = (majorVersion == 6 && minorVersion == 0 && osEnv.wProductType != 1);
                    isServer2008R2 = (majorVersion == 6 && minorVersion == 1 && osEnv.wProductType != 1);
                    isFutureVersion = ((majorVersion  > 6) || (majorVersion == 6 && minorVersion > 1));

                    // This flag is computed on every version, not only XP.
                    isXPPro = (osEnv.wSuiteMask & 512) == 0; //XP Professional does not have  512 mask

					// The Plus flags are nested groups. isXPPlus covers XP and every newer family
					// detected, and isNtPlus and isW2KPlus widen it to NT and 2000. For XP, the
					// SP2 and SP3 flags need the parsed service pack: XP with Service Pack 2 sets
					// isXPSP2Plus but not isXPSP3Plus, while every newer family sets both.
					isXPPlus = (isXP || isServer2003 || isVista || isWin7 || isServer2008 || isServer2008R2 || isFutureVersion);
					isNtPlus = (isNt || isW2K || isXPPlus);
					isW2KPlus = (isW2K || isXPPlus);
					isW2KSP4Plus = ((isW2K && nSPMajorVersion >= 4) || isXP || isXPPlus);
					isXPSP2Plus = ((isXP && nSPMajorVersion >= 2) || (isServer2003 || isVista || isWin7 || isServer2008 || isServer2008R2 || isFutureVersion));
					isXPSP3Plus = ((isXP && nSPMajorVersion >= 3) || (isServer2003 || isVista || isWin7 || isServer2008 || isServer2008R2 || isFutureVersion));
					isW2KServer = (isW2K && isServer);
					// Edition and processor checks run only for 6.0 and 6.1 client systems.
					// Elsewhere, is64BitProcessor stays false and the edition flags keep their
					// defaults.
					if (isVista)
					{
                        SYSTEM_INFO sysInfo = new SYSTEM_INFO();

						GetNativeSystemInfo(ref sysInfo);
                       
                        // ProcessorArchitecture values 9 and 6 are the ones counted as 64-bit.
                        // GetNativeSystemInfo reports the real hardware even to a 32-bit process
                        // running under WOW64.
                        is64BitProcessor = (sysInfo.ProcessorArchitecture == 9 || sysInfo.ProcessorArchitecture == 6);
                        
						int ProductType = 0;
						GetProductInfo(6, 0, 0, 0, ref ProductType);
                        isVistaHomeBasic = (ProductType == 2 || ProductType == 5);
                        isVistaHomePremium = (ProductType == 3 || ProductType == 26);
                        isVistaHome = (isVistaHomeBasic || isVistaHomePremium); //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
						isVistaBusiness = (ProductType == 6 || ProductType ==  16);
						isVistaEnterprise = (ProductType == 4 || ProductType ==  27);
						isVistaUltimate = (ProductType == 1 || ProductType == 28);
						isVistaBusinessPlus = (isVistaBusiness || isVistaEnterprise || isVistaUltimate);
					}
					if (isWin7)
					{
                        SYSTEM_INFO sysInfo = new SYSTEM_INFO();

                        GetNativeSystemInfo(ref sysInfo);

                        is64BitProcessor = (sysInfo.ProcessorArchitecture == 9 || sysInfo.ProcessorArchitecture == 6);

						int ProductType = 0;
						GetProductInfo(6, 1, 0, 0, ref ProductType);  //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
                        bool isProWin7 = (ProductType == 11 || ProductType == 47);
                        bool isHomeBasicWin7 = (ProductType == 2 || ProductType == 5);
                        bool isHomePremiumWin7 = (ProductType == 3 || ProductType == 26);
                        // isWin7Home is true for any of the three edition groups tested here, the
                        // professional codes included.
                        isWin7Home = (isProWin7 || isHomeBasicWin7 || isHomePremiumWin7);
					}
					return true;
				}
				catch (Exception ex)
				{
					Helper.Show("OS Info: " + ex.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Reads the framework setup keys once, when the object is built. A version counts as
		/// installed only when its Install DWORD exists and equals 1. Any exception is shown and
		/// leaves the later flags false.
		/// </summary>
		public class DotNetInfoClass
		{
			public string[] sDotNetVersions;
			public bool b_1_1_installed;
			public bool b_2_0_installed;
			public bool b_3_0_installed;
			public bool b_3_5_installed;
			public bool b_3_5_SP1_installed;
			public bool b_4_0_installed;

			public DotNetInfoClass()
			{
				b_1_1_installed = false;
				b_2_0_installed = false;
				b_3_0_installed = false;
				b_3_5_installed = false;
				b_3_5_SP1_installed = false;
				b_4_0_installed = false;
				GetDotNetInfo();
			}

			private bool GetDotNetInfo()
			{
				try
				{
					string sKey1;
					string sVarname;
					bool b;
					int ic;

					sKey1 = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322\";
					sVarname = "Install";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
					b_1_1_installed = (b && (ic == 1));

					sKey1 = @"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727\";
					sVarname = "Install";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
					b_2_0_installed = (b && (ic == 1));

					sKey1 = @"Software\Microsoft\NET Framework Setup\NDP\v3.5\";
					sVarname = "Install";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
					b_3_5_installed = (b && (ic == 1));

					// SP reuses the 3.5 key, and only a value of exactly 1 sets the SP1 flag.
					sVarname = "SP";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
					b_3_5_SP1_installed = (b && (ic == 1));

					sKey1 = @"Software\Microsoft\NET Framework Setup\NDP\v4\Full";
					sVarname = "Install";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
					b_4_0_installed = (b && (ic == 1));

					// 4.0 is checked under v4\Full first and under v4.0\Full only when the first
					// did not report it.
					if (!b_4_0_installed)
					{
						sKey1 = @"Software\Microsoft\NET Framework Setup\NDP\v4.0\Full";
						sVarname = "Install";
						b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic);
						b_4_0_installed = (b && (ic == 1));
					}
                    
					return true;
				}
				catch (Exception e)
				{
					Helper.Show("dotNet Info: " + e.Message);
					return false;
				}

			}

		}

		/// <summary>
		/// Reads the file version of msi.dll in the system folder and parses its first two
		/// dot-separated parts, so 5.0.7601.17514 gives major 5 and minor 0. A missing file, fewer
		/// than two parts or a parse error leaves both at 0 and returns false. After a parse error,
		/// sVersion still holds the raw string.
		/// </summary>
		public class WindowsInstallerInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;

			public WindowsInstallerInfoClass()
			{
				majorVersion = 0;
				minorVersion = 0;
				sVersion = "";
				GetWindowsInstallerInfo();
			}
			
			private bool GetWindowsInstallerInfo()
			{
				string sPath = System.Environment.GetFolderPath(Environment.SpecialFolder.System);
				string msiPath = Path.Combine(sPath, @"msi.dll");
				if (File.Exists(msiPath))
				{
					try
					{
						FileVersionInfo oFVI = FileVersionInfo.GetVersionInfo(msiPath);
						sVersion = oFVI.FileVersion;
						string[] sArray = sVersion.Split('.');
						if (sArray.GetLength(0) >= 2)
						{
							majorVersion = Convert.ToInt32(sArray[0]);
							minorVersion = Convert.ToInt32(sArray[1]);
							return true;
						}
					}
					catch
					{
						majorVersion = 0;
						minorVersion = 0;
					}
				}
				return false;
			}

		}

		/// <summary>
		/// Parses the first two dot-separated parts of the Version value under the Internet
		/// Explorer key, so 9.11.9600.17843 gives 9 and 11. Fewer than two parts gives 0 and 0. Any
		/// exception is shown through Helper.Show and returns false.
		/// </summary>
		public class IEInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;

			public IEInfoClass()
			{
				majorVersion = 0;
				minorVersion = 0;
				GetIeInfo();
			}

			private bool GetIeInfo()
			{
				try
				{
					string sKey1 = @"Software\Microsoft\Internet Explorer";
					string sVarname = "Version";
					string sTmpVersion;

					RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out sTmpVersion);
					sVersion = sTmpVersion;
					string[] sArray = sTmpVersion.Split('.');
					if (sArray.GetLength(0) >= 2)
					{
						majorVersion = Convert.ToInt32(sArray[0]);
						minorVersion = Convert.ToInt32(sArray[1]);
					}
					else
					{
						majorVersion = 0;
						minorVersion = 0;
					}
					return true;
				}
				catch (Exception ex)
				{
					Helper.Show("IE Info: " + ex.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Marks IIS as installed only when PathWWWRoot, MajorVersion and MinorVersion are all
		/// present under INetStp. The first missing value returns false with iisInstalled still
		/// false, though sRootPath or majorVersion may already be set.
		/// </summary>
		public class IISInfoClass
		{
			public bool iisInstalled;
			public int majorVersion;
			public int minorVersion;
			public string sRootPath;

			public IISInfoClass()
			{
				iisInstalled = false;
				sRootPath = "";
				GetIISInfo();
			}
			private bool GetIISInfo()
			{
				try
				{
					string sKey1 = @"Software\Microsoft\INetStp";
					string sVarname;
					int ic;
					string sTmpInstallPath;

					if (!RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, "PathWWWRoot", out sTmpInstallPath))
						return false;
					try
					{
						// Expands environment variables in the stored root path, so
						// %SystemDrive%\inetpub\wwwroot becomes C:\inetpub\wwwroot on a C: system;
						// the raw text is kept if expansion throws.
						sRootPath = Environment.ExpandEnvironmentVariables(sTmpInstallPath);
					}
					catch
					{
						sRootPath = sTmpInstallPath;
					}

					sVarname = "MajorVersion";
					if (!RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic))
						return false;
					majorVersion = ic;

					sVarname = "MinorVersion";
					if (!RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out ic))
						return false;
					minorVersion = ic;

					iisInstalled = true;
					return true;
				}
				catch (Exception ex)
				{
					Helper.Show("IIS Info: " + ex.Message);
					return false;
				}
			}
		}

		public class MDACInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;

			public MDACInfoClass()
			{
				majorVersion = 0;
				minorVersion = 0;
				GetMdacInfo();
			}

			/// <summary>
			/// Parses the first two parts of FullInstallVer. If the value is missing, sVersion
			/// stays null and both numbers stay 0, so the Mdac28 case in GetInstalledCSPrograms
			/// depends on its OS check alone.
			/// </summary>
			private bool GetMdacInfo()
			{
				try
				{
					string sKey1 = @"Software\Microsoft\DataAccess";
					string sVarname = "FullInstallVer";
					string sTmpVersion;
					bool b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out sTmpVersion);
					if (b)
					{
						sVersion = sTmpVersion;
						string[] sArray = sTmpVersion.Split('.');
						if (sArray.GetLength(0) >= 2)
						{
							majorVersion = Convert.ToInt32(sArray[0]);
							minorVersion = Convert.ToInt32(sArray[1]);
						}
						else
						{
							majorVersion = 0;
							minorVersion = 0;
						}
					}
					return true;
				}


				catch (Exception ex)
				{
					Helper.Show("Mdac Info: " + ex.Message);
					return false;
				}
			}

		}

		public class SQLInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;
			public string sVersionString;
			public string[] sSqlInstances;

			public SQLInfoClass()
			{
				majorVersion = 0;
				minorVersion = 0;
				GetSQLInfo();
			}


			/// <summary>
			/// Keeps only the first name from the InstalledInstances multi-string value, in
			/// sVersionString; no version numbers are filled. Returns false when the value is
			/// absent. An empty array throws on indexing, and the catch reports it through
			/// Helper.Show.
			/// </summary>
			private bool GetSQLInfo()
			{
				try
				{
					string sKey1 = @"Software\Microsoft\Microsoft SQL Server";
					string sVarname = "InstalledInstances";
					string[] sTmpInstallPath1;

					// HKEY_LOCAL_MACHINE\Software\Microsoft\Microsoft SQL Server

					bool b = RegistryFunctions.GetRegMultiSz(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out sTmpInstallPath1);
					if (b)
					{
						sVersionString = sTmpInstallPath1[0];
						return true;
					}
					return false;
				}

				catch (Exception ex)
				{
					Helper.Show("SQL Info: " + ex.Message);
					return false;
				}
			}

		}

		public class JavaInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;
			public int version3;
			public int version4;

			public string[] sJREVersions;


			public JavaInfoClass()
			{
				sVersion = "";
				majorVersion = 0;
				minorVersion = 0;
				version3 = 0;
				version4 = 0;
				GetJavaInfo();
			}

			/// <summary>
			/// Takes the subkey that comes last in enumeration order as the runtime version. With
			/// subkeys 1.5, 1.6 and 1.6.0_05, it picks 1.6.0_05 and parses it as 1, 6, 0 and 5. A
			/// two-part name such as 1.6 leaves version3 and version4 at 0.
			/// </summary>
			private bool GetJavaInfo()
			{
				try
				{
					string sKey1 = @"Software\JavaSoft\Java Runtime Environment\";
                    string sTmpVersion;
					majorVersion = 0;
					minorVersion = 0;
					version3 = 0;
					version4 = 0;


					bool b = RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sKey1, out sJREVersions);
					if (b)
					{
						int maxitems = sJREVersions.Length;
						if (maxitems > 0)
						{
							sTmpVersion = sJREVersions[maxitems - 1];
							sVersion = sTmpVersion;
							string[] sArray2 = sTmpVersion.Split('.');
							if (sArray2.GetLength(0) >= 2)
							{
								majorVersion = Convert.ToInt32(sArray2[0]);
								minorVersion = Convert.ToInt32(sArray2[1]);
								if (sArray2.GetLength(0) >= 3)
								{
									sTmpVersion = sArray2[2];
									// The third part splits at the underscore into an update level
									// and an update number: 0_05 gives 0 and 5, and 0 alone gives
									// 0 and leaves version4 unchanged.
									string[] sArray = sTmpVersion.Split('_');
									if (sArray.GetLength(0) >= 1)
									{
										version3 = Convert.ToInt32(sArray[0]);
									}
									if (sArray.GetLength(0) >= 2)
									{
										version4 = Convert.ToInt32(sArray[1]);
									}
								}
							}
							else
							{
								majorVersion = 0;
								minorVersion = 0;
							}
						}
					}
					return true;
				}


				catch (Exception ex)
				{
					Helper.Show("Java Runtime Info: " + ex.Message);
					return false;
				}
			}

		}

		public class AdobeReaderInfoClass
		{
			public string sVersion;
			public int majorVersion;
			public int minorVersion;
			public int updateVersion;

			public AdobeReaderInfoClass()
			{
				majorVersion = 0;
				minorVersion = 0;
				updateVersion = 0;
				GetAdobeReaderInfo();
			}

			/// <summary>
			/// Takes the last subkey under the product key as the version, so 9.0 gives major 9 and
			/// minor 0. It then reads the last subkey under that version's Installer\Updates key as
			/// an update number. Only numbers of 100 or more are used, and only their last digit:
			/// 913 gives updateVersion 3 and sVersion 9.0.3.
			/// </summary>
			private bool GetAdobeReaderInfo()
			{
				try
				{
					string[] subkeys;
					string sKey1 = @"Software\Adobe\Acrobat Reader\";
					int nItems;
					string sTmpVersion;
					majorVersion = 0;
					minorVersion = 0;
					updateVersion = 0;

					bool b = RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sKey1, out subkeys);
					if (b)
					{
						nItems = subkeys.GetLength(0);
						if (nItems > 0)
						{
							sTmpVersion = subkeys[nItems - 1];
							sVersion = sTmpVersion;
							string[] sArray = sTmpVersion.Split('.');
							if (sArray.GetLength(0) >= 2)
							{
								majorVersion = Convert.ToInt32(sArray[0]);
								minorVersion = Convert.ToInt32(sArray[1]);
								sKey1 = @"Software\Adobe\Acrobat Reader\" + sVersion + @"\Installer\Updates\";
								b = RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sKey1, out subkeys);
								if (b)
								{
									nItems = subkeys.GetLength(0);
									if (nItems > 0)
									{
										sTmpVersion = subkeys[nItems - 1];
										// A non-numeric update subkey throws here. The catch shows
										// the error and returns false, keeping the major and minor
										// already parsed.
										int ic = Convert.ToInt32(sTmpVersion);
										if (ic >= 100)
										{
											updateVersion = ic % 10;
											sVersion += "." + updateVersion.ToString();
										}
									}
								}
								else
								{
									updateVersion = 0;
								}
							}
						}
					}
					return true;
				}

				catch (Exception e)
				{
					Helper.Show("Adobe Reader Info: " + e.Message);
					return false;
				}
			}
		}

		public class HaspDriverInfoClass
		{
			public bool isInstalled;
			public string sVersion;
			public int majorVersion;
			public int minorVersion;

			public HaspDriverInfoClass()
			{
				isInstalled = false;
				sVersion = "";
				majorVersion = 0;
				minorVersion = 0;
				GetHaspDriverInfo();
			}


			/// <summary>
			/// Reads the installer Version value and parses its first two parts. Only 5.20 or later
			/// (5.20, 5.31, 6.0) sets isInstalled; sVersion and the numbers are kept for any value
			/// that parses.
			/// </summary>
			private bool GetHaspDriverInfo()
			{
				try
				{
					string sKey1;
					string sVarname;
					string sTmpVersion;

					sKey1 = @"Software\Aladdin Knowledge Systems\HASP\Driver\Installer";
					sVarname = "Version";
					bool b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey1, sVarname, out sTmpVersion);
					if (b)
					{
						sVersion = sTmpVersion;
						string[] sArray = sTmpVersion.Split('.');
						if (sArray.GetLength(0) >= 2)
						{
							majorVersion = Convert.ToInt32(sArray[0]);
							minorVersion = Convert.ToInt32(sArray[1]);
							isInstalled = (majorVersion == 5 && minorVersion >= 20) || majorVersion > 5;
						}
					}
					return true;
				}
				catch (Exception ex)
				{
					Helper.Show("HASP Driver Info: " + ex.Message);
					return false;
				}

			}

		}

		public class BonjourInfoClass
		{
			public bool isInstalled;
			public bool isInstalled64;
			public string sVersion;
			public string sVersion64;
			public int majorVersion;
			public int minorVersion;
			public int subVersion;
			public string sGuid;

			public BonjourInfoClass()
			{
				isInstalled = false;
				isInstalled64 = false;
				sVersion = sVersion64 = "";
				majorVersion = 0;
				minorVersion = 0;
				subVersion = 0;
				sGuid = "";
				GetBonjourInfo();
			}

			/// <summary>
			/// Combines three sources, each of which can set isInstalled. The first is the
			/// product's own Version value, accepted when its major part is above 0. The second is
			/// a fixed uninstall GUID, whose DisplayVersion also replaces sVersion. The third, on
			/// 64-bit systems only, is two fixed GUIDs read through GetRegVal64 into sVersion64 and
			/// isInstalled64. An exception in the first source is shown and returns false before
			/// the other two are tried; the later two swallow their errors.
			/// </summary>
			private bool GetBonjourInfo()
			{
				string sVarname;
				string sKey;
				string sValue;
                bool b;
				try
				{

					sValue = "";

					sKey = @"Software\Apple Inc.\Bonjour";
					sVarname = "Version";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
                    
					if (b)
					{
						sVersion = sValue;
						string[] sArray = sValue.Split('.');
						if (sArray.GetLength(0) >= 2)
						{
							majorVersion = Convert.ToInt32(sArray[0]);
							minorVersion = Convert.ToInt32(sArray[1]);
							// The third part is optional: 2.0 gives subVersion 0 and 2.0.2 gives
							// 2.
							subVersion = sArray.GetLength(0) > 2 ? Convert.ToInt32(sArray[2]) : 0;
							isInstalled = (majorVersion > 0);
						}
					}
					if (isInstalled)
					{
                        sKey = @"Software\Apple Inc.\Bonjour";
						sVarname = "GUID";
						// The GUID is read only when the first source found a version.
						RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sGuid);
					}
				}
				catch (Exception e)
				{
					Helper.Show("Bonjour Info: " + e.Message);
					return false;
				}
				try
				{
					sValue = "";
					sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0CB9668D-F979-4F31-B8B8-67FE90F929F8}";
					sVarname = "DisplayVersion";
					// A hit here replaces sVersion from the first source, even when that source
					// succeeded.
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
					if (b)
					{
						sVersion = sValue;
						isInstalled = true;
					}
				}
				catch { }
				try
				{
					if (RegistryFunctions.Is64Bit())
					{
						sValue = "";
						sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{B91110FB-33B4-468B-90C2-4D5E8AE3FAE1}";
						sVarname = "DisplayVersion";
						b = RegistryFunctions.GetRegVal64(RegistryFunctions.Regkind.hklm, sKey, sVarname, ref sValue);
						if (b)
						{
							sVersion64 = sValue;
							isInstalled64 = true;
						}
                        else
                        {
                            // The second 64-bit GUID is tried only when the first has no
                            // DisplayVersion.
                            sValue = "";
                            sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{6E3610B2-430D-4EB0-81E3-2B57E8B9DE8D}";
                            sVarname = "DisplayVersion";
                            b = RegistryFunctions.GetRegVal64(RegistryFunctions.Regkind.hklm, sKey, sVarname, ref sValue);
                            if (b)
                            {
                                sVersion64 = sValue;
                                isInstalled64 = true;
                            }                            

                        }
                        
					}
				}
				catch { }
				return true;
			}

		}

		public class AccessInfoClass
		{
			public bool isInstalledAccess = false;
			public string installPathAccess = "";
			public string sVersionAccess = "";
			public string installPathRuntime = "";
			public string sVersionRuntime = "";

			public AccessInfoClass()
			{
				isInstalledAccess = false;
				installPathAccess = "";
				sVersionAccess = "";
				installPathRuntime = "";
				sVersionRuntime = "";
				GetAccessInfo();
			}

			/// <summary>
			/// Looks up the Office 10.0 Access install root and marks Access installed when
			/// msaccess.exe exists there, keeping that file's version. installPathAccess is stored
			/// even when the folder or file is missing. The runtime fields keep their empty
			/// defaults.
			/// </summary>
			private bool GetAccessInfo()
			{
				try
				{
					string sKey = @"Software\Microsoft\Office\10.0\Access\InstallRoot";
					string sVarname = "Path";
					string sValue;
					bool b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
					if (b)
					{
						installPathAccess = sValue;
						if (Directory.Exists(sValue))
						{
							string execName = Path.Combine(sValue, "msaccess.exe");
							if (File.Exists(execName))
							{
								isInstalledAccess = true;
								FileVersionInfo fv = FileVersionInfo.GetVersionInfo(execName);
								sVersionAccess = fv.FileVersion;
							}
							else
							{
								isInstalledAccess = false;
							}
						}
						else
						{
							isInstalledAccess = false;
						}
					}
				}
				catch (Exception ex)
				{
					Helper.Show("Access Runtime (Office 10) Info: " + ex.Message);
					return false;
				}
				return true;
			}
		}

		public class SQLServerCompactClass
		{
			public bool isInstalled32;
			public bool isInstalled64;
			public bool isInstalled32_40;
			public bool isInstalled64_40;

			public SQLServerCompactClass()
			{
				isInstalled32 = false;
				isInstalled64 = false;
				isInstalled32_40 = false;
				isInstalled64_40 = false;
				GetSQLServerCompactInfo();
			}

			/// <summary>
			/// Each flag is set when its fixed uninstall GUID key has a VersionMajor value,
			/// whatever that value is. The 64-bit keys are read through GetRegVal64, and only when
			/// RegistryFunctions.Is64Bit is true. There is no try block, so an exception from the
			/// registry helper reaches the CommonInfo constructor's caller.
			/// </summary>
			private bool GetSQLServerCompactInfo()
			{
				string sKey;
				string sVarname;
				string sValue;
				bool b;

				sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3A9FC03D-C685-4831-94CF-4EDFD3749497}";
				sVarname = "VersionMajor";
				b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
				if (b)
				{
					isInstalled32 = true;
				}

				if (RegistryFunctions.Is64Bit())
				{
					sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{D4AD39AD-091E-4D33-BB2B-59F6FCB8ADC3}";
					sVarname = "VersionMajor";
					b = RegistryFunctions.GetRegVal64(RegistryFunctions.Regkind.hklm, sKey, sVarname, ref sValue);
					if (b)
					{
						isInstalled64 = true;
					}
				}

                // V 4.0

				sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2F141715-E144-48C0-8562-D193B7AB85BC}";
				sVarname = "VersionMajor";
				b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
				if (b)
				{
					isInstalled32_40 = true;
				}

                if (RegistryFunctions.Is64Bit())
				{
					sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8424B163-D1E0-48B7-88A2-C7A61767B3D7}";
					sVarname = "VersionMajor";
					b = RegistryFunctions.GetRegVal64(RegistryFunctions.Regkind.hklm, sKey, sVarname, ref sValue);
					if (b)
					{
						isInstalled64_40 = true;
					}
				}

				return true;
			}
		}

		public class VCRedistClass
		{
			public bool isInstalledVC2008Redist;
			public bool isInstalledVC2010Redist;

			public VCRedistClass()
			{
				isInstalledVC2008Redist = false;
				isInstalledVC2010Redist = false;
				GetVCRedistInfo();
			}

			/// <summary>
			/// Each redistributable flag is set when its fixed uninstall GUID key has a
			/// VersionMajor value; only the 32-bit registry call is used.
			/// </summary>
			private bool GetVCRedistInfo()
			{
				string sKey;
				string sVarname;
				string sValue;

                sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{6AFCA4E1-9B78-3640-8F72-A7BF33448200}";
				sVarname = "VersionMajor";
				bool b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
				if (b)
				{
					isInstalledVC2008Redist = true;
				}

				sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{196BB40D-1578-3D01-B289-BEFC77A11A1E}";
				sVarname = "VersionMajor";
				b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
				if (b)
				{
					isInstalledVC2010Redist = true;
				}

				return true;
			}
		}

		public class MSChartDotNet35Class
		{
			public bool isInstalledMSChartDotNet35;

			public MSChartDotNet35Class()
			{
				isInstalledMSChartDotNet35 = false;
				GetMSChartDotNet35Info();
			}

			/// <summary>
			/// Same presence test as the other fixed-GUID probes. The Uninstall case for this
			/// program in GetInstalledCSPrograms does not read the flag.
			/// </summary>
			private bool GetMSChartDotNet35Info()
			{
				string sKey;
				string sVarname;
				string sValue;

				sKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{41785C66-90F2-40CE-8CB5-1C94BFC97280}";
				sVarname = "VersionMajor";
				bool b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarname, out sValue);
				if (b)
				{
					isInstalledMSChartDotNet35 = true;
				}
				return true;
			}
		}

		public class CaseMonitorInfoClass
		{
			public bool isInstalledCMData = false;
			public bool isInstalledCMWeb = false;
			public string installPathCMData = "";
			public string installPathCMWeb = "";
			public string sFileVersionCMData = "";
			public string sFileVersionCMWeb = "";


			public CaseMonitorInfoClass()
			{
				isInstalledCMData = false;
				isInstalledCMWeb = false;
				installPathCMData = "";
				installPathCMWeb = "";
				sFileVersionCMData = "";
				sFileVersionCMWeb = "";
				GetCaseMonitorInfo();
			}

			/// <summary>
			/// Both scans read CommonInfo.cfg.installablePrograms, so cfg must be set first. If
			/// either scan throws, the error is shown and the method returns false; a data-server
			/// result already set is kept.
			/// </summary>
			private bool GetCaseMonitorInfo()
			{
				try
				{
					isInstalledCMData = IsInstalledCMData();
					isInstalledCMWeb = IsInstalledCMWeb();
				}
				catch (Exception ex)
				{
					Helper.Show("CASE Monitor Info: " + ex.Message);
					return false;
				}
				return true;
			}


			/// <summary>
			/// Runs the lookup only when the configuration has the data-server internal name. It
			/// returns true once the suite's monitor key can be enumerated, even if there is no
			/// version subkey or no InstallPathDataServer value. The version comes from the
			/// executable under the first subkey's install path. If that file is missing,
			/// GetVersionInfo throws FileNotFoundException, which GetCaseMonitorInfo catches.
			/// </summary>
			private bool IsInstalledCMData()
			{
				string sName;

				InstallableObject oI;

				for (int ix = 0; ix < CommonInfo.cfg.installablePrograms.Count; ix++)
				{
					oI = CommonInfo.cfg.installablePrograms[ix];
					sName = oI.sInternalName;
					if (sName == "CASEMonitorDataServer")
					{
                        string sSubKeyPath = @"Software\Talnodor\CASE\CASE-Monitor";
                        string[] rArray;
						if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sSubKeyPath, out rArray))
						{
							if (rArray.GetLength(0) >= 1)
							{
								sSubKeyPath = Path.Combine(sSubKeyPath, rArray[0]);
								string sInstallPath;
								if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sSubKeyPath, "InstallPathDataServer", out sInstallPath))
								{
									installPathCMData = Path.Combine(sInstallPath, @"IBSDataServer.exe");
									FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(installPathCMData);
									if (fvi != null)
									{
										sFileVersionCMData = fvi.FileVersion;
										return true;
									}
								}
							}
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Matches on the uninstall display name stored on each configured entry, not on the
			/// internal name, so each entry's oInstalled and its display name must be non-null; a
			/// null throws and GetCaseMonitorInfo catches it. Unlike the data-server check, it
			/// returns true only after a file version has been read from bin\IBS.dll.
			/// </summary>
			private bool IsInstalledCMWeb()
			{
				string sName;

				InstallableObject oI;

				for (int ix = 0; ix < CommonInfo.cfg.installablePrograms.Count; ix++)
				{
					oI = CommonInfo.cfg.installablePrograms[ix];
					InstalledObject oInstalled = oI.oInstalled;
					sName = oInstalled.sMSDisplayName;
					if (sName.IndexOf("CASE-Monitor Web") >= 0)
					{
                        string sSubKeyPath = @"Software\Talnodor\CASE\CASE-Monitor";
                        string[] rArray;
						if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sSubKeyPath, out rArray))
						{
							if (rArray.GetLength(0) >= 1)
							{
								sSubKeyPath = Path.Combine(sSubKeyPath, rArray[0]);
								string sInstallPath;
								if (RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sSubKeyPath, "InstallPathWebServer", out sInstallPath))
								{
									installPathCMWeb = Path.Combine(sInstallPath, @"bin\IBS.dll");
									FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(installPathCMWeb);
									if (fvi != null)
									{
										sFileVersionCMWeb = fvi.FileVersion;
										return true;
									}
								}
							}
						}
					}
				}
				return false;
			}


		}

		public class CorelDrawInfoClass
		{
			public int corelDrawVersion;
			public bool isInstalledCorelDraw;
			public bool isInstalledCorelMacros;
			public bool canBeInstalledCorelMacros;
			public string[] sCorelVersions;
			public string sCorelMacroVersion;
			public string sCorelInstallPath;
			public string sMacroDir;

			public CorelDrawInfoClass()
			{
				canBeInstalledCorelMacros = false;
				corelDrawVersion = 0;
				isInstalledCorelMacros = false;
				sCorelMacroVersion = "";
				sCorelVersions = null;
				sCorelInstallPath = "";
				sMacroDir = "";
				GetCorelDrawInfo();
			}


			/// <summary>
			/// A program counts as installed only at version 12 or above. The macro check runs
			/// whenever CheckInstalledCorelDraw finds a version key, and any exception is
			/// swallowed, leaving the defaults.
			/// </summary>
			private bool GetCorelDrawInfo()
			{
				try
				{
					if (CheckInstalledCorelDraw())
					{
						isInstalledCorelDraw = (corelDrawVersion >= 12);
						isInstalledCorelMacros = CheckInstalledCorelMacros();
					}
				}
				catch (Exception)
				{
				}
				return true;
			}

			private bool CheckInstalledCorelDraw()
			{
				string sSubKeyName = @"Software\Corel";
				string[] sKeyArray;
				string sTmp = "";
				int nKeys;
				int ix;

				if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sSubKeyName, out sKeyArray))
				{
					nKeys = sKeyArray.GetLength(0);
					if (nKeys >= 1)
					{
						for (ix = 0; ix < nKeys; ix++)
						{
							sTmp = sKeyArray[ix].ToLower();
							// Picks the first subkey whose lowercase name starts with coreldraw,
							// so CorelDRAW Graphics Suite matches.
							if (sTmp.IndexOf(@"coreldraw") == 0)
							{
								break;
							}
						}
					}
				}
				sSubKeyName = Path.Combine(sSubKeyName, sTmp);
				string sVersion = "";
				if (RegistryFunctions.EnumSubKeys(RegistryFunctions.Regkind.hklm, sSubKeyName, out sCorelVersions))
				{
					nKeys = sCorelVersions.GetLength(0);
					if (nKeys >= 1)
					{
						int ivTmp = 0;
						for (ix = 0; ix < nKeys; ix++)
						{
							sVersion = sCorelVersions[ix];
							try
							{
								string[] sArray = sVersion.Split('.');
								if (sArray.Length > 0)
								{
									int versionTmp = Convert.ToInt32(sArray[0]);
									if (versionTmp > ivTmp) ivTmp = versionTmp;
								}
							}
							catch (Exception)
							{
							}
							// corelDrawVersion follows the highest leading number seen, so keys
							// 11.0, 13.0 and 12.0 give 13. Keys whose first part isn't numeric are
							// skipped.
							corelDrawVersion = ivTmp;
						}
						// The macro folder comes from sVersion, which after the loop is the last
						// key enumerated. ConfigDir C:\Prog\Config gives sMacroDir
						// C:\Prog\Draw\GMS and sCorelInstallPath C:\Prog. The replace is
						// case-sensitive and changes every occurrence of Config.
						sMacroDir = Path.Combine(sSubKeyName, sVersion);
						RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sMacroDir, "ConfigDir", out sCorelInstallPath);
						sMacroDir = sCorelInstallPath.Replace(@"Config", @"Draw\GMS");
						sCorelInstallPath = Path.GetDirectoryName(sCorelInstallPath);

						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Needs sMacroDir from CheckInstalledCorelDraw. Returns true only when the macro
			/// package's uninstall entry exists, its .gms file is in the macro folder, and the
			/// first line of version.txt is non-empty; that line becomes sCorelMacroVersion. The
			/// caller overwrites isInstalledCorelMacros with the return value, so a .gms file
			/// without a usable version.txt ends as not installed. An empty first line also sets
			/// the version to 0.0.0.0.
			/// </summary>
			private bool CheckInstalledCorelMacros()
			{
                List<InstalledObject> installedProgramsListMsi = new List<InstalledObject>();	// Used to list installed programs.
                CommonInfo.GetInstalledProgramsListMsi(installedProgramsListMsi);
				StreamReader reader;
				string sTmp;
				foreach (InstalledObject oI in installedProgramsListMsi)
				{
					if (oI.sMSDisplayName == "CASE Corel")
					{
						if (System.IO.File.Exists(Path.Combine(sMacroDir, "CASE_Corel.gms")))
						{
							isInstalledCorelMacros = true;
							if (System.IO.File.Exists(Path.Combine(sMacroDir, "version.txt")))
							{
								reader = System.IO.File.OpenText(Path.Combine(sMacroDir, "version.txt"));
								sTmp = "";
								sTmp = reader.ReadLine();
								reader.Close();
								if (!string.IsNullOrEmpty(sTmp))
								{
									sCorelMacroVersion = sTmp;
									isInstalledCorelMacros = true;
									return true;
								}
								sCorelMacroVersion = "0.0.0.0";
								isInstalledCorelMacros = false;
							}
						}
					}
				}
				return false;
			}
		}

		public class CaseBasisInfoClass
		{
			public string caseSuiteInterfaceDllVersion;
			public string caseBasisPackageVersion;
			public bool isInstalledCaseBasis;

			public CaseBasisInfoClass()
			{
				GetCaseBasisInfo();
			}



			/// <summary>
			/// Reads the file version of an interface DLL in the system folder, which is empty when
			/// the file is missing or unreadable. Then, in a finally block that runs even if that
			/// step throws, it looks up a fixed GUID in the configuration and checks the result
			/// against actuallyUninstallablePrograms. This needs UninstallableInfoClass to have
			/// run, which GetCommonInfo guarantees by creating it first. The package version
			/// reported is the configured one, not a value read from the machine.
			/// </summary>
			private void GetCaseBasisInfo()
			{
				try
				{
					try
					{
						string sSystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
						string sDllPath = Path.Combine(sSystemPath, @"CaseSuiteInterface.Dll");
						if (File.Exists(sDllPath))
						{
							FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(sDllPath);
							string sTmp = fvi.FileVersion;
							if (sTmp == null)
								caseSuiteInterfaceDllVersion = "";
							else
								caseSuiteInterfaceDllVersion = sTmp;
						}
						else
						{
							caseSuiteInterfaceDllVersion = "";
						}
					}
					catch (Exception)
					{
						caseSuiteInterfaceDllVersion = "";
					}
				}
				finally
				{
					InstallableObject theCaseBasisInstallable = cfg.GetInstallableObjectFromGuid(@"{F68124CF-E67C-417B-B951-C84A52779067}");
					isInstalledCaseBasis = CommonInfo.actuallyUninstallablePrograms.Contains(theCaseBasisInstallable);
					
					if(isInstalledCaseBasis)
						caseBasisPackageVersion = theCaseBasisInstallable.sPackageVersion; 
					else
						caseBasisPackageVersion = "";
				}
			}
		}

		public class PermissionsInfoClass
		{
			public bool isAdministrator;

			public PermissionsInfoClass()
			{
				isAdministrator = IsAdministrator();
			}

			/// <summary>
			/// Checks whether the current Windows identity is in the built-in Administrators role.
			/// With User Account Control active, a non-elevated process gets false even for an
			/// administrator account.
			/// </summary>
			private bool IsAdministrator()
			{
				WindowsIdentity oI = WindowsIdentity.GetCurrent();
				WindowsPrincipal oP = new WindowsPrincipal(oI);
				return oP.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		public class SystemInfoClass
		{
			public int processorSpeed;
			public double powerFactor;
			private double powerFactor2;
			public string processorName;
			public string systemDrive;
			public List<string> allDriveInfo = new List<string>();

			/// <summary>
			/// Runs in a fixed order: GetProcessorInfo sets processorSpeed and powerFactor2,
			/// GetSpeedEstimate passes powerFactor2 to Benchmark to get powerFactor, and the fixed
			/// drives are listed last. powerFactor2 is the square root of 3000 over the MHz value,
			/// so 1500 MHz gives about 1.41 and 3000 MHz gives 1.0.
			/// </summary>
			public SystemInfoClass()
			{
				GetProcessorInfo();
				GetSpeedEstimate();
				// Recomputes the value GetProcessorInfo already stored; it is the same unless
				// processorSpeed changed in between.
				powerFactor2 = System.Math.Sqrt(3000.0 / processorSpeed);
				allDriveInfo = GetDriveInfo();
			}

			private void GetSpeedEstimate()
			{
				Benchmark b = new Benchmark(powerFactor2);
				powerFactor = b.GetPowerFactor();
			}
			private void GetProcessorInfo()
			{
				string sKey;
				string sVarName;
				int ic;
				bool b;
                string sProcessorName;

				try
				{
					sKey = @"Hardware\Description\System\CentralProcessor\0";
					sVarName = "~MHz";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarName, out ic);
					// A missing ~MHz value falls back to 3000, which makes powerFactor2 exactly
					// 1.0.
					if (b)
						processorSpeed = ic;
					else
						processorSpeed = 3000;
					powerFactor2 = 3000.0 / processorSpeed;
					powerFactor2 = System.Math.Sqrt(powerFactor2);
				}
				catch (Exception)
				{
					// If the registry read throws, the speed defaults to 3000 and both factors are
					// set to 1.0.
					processorSpeed = 3000;
					powerFactor = 1.0;
					powerFactor2 = 1.0;
				}
				try
				{
					sKey = @"Hardware\Description\System\CentralProcessor\0";
					sVarName = "ProcessorNameString";
					b = RegistryFunctions.GetRegVal(RegistryFunctions.Regkind.hklm, sKey, sVarName, out sProcessorName);
					if (b)
						processorName = sProcessorName;
					else
						processorName = "";
				}
				catch (Exception)
				{
					processorName = "";
				}
			}


			/// <summary>
			/// Records the system drive root (C:\ for C:\Windows) and appends each fixed drive root
			/// in upper case. It appends to allDriveInfo without clearing it and returns that same
			/// list, so the constructor keeps a single list and a later call would add the drives
			/// again.
			/// </summary>
			public List<string> GetDriveInfo()
			{
				systemDrive = Path.GetPathRoot(Environment.SystemDirectory).ToUpper();

				string[] drives = Directory.GetLogicalDrives();
				foreach (string d in drives)
				{
					string s = d.ToUpper();
					DriveInfo dInfo = new DriveInfo(s);
					if (DriveType.Fixed == dInfo.DriveType)
						allDriveInfo.Add(s);
				}
				return allDriveInfo;
			}
		}

		public class UninstallableInfoClass
		{
			private List<InstalledObject> installedProgramsListMsi = new List<InstalledObject>();	// Used to list installed programs.


			/// <summary>
			/// Fills the static uninstall lists. GetUninstallablePrograms must run before
			/// GetUninstallableVersions, which reads the list the first one fills.
			/// </summary>
			public UninstallableInfoClass()
			{
				// Get programs that are actually uninstallable because of presence in CS registry, etc.
				GetUninstallablePrograms();			// Installed programs that we should have the opportunity to uninstall
				GetUninstallableVersions();			// List of versions that we can uninstall
			}

			public void GetUninstallablePrograms()
			{
				// This function checks that the uninstall entry really is uninstallable.
				CommonInfo.actuallyUninstallablePrograms.Clear();
				CommonInfo.GetInstalledProgramsListMsi(installedProgramsListMsi);

				// Indexes uninstall entries by GUID; when two entries share a GUID, the first one
				// listed is kept. Dictionary keys compare ordinally, so GUID matching here is
				// case-sensitive.
				Dictionary<string, InstalledObject> dictInstalledsByGuid = new Dictionary<string, InstalledObject>();
				foreach (InstalledObject oInstalled in installedProgramsListMsi)
				{
					if (!dictInstalledsByGuid.ContainsKey(oInstalled.sMSGuid))
						dictInstalledsByGuid.Add(oInstalled.sMSGuid, oInstalled);
				}

				string sSuitePackageVersion = "";

				// Configuration order matters. sSuitePackageVersion is known only after the suite
				// entry has been processed, so programs listed before it compare against the empty
				// string. A program is added when its GUID is installed and either its new version
				// equals the installed DisplayVersion and it passes the package checks below, or
				// no other entry with the same GUID expects that installed version.
				foreach (InstallableObject oI in CommonInfo.cfg.installablePrograms)
				{
					if (oI.sGuid == null || oI.sGuid.Length <= 0)
						continue;
					if (oI.kindOfFeature == InstallableObject.KindOfFeature.commonProgram)
						continue;	// These are not part of CaseSuite installations
					if (dictInstalledsByGuid.ContainsKey(oI.sGuid))
					{
						// Links the configured entry to its uninstall entry even when the entry is
						// not added; GetInstalledCSPrograms and AddInfoFromCSRegistry read
						// oInstalled later.
						oI.oInstalled = dictInstalledsByGuid[oI.sGuid];
						if (oI.oInstalled.sMSDisplayVersion == oI.sNewPgmVersion)
						{
							if (oI.sRegistryName == @"CASE-Suite")		// It's a CaseSuite Engine to configure the installer. Don't try to uninstall it. Save packageVersion.
							{
								sSuitePackageVersion = oI.sPackageVersion;
								CommonInfo.actuallyUninstallablePrograms.Add(oI);
							}
							else
							{
								// Example: the suite recorded package 3.1. A program with package
								// 3.1 is added directly. A program with package 3.0 is added only
								// if no other entry with the same GUID expects this installed
								// version under package 3.1.
								if (oI.sPackageVersion == sSuitePackageVersion)
								{
									CommonInfo.actuallyUninstallablePrograms.Add(oI);		// Program with right numbers and right CaseSuite Version
								}
								else
								{
									bool otherpgmfound = false;
									if (sSuitePackageVersion.Length > 0)
									{
										foreach (InstallableObject oI2 in CommonInfo.cfg.installablePrograms)
										{
											InstallableObject oC = oI2;
											if (oC.sGuid == null || oC.sGuid.Length <= 0)
												continue;
											if (oC.kindOfFeature == InstallableObject.KindOfFeature.commonProgram)
												continue;	// These are not part of CaseSuite installations
											if (oC.sGuid == oI.sGuid && oC != oI)
											{
												if (oI.oInstalled.sMSDisplayVersion == oC.sNewPgmVersion && oC.sPackageVersion == sSuitePackageVersion)
												{
													otherpgmfound = true;
													break;		// There is program with same GUID and same MSDisplayVersion and PackageVersion as expected
												}
											}
										}
									}
									if (!otherpgmfound)
									{
										CommonInfo.actuallyUninstallablePrograms.Add(oI);
									}
								}
							}
						}
						else
						{
							// Sometimes CASE Service can be uninstalled, but CASE Watch Service remains. Both have same GUID, but
							// CASE Watch Service has wrong version number
							bool otherpgmfound = false;
							// The installed DisplayVersion does not match this entry. If another
							// entry with the same GUID expects that version, this one is skipped,
							// and if that other entry is the suite, its package version is
							// captured for later programs. With no such entry, the program is
							// still added.
							foreach (InstallableObject oI2 in CommonInfo.cfg.installablePrograms)
							{
								InstallableObject oC = oI2;
                                if (oC.sGuid == null || oC.sGuid.Length <= 0)
                                    continue;
								if (oC.kindOfFeature == InstallableObject.KindOfFeature.commonProgram)
									continue;	// These are not part of CaseSuite installations
								if (oC.sGuid == oI.sGuid && oC != oI)
								{
									if (oI.oInstalled.sMSDisplayVersion == oC.sNewPgmVersion)
									{
										if (oC.sRegistryName == @"CASE-Suite")
											sSuitePackageVersion = oC.sPackageVersion;			// continue to get the correct PackageVersion
										otherpgmfound = true;
										break;		// There is program with same GUID and same MSDisplayVersion as expected
									}
								}
							}
							if (!otherpgmfound)
							{
								CommonInfo.actuallyUninstallablePrograms.Add(oI);
							}
						}
					}
				}
			}

			/// <summary>
			/// Makes two passes over actuallyUninstallablePrograms. Both passes skip suite entries
			/// (internal name starting with CASESuite) whose package differs from
			/// cfg.sPackageVersion, versions already listed, and GUIDs on
			/// cfg.removeBeforeInstallList. The first pass adds packages of programs whose GUID
			/// occurs once in the list. The second pass handles GUIDs that occur more than once.
			/// Example: GUID A in packages 3.0 and 3.1 and GUID B only in 3.1 gives 3.1 from B in
			/// the first pass, and the second pass adds nothing for A.
			/// </summary>
			public void GetUninstallableVersions()
			{
				// By checking actuallyUninstallableProgams
				CommonInfo.actuallyAvailableVersions.Clear();
				foreach (InstallableObject oI in CommonInfo.actuallyUninstallablePrograms)
				{
					try
					{
						// A null sInternalName throws here, and the empty catch skips only that
						// entry.
						if (oI.sInternalName.IndexOf("CASESuite") == 0)
						{
							if (oI.sPackageVersion != CommonInfo.cfg.sPackageVersion)
							{
								continue;
							}

						}

						if (CommonInfo.actuallyAvailableVersions.Contains(oI.sPackageVersion))
							continue;
						if (CommonInfo.cfg.removeBeforeInstallList.Contains(oI.sGuid))
							continue;		// Don't pick up older programs.
						// A GUID found in more than one package is left for the second pass.
						List<InstallableObject> corresponding = CommonInfo.actuallyUninstallablePrograms.FindAll(o => o.sGuid == oI.sGuid);
						if (corresponding.Count > 1)
						{
							continue;			// Skip programs that are already installed in more than one version. Should be another program
							// without duplication.
						}
						CommonInfo.actuallyAvailableVersions.Add(oI.sPackageVersion);

					}
					catch
					{
					}
				}

				// Get versions of CaseSuite programs that are available to install with an existing installation because they will be added to the list
				// of versions available for installation

				foreach (InstallableObject oI in CommonInfo.actuallyUninstallablePrograms)
				{
					try
					{
						if (oI.sInternalName.IndexOf("CASESuite") == 0)
						{
							if (oI.sPackageVersion != CommonInfo.cfg.sPackageVersion)
							{
								continue;
							}
						}

						if (CommonInfo.actuallyAvailableVersions.Contains(oI.sPackageVersion))
							continue;
						if (CommonInfo.cfg.removeBeforeInstallList.Contains(oI.sGuid))
							continue;		// Don't pick up older programs.
						List<InstallableObject> corresponding =
							CommonInfo.actuallyUninstallablePrograms.FindAll(o => o.sGuid == oI.sGuid);
						if (corresponding.Count > 1)
						{
							// already is non-empty when any package version in the same GUID group
							// is already listed, and then the group counts as covered.
							List<InstallableObject> already = corresponding.FindAll(o => CommonInfo.actuallyAvailableVersions.Contains(o.sPackageVersion));
							if (already.Count > 0)
								continue;
							List<InstallableObject> uninstall = corresponding.FindAll(o => !CommonInfo.actuallyAvailableVersions.Contains(o.sPackageVersion));
							if (uninstall.Count > 0)
							{
								// Adds the first uncovered package of the group, in list order.
								// Later members of the same group then find it through already and
								// are skipped.
								CommonInfo.actuallyAvailableVersions.Add(uninstall[0].sPackageVersion);
							}
						}
					}
					catch
					{
					}
				}
			}

		}
	}
}
