/*
 * Collects devices from every recording server of the master site through the Configuration API,
 * keeping only hardware whose model DeviceHelper.IsTelvonexDevice accepts. FindAllAsync first
 * makes sure the shared static client exists (InitClientAsync), lists the recording servers, then
 * loads one filtered item tree per server and walks it into Device objects. Details missing from a
 * hardware item are read from its HardwareDriverSettings item, and fuller details, including the
 * password, are filled in later when a Device raises its details request
 * (Device_OnDeviceDetailsRequest → AddDeviceDetails). Every method that touches the client relies
 * on InitClientAsync having completed first.
 */
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using Telvonex.OptimizerCommon.Network;
using Telvonex.OptimizerCommon.Util.Data;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Network;
using System;
using System.Collections.Generic;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Collections;

namespace Telvonex.OptimizerCommon.Util
{
	using ComponentModel = System.ComponentModel;

	[ComponentModel.Localizable(false)]
	public class DeviceFinder2
	{
		/// <summary>
		/// Static, so one client built for the master site is shared by all instances and reused
		/// across calls once created.
		/// </summary>
		static ConfigApiClient client;
		private DeviceFinder2Settings settings;

		public DeviceFinder2(DeviceFinder2Settings settings = null)
		{
			// Null settings fall back to a default settings object, so later reads of settings
			// never need a null check.
			this.settings = settings ?? new DeviceFinder2Settings();
		}

        public async Task<IList<Device>> FindAllAsync(CancellationToken ct, IProgress<double> progress = null)
        {
            // A local handler stands in when no progress sink is given, so the Report calls below
            // need no null checks.
            progress = progress ?? new Telvonex.OptimizerCommon.Util.Data.ProgressHandler();

            var allDevices = new List<Device>();
            progress.Report(0d);
            var sw = Stopwatch.StartNew();
            var measurementHandle = Tracker.Instance.StartMeasureOperation("DeviceFinder2 Find All");

            await InitClientAsync();

            var recServers = await GetRecordingServersAsync();

            Log.Info("Found {0} recording servers in {1}s", recServers.Count, sw.Elapsed.TotalSeconds);

            double currentProgressStep = 0;
            // One step for listing the servers plus one per server; with 3 servers the reports go
            // 0, 0.25, 0.5, 0.75, 1.0.
            double progressStepCount = recServers.Count + 1;
            progress.Report(++currentProgressStep / progressStepCount);

            foreach (var recServer in recServers)
            {
                // Cancellation is only checked between servers; a server load already running is
                // not interrupted.
                ct.ThrowIfCancellationRequested();
                var deviceLoadStartTime = sw.Elapsed;

                // Failures here come back as an empty list, so one bad server does not stop the
                // remaining servers from loading.
                var devicesOnServer = await GetDevicesFromRecordingServerAsync(recServer);

                progress.Report(++currentProgressStep / progressStepCount);

                TimeSpan deviceLoadTime = sw.Elapsed - deviceLoadStartTime;

                Log.Info($"Loaded {devicesOnServer.Count} devices from '{recServer.DisplayName}' "
                    + $"in {deviceLoadTime.TotalSeconds}s");

                allDevices.AddRange(devicesOnServer);
            }

            Tracker.Instance.StopMeasureOperation(measurementHandle);

            Log.Info("Total devices loaded: {0} ({1}s)", allDevices.Count, sw.Elapsed.TotalSeconds);

            return allDevices;
        }


        private Task InitClientAsync()
		{
			if (client == null)
			{
				// The client setup runs on a worker thread and is skipped entirely once the static
				// client is set.
				return Task.Run(() =>
				{
					client = new ConfigApiClient
					{
						ServerAddress = EnvironmentManager.Instance.MasterSite.ServerId.ServerHostname,
						Serverport = EnvironmentManager.Instance.MasterSite.ServerId.Serverport,
					};
					client.Initialize();
				});
			}

			return Task.CompletedTask;
		}
        
		private Task<ICollection<RecordingServer>> GetRecordingServersAsync()
		{
			return Task.Run((Func<ICollection<RecordingServer>>)(() =>
			{
				return new ManagementServer(EnvironmentManager.Instance.MasterSite).RecordingServerFolder.RecordingServers;
			}));
		}
	
