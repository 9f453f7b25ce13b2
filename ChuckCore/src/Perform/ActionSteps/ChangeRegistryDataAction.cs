using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using Microsoft.Win32;

namespace ChuckCore.Perform.ActionSteps
{
    /// <summary>
    /// Sets the registry value named by the data pattern's parent key pattern to DataToBeSet, as
    /// DataType, in every key found for that parent pattern; a null DataToBeSet deletes the value
    /// ("unset"). When no key was found, the key is created (the scan only leaves such a state
    /// when the key may be created). Any failure throws.
    /// </summary>
    public class ChangeRegistryDataAction : IActionStep
    {
        private readonly RegistryDataState _registryDataState;
        private readonly List<RegistryKeyState> _registryKeyStates;

        public ChangeRegistryDataAction(RegistryDataState registryDataState, List<RegistryKeyState> registryKeyStates)
        {
            _registryDataState = registryDataState;
            _registryKeyStates = registryKeyStates;
        }

        public void DoAction()
        {
            var dataPattern = _registryDataState.RegistryDataPattern;
            var keyPattern = dataPattern.ParentRegistryKey;
            var baseKey = RegistryHives.GetBaseKey(keyPattern.RegistryHive);
            var keyStates = _registryKeyStates.Where(state => state.Pattern.Id == dataPattern.ParentRegistryPatternId).ToList();
            var keyNames = keyStates.Select(state => state.Key.Name).Distinct().ToList();
            var valueName = keyPattern.RegistryValueName ?? "";
            // A value name with a wildcard names no value itself: the change reaches each value
            // the scan found, and no key is created.
            bool foundValuesOnly = valueName.Contains("*") || valueName.Contains("%");

            var keys = new Dictionary<RegistryKey, IEnumerable<string>>();
            if (keyNames.Count == 0 && !foundValuesOnly)
            {
                keys.Add(keyPattern.RegistryKeyRegex.GetKey(true, true), new[] { valueName });
            }
            foreach (var keyName in keyNames)
            {
                // The found keys were opened for reading, so each is opened again for writing,
                // below its hive.
                var subKey = keyName.Contains("\\") ? keyName.Substring(keyName.IndexOf('\\') + 1) : "";
                var key = baseKey.OpenSubKey(subKey, true);
                if (key == null)
                    throw new Exception("Registry key '" + keyName + "' cannot be opened for writing.");
                keys.Add(key, foundValuesOnly ? keyStates.Where(state => state.Key.Name == keyName).Select(state => state.ValueName).ToList() : new List<string> { valueName });
            }

            foreach (var key in keys)
            {
                using (key.Key)
                {
                    foreach (var name in key.Value)
                    {
                        if (dataPattern.DataToBeSet == null)
                            key.Key.DeleteValue(name, false);
                        else
                            key.Key.SetValue(name, ConvertData(dataPattern.DataToBeSet, dataPattern.DataType), dataPattern.DataType);
                    }
                }
            }
        }

        private static object ConvertData(string data, RegistryValueKind dataType)
        {
            switch (dataType)
            {
                case RegistryValueKind.DWord:
                    return int.Parse(data.Trim(), CultureInfo.InvariantCulture);
                case RegistryValueKind.QWord:
                    return long.Parse(data.Trim(), CultureInfo.InvariantCulture);
                case RegistryValueKind.MultiString:
                    return data.Split('\n');
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return data;
                default:
                    throw new NotSupportedException("Registry data of type '" + dataType + "' cannot be set.");
            }
        }
    }
}
