/*
 * Maps registry path strings and RegistryKey objects to the six hive names in
 * AllRegistryHiveTypes, matching the enum member names as case-insensitive prefixes. GetBaseKey
 * turns a hive into its Registry root key. The string-based lookups lowercase the input, take the
 * first hive whose name prefixes it, and drop the hive name plus one separator character. They
 * then open the remainder under that root.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Win32;

namespace ChuckCore.Model.Datatypes
{
	public static class RegistryHives
	{
		/// <summary>
		/// The lookups take the first hive whose name prefixes the input, so the order of this
		/// array decides which hive is chosen.
		/// </summary>
		public static readonly RegistryHiveTypes[] AllRegistryHiveTypes = new[]
			{
				RegistryHiveTypes.HKEY_CLASSES_ROOT,
				RegistryHiveTypes.HKEY_CURRENT_CONFIG,
				RegistryHiveTypes.HKEY_CURRENT_USER,
				RegistryHiveTypes.HKEY_LOCAL_MACHINE,
				RegistryHiveTypes.HKEY_USERS,
				RegistryHiveTypes.HKEY_PERFORMANCE_DATA,
			};

		public static bool StringIsRegistyKey(string str)
		{
			str = str.ToLowerInvariant();
			if (!string.IsNullOrEmpty(str))
			{
				// For example, "HKEY_CURRENT_USER\Software" lowercases to a string that starts
				// with "hkey_current_user", so the result is true; only the prefix is tested, not
				// the separator after it.
				return AllRegistryHiveTypes.Select(hiveType=>hiveType.ToString().ToLowerInvariant().Trim()).Any(hiveTypeString => str.StartsWith(hiveTypeString));
			}
			return false;
		}

		public static string GetRegistryHiveName(RegistryKey regKey)
		{
			// RegistryKey.ToString gives the full key name, such as "HKEY_LOCAL_MACHINE\SOFTWARE".
			// Both sides are uppercased so that the prefix test ignores case.
			string regKeyAsString = regKey.ToString().ToUpper();
			foreach (RegistryHiveTypes registryHiveType in AllRegistryHiveTypes)
			{
				if (regKeyAsString.StartsWith(registryHiveType.ToString().ToUpper()))
				{
					return registryHiveType.ToString().ToUpper();
				}
			}
			throw new Exception("Unknown hive type in reg key: '" + regKey + "'.");
		}

		public static string GetRegistrySubkey(RegistryKey key)
		{
			string keyString = key.ToString();
			string hiveName = GetRegistryHiveName(key);
			// Drops the hive name and one separator: "HKEY_LOCAL_MACHINE\SOFTWARE\X" gives
			// "SOFTWARE\X". For a hive root itself, the start index lies past the end of the
			// string and Substring throws.
			return keyString.Substring(hiveName.Length + 1);
		}

		public static RegistryKey GetBaseKey(RegistryHiveTypes registryHive)
		{
			switch (registryHive)
			{
				case RegistryHiveTypes.HKEY_CLASSES_ROOT:
					return Registry.ClassesRoot;
				case RegistryHiveTypes.HKEY_CURRENT_CONFIG:
					return Registry.CurrentConfig;
				case RegistryHiveTypes.HKEY_CURRENT_USER:
					return Registry.CurrentUser;
				case RegistryHiveTypes.HKEY_LOCAL_MACHINE:
					return Registry.LocalMachine;
				case RegistryHiveTypes.HKEY_USERS:
					return Registry.Users;
				case RegistryHiveTypes.HKEY_PERFORMANCE_DATA:
					return Registry.PerformanceData;
				default:
					throw new NotImplementedException("Registry hive of type '" + registryHive + "' is unknown.");
			}
		}

		/// <summary>
		/// Get the data of a registry value string.
		/// </summary>
		/// <param name="registryKey">The registry key string.</param>
		/// <returns>The data if the value was found and data is not empty, </returns>
		public static string GetDataOfRegistryValue(string registryKey)
		{
			registryKey = registryKey.ToLowerInvariant();
			// The greedy first group takes everything up to the last backslash or pipe, and the
			// second group takes the rest. For example, "software\app|name" gives "software\app"
			// and "name", and "software\app\name" gives the same split.
			var regex = new Regex(@"(.*)[\\|](.+)");
			foreach (RegistryHiveTypes hiveType in AllRegistryHiveTypes)
			{
				string hiveTypeString = hiveType.ToString().ToLowerInvariant();
				if (registryKey.StartsWith(hiveTypeString))
				{ //hit
					RegistryKey baseKey = GetBaseKey(hiveType);
					string subKey = registryKey.Substring(hiveTypeString.Length + 1);
					Match match = regex.Match(subKey);
					if (match == null) return null;
					if (match.Groups.Count < 3) return null;
					string key = match.Groups[1].ToString();
					// A failed match leaves its groups empty, so these emptiness checks also
					// reject a subkey that has no separator.
					if (string.IsNullOrEmpty(key)) return null;
					string valueString = match.Groups[2].ToString();
					if (string.IsNullOrEmpty(valueString)) return null;
					RegistryKey openKey = baseKey.OpenSubKey(key);
					if (openKey == null) return null;
					object getValue = openKey.GetValue(valueString);
					if (getValue == null) return null;

					// Non-string data is turned into text with ToString. Empty data returns null,
					// just as a missing value does.
					string getValueAsString = getValue.ToString();
					if (string.IsNullOrEmpty(getValueAsString)) return null;
					return getValueAsString;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks wether a value or key is existing
		/// </summary>
		/// <param name="registryKey">The registry key string.</param>
		/// <returns>true if the value or key is existing false otherwise.</returns>
		public static bool IsKeyExisting(string registryKey)
		{
			registryKey = registryKey.ToLowerInvariant();
			foreach (RegistryHiveTypes hiveType in AllRegistryHiveTypes)
			{
				string hiveTypeString = hiveType.ToString().ToLowerInvariant();
				if (registryKey.StartsWith(hiveTypeString))
				{ //hit
					RegistryKey baseKey = GetBaseKey(hiveType);
					// The whole remainder is opened as a key path, so a "|value" suffix is treated
					// as part of the key name rather than as a value.
					string subKey = registryKey.Substring(hiveTypeString.Length + 1);
					RegistryKey openSubKey = baseKey.OpenSubKey(subKey);
					return openSubKey != null;
				}
			}
			return false;
		}
	}
}
