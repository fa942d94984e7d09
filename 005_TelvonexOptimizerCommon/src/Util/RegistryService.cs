using System;
using Microsoft.Win32;

namespace Telvonex.OptimizerCommon.Util
{
    public class RegistryService : IRegistryService
    {
        private string baseKeyPath;

        public RegistryService(string path)
        {
            baseKeyPath = path;
        }

        public string ReadString(string name, string defaultValue, bool isUserSpecific = false)
        {
            var value = defaultValue;
            try
            {
                var key =
                    isUserSpecific
                    ? Registry.CurrentUser.OpenSubKey(baseKeyPath)
                    : Registry.LocalMachine.OpenSubKey(baseKeyPath);
                if (key != null)
                {
                    value = (string)key.GetValue(name, defaultValue);
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(
                    string.Format("Failed to read {0} value (using default: {1})", name, value), ex);
            }

            return value;
        }

        public void WriteString(string name, string value, bool isUserSpecific = false)
        {
            try
            {
                if (isUserSpecific)
                {
                    GetAppKey(RegistryHive.CurrentUser, RegistryView.Default).SetValue(name, value, RegistryValueKind.String);
                }
                else
                {
                    GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32).SetValue(name, value, RegistryValueKind.String);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64).SetValue(name, value, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(string.Format("Failed to write {0} value", name), ex);
            }
        }

        public bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false)
        {
            var value = defaultValue;
            try
            {
                var key =
                    isUserSpecific
                    ? Registry.CurrentUser.OpenSubKey(baseKeyPath)
                    : Registry.LocalMachine.OpenSubKey(baseKeyPath);
                if (key != null)
                {
                    value = (((int)key.GetValue(name, 0)) != 0);
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(
                    string.Format("Failed to read {0} value (using default: {1})", name, value.ToString()), ex);
            }

            return value;
        }

        public void WriteBool(string name, bool boolean, bool isUserSpecific = false)
        {
            try
            {
                var i = boolean ? 1 : 0;
                if (isUserSpecific)
                {
                    GetAppKey(RegistryHive.CurrentUser, RegistryView.Default).SetValue(name, i, RegistryValueKind.DWord);
                }
                else
                {
                    GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32).SetValue(name, i, RegistryValueKind.DWord);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64).SetValue(name, i, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(string.Format("Failed to write {0} value", name), ex);
            }
        }


        public void DeleteValue(string name, bool isUserSpecific = false)
        {
            try
            {
                if (isUserSpecific)
                {
                    GetAppKey(RegistryHive.CurrentUser, RegistryView.Default).DeleteValue(name);
                }
                else
                {
                    GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteValue(name);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteValue(name);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(string.Format("Failed to delete value: \"{0}\"", name), ex);
            }
        }

        public RegistryKey GetAppKey(RegistryHive registryHive, RegistryView registryView)
        {
            return RegistryKey.OpenBaseKey(registryHive, registryView).CreateSubKey(baseKeyPath, true);
        }
    }
}
