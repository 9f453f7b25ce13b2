/*
 * Checks and repairs the registration of two type libraries under HKEY_CLASSES_ROOT\TypeLib. A
 * library counts as available only if the default value of its 9.4\0\win32 or 9.4\0\win64 subkey
 * names a file that exists. The repair copies a valid win32 path into a missing or dangling win64
 * entry.
 */
using System;
using System.IO;
using Microsoft.Win32;
using File = System.IO.File;

namespace OutlookCleaner
{
    class RegistryFix
    {
        public static Boolean CheckInteropAvailable()
        {
            // Either library is enough; the second is checked only when the first fails.
            return CheckExistsKeys("TypeLib\\{00062FFF-0000-0000-C000-000000000046}") ||
                   CheckExistsKeys("TypeLib\\{0006F03A-0000-0000-C000-000000000046}");
        }

        private static Boolean CheckExistsKeys(string key)
        {
            var regKey = Registry.ClassesRoot.OpenSubKey(key);

            if (regKey == null)
            {
                return false;
            }

            var win32RegKey = regKey.OpenSubKey("9.4\\0\\win32");
            var win64RegKey = regKey.OpenSubKey("9.4\\0\\win64");

            // Either platform entry is enough, and it is the default value, the one with the empty
            // name, that must point at an existing file.
            return OlbReferenceExists(win32RegKey, "") || OlbReferenceExists(win64RegKey, "");
        }

        public static Boolean RepairInteropRegistryKeys()
        {
            try
            {
                // Any exception, such as lacking write access to HKEY_CLASSES_ROOT, reports false
                // and skips the second key; the first key may already have been changed.
                FixKey("TypeLib\\{00062FFF-0000-0000-C000-000000000046}");
                FixKey("TypeLib\\{0006F03A-0000-0000-C000-000000000046}");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only fills a missing or dangling win64 entry from a valid win32 one, creating the win64
        /// key if it is missing; type library keys that do not exist are left alone.
        /// </summary>
        private static void FixKey(string key)
        {
            var regKey = Registry.ClassesRoot.OpenSubKey(key);

            if (regKey == null)
            {
                return;
            }

            var win32RegKey = regKey.OpenSubKey("9.4\\0\\win32");
            var win64RegKey = regKey.OpenSubKey("9.4\\0\\win64", true);

            if (!OlbReferenceExists(win64RegKey, "") && OlbReferenceExists(win32RegKey, ""))
            {
                // When win64 is absent, CreateSubKey makes it and any missing intermediate keys,
                // which needs write access.
                CopyValue(win32RegKey, win64RegKey ?? Registry.ClassesRoot.CreateSubKey(key + "\\9.4\\0\\win64"));
            }
        }

        private static void CopyValue(RegistryKey source, RegistryKey dest)
        {
            // Deleted first, where present, so SetValue can store the value with the source's kind
            // rather than keeping the old kind.
            dest.DeleteValue("", false);
            dest.SetValue("", source.GetValue(""), source.GetValueKind(""));
        }

        private static bool OlbReferenceExists(RegistryKey key, string valueName)
        {
            if (key == null)
            {
                return false;
            }

            var registryValue = key.GetValue(valueName);

            if (registryValue == null)
            {
                return false;
            }

            try
            {
                // A value naming a missing file counts the same as no value at all.
                return File.Exists(registryValue.ToString());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
