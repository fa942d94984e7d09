/*
 * Keeps SystemSettings in the XML settings file. The constructor either creates the file with
 * defaults or upgrades an existing one. Load always returns an object with a non-null category
 * list.
 */
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util;
using System;
using System.Collections.Generic;
using Telvonex.LoggerRegistryConfig;
using System.IO;

namespace Telvonex.BodyWornCamera
{
    public class SystemSettingsService : XmlDataStore<SystemSettings>
    {
        public SystemSettingsService() : base(Constants.SettingsFile)
        {
            if (!File.Exists(Constants.SettingsFile))
            {
                var freshSettings = new SystemSettings();
                // The folder is created first so the first save has somewhere to write.
                Directory.CreateDirectory(Constants.ApplicationDataDirectory);
                // A new object keeps SystemMode Unset, so the next time the service is built it
                // finds the file and upgrades the mode to UserCentric.
                Save(freshSettings);

                try
                {
                    FilePermissionService.SetFullControlForLocalUserGroup(Constants.SettingsFile);
                }
                catch (PlatformNotSupportedException ex)
                {
                    // No file access rules on this platform: the file keeps its default access.
                    Log.Warn("Could not set access rules on " + Constants.SettingsFile, ex);
                }
            }
            else
            {
                //Compatible with older version where SystemMode was not defined.
                //In this case set SystemMode to UserCentric (which was the only mode at that time)
                var currentSettings = base.Load();
                if (currentSettings.SystemMode == SystemMode.Unset)
                {
                    currentSettings.SystemMode = SystemMode.UserCentric;
                    Save(currentSettings);
                }
            }
        }

        public override SystemSettings Load()
        {
            SystemSettings result = base.Load();
            // The empty list is set only on the returned object and is not written back to the
            // file.
            if (result.CategorySettings == null)
            {
                result.CategorySettings = new List<CategorySetting>();
            }

            return result;
        }
    }
}
