using System;
using System.IO;
using _ConfigFile;

// Reads a config file (the sample beside this program by default) and prints its features and profiles
// with their display names in the language given: ConfigFileExample [language] [config.xml]
static class Program
{
    static int Main(string[] args)
    {
        string language = args.Length > 0 ? args[0] : "en";
        string path = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-config.xml");
        ConfigFileClass cfg = new ConfigFileClass(false);
        if (!cfg.ReadConfigFile(path))
            return 1;
        Console.WriteLine("Version {0}.{1} ({2})", cfg.majorVersion, cfg.minorVersion, cfg.sFullVersion);
        foreach (InstallableObject o in cfg.installablePrograms)
            Console.WriteLine("feature {0}: {1} [{2}]", o.sInternalName, o.GetDisplayName(language), o.GetCDPath(language));
        foreach (Profile p in cfg.profileList)
            Console.WriteLine("profile {0}: {1} ({2})", p.sInternalName, p.GetProfileName(language), string.Join(", ", p.profileFeatureList));
        return 0;
    }
}
