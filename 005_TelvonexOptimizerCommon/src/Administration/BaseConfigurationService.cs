/*
 * Keeps a lazily built connection to one site's configuration service and gives subclasses checked
 * access to it. The ConfigurationService property creates the proxy on first use and rebuilds it
 * when a timed probe is denied access, so callers go through that property rather than the field.
 * SetParameter checks a string against a property's declared value type before storing it on an
 * item. InvokeMethod runs a method by id and can poll a task item until it leaves the Idle or
 * InProgress state.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class BaseConfigurationService
    {
        private readonly ServerId serviceSiteId;
        /// <summary>
        /// Null until first use; replaced by InitConfigurationService when the probe reports the
        /// proxy expired.
        /// </summary>
        private IConfigurationService configurationService;
        private readonly ConfigApiClient configApiClient;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first read after the proxy exists triggers a probe.
        /// </summary>
        private DateTime lastExpireCheck;
        /// <summary>
        /// Minimum gap between probes, so most reads of ConfigurationService cost no network call.
        /// </summary>
        private TimeSpan expireCheckInterval = TimeSpan.FromMinutes(1);

        public BaseConfigurationService(ServerId siteId)
        {
            this.configApiClient = new ConfigApiClient();
            serviceSiteId = siteId;
        }

        protected IConfigurationService ConfigurationService
        {
            get
            {
                // The null test comes first, so the probe never runs without a proxy.
                if (configurationService == null || IsConfigurationServiceExpired())
                {
                    InitConfigurationService();
                }
                return configurationService;
            }
        }

        protected ServerId ServiceSiteId
        {
            get { return serviceSiteId; }
        }

        /// <summary>
        /// The helper validates before the assignment, so a rejected value leaves the property's
        /// old Value in place. byName only affects how Enum values are matched.
        /// </summary>
        protected void SetParameter(ConfigurationItem methodInfo, string key, string value, bool byName = true)
        {
            var property = methodInfo.Properties.FirstOrDefault(p => p.Key == key);
            if (property == null)
            {
                throw new Exception($"Property {key} not found in method \"{methodInfo.DisplayName}\"");
            }
            // ValueType is compared as an exact string; each helper returns the text to store or
            // throws.
            switch (property.ValueType)
            {
                case "String":
                    property.Value = value;
                    break;
                case "Enum":
                    property.Value = GetEnumValue(property, value, byName);
                    break;
                case "Int":
                    property.Value = GetValidIntValue(property, value);
                    break;
                case "Tick":
                    property.Value = GetBoolValueFromName(property, value);
                    break;
                case "Time":
                    property.Value = GetTimeValue(property, value);
                    break;
                case "DateTime":
                    property.Value = GetDateTimeValue(property, value);
                    break;
                case "Path":
                    property.Value = GetPathValue(property, value);
                    break;
                case "PathList":
                    property.Value = GetPathListValue(property, value);
                    break;
                case "Separator":
                    property.Value = GetSeparatorTypeValue(property, value);
                    break;
                default:
                    throw new NotImplementedException($"Value type {property.ValueType} for property {property.DisplayName} not supported");
            }
        }

        /// <summary>
        /// With getInfo true the raw result, even null, is returned without State checks. Otherwise
        /// a missing State property counts as success, Success and Completed return, and any other
        /// state throws unless a non-zero timeout allows polling.
        /// </summary>
        protected ConfigurationItem InvokeMethod(ServerId siteId, ConfigurationItem item, string methodId, bool getInfo = false, TimeSpan timeout = default(TimeSpan))
        {
            MethodInfo methodInfo = ConfigurationService.GetMethodInfo(methodId);
            if (methodInfo == null)
            {
                throw new Exception("MethodInfo is null");
            }
            ConfigurationItem result = ConfigurationService.InvokeMethod(item, methodInfo.MethodId);
            if (!getInfo)
            {
                if (result == null)
                {
                    throw new Exception("Result is null");
                }
                var stateProperty = result.Properties.FirstOrDefault(p => p.Key == "State");
                if (stateProperty != null && stateProperty.Value != "Success" && stateProperty.Value != "Completed")
                {
                    // Only a still-running state with a timeout is polled; without a timeout, Idle
                    // or InProgress falls through to the failure exception.
                    if (timeout != default(TimeSpan) && (stateProperty.Value == "Idle" || stateProperty.Value == "InProgress"))
                    {
                        string currentState = null;
                        var pathProperty = result.Properties.FirstOrDefault(p => p.Key == "Path");
                        // A Path value starting with Task names the item whose State is re-read on
                        // each pass.
                        if (pathProperty != null && pathProperty.Value.StartsWith("Task"))
                        {
                            currentState = pathProperty.Value;
                        }
                        DateTime checkUntil = DateTime.Now.Add(timeout);
                        // Example: with a 30-second timeout and State InProgress, GetItem is
                        // called repeatedly until State changes or 30 seconds pass.
                        while ((stateProperty.Value == "InProgress" || stateProperty.Value == "Idle") && DateTime.Now < checkUntil)
                        {
                            result = ConfigurationService.GetItem(currentState);
                            stateProperty = result.Properties.FirstOrDefault(p => p.Key == "State");
                        }
                        if (stateProperty.Value == "Success" || stateProperty.Value == "Completed")
                        {
                            return result;
                        }
                        else if (stateProperty.Value == "Idle" || stateProperty.Value == "InProgress")
                        {
                            throw new TimeoutException("The operation did not complete within the allocated time");
                        }
                    }
                    // Also reached when a polled task ends in a state other than Success,
                    // Completed, Idle or InProgress.
                    throw new Exception($"Operation failed: {stateProperty.Value}");
                }
            }
            return result;
        }

        protected string GetStringValueFromKey(ConfigurationItem configItem, string key)
        {
            var property = configItem.Properties.FirstOrDefault(p => p.Key == key);
            return property?.Value;
        }

        /// <summary>
        /// Login settings come from the cache keyed by host alone. An OAuth-capable login gets a
        /// proxy built from host and port separately; otherwise the port is appended as host:port,
        /// or left off when it is 0.
        /// </summary>
        private void InitConfigurationService()
        {
            if (ServiceSiteId == null)
                throw new InvalidOperationException("No site found");

            var host = ServiceSiteId.ServerHostname;
            var port = ServiceSiteId.Serverport;
            var mipHost = port == 0 ? host : host + ":" + port;
            LoginSettings loginSettings = LoginSettingsCache.GetLoginSettings(host);

            if (configApiClient.IsOAuthCompatible(loginSettings))
                configurationService = configApiClient.CreateOAuthClientProxy(host, port, loginSettings);
            else
                configurationService = configApiClient.CreateClientProxy(mipHost, loginSettings);

            if (configurationService == null)
                throw new InvalidOperationException("ConfigurationService is null");
        }

        /// <summary>
        /// Reads the root item at most once per interval. Only an access-denied fault marks the
        /// proxy expired; communication failures are ignored and other errors are reported through
        /// Tracker, all returning false, so a network error keeps the current proxy.
        /// </summary>
        private bool IsConfigurationServiceExpired()
        {
            if (DateTime.Now - lastExpireCheck > expireCheckInterval)
            {
                // Updated before the call, so a failing probe is not repeated until the next
                // interval.
                lastExpireCheck = DateTime.Now;
                try
                {
                    configurationService.GetItem("/");
                }
                catch (SecurityAccessDeniedException)
                {
                    Log.Debug("Configuration service expired and needs to be recreated");
                    return true;
                }
                catch (CommunicationMIPException)
                {
                }
                catch (System.ServiceModel.CommunicationException)
                {
                }
                catch (Exception ex)
                {
                    Tracker.Instance.TrackError("Configuration Service Expire Check Error", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Range checks run only when ValueTypeInfos exists, and then both MinValue and MaxValue
        /// must be present. Bounds are inclusive: with 0 and 100, "100" passes and "101" throws
        /// ArgumentOutOfRangeException. The input string is stored unchanged.
        /// </summary>
        private string GetValidIntValue(Property property, string value)
        {
            if (!int.TryParse(value, out _))
            {
                throw new Exception($"Value {value} is not an integer, in property {property.DisplayName}");
            }
            if (property.ValueTypeInfos != null)
            {
                var minValue = property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == "MinValue");
                var maxValue = property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == "MaxValue");
                if (minValue != null && maxValue != null)
                {
                    if (int.Parse(value) < int.Parse(minValue.Value) || int.Parse(value) > int.Parse(maxValue.Value))
                    {
                        throw new ArgumentOutOfRangeException($"Value {value} is out of range in property {property.DisplayName}");
                    }
                }
                else
                {
                    throw new Exception($"Value info missing in property {property.DisplayName}");
                }
            }
            return value;
        }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case; the text is stored as given.
        /// </summary>
        private string GetBoolValueFromName(Property property, string value)
        {
            if (!bool.TryParse(value, out _))
            {
                throw new Exception($"Value {value} is not a boolean in property {property.DisplayName}.");
            }
            return value;
        }

        /// <summary>
        /// By name, the entry whose Name equals the identifier is found; otherwise the identifier
        /// must equal an entry's Value. Either way the entry's Value is returned, so a name is
        /// translated to its value.
        /// </summary>
        private string GetEnumValue(Property property, string identifier, bool byName)
        {
            ValueTypeInfo valueTypeInfo = byName ? property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == identifier) : property.ValueTypeInfos.FirstOrDefault(vt => vt.Value == identifier);
            if (valueTypeInfo == null)
            {
                throw new Exception($"Enum value {identifier} not found in property {property.DisplayName}");
            }
            return valueTypeInfo.Value;
        }

        /// <summary>
        /// Needs exactly this pattern with a literal T and 24-hour time in the invariant culture;
        /// fractional seconds or an offset fail.
        /// </summary>
        private string GetDateTimeValue(Property property, string value)
        {
            if (!DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw new Exception($"Value {value} is not a valid DateTime, in property {property.DisplayName}");
            }
            return value;
        }

        private string GetTimeValue(Property property, string value)
        {
            // 24-hour time with seconds: "23:59:59" passes, "24:00:00" fails.
            if (!DateTime.TryParseExact(value, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw new Exception($"Value {value} is not a valid time, in property {property.DisplayName}");
            }
            return value;
        }

        /// <summary>
        /// Only values matching PathRegex are checked, and then the leading item type must equal an
        /// allowed Value; text that does not match is returned without a check.
        /// </summary>
        private string GetPathValue(Property property, string value)
        {
            Match m = PathRegex.Match(value);
            if (m.Success)
            {
                var itemType = m.Groups[1].Value;
                if (!property.ValueTypeInfos.Any(vt => vt.Value.Equals(itemType)))
                {
                    throw new Exception($"Value {value} is not a valid item type, in property {property.DisplayName}");
                }
            }
            return value;
        }

        private string GetPathListValue(Property property, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"Value was empty or null in property {property.DisplayName}");
            }
            // Each semicolon-separated entry must start with an allowed type followed by an
            // opening bracket; only that prefix is checked.
            if (!value.Split(';').ToList().All(v => property.ValueTypeInfos.Any(vt => v.StartsWith(vt.Value + "["))))
            {
                throw new ArgumentException($"One or more values {value} were invalid, in property {property.DisplayName}");
            }
            return value;
        }

        private string GetSeparatorTypeValue(Property property, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"Value was empty or null, in property {property.DisplayName}");
            }
            // Each entry must equal an allowed Value exactly, so an empty entry from a doubled or
            // trailing semicolon fails unless an empty Value is allowed.
            if (!value.Split(';').ToList().All(v => property.ValueTypeInfos.Any(vt => vt.Value.Equals(v))))
            {
                throw new ArgumentException($"One or more values {value} were invalid, in property {property.DisplayName}");
            }
            return value;
        }

        /// <summary>
        /// A letter-only item type, then a GUID in square brackets with optional braces; group 1 is
        /// the type. Without an end anchor, any text may follow the closing bracket.
        /// </summary>
        private static readonly Regex PathRegex = new Regex(@"^([a-zA-Z]+)\[([{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?)\]");
    }
}
