// Stand-in for the outside library AbSettingsKeeper: a settings store over the registry.
// Each application keeps its values under SOFTWARE\<application> of the hive the constructor names;
// under Mono, Microsoft.Win32.Registry is a file-backed store.
using System;
using Microsoft.Win32;

namespace AbSettingsKeeper
{
    public class SettingsKeeper
    {
        private readonly RegistryKey m_hive;
        private readonly string m_path;
        private readonly bool m_createKey;

        /// <param name="createKey">true: the first write creates the application's key.</param>
        public SettingsKeeper(Managers.ManagerType type, string applicationName, bool createKey)
        {
            m_hive = type == Managers.ManagerType.RegistryLocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
            m_path = @"SOFTWARE\" + applicationName;
            m_createKey = createKey;
        }

        /// <summary>The stored text, or defaultValue when the name is not stored.</summary>
        public string GetValue(string name, string defaultValue)
        {
            object value = Read(name);
            return value == null ? defaultValue : value.ToString();
        }

        public bool GetValue(string name, bool defaultValue)
        {
            object value = Read(name);
            return value == null ? defaultValue : Convert.ToInt32(value) != 0;
        }

        public int GetValue(string name, int defaultValue)
        {
            object value = Read(name);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }

        public void SetEntry(string name, string value)
        {
            Write(name, value, RegistryValueKind.String);
        }

        public void SetEntry(string name, bool value)
        {
            Write(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public void SetEntry(string name, int value)
        {
            Write(name, value, RegistryValueKind.DWord);
        }

        private object Read(string name)
        {
            using (RegistryKey key = m_hive.OpenSubKey(m_path))
                return key == null ? null : key.GetValue(name);
        }

        private void Write(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = m_createKey ? m_hive.CreateSubKey(m_path) : m_hive.OpenSubKey(m_path, true))
                key.SetValue(name, value, kind);
        }
    }
}
