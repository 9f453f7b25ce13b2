/*
 * Expands %name% placeholders in paths into every matching concrete path, and resolves [[[...]]]
 * markers into a registry value or an ini file value. The static constructor fills one shared
 * lowercase map from each placeholder to a list of folders. It then copies each folder under the
 * current user's profile for every other user directory that exists, so one placeholder can yield
 * several paths. ReplacePathPlaceholders substitutes one placeholder per call and recurses on what
 * remains, multiplying the results; IsAbleToReplacePlaceholder builds on it.
 * ReplaceRegistryKeyOrIniFileContentValues takes the bracketed text, resolves nested markers
 * first, then reads the value through RegistryHives or IniFile.
 */
using System; 
using System.Collections.Generic;  
using System.IO;  
using System.Linq;
using System.Text.RegularExpressions;  
using System.Windows.Forms;  
using ChuckCore.Perform;
using ChuckCore.Helpers.IniFiles.IniFileParser;
using ChuckCore.Model.Datatypes;

namespace ChuckCore.Helpers
{
    public class FilePathHelper
    {
        /// <summary>
        /// Placeholder keys, matched only after lowercasing; several are aliases that the
        /// constructor maps to the same folder, such as PROGRAMME and PROGRAMFILES. The closing '%'
        /// keeps one key from being a substring of another, so "%programfiles%" never matches
        /// inside "%programfiles_x86%".
        /// </summary>
        public const string ROOTDIR = "%rootdir%";
        public const string DESKTOP = "%desktop%";
        public const string MY_DOCUMENTS = "%mydocuments%";
        public const string APPDATA = "%appdata%";
        public const string LOCALAPPDATA = "%localappdata%";
        public const string LOCALLOWAPPDATA = "%locallowappdata%";
        public const string USERDIR = "%userdir%";
        public const string USERPROFILE = "%userprofile%";
        public const string ALLUSERSPROFILE = "%allusersprofile%";
        private const string PUBLIC = "%public%";
        public const string COMMON_APPDATA = "%commonappdata%";
        public const string COMMON_DOCUMENTS = "%commondocuments%";
        public const string PROGRAMFILES = "%programfiles%";
        private const string PROGRAMME = "%programme%";
        public const string PROGRAMFILES_X86 = "%programfiles_x86%";
        private const string PROGRAMME_X86 = "%programme(x86)%";
        private const string PROGRAMME_X86_2 = "%programme_x86%";
        private const string PROGRAMFILES_X86_2 = "%programfiles(x86)%";
        private const string PROGRAMDATA = "%programdata%";
        private const string PROGRAMDATA_X86 = "%programdata_x86%";
        private const string WINDIR = "%windir%";
        private const string SYSTEM_DRIVE = "%systemdrive%";
        private const string HOME_DRIVE = "%homedrive%";
        private const string USER = "%user%";
        private const string ALLUSERSDATA = "%allusersdata%";
        private const string COOKIES = "%cookies%";
        private const string HISTORY = "%history%";
        private const string INTERNET_CACHE = "%internetcache%";
        private const string LOCALLOW = "%locallow%";
        private const string TEMPINTERNETFILES = "%tempinternetfiles%";
        private const string STARTUPPATH = "%startuppath%";

        /// <summary>
        /// Captures the ini path ending in ".ini", then a section and a key, each after a '|' or
        /// '\' separator. The section group is greedy, so the key is the text after the last
        /// separator: "c:\app\a.ini|main|path" gives "c:\app\a.ini", "main" and "path".
        /// </summary>
        private static readonly Regex IniRegex = new Regex(@"(.*\.ini)[\|\\](.+)[\|\\](.+)");

        /// <summary>
        /// Maps each lowercase placeholder to one or more lowercase folder values; a key with
        /// several values makes ReplacePathPlaceholders return one path per value.
        /// </summary>
        private static readonly Dictionary<string, List<string>> KeyToreplacementsDict = new Dictionary<string, List<string>>();

