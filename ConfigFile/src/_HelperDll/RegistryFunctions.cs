/*
 * Reads values and sub key names from the local-machine registry hive. Each call opens the base
 * key through Root, goes down to the sub key and reads from it. A missing key or value gives a
 * false result instead of an exception. The value getters share GetValue, which disposes the
 * opened sub key after reading. GetRegVal64 reads through the 64-bit view and leaves value as it
 * was on failure, while the other getters reset it to null or 0.
 */
using System;
using Microsoft.Win32;

namespace _HelperDll
{
    /// <summary>
    /// Reads the registry; each Get returns false when the key or the value is missing.
    /// </summary>
    public static class RegistryFunctions
    {
        public enum Regkind { hklm };

        private static RegistryKey Root(Regkind kind, RegistryView view)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
        }

        /// <summary>
        /// The caller owns the returned key and must dispose it; OpenSubKey gives null when the sub
        /// key does not exist.
        /// </summary>
        public static RegistryKey GetRegKey(Regkind kind, string key)
        {
            return Root(kind, RegistryView.Default).OpenSubKey(key);
        }

        private static object GetValue(Regkind kind, RegistryView view, string key, string name)
        {
            using (RegistryKey rk = Root(kind, view).OpenSubKey(key))
                return rk == null ? null : rk.GetValue(name);
        }

        public static bool GetRegVal(Regkind kind, string key, string name, out string value)
        {
            object o = GetValue(kind, RegistryView.Default, key, name);
            value = o == null ? null : o.ToString();
            return o != null;
        }

        public static bool GetRegVal(Regkind kind, string key, string name, out int value)
        {
            object o = GetValue(kind, RegistryView.Default, key, name);
            // A REG_DWORD value arrives as an int; a string value that is not numeric, such as
            // "abc", makes Convert.ToInt32 throw.
            value = o == null ? 0 : Convert.ToInt32(o);
            return o != null;
        }

        public static bool GetRegVal64(Regkind kind, string key, string name, ref string value)
        {
            object o = GetValue(kind, RegistryView.Registry64, key, name);
            if (o != null)
                value = o.ToString();
            return o != null;
        }

        public static bool GetRegMultiSz(Regkind kind, string key, string name, out string[] value)
        {
            // Only a REG_MULTI_SZ value comes back as string[]; a value of any other type gives
            // null and false.
            value = GetValue(kind, RegistryView.Default, key, name) as string[];
            return value != null;
        }

        public static bool EnumSubKeys(Regkind kind, string key, out string[] subKeys)
        {
            using (RegistryKey rk = GetRegKey(kind, key))
                subKeys = rk == null ? null : rk.GetSubKeyNames();
            return subKeys != null;
        }

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
