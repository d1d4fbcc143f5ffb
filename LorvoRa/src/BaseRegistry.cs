using System;
using Microsoft.Win32;

namespace LorvoRa
{
    /// <summary>
    /// Reads and writes values under a registry hive given by its handle value
    /// (0x80000001 = HKEY_CURRENT_USER). A missing value reads as "" or -1; the delete calls
    /// return 0 on success.
    /// </summary>
    public class BaseRegistry
    {
        public const uint HKEY_CLASSES_ROOT = 0x80000000;
        public const uint HKEY_CURRENT_USER = 0x80000001;
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;
        public const uint HKEY_USERS = 0x80000003;

        public enum KeyTypes : uint
        {
            ClassesRoot = HKEY_CLASSES_ROOT,
            CurrentUser = HKEY_CURRENT_USER,
            LocalMachine = HKEY_LOCAL_MACHINE,
            Users = HKEY_USERS
        }

        private bool _fullFramework;

        public BaseRegistry(bool fullFramework)
        {
            _fullFramework = fullFramework;
        }

        private static RegistryKey Hive(uint hive)
        {
            switch (hive)
            {
                case HKEY_CLASSES_ROOT: return Registry.ClassesRoot;
                case HKEY_LOCAL_MACHINE: return Registry.LocalMachine;
                case HKEY_USERS: return Registry.Users;
                default: return Registry.CurrentUser;
            }
        }

        private static string Path(string key)
        {
            return key == null ? "" : key.TrimEnd('\\');
        }

        /// <summary>The value as an int, or -1 when the key or value is missing or not a number.</summary>
        public int GetInt(uint hive, string key, string name)
        {
            try
            {
                using (RegistryKey k = Hive(hive).OpenSubKey(Path(key)))
                {
                    object v = k == null ? null : k.GetValue(name);
                    if (v == null)
                        return -1;
                    return Convert.ToInt32(v);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>The value as a string, or "" when the key or value is missing.</summary>
        public string GetString(uint hive, string key, string name)
        {
            try
            {
                using (RegistryKey k = Hive(hive).OpenSubKey(Path(key)))
                {
                    object v = k == null ? null : k.GetValue(name);
                    return v == null ? "" : v.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void SetInt(uint hive, string key, string name, int value)
        {
            using (RegistryKey k = Hive(hive).CreateSubKey(Path(key)))
                k.SetValue(name, value, RegistryValueKind.DWord);
        }

        public void SetString(uint hive, string key, string name, string value)
        {
            using (RegistryKey k = Hive(hive).CreateSubKey(Path(key)))
                k.SetValue(name, value ?? "", RegistryValueKind.String);
        }

        /// <summary>0 when the value was deleted, 1 when it was not there.</summary>
        public int DeleteValue(uint hive, string key, string name)
        {
            try
            {
                using (RegistryKey k = Hive(hive).OpenSubKey(Path(key), true))
                {
                    if (k == null || k.GetValue(name) == null)
                        return 1;
                    k.DeleteValue(name);
                    return 0;
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>0 when the key and its subkeys were deleted, 1 when it was not there.</summary>
        public int DeleteKey(uint hive, string key)
        {
            try
            {
                using (RegistryKey k = Hive(hive).OpenSubKey(Path(key)))
                {
                    if (k == null)
                        return 1;
                }
                Hive(hive).DeleteSubKeyTree(Path(key));
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
