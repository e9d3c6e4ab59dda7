/*
 * Checks that ConfigFileClass reads the sample configuration into its lists, tables and lookups
 * and rejects broken variants with a message. Read writes the XML to a temp file and captures
 * standard error around ReadConfigFile. The CommonInfo tests write HKLM values before building the
 * info classes and remove those trees again in Dispose. Two of those tests build CommonInfo
 * without running its constructor, and one of them first sets the static CommonInfo.cfg from the
 * sample.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Win32;
using _CommonInfo;
using _ConfigFile;
using Xunit;

public class ConfigFileTests
{
    /// <summary>
    /// Loaded once from the test output folder, so sample-config.xml must be copied next to the
    /// test assembly.
    /// </summary>
    static readonly string Sample = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-config.xml"));

    // Reads the config text; returns the class, its result and what Helper.Show wrote.
    internal static ConfigFileClass Read(string xml, out bool ok, out string shown)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, xml);
        // Console.Error is restored and the temp file deleted in finally, so a read that throws
        // does not leave the redirect in place for other tests.
        TextWriter old = Console.Error;
        StringWriter err = new StringWriter();
        Console.SetError(err);
        ConfigFileClass cfg = new ConfigFileClass(false);
        try { ok = cfg.ReadConfigFile(path); }
        finally { Console.SetError(old); File.Delete(path); }
        shown = err.ToString();
        return cfg;
    }

    [Fact]
    public void ReadConfigFile_FillsListsAndTables()
    {
        ConfigFileClass cfg = Read(Sample, out bool ok, out string shown);
        Assert.True(ok, shown);
        Assert.Equal(2, cfg.majorVersion);
        Assert.Equal("2.6.0.12", cfg.sFullVersion);
        Assert.Equal(ConfigFileClass.KindOfVerboseMode.verbose, cfg.verboseMode);
        Assert.Equal(ConfigFileClass.InstallationType.programs, cfg.installationType);
        // The flag is found through the index that GetLaunchConditionIndexFromInternalName returns
        // for XP+.
        Assert.True(cfg.knownLaunchConditions[cfg.GetLaunchConditionIndexFromInternalName("XP+")].isSelected);
        Assert.Single(cfg.removeBeforeInstallList);
        Assert.Equal(new[] { "novaNet292Konfig", "novaVPort" }, cfg.families[0]);
        // Programs keep the order of the file, with the common program JavaRuntime first.
        Assert.Equal(new[] { "JavaRuntime", "novaNet292Konfig", "novaVPort" }, cfg.installablePrograms.ConvertAll(o => o.sInternalName));
        Assert.Equal(InstallableObject.KindOfFeature.commonProgram, cfg.installablePrograms[0].kindOfFeature);
        InstallableObject konfig = cfg.installablePrograms[1];
        Assert.Equal(new[] { "iv", "de" }, konfig.pgmLanguageList);
        Assert.Equal(@"Tools\novaNet292Konfig", konfig.sCDPath);
        Assert.Equal("Help", konfig.groupList[0].sInstallPath);
        Assert.Equal(2, cfg.profileList.Count);
        Assert.True(cfg.profileList[0].isPreselected);
        Assert.Equal("novaNet292 Konfiguration", ConfigFileClass.displayNames["de.io.novaNet292Konfig"]);
        // The GUID table has to hold the same instance as the program list, not a copy.
        Assert.Same(konfig, cfg.guidDict["{AAAAAAAA-0000-0000-0000-000000000292}"]);
        // Replace changes every occurrence, so the program and all references to it are renamed
        // together and the file still reads.
        Read(Sample.Replace("JavaRuntime", "dotNetFramework40"), out ok, out shown);   // a launch condition that the config does not use
        Assert.True(ok, shown);
    }

    [Fact]
    public void Lookups_AndLanguageFallback()
    {
        ConfigFileClass cfg = Read(Sample, out bool ok, out _);
        Assert.True(ok);
        InstallableObject konfig = cfg.GetInstallableObjectFromInternalName("novaNet292Konfig");
        Assert.Same(konfig, cfg.GetInstallableObjectFromGuid("{AAAAAAAA-0000-0000-0000-000000000292}"));
        // Process-name lookup ignores case.
        Assert.Same(konfig, cfg.GetInstallableObjectFromProcessName("NOVANET292KONFIG"));
        Assert.Null(cfg.GetInstallableObjectFromInternalName("missing"));
        Assert.True(cfg.IsKnownLaunchCondition("IIS6"));
        Assert.False(cfg.IsKnownLaunchCondition("Win95"));
        Assert.True(cfg.IsKnownCommonProgram("HaspDriver"));
        Assert.False(cfg.IsKnownCommonProgram("novaVPort"));

        Assert.Equal("novaNet292 Konfiguration", konfig.GetDisplayName("de"));
        // A language with no text of its own falls back to the (en) name when there is one.
        Assert.Equal("novaNet292 configuration (en)", konfig.GetDisplayName("fr"));
        InstallableObject port = cfg.GetInstallableObjectFromInternalName("novaVPort");
        Assert.Equal("Virtueller COM-Port", port.GetDisplayName("de"));
        // With no fallback text at all, the internal name is returned.
        Assert.Equal("novaVPort", port.GetDisplayName("fr"));
        // A language with its own CD folder gets that folder; any other language gets the base
        // path.
        Assert.Equal(@"Tools\de\novaNet292Konfig", konfig.GetCDPath("de"));
        Assert.Equal(@"Tools\novaNet292Konfig", konfig.GetCDPath("fr"));
        Assert.Equal("Java Runtime", cfg.GetInstallableObjectFromInternalName("JavaRuntime").GetDisplayName("de"));
        Assert.Equal("Complete installation", cfg.profileList[0].GetProfileName("fr"));
        Assert.Equal("PortOnly", cfg.profileList[1].GetProfileName("de"));
    }

    /// <summary>
    /// Each case replaces every occurrence of the first string with the second and expects the
    /// third within the captured error text. For example, renaming the PortOnly profile to Complete
    /// repeats an internal name, and changing its feature reference gives a message that names both
    /// the profile and the feature.
    /// </summary>
    [Theory]
    [InlineData("<VersionName>", "<Colour>red</Colour><VersionName>", "unknown tag in the header: Colour")]
    [InlineData("<MajorVersion>2</MajorVersion>", "", "version number is missing")]
    [InlineData("<Name>PortOnly</Name>", "<Name>Complete</Name>", "internal name Complete is used more than once")]
    [InlineData("<Name>JavaRuntime</Name>", "<Name>FancyRuntime</Name>", "unknown Common Program: FancyRuntime")]
    [InlineData("<ProfileFeature>novaVPort</ProfileFeature>", "<ProfileFeature>nothing</ProfileFeature>", "unknown feature: PortOnly, nothing")]
    [InlineData("<Reboot>no</Reboot>", "<Reboot>sometimes</Reboot>", "unknown reboot value: sometimes")]
    public void ReadConfigFile_RejectsWithMessage(string from, string to, string message)
    {
        Read(Sample.Replace(from, to), out bool ok, out string shown);
        Assert.False(ok);
        Assert.Contains(message, shown);
    }
}

/// <summary>
/// xUnit makes a new instance for each test and calls Dispose after it, so every test starts
/// without the keys the others wrote.
/// </summary>
public class CommonInfoTests : IDisposable
{
    const string Software = @"Software\";
    const string Uninstall = @"Microsoft\Windows\CurrentVersion\Uninstall\";

    // Removes the keys that the tests write, so that nothing later reads them as installed.
    public void Dispose()
    {
        // Whole trees are removed, not only the values that Set wrote, and DeleteSubKeyTree with
        // false does not throw when a tree is absent.
        foreach (string key in new[] { @"Microsoft\NET Framework Setup", "JavaSoft", "Adobe", "Apple Inc.", Uninstall + "{B91110FB-33B4-468B-90C2-4D5E8AE3FAE1}", Uninstall + "{12345678-0000-0000-0000-0000000000AB}", Uninstall + "NoGuid" })
            Registry.LocalMachine.DeleteSubKeyTree(Software + key, false);
    }

    static void Set(string key, string name, object value)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            k.SetValue(name, value);
    }

    [Fact]
    public void InfoClasses_ReadTheRegistry()
    {
        Set(Software + @"Microsoft\NET Framework Setup\NDP\v4\Full", "Install", 1);
        Set(Software + @"Microsoft\NET Framework Setup\NDP\v3.5", "Install", 1);
        // SP 0 leaves 3.5 installed but SP1 not detected.
        Set(Software + @"Microsoft\NET Framework Setup\NDP\v3.5", "SP", 0);
        Set(Software + @"JavaSoft\Java Runtime Environment\1.8.0_241", "JavaHome", "/opt/java");
        CommonInfo.DotNetInfoClass dotNet = new CommonInfo.DotNetInfoClass();
        Assert.True(dotNet.b_4_0_installed);
        Assert.True(dotNet.b_3_5_installed);
        Assert.False(dotNet.b_3_5_SP1_installed);
        CommonInfo.JavaInfoClass java = new CommonInfo.JavaInfoClass();
        // The key name 1.8.0_241 is expected to split into four parts, with the underscore as the
        // last separator.
        Assert.Equal(new[] { 1, 8, 0, 241 }, new[] { java.majorVersion, java.minorVersion, java.version3, java.version4 });

        Set(Software + @"Adobe\Acrobat Reader\11.0\Installer\Updates\105", "x", 1);
        CommonInfo.AdobeReaderInfoClass adobe = new CommonInfo.AdobeReaderInfoClass();
        // A 11.0 key with an update subkey 105 is expected to give update version 5 and the text
        // 11.0.5.
        Assert.Equal(new object[] { 11, 0, 5, "11.0.5" }, new object[] { adobe.majorVersion, adobe.minorVersion, adobe.updateVersion, adobe.sVersion });

        Set(Software + @"Apple Inc.\Bonjour", "Version", "2.0.2");
        Set(Software + Uninstall + "{B91110FB-33B4-468B-90C2-4D5E8AE3FAE1}", "DisplayVersion", "2.0.2.0");
        CommonInfo.BonjourInfoClass bonjour = new CommonInfo.BonjourInfoClass();
        Assert.True(bonjour.isInstalled);
        Assert.Equal("2.0.2", bonjour.sVersion);
        Assert.Equal(Environment.Is64BitOperatingSystem, bonjour.isInstalled64);    // read through the 64-bit view
    }

    [Fact]
    public void UninstallKey_ListsMsiPrograms()
    {
        string key = Software + Uninstall + "{12345678-0000-0000-0000-0000000000AB}";
        Set(key, "DisplayName", "novaVPort");
        Set(key, "DisplayVersion", "1.2.0");
        Set(key, "VersionMajor", 1);
        Set(key, "VersionMinor", 2);
        // A subkey not named by a GUID must not appear in the list.
        Set(Software + Uninstall + "NoGuid", "DisplayName", "ignored");
        List<InstalledObject> list = new List<InstalledObject>();
        Assert.True(CommonInfo.GetInstalledProgramsListMsi(list));
        InstalledObject found = list.Find(o => string.Equals(o.sMSGuid, "{12345678-0000-0000-0000-0000000000AB}", StringComparison.OrdinalIgnoreCase));   // Mono keeps key names in lower case
        Assert.NotNull(found);
        Assert.Equal("novaVPort", found.sMSDisplayName);
        Assert.Equal(new object[] { "1.2.0", 1, 2 }, new object[] { found.sMSDisplayVersion, found.majorVersion, found.minorVersion });
        Assert.DoesNotContain(list, o => o.sMSDisplayName == "ignored");
    }

    [Fact]
    public void ProcessNames_ComeFromTheConfiguration()
    {
        CommonInfo.cfg = ConfigFileTests.Read(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-config.xml")), out bool ok, out _);
        // GetUninitializedObject skips the constructor, so only members that need no constructor
        // work can be tested this way.
        CommonInfo info = (CommonInfo)FormatterServices.GetUninitializedObject(typeof(CommonInfo));   // its constructor stops in SystemInfoClass on Mono
        // The stale entry checks that the list is emptied before it is filled.
        List<string> names = new List<string> { "stale" };
        info.GetProcessNamesList(names);
        Assert.Equal(new[] { "novaNet292Konfig", "novaVPort" }, names);
    }

    [Fact]
    public void CompareVersions_ComparesUpToFourParts()
    {
        CommonInfo info = (CommonInfo)FormatterServices.GetUninitializedObject(typeof(CommonInfo));
        Assert.Equal(0, info.CompareVersions("1.2.3", "1.2.3"));
        // Parts are compared as numbers, so 10 beats 9 in the second part and the third part is
        // never reached.
        Assert.Equal(1, info.CompareVersions("1.10", "1.9.99"));
        Assert.Equal(-1, info.CompareVersions("2.0.0.1", "2.0.0.2"));
        // A part that is not a number ranks below a numeric one in either position, giving -1 here
        // and 1 in the next line.
        Assert.Equal(-1, info.CompareVersions("x.1", "1.0"));
        Assert.Equal(1, info.CompareVersions("1.0", "y"));
    }
}
