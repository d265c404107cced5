using System;
using System.Collections;
using System.Globalization;
using Microsoft.Win32;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Wraps one registry key as a store node, the twin of XmlProductStore: values live in the
    /// key's values, and subkeys are enumerated as further nodes. An empty value name is the
    /// key's default value. Children are opened read-only; CreateChild opens them for writing.
    /// </summary>
    class RegistryProductStore : IProductionStoreNode, IDisposable, IEnumerable
    {
        private RegistryKey key;

        public RegistryProductStore(RegistryKey key)
        {
            this.key = key;
        }

        #region IProductionStoreNode
        public object GetValue(string valueName, object defaultValue)
        {
            return key.GetValue(valueName ?? string.Empty, defaultValue);
        }

        public String GetValue(String valueName, String defaultValue)
        {
            return Convert.ToString(GetValue(valueName, (object)defaultValue), CultureInfo.InvariantCulture);
        }

        public Int32 GetValue(String valueName, Int32 defaultValue)
        {
            try
            {
                return Convert.ToInt32(GetValue(valueName, (object)defaultValue), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Integers are written as DWORD, everything else as a string; null becomes "".
        /// </summary>
        public void SetValue(string valueName, object value)
        {
            if (value is int)
                SetValue(valueName, (int)value);
            else
                SetValue(valueName, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void SetValue(String valueName, String value)
        {
            key.SetValue(valueName ?? string.Empty, value ?? string.Empty, RegistryValueKind.String);
        }

        public void SetValue(String valueName, Int32 value)
        {
            key.SetValue(valueName ?? string.Empty, value, RegistryValueKind.DWord);
        }

        public void DeleteValue(string valueName)
        {
            key.DeleteValue(valueName, false);
        }

        public void DeleteChildren(string keyName)
        {
            key.DeleteSubKeyTree(keyName, false);
        }

        public bool ValueExists(string valueName)
        {
            if (key.GetValue(valueName) != null)
                return true;
            using (RegistryKey child = key.OpenSubKey(valueName, false))
            {
                return child != null;
            }
        }

        public IProductionStoreNode OpenChild(string name)
        {
            RegistryKey child = key.OpenSubKey(name, false);
            if (child != null)
                return new RegistryProductStore(child);
            return null;
        }

        public IProductionStoreNode CreateChild(string name)
        {
            RegistryKey child = key.CreateSubKey(name);
            if (child != null)
                return new RegistryProductStore(child);
            return null;
        }

        public void Close()
        {
            key.Close();
        }

        /// <summary>
        /// The last part of the key's path.
        /// </summary>
        public string Name
        {
            get
            {
                string name = key.Name;
                int index = name.LastIndexOf('\\');
                return index >= 0 ? name.Substring(index + 1) : name;
            }
        }

        public Object Value
        {
            get { return key.GetValue(string.Empty); }
        }

        public string[] GetChildren()
        {
            return key.GetSubKeyNames();
        }

        public IEnumerable Childrens
        {
            get { return this; }
        }
        #endregion

        public IEnumerator GetEnumerator()
        {
            foreach (string name in key.GetSubKeyNames())
            {
                IProductionStoreNode child = OpenChild(name);
                if (child != null)
                    yield return child;
            }
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}
