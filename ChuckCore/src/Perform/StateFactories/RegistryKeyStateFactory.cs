using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;

namespace ChuckCore.Perform.StateFactories
{
	/// <summary>
	/// Factory that scans for RegistryKeys
	/// </summary>
	internal class RegistryKeyStateFactory : StateFactory<CRegistryPattern, RegistryKeyState>
	{

		private readonly List<string> _searchExceptions = new List<string>();


		public RegistryKeyStateFactory(CRegistryPattern registryPattern, List<string> searchExceptions)
			: base(registryPattern)
		{
			// A null list becomes an empty one so the exclusion checks in CreateState can always
			// call Any.
			_searchExceptions = searchExceptions ?? new List<string>();
		}



		internal override void ExecuteScanForPattern()
		{

			//begin search with HKCU or HKCR etc.
			RegistryKey baseRegKey = RegistryHives.GetBaseKey(Pattern.RegistryHive);

			// The pattern path as written is always searched; a 32-bit view variant may be added
			// below.
			var pathsToCheck = new List<string> { Pattern.RegistryKeyRegex.KeyRegex };


			//if the path begins with software and the path is in the 32bit view in a 64 bit system then we have to check for the wow6432node in software 
			//so we will add a second path which replaces software path with software\wow6432node
			string lowerCaseKeyPath = Pattern.RegistryKeyRegex.KeyRegex.ToLowerInvariant();
			if (lowerCaseKeyPath.StartsWith("software") || lowerCaseKeyPath.StartsWith("\\software"))
			{
				//do not use it for wow6432node entries
				if (!lowerCaseKeyPath.Contains("wow6432node"))
				{
					// Example: "software\app" becomes "software\wow6432node\app", and
					// "\software\app" becomes "software\wow6432node\app" without the leading
					// backslash.
					lowerCaseKeyPath = lowerCaseKeyPath.StartsWith("\\") ? lowerCaseKeyPath.Replace(@"\software\", @"software\wow6432node\") : lowerCaseKeyPath.Replace(@"software\", @"software\wow6432node\");
					pathsToCheck.Add(lowerCaseKeyPath);
				}
			}


			//loop throug the subkeys (maybe command line regkey is at HKCU\Software\App or HKCU\Software\App\Wow6432node)]
			foreach (var path in pathsToCheck)
			{
				var sPath = path;
				if (sPath.StartsWith("\\")) sPath = sPath.Substring(1); //get rid of first backslash

				//percentage signs to stars characters
				sPath = sPath.Replace("%", "*");

				//get all subkeys and check them recursively
				String[] subKeys = sPath.Split('\\');
				// Each recursion level consumes one path segment, starting at segment 0 under the
				// hive key.
				RecursivelyFollowSubkeys(baseRegKey, subKeys, 0);
			}

		}



		private void RecursivelyFollowSubkeys(RegistryKey baseKey, string[] subkeys, int currentSeachLevel)
		{
			// An exception is logged and ends only this branch. Sibling keys already being
			// iterated at higher levels continue.
			try
			{
				//if we are at the end of the subkey array then we should create a state with the given RegKey
				if (currentSeachLevel >= subkeys.Length)
				{
					int statesCount = States.Count;
					CreateStateFromKey(baseKey);
					// A key that no state holds, e.g. excluded or lacking the value, is closed.
					if (States.Count == statesCount)
						baseKey.Close();
					return;
				}

				string childKeyName = subkeys[currentSeachLevel];

				//if the subkey contains asterisk then follow all matching subkeys
				if (childKeyName.Contains("*"))
				{

					// Only '.' is escaped. Example: "App*.exe" becomes "^App.*\.exe$", matched
					// case-insensitively. Other regex characters in key names act as regex syntax.
					var regex = new Regex("^" + childKeyName.Replace(".", @"\.").Replace("*", ".*") + "$",
										RegexOptions.IgnoreCase);
					foreach (string subkeyName in baseKey.GetSubKeyNames())
					{
						if (!string.IsNullOrEmpty(subkeyName) && (regex.IsMatch(subkeyName)))
						{
							var subKey = baseKey.OpenSubKey(subkeyName);
							if (subKey != null)
								RecursivelyFollowSubkeys(subKey, subkeys, currentSeachLevel + 1);
							// A key above the last segment is only passed through; a key of the last
							// segment may be held by a state and stays open.
							if (subKey != null && currentSeachLevel + 1 < subkeys.Length)
								subKey.Close();
						}
					}
				}
				else //search for a specific subkey name
				{
					// A missing segment ends this branch without creating a state.
					RegistryKey subKey = OpenSubKey(baseKey, childKeyName);
					if (subKey == null)
						return;

					RecursivelyFollowSubkeys(subKey, subkeys, currentSeachLevel + 1);
					if (currentSeachLevel + 1 < subkeys.Length)
						subKey.Close();
				}
			}
			catch (Exception ex)
			{
				ActionPerformer.Log.LogErrorMessage("Error while searching the registry key '" + baseKey + "' for subkeys:" + ex + " : " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Uses baseKey.OpenSubKey(childKeyName) to get the subkey with the given name (case-insensitive)
		/// </summary>
		/// <param name="baseKey"></param>
		/// <param name="childKeyName"></param>
		/// <returns></returns>
		private RegistryKey OpenSubKey(RegistryKey baseKey, string childKeyName)
		{
			//open with case-insensitive search
			RegistryKey subKey = baseKey.OpenSubKey(childKeyName);
			// The fallback compares every subkey name with a culture-aware, case-insensitive
			// comparison.
			if (subKey != null)
				return subKey;
			else
			{
				//otherwise compare the names of all subkeys case-insensitively
				foreach (var subkeyName in baseKey.GetSubKeyNames())
				{
					if (subkeyName.Equals(childKeyName, StringComparison.CurrentCultureIgnoreCase))
					{
						subKey = baseKey.OpenSubKey(subkeyName);
						break;
					}
				}

				if (subKey == null)
					return null;
			}

			return subKey;
		}

		/// <summary>
		/// Creates a RegistryKeyPatternState from the given key and the ActualRegString
		/// </summary>
		/// <param name="key"></param>
		private void CreateStateFromKey(RegistryKey key)
		{
			if (key == null) return;

			//if we do not look for values then just create a new state, otherwise search for the given value, names that are also searched are: Pattern.RegistryValueName
			if (Pattern.IsRegistryValue)
			{
				// Unlike key segments, value names are matched case-sensitively, and '+' is
				// widened to ".+". Example: "Recent*" becomes "^Recent.*$".
				string valueName = Pattern.RegistryValueName.Replace("%", "*");
				//if the valuename conatins an asterisk then find the values matching the valueName and create a state
				if (valueName.Contains("*"))
				{

					var regex = new Regex("^" + valueName.Replace(".", @"\.").Replace("*", ".*").Replace("+", ".+") + "$");
					try
					{
						foreach (var name in key.GetValueNames())
						{
							if (!string.IsNullOrEmpty(name) && (regex.IsMatch(name)))
							{
								var regValue = key.GetValue(name);
								// Values that read as null are skipped, so no state carries a null
								// value.
								if (regValue != null)
									CreateState(key, regValue, name);
							}
						}
					}
					catch (Exception) 
					{
						ActionPerformer.Log.LogErrorMessage("Error reading the value names of registry key '" + key + "'.");
					}
				}

					//just get the registry value and create the state if it is not NULL
				else
				{
					// GetValue returns null for a missing value, and then no state is created.
					var regValue = key.GetValue(valueName);
					if (regValue == null)
						return;

					//create state
					CreateState(key, regValue, valueName);
					return;
				}
			}

			else //create states only for the keys, not for specific values and names
			{
				// Key-only patterns produce one state per matched key, with no value or name.
				CreateState(key);
			}
		}

		/// <summary>
		/// Creates a RegistrykeyState from the given key and value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="registryValueObject"></param>
		/// <param name="registryValueName"></param>
		private void CreateState(RegistryKey key, object registryValueObject = null, string registryValueName = null)
		{

			// ignore registry key if it is in the search exceptions list
			if (_searchExceptions.Any(i => key.ToString().ToUpper().Contains(i.ToUpper())))
				return;

			// ignore registry value if it is in the search exceptions list
			if (registryValueName != null && _searchExceptions.Any(i => registryValueName.ToUpper().Contains(i.ToUpper())))
				return;

			var state = new RegistryKeyState(key, Pattern, registryValueObject, registryValueName);
			AddState(state, true);
		}

	}
}
