using ChuckCore.Model.Datatypes;
using Microsoft.Win32;

namespace ChuckCore.Model.Patterns {
  public class CRegistryKeyRegex {
    /// <summary>
    /// RegistryHive of the current RegistryKeyRegex
    /// </summary>
    public RegistryHiveTypes Hive { get; set; }

    /// <summary>
    /// Regex representing the registry key path
    /// </summary>
    public string KeyRegex { get; set; }
    
    /// <summary>
    /// Constructor overloading
    /// </summary>
    /// <param name="hive">the RegistryHive</param>
    /// <param name="regex">the path</param>
    public CRegistryKeyRegex(RegistryHiveTypes hive, string regex)
    {
      this.Hive = hive;
      this.KeyRegex = regex;
    }

    /// <summary>
    /// Standard constructor
    /// </summary>
    public CRegistryKeyRegex() { }

    /// <summary>
    /// Gets the value for the RegistryKeyRegex
    /// </summary>
    /// <returns>RegistryKey-Value</returns>
    public string GetKeyValue()
    {
        // Returns the key's ToString text, which names the key path, not any value stored in it;
        // null when the key does not exist.
        using var key = GetKey();
        return key == null ? null : key.ToString();
    }

    /// <summary>
    /// Gets the RegistryKey
    /// </summary>
    /// <param name="writable">bool indicating if the RegistryKey should be writable or not</param>
    /// <param name="createIfNotExisting">bool indicating if a RegistryKey should be created if it's not existing</param>
    /// <returns>The RegistryKey</returns>
    public RegistryKey GetKey(bool writable = false, bool createIfNotExisting = false)
    {
        // KeyRegex is passed as a literal subkey path to OpenSubKey; it is not matched as a
        // regular expression here.
        var baseKey = RegistryHives.GetBaseKey(Hive);
        var key = baseKey.OpenSubKey(KeyRegex,writable);
        if (key == null)
        {
            // CreateSubKey opens the new key writable whatever writable was set to.
            if (createIfNotExisting)
                return baseKey.CreateSubKey(KeyRegex);
            // Missing key and createIfNotExisting false gives null, so callers must check.
            return null;
        }
        return key;
    }
  }
}
