/*
 * Reads and writes named values under one key path, in either the current user hive or the local
 * machine hive. Reads fall back to the caller's default on a missing key or any error, and log the
 * error. Machine-wide writes and deletes go to the 32-bit registry view and, on a 64-bit OS, also
 * to the 64-bit view. Each of these goes through GetAppKey, which creates the key when it is
 * absent.
 */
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

        /// <summary>
        /// A missing key or value yields defaultValue. A value stored as a non-string type fails
        /// the cast, is logged, and defaultValue is returned.
        /// </summary>
        public string ReadString(string name, string defaultValue, bool isUserSpecific = false)
        {
            var value = defaultValue;
            try
            {
                using (var key =
                    isUserSpecific
                    ? Registry.CurrentUser.OpenSubKey(baseKeyPath)
                    : Registry.LocalMachine.OpenSubKey(baseKeyPath))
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
                    using (var appKey = GetAppKey(RegistryHive.CurrentUser, RegistryView.Default)) appKey.SetValue(name, value, RegistryValueKind.String);
                }
                else
                {
                    // Writing both views keeps one copy where a redirected 32-bit process reads
                    // and one where a 64-bit process reads.
                    using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32)) appKey.SetValue(name, value, RegistryValueKind.String);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64)) appKey.SetValue(name, value, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(string.Format("Failed to write {0} value", name), ex);
                // Unlike WriteBool and DeleteValue, this method rethrows a failed write after
                // logging it, so the caller sees the failure.
                throw;
            }
        }

        public bool ReadBool(string name, bool defaultValue, bool isUserSpecific = false)
        {
            var value = defaultValue;
            try
            {
                using (var key =
                    isUserSpecific
                    ? Registry.CurrentUser.OpenSubKey(baseKeyPath)
                    : Registry.LocalMachine.OpenSubKey(baseKeyPath))
                if (key != null)
                {
                    // An absent value reads as 0, so if the key exists but the value does not, the
                    // result is false whatever defaultValue is. A non-DWORD value fails the cast
                    // and keeps defaultValue.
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
                // Stored as DWORD 1 or 0, which matches the nonzero test in ReadBool.
                var i = boolean ? 1 : 0;
                if (isUserSpecific)
                {
                    using (var appKey = GetAppKey(RegistryHive.CurrentUser, RegistryView.Default)) appKey.SetValue(name, i, RegistryValueKind.DWord);
                }
                else
                {
                    using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32)) appKey.SetValue(name, i, RegistryValueKind.DWord);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64)) appKey.SetValue(name, i, RegistryValueKind.DWord);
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
                    using (var appKey = GetAppKey(RegistryHive.CurrentUser, RegistryView.Default)) appKey.DeleteValue(name);
                }
                else
                {
                    // Deleting a value that does not exist throws, and the exception is caught and
                    // logged. An exception in the 32-bit view also means the 64-bit view is not
                    // touched.
                    using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry32)) appKey.DeleteValue(name);
                    if (Environment.Is64BitOperatingSystem)
                    {
                        using (var appKey = GetAppKey(RegistryHive.LocalMachine, RegistryView.Registry64)) appKey.DeleteValue(name);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerRegistryConfig.Log.Error(string.Format("Failed to delete value: \"{0}\"", name), ex);
            }
        }

        /// <summary>
        /// Opens or creates the key path as writable in the given hive and view. The caller owns
        /// the returned key and must dispose it, as every caller here does with using.
        /// </summary>
        public RegistryKey GetAppKey(RegistryHive registryHive, RegistryView registryView)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            {
                return baseKey.CreateSubKey(baseKeyPath, true);
            }
        }
    }
}
