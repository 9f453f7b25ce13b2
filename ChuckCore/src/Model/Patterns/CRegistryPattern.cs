using System;
using System.Collections.Generic;
using ChuckCore.Files;
using ChuckCore.Interfaces;
using ChuckCore.Interfaces.Handler;
using Microsoft.Win32;
using System.Xml.Serialization;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns {
  public class CRegistryPattern : CPattern {
    private CCategoryPattern _category;
    private CRegistryKeyRegex _registryKeyRegex;

    /// <summary>
    ///     Gets or sets the registry key.
    /// </summary>
    /// <value>
    ///     The registry key.
    /// </value>
    public CRegistryKeyRegex RegistryKeyRegex {
      get { return _registryKeyRegex; }
      set {
        _registryKeyRegex = value;
      }
    }

    /// <summary>
    ///     Gets or sets the name of the registry value.
    /// </summary>
    /// <value>
    ///     The name of the registry value.
    /// </value>
    public string RegistryValueName { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is registry value.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is registry value; otherwise, <c>false</c>.
    /// </value>
    public bool IsRegistryValue { get; set; }

    [XmlIgnore]
    public RegistryHiveTypes RegistryHive {
      // Throws NullReferenceException if RegistryKeyRegex was never set, e.g. after the
      // parameterless constructor.
      get { return _registryKeyRegex.Hive; }
    }

    [XmlIgnore]
    public CCategoryPattern Category {
      get {
        return _category;
      }
      set {
        _category = value;
        // long.MinValue marks "no category" in the serialized CategoryId, since Category itself is
        // not serialized.
        CategoryId = value == null ? long.MinValue : value.Id;
      }
    }

    public long CategoryId { get; set; }

    public CRegistryPattern(string patternName, CRegistryKeyRegex registryKey, string registryValueName = null)
      : base(patternName, PatternType.REGISTRY_VALUE) {
      _registryKeyRegex = registryKey;
      // Stored as empty string rather than null, so later checks only need IsNullOrEmpty.
      RegistryValueName = registryValueName ?? "";
      IsRegistryValue = !string.IsNullOrEmpty(registryValueName);
    }

    public CRegistryPattern() : base(PatternType.REGISTRY_VALUE) { }

    public override string ToString() {
      // Adds a backslash only when the path lacks one, e.g. hive plus "Software\X" gives
      // "<hive>\Software\X"; a value name is appended after "|".
      var str = _registryKeyRegex.Hive + (_registryKeyRegex.KeyRegex.StartsWith("\\") ? _registryKeyRegex.KeyRegex : "\\" + _registryKeyRegex.KeyRegex);
      if (!string.IsNullOrEmpty(RegistryValueName))
        str += "|" + RegistryValueName;
      return str;
    }

    public void RemoveReferences(CPattern patternToBeRemoved) {
      var pattern = patternToBeRemoved as CCategoryPattern;
      if (pattern != null && Category != null && pattern == Category) {
        Category = null;
      }
    }

    /// <summary>
    /// Gets the key value of the regex of the current RegistryPattern
    /// </summary>
    /// <returns>the key value</returns>
    public string GetKeyValue()
    {
        using var key = RegistryKeyRegex.GetKey();
        if (key == null)
            return null;
        // Without a value name there is no value to read, so an exception is thrown, but only
        // after the key was found to exist.
        if (RegistryValueName != null && !string.IsNullOrEmpty(RegistryValueName))
        {
            // A value that is missing gives null, like a missing key.
            var keyValue = key.GetValue(RegistryValueName);
            if (keyValue == null)
                return null;
            return keyValue.ToString();
        }
        throw new Exception("Registry Pattern has no key value.");
    }

    public bool IsBlacklisted(IDictionary<long,bool> ignoredPatternIds) {
      if (ignoredPatternIds == null)
        return false;
      // An empty dictionary means nothing is blacklisted; a pattern without a category is not either.
      return ignoredPatternIds.Count != 0 && Category != null && Category.IsBlacklisted(ignoredPatternIds);
    }

    public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns) {
      // A null filter means every pattern is searched; otherwise the category must be listed.
      return onlySearchThesePatterns == null || (Category != null && Category.IsWhitelisted(onlySearchThesePatterns));
    }

    public bool IsNeededKeyOrFileStringExisting() {
      return Category == null || Category.IsNeededKeyOrFileStringExisting();
    }
  }
}