        /// <summary>
        /// Errors are logged or tracked rather than thrown, and the method then returns an empty
        /// list.
        /// </summary>
        private async Task<List<Device>> GetDevicesFromRecordingServerAsync(VideoOS.Platform.ConfigurationItems.RecordingServer recServer)
        {
            try
            {
                // Hardware is always requested because GetDevicesFromItemTree builds devices only
                // from Hardware items.
                HashSet<string> itemTypes = new HashSet<string>() { nameof(VideoOS.Platform.Kind.Hardware) }; // always include Hardware

                foreach (string preloadItemtype in settings.PreloadItemTypes)
                {
                    switch (preloadItemtype)
                    {
                        // Each known child kind also pulls in its folder kind so the hierarchy can
                        // reach it; e.g. PreloadItemTypes {Camera} gives {Hardware, CameraFolder,
                        // Camera}. Types not listed are added without a folder.
                        case nameof(VideoOS.Platform.Kind.Camera):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.CameraFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.Microphone):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.MicrophoneFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.Speaker):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.SpeakerFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.Metadata):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.MetadataFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.InputEvent):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.InputEventFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.Output):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.OutputFolder));
                            break;
                        case nameof(VideoOS.Platform.Kind.HardwareDeviceEvent):
                            itemTypes.Add(nameof(VideoOS.Platform.Kind.HardwareDeviceEventFolder));
                            break;
                    }

                    itemTypes.Add(preloadItemtype);
                }

                ItemFilter itemFilter = null;

                if (settings.OnlyCamera1)
                {
                    // Limits Camera items to those whose Channel property is "0"; the filter
                    // applies only when Camera is among the requested types.
                    itemFilter = new ItemFilter("Camera", new[] { new PropertyFilter("Channel", Operator.Equals, "0") });
                }

                var hierarchy = await LoadItemTreeAsync(recServer.Path, itemTypes.ToList(), itemFilter);

                List<Device> cameras = GetDevicesFromItemTree(hierarchy);

                return cameras;
            }
            catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault> exc) when (exc.Message.ToLowerInvariant().Contains("guid"))
            {
                Log.Error("Failed to load cameras from recording server. Unrecognized Guid format.");
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("Failed Load Cameras From Recording Server", ex);
            }

            return new List<Device>();
        }
	

		private Task<ConfigurationItem> LoadItemTreeAsync(
			string path,
			List<string> itemTypes,
			ItemFilter itemFilter = null)
		{
			// Each requested type gets an unfiltered ItemFilter except the one whose type matches
			// itemFilter, which uses that filter instead.
			var itemFilters = itemTypes
				.Select(t => itemFilter?.ItemType == t ? itemFilter : new ItemFilter(t))
				.ToList();

			return Task.Run((Func<ConfigurationItem>)(() =>
			{		
				// Only the first root of the returned hierarchy is used; null comes back when the
				// server returns no items.
				return client.GetChildItemsHierarchy(path, itemTypes.ToArray(), itemFilters.ToArray()).FirstOrDefault();
			}));
		}

		/// <summary>
		/// Returns an empty list for a null item or one whose children were not filled.
		/// </summary>
		private List<Device> GetDevicesFromItemTree(ConfigurationItem item)
		{
			var devices = new List<Device>();

			if (item != null && item.ChildrenFilled)
			{
				foreach (var child in item.Children)
				{
                    // Recurses only through recording server and hardware containers; any other
                    // child kind, such as device folders, is skipped at this level.
                    if (child.ItemType == nameof(VideoOS.Platform.Kind.Hardware) || child.ItemType == nameof(VideoOS.Platform.Kind.RecordingServer) || child.ItemType == nameof(VideoOS.Platform.Kind.RecordingServerFolder) || child.ItemType == nameof(VideoOS.Platform.Kind.HardwareFolder)) {
                        if (child.ItemType == nameof(VideoOS.Platform.Kind.Hardware))
                        {
                            if (TryCreateDeviceFromHardwareItem(child, out var dev))
                            {
                                devices.Add(dev);
                            }
                        }
                        else
                        {
                            devices.AddRange(GetDevicesFromItemTree(child));
                        }
                    }
				}
			}

			return devices;
		}
	
		/// <summary>
		/// Builds a fully loaded copy of a partial device: values already on the device are kept
		/// unless the item or the driver settings supply them.
		/// </summary>
		private Device AddDeviceDetails(Device device, ConfigurationItem item, bool getPassword)
		{
			var serialNumber = device.SerialNumber;
			var firmwareVersion = device.FirmwareVersion;
			var httpsPort = device.HttpsPort;
			var username = device.UserName;
			var model = device.Model;
			var secOpts = device.SecurityOptions;

			var deviceId = string.Empty;
			var decryptedPassword = string.Empty;

			foreach (var prop in item.Properties)
			{
				if (prop.Key == "Id")
				{
					deviceId = prop.Value;
				}
				else if (prop.Key == "UserName")
				{
					username = prop.Value;
				}
			}

			// Driver settings are fetched only when no serial number is known yet; that call then
			// replaces model, firmware, serial, HTTPS port and security options together, and its
			// exceptions propagate to the caller.
			if (serialNumber == null || serialNumber == string.Empty)
            {
                GetDeviceDetails(deviceId, out model, out firmwareVersion, out serialNumber, out httpsPort, out var newSecOpts);
				secOpts = newSecOpts;
            }

			if (getPassword)
			{
				try
				{
					// A failure to read the password is logged and leaves it empty, so the device
					// is still returned.
					decryptedPassword = Utility.GetPassword(item, client);
				}
				catch (Exception exc)
				{
					Log.Error("Failed to get password for {0}: {1}", device.Address, exc.Message);
				}
			}

			return new Device(
				device.Name,
				device.Id,
				device.DeviceType,
				device.Host,
				string.Empty, // excluded intention because address shouldn't be used (it's always stale),
				model,
				firmwareVersion,
				serialNumber,
				username,
				decryptedPassword,
				device.HttpPort,
				httpsPort,
				null,
				null,
				secOpts,
				item,
				device.DetailsRequestCallback,
				true,
				null);
		}
		
		/// <summary>
		/// Casts sender to Device and its UserData to ConfigurationItem; any other types throw
		/// InvalidCastException.
		/// </summary>
		private Device Device_OnDeviceDetailsRequest(object sender, System.EventArgs e)
		{
			var partialDev = (Device)sender;
			var item = (ConfigurationItem)partialDev.UserData;

			return AddDeviceDetails(partialDev, item, settings.GetPassword);
		}
		
		private bool TryCreateDeviceFromHardwareItem(
			ConfigurationItem item,
			out Device device)
		{
			var name = string.Empty;
			var model = string.Empty;
			var host = string.Empty;
			var serialNumber = string.Empty;
			var httpPort = 80;
			var username = string.Empty;
			var firmwareVersion = string.Empty;
			var hwAddress = string.Empty;
			var password = string.Empty;

			var deviceType = DeviceType.Generic;
			var httpsPort = 443;
			SecurityOptions? secOpts = null;

			name = item.DisplayName;

			// Only Address, Model, Id and UserName are read; other properties keep their defaults
			// (HTTP 80, HTTPS 443).
			foreach (VideoOS.ConfigurationAPI.Property prop in item.Properties)
			{
				if (prop.Key == "Address")
				{
					// An https address routes the port into httpsPort, any other into httpPort,
					// each passed by ref so the helper can replace the default.
					if (prop.Value.StartsWith("https"))
					{
						host = global::Telvonex.OptimizerCommon.Administration.DeviceHelper.GetHostFromAddress(prop.Value, ref httpsPort);
					}
					else
					{
						host = global::Telvonex.OptimizerCommon.Administration.DeviceHelper.GetHostFromAddress(prop.Value, ref httpPort);
					}
				}
				else if (prop.Key == "Model")
				{
					model = prop.Value;
				}
				else if (prop.Key == "Id")
				{
					hwAddress = prop.Value;
				}
				else if (prop.Key == "UserName")
				{
					username = prop.Value;
				}
			}

			// With no Model property the driver settings are read instead; this also overwrites
			// httpsPort, so a port parsed from an https Address is replaced by the driver value or
			// 443.
			if (model.Equals(string.Empty))
			{
				GetDeviceDetails(hwAddress, out model, out firmwareVersion, out serialNumber, out httpsPort, out var newSecOpts);
				secOpts = newSecOpts;
			}


			// Hardware that IsTelvonexDevice rejects yields false with a null device, so it is
			// left out of the results.
			if (global::Telvonex.OptimizerCommon.Administration.DeviceHelper.IsTelvonexDevice(model, out deviceType, out var isDevice))
			{
				// Created with details not loaded and Device_OnDeviceDetailsRequest as the
				// callback, so the password and full details are fetched on demand.
				device = new Device(
					name,
					item.Path,
					deviceType,
					host,
					string.Empty, // Excluded intentionally here (expected to be fetched via details on-demand)
					model,
					firmwareVersion,
					serialNumber,
					username,
					password,
					httpPort,
					httpsPort,
					null,
					null,
					secOpts,
					item,
					Device_OnDeviceDetailsRequest,
					deviceDetailsLoaded: false,
					CreateCameraFqidFromHardware(item));

				return true;
			}

			device = null;
			return false;
		}

		private FQID CreateCameraFqidFromHardware(ConfigurationItem item)
		{
			// Takes the Id of the item's first grandchild; any missing link along the chain gives
			// null.
			var id = item.Children?.FirstOrDefault()?.Children?.FirstOrDefault()?.Properties?.FirstOrDefault(c => c.Key == "Id")?.Value;

			if (id != null) {
				// A non-GUID id makes new Guid throw FormatException.
				return new FQID(
					EnvironmentManager.Instance.MasterSite.ServerId,
					Guid.Empty,
					new Guid(id),
					FolderType.No,
					Kind.Camera);
			}

			return null;
		}

		private void GetDeviceDetails(
			string deviceId,
			out string modelName,
			out string firmwareVersion,
			out string serialNumber,
			out int httpsPort,
            out SecurityOptions securityOptions)
		{
			// Defaults keep the out values defined if no matching key is present.
			modelName = string.Empty;
			serialNumber = string.Empty;
			firmwareVersion = string.Empty;
			httpsPort = 443;
			securityOptions = SecurityOptions.None;
			

			try
			{
				// Properties come from the first child of HardwareDriverSettings[id]; keys are
				// matched by prefix. E.g. HTTPSEnabled "Yes" and AuthenticationType "Digest" yield
				// ForceHttps | ForceDigest.
				var hwDriverSettings = client.GetItem($"HardwareDriverSettings[{deviceId}]").Children[0].Properties;
				foreach (VideoOS.ConfigurationAPI.Property p in hwDriverSettings)
				{
					if (p.Key.StartsWith("hardware/MacAddress/"))
					{
						serialNumber = p.Value;
					}
					else if (p.Key.StartsWith("hardware/FirmwareVersion/"))
					{
						firmwareVersion = p.Value;
					}
					else if (p.Key.StartsWith("hardware/HTTPSEnabled/"))
					{
						if (p.Value.ToLowerInvariant().Equals("yes"))
						{
							securityOptions |= SecurityOptions.ForceHttps;
						}
					}
					else if (p.Key.StartsWith("hardware/HTTPSPort/"))
					{
						// A non-numeric HTTPS port makes int.Parse throw FormatException, which is
						// not caught here.
						httpsPort = int.Parse(p.Value);
					}
					else if (p.Key.StartsWith("hardware/AuthenticationType/"))
					{
						// Unlike the yes/no checks, this comparison is case-sensitive.
						if (p.Value == "Digest")
						{
							securityOptions |= SecurityOptions.ForceDigest;
						}			
					}
					else if (p.Key.StartsWith("hardware/HTTPSValidateCertificate/"))
					{
						if (p.Value.ToLowerInvariant().Equals("yes"))
						{
							securityOptions |= SecurityOptions.ValidateCertificate;
						}
					}
					else if (p.Key.StartsWith("hardware/HTTPSValidateHostname/"))
					{
						if (p.Value.ToLowerInvariant().Equals("yes"))
						{
							securityOptions |= SecurityOptions.ValidateHostname;
						}
					}
					else if (p.Key.StartsWith("hardware/DetectedModelName/"))
					{
						modelName = p.Value;
					}
				}
			}
			catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault> exc)
			{
				if (exc.Message.ToLowerInvariant().Contains("guid"))
				{
					Tracker.Instance.TrackEvent("Unrecognized Guid Format In GetDeviceDetails");
				}
				// The fault is only tracked here and always rethrown, so callers decide how to
				// handle it.
				throw;
			}
		}
	}
}