        /// <summary>
        /// AddOtherUsersSpecialFolders must run last, because it derives its entries from the
        /// values already added.
        /// </summary>
        static FilePathHelper()
        {
            Add(COOKIES, Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
            Add(HISTORY, Environment.GetFolderPath(Environment.SpecialFolder.History));
            Add(INTERNET_CACHE, Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            Add(TEMPINTERNETFILES, Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            Add(DESKTOP, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Add(APPDATA, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Add(LOCALAPPDATA, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Add(LOCALLOWAPPDATA, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"..\LocalLow"));
            Add(LOCALLOW, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"..\LocalLow"));
            // The parent of the Desktop folder, stored with the ".." unresolved.
            Add(USERDIR, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), @".."));
            Add(USERPROFILE, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Add(PUBLIC, Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            Add(ALLUSERSPROFILE, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), @".."));
            Add(COMMON_APPDATA, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Add(ALLUSERSDATA, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Add(COMMON_DOCUMENTS, Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            Add(MY_DOCUMENTS, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            Add(PROGRAMFILES, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            Add(PROGRAMME, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            Add(PROGRAMME_X86, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            Add(PROGRAMME_X86_2, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            Add(PROGRAMFILES_X86, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            Add(PROGRAMFILES_X86_2, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            Add(PROGRAMDATA, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Add(PROGRAMDATA_X86, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Add(WINDIR, Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            Add(STARTUPPATH, Application.StartupPath);
            // The first character of the system directory plus a colon; "C:\Windows\system32"
            // gives "c:" once lowercased.
            Add(SYSTEM_DRIVE, Environment.SystemDirectory[0] + ":");
            Add(HOME_DRIVE, Environment.SystemDirectory[0] + ":");
            // This key maps to the account name, not to a folder.
            Add(USER, Environment.UserName);
            Add(ROOTDIR, @"\");
            AddOtherUsersSpecialFolders();
        }

        /// <summary>
        /// For every user directory next to the current profile, adds copies of each stored value
        /// that starts with the current profile path, with that path replaced by the other user's
        /// directory.
        /// </summary>
        private static void AddOtherUsersSpecialFolders()
        {
            // Values are lowercased in Add, so both paths are lowercased here to allow plain
            // string comparison with them.
            string usersDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"..");
            usersDir = usersDir.ToLowerInvariant();
            string currentUserDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).ToLowerInvariant();
            DirectoryInfo usersDirectoryInfo = new DirectoryInfo(usersDir);
            if (!usersDirectoryInfo.Exists)
            {
                return;
            }
            foreach (DirectoryInfo userDirectory in usersDirectoryInfo.GetDirectories())
            {
                try
                {
                    // The entry can vanish between listing and use, so each directory is checked
                    // again.
                    if (!userDirectory.Exists)
                    {
                        continue;
                    }

                    string user = userDirectory.FullName;
                    if (string.IsNullOrEmpty(user))
                    {
                        continue;
                    }

                    user = user.ToLowerInvariant();

                    if (user.Equals(currentUserDir))
                    {
                        continue;
                    }

                    // Default profile directories are skipped, so no paths are generated for them.
                    if (user.Contains(@"default user") || user.Contains(@"users\default"))
                    {
                        continue;
                    }

                    foreach (KeyValuePair<string, List<string>> entry in KeyToreplacementsDict)
                    {
                        // New values are gathered apart and appended after the loop, because
                        // adding to entry.Value while enumerating it would throw
                        // InvalidOperationException.
                        List<string> additionalValues = new List<string>();
                        foreach (string s in entry.Value)
                        {
                            if (s.StartsWith(currentUserDir))
                            {

                                string alteredString = s.Replace(currentUserDir, user);
                                if (!entry.Value.Contains(alteredString) && !additionalValues.Contains(alteredString) && Directory.Exists(alteredString))
                                {
                                    additionalValues.Add(alteredString);
                                }
                            }
                        }
                        entry.Value.AddRange(additionalValues);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one user directory is logged, and the scan goes on with the
                    // next one.
                    ActionPerformer.Log.LogException("Error reading directory: ", e);
                }

            }
        }

        /// <summary>
        /// Both sides are lowercased so lookups on lowercased input match; a repeated key gets one
        /// more value in its list rather than being overwritten.
        /// </summary>
        private static void Add(string key, string value)
        {
            key = key.ToLowerInvariant();
            value = value.ToLowerInvariant();

            if (KeyToreplacementsDict.ContainsKey(key))
            {
                KeyToreplacementsDict[key].Add(value);
            }
            else
            {
                KeyToreplacementsDict.Add(key, new List<string> { value });
            }
        }

        /// <summary>
        /// Returns every expansion of the lowercased input. Input without '%' comes back as a
        /// one-item list. Otherwise the first key found in the string is replaced by each of its
        /// values, and any result that still holds '%' is expanded again one level deeper.
        /// "%appdata%\x" with two stored values gives two paths. If '%' remains but no key matches,
        /// that call returns an empty list.
        /// </summary>
        public static List<string> ReplacePathPlaceholders(string searchString, int iterationDepth = 0)
        {
            string returnString = searchString.ToLowerInvariant();
            if (!returnString.Contains("%"))
            {
                return new List<string> { returnString };
            }

            List<string> retval = new List<string>();
            foreach (KeyValuePair<string, List<string>> entry in KeyToreplacementsDict)
            {
                if (!returnString.Contains(entry.Key))
                {
                    continue;
                }

                foreach (string value in entry.Value)
                {
                    // Replace swaps every occurrence of the key, so a key used twice in the path
                    // takes the same value in both places.
                    string newSearchString = returnString.Replace(entry.Key, value);
                    if (newSearchString.Contains("%"))
                    {
                        // Nesting stops here: a result that still has '%' at depth 5 throws
                        // instead of going deeper.
                        if (iterationDepth >= 5)
                        {
                            throw new Exception("Path : '" + newSearchString + "' contains unknown environment variable");
                        }
                        retval.AddRange(ReplacePathPlaceholders(newSearchString, iterationDepth + 1));
                    }
                    else
                    {
                        retval.Add(newSearchString);
                    }

                }
                // The other tokens were expanded by the recursion above.
                break;
            }
            return retval;
        }


        /// <summary>
        /// Returns the input unchanged when it is null, empty or lacks either marker; otherwise
        /// returns the resolved string, or null when the marker's content or its value cannot be
        /// found.
        /// </summary>
        public static string ReplaceRegistryKeyOrIniFileContentValues(string returnString)
        {

            if (string.IsNullOrEmpty(returnString))
            {
                return returnString;
            }
            if (!returnString.Contains("[[[") || !returnString.Contains("]]]"))
            {
                return returnString;
            }

            return ReplaceContentInBraces(returnString);
        }

        /// <summary>
        /// Takes the text between the outermost markers and resolves inner markers first, so
        /// "[[[a[[[b]]]c]]]" looks up b and then the rebuilt "a...c". The greedy pattern then swaps
        /// the whole span from the first "[[[" to the last "]]]" for the value.
        /// </summary>
        private static string ReplaceContentInBraces(string input)
        {
            string registryKeyOrIniFileContent = GetContentInBraces(input);

            if (string.IsNullOrEmpty(registryKeyOrIniFileContent))
            {
                return null;
            }

            if (registryKeyOrIniFileContent.Contains("[[[") &&
                registryKeyOrIniFileContent.Contains("]]]"))
            {
                registryKeyOrIniFileContent = ReplaceContentInBraces(registryKeyOrIniFileContent);
            }

            string value = GetValueOfContentInBraces(registryKeyOrIniFileContent);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return Regex.Replace(input, @"\[\[\[.*\]\]\]", value);
        }

        /// <summary>
        /// Registry keys are tried before ini references, and any other text throws
        /// ArgumentException.
        /// </summary>
        private static string GetValueOfContentInBraces(string registryKeyOrIniFileContent)
        {
            if (RegistryHives.StringIsRegistyKey(registryKeyOrIniFileContent))
            {
                return RegistryHives.GetDataOfRegistryValue(registryKeyOrIniFileContent);
            }

            if (Regex.IsMatch(registryKeyOrIniFileContent, @"\.ini[\|\\]", RegexOptions.IgnoreCase))
            {
                return GetIniFileContent(registryKeyOrIniFileContent);
            }
            throw new ArgumentException("String value " + registryKeyOrIniFileContent + " is no registry key or ini file path!");
        }

        /// <summary>
        /// Only the first regex match decides the result. Null is returned when the key is empty,
        /// the file does not exist, or GetExistingKey yields an empty section or parameter name.
        /// Otherwise the value is read with the names GetExistingKey returned.
        /// </summary>
        private static string GetIniFileContent(string registryKeyOrIniFileContent)
        {

            foreach (Match match in IniRegex.Matches(registryKeyOrIniFileContent).Cast<Match>().Where(match => match.Groups.Count >= 3))
            {

                string iniFilePath = match.Groups[1].ToString();
                string iniSection = match.Groups[2].ToString();
                string iniKey = match.Groups.Count >= 4 ? match.Groups[3].ToString() : "";

                if (string.IsNullOrEmpty(iniKey))
                {
                    return null;
                }

                if (!File.Exists(iniFilePath))
                {
                    return null;
                }

                IniFile iniFile = new IniFile(iniFilePath);

                iniSection = iniFile.Sections.GetExistingKey(iniSection);
                if (string.IsNullOrEmpty(iniSection))
                {
                    return null;
                }
                IniSection section = iniFile.Sections[iniSection];
                iniKey = section.Parameters.GetExistingKey(iniKey);
                if (string.IsNullOrEmpty(iniKey))
                {
                    return null;
                }

                return iniFile[iniSection, iniKey];
            }
            return null;
        }

        /// <summary>
        /// Recursive method to replace ALL %PLACEHOLDER% variables
        /// </summary>
        private string ReplaceVariablesByValues(Dictionary<string, string> variableNameToRegistryKeyPatternMapping, string pathString, bool replaceKeyByRegistryValue = true)
        {
            // Each variable found becomes "[[[key]]]", or the bare key when
            // replaceKeyByRegistryValue is false. The whole string is then rescanned, because the
            // inserted key may hold further %name% variables. The nested call passes no flag, so
            // it runs with the default true. The markers are the form that
            // ReplaceRegistryKeyOrIniFileContentValues resolves.
            pathString = pathString.ToLowerInvariant();
            foreach (KeyValuePair<string, string> pair in variableNameToRegistryKeyPatternMapping)
            {
                string condensedVariableName = "%" + pair.Key.ToLowerInvariant() + "%";
                string registryKeyName = pair.Value.ToLowerInvariant();

                if (pathString.Contains(condensedVariableName))
                {
                    pathString = replaceKeyByRegistryValue ? pathString.Replace(condensedVariableName, "[[[" + registryKeyName + "]]]") : pathString.Replace(condensedVariableName, registryKeyName);

                    pathString = ReplaceVariablesByValues(variableNameToRegistryKeyPatternMapping, pathString);
                }
            }
            return pathString;
        }

        /// <summary>
        /// The greedy group spans from the first "[[[" to the last "]]]". When nothing matches,
        /// Match returns an unsuccessful match whose group 1 is empty, and callers treat empty as
        /// no content.
        /// </summary>
        private static string GetContentInBraces(string returnString)
        {
            Regex regex = new Regex(@"\[\[\[(.+)\]\]\]");
            Match match = regex.Match(returnString);

            if (match != null && match.Groups.Count > 0)
            {
                return match.Groups[1].ToString();
            }
            return null;
        }


        /// <summary>
        /// Returns false when some expansion equals the lowercased input, for example when the
        /// input has no '%' and comes back unchanged. An empty expansion list gives true, since All
        /// over no items is true. Exceptions from ReplacePathPlaceholders pass through.
        /// </summary>
        public static bool IsAbleToReplacePlaceholder(string pathString)
        {
            if (string.IsNullOrEmpty(pathString))
            {
                throw new ArgumentException("String us null or empty", "pathString");
            }

            pathString = pathString.ToLowerInvariant();

            List<string> placeholderReplacedList = ReplacePathPlaceholders(pathString);

            return placeholderReplacedList.All(s => !s.Equals(pathString));
        }

    }
}
