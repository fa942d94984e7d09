/*
 * Wraps the Configuration API for one site. It creates a proxy on first use, validates string
 * values against a property's declared type before storing them, and invokes methods while
 * checking the returned State. SetParameter fills a method's ConfigurationItem, and InvokeMethod
 * then runs it, optionally polling a task item until it finishes. Every value reaches the API as a
 * string. Validators throw on bad input and otherwise return the input unchanged, except enums
 * looked up by name, which are replaced by their stored value.
 */
using Telvonex.OptimizerCommon.Administration.MipSdk;
using System;
using System.Text.RegularExpressions;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    internal class BaseConfigurationService
    {
        /// <summary>
        /// Matches a leading letters-only item type followed by a bracketed GUID with optional
        /// braces. For example, "Camera[01234567-89ab-cdef-0123-456789abcdef]" gives group 1
        /// "Camera". Only the start is anchored, so text after the closing bracket is allowed.
        /// </summary>
        private static readonly Regex PathRegex = new Regex(@"^([a-zA-Z]+)\[([{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?)\]");

        private readonly ServerId serviceSiteId;
        /// <summary>
        /// Created lazily by ConfigurationService and reused afterwards.
        /// </summary>
        private IConfigurationService configurationService;
        private ConfigApiClient configApiClient;

        public BaseConfigurationService(ServerId siteId)
        {
            this.configApiClient = new ConfigApiClient();
            this.serviceSiteId = siteId;
        }

        /// <summary>
        /// Builds the proxy on first access, looking up login settings by host name. OAuth-capable
        /// settings pass host and port separately; other settings use a combined address, so host
        /// srv with port 8080 gives "srv:8080" and port 0 gives just "srv". A null proxy throws and
        /// is not stored, so the next access tries again.
        /// </summary>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                if (configurationService == null)
                {
                    if (ServiceSiteId == null)
                    {
                        throw new Exception("No site found");
                    }

                    var hostName = ServiceSiteId.ServerHostname;
                    var port = ServiceSiteId.Serverport;
                    string address = port == 0 ? hostName : hostName + ":" + port;
                    LoginSettings loginSettings = LoginSettingsCache.GetLoginSettings(hostName);
                    
                    if (configApiClient.IsOAuthCompatible(loginSettings))
                    {
                        configurationService = configApiClient.CreateOAuthClientProxy(hostName, port, loginSettings);
                    }
                    else
                    {
                        configurationService = configApiClient.CreateClientProxy(address, loginSettings);
                    }
                    
                    if (configurationService == null)
                    {
                        throw new Exception("ConfigurationService is null");
                    }
                }

                return configurationService;
            }
        }

        protected ServerId ServiceSiteId => serviceSiteId;
        
        /// <summary>
        /// Finds the property by key, validates the text according to its ValueType and stores the
        /// result. byName only matters for Enum properties. A missing key throws, and a ValueType
        /// not listed here throws NotImplementedException.
        /// </summary>
        protected void SetParameter(ConfigurationItem methodInfo, string key, string value, bool byName = true)
        {
            Property p = methodInfo.Properties.FirstOrDefault(prop => prop.Key == key);
            if (p == null)
            {
                throw new Exception(string.Format("Property {0} not found in method \"{1}\"", key, methodInfo.DisplayName));
            }

            switch (p.ValueType)
            {
                case "String":
                    p.Value = value;
                    break;

                case "Enum":
                    p.Value = GetEnumValue(p, value, byName);
                    break;

                case "Int":
                    p.Value = GetValidIntValue(p, value);
                    break;

                case "Tick":
                    p.Value = GetBoolValueFromName(p, value);
                    break;

                case "Time":
                    p.Value = GetTimeValue(p, value);
                    break;

                case "DateTime":
                    p.Value = GetDateTimeValue(p, value);
                    break;

                case "Path":
                    p.Value = GetPathValue(p, value);
                    break;

                case "PathList":
                    p.Value = GetPathListValue(p, value);
                    break;

                case "Separator":
                    p.Value = GetSeparatorTypeValue(p, value);
                    break;

                default:
                    throw new NotImplementedException(string.Format("Value type {0} for property {1} not supported", p.ValueType, p.DisplayName));
            }
        }

        /// <summary>
        /// With getInfo set, the raw result is returned unchecked. Otherwise a missing State counts
        /// as success, and Success or Completed returns the item. Any other state throws with that
        /// state in the message, unless a nonzero timeout and an Idle or InProgress state start
        /// polling.
        /// </summary>
        protected ConfigurationItem InvokeMethod(ServerId siteId, ConfigurationItem item, string methodId, bool getInfo = false, TimeSpan timeout = new TimeSpan())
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

                // A result without a State property skips every check and is returned.
                var state = result.Properties.FirstOrDefault(p => p.Key == "State");

                if (state != null && state.Value != "Success" && state.Value != "Completed")
                {
                    // The default TimeSpan is zero, so a caller that passes no timeout never
                    // polls; an InProgress state then throws "Operation failed: InProgress" at
                    // once.
                    if (timeout != new TimeSpan())
                    {
                        if (state?.Value == "Idle" || state?.Value == "InProgress")
                        {
                            string refreshPath = null;
                            // Polling re-reads the item named by the result's Path, and that path
                            // is used only when it starts with "Task".
                            var path = result.Properties.FirstOrDefault(p => p.Key == "Path");
                            if (path != null && path.Value.StartsWith("Task"))
                            {
                                refreshPath = path.Value;
                            }
                            var endTime = DateTime.Now.Add(timeout);
                            // Repeats until the state leaves Idle and InProgress or the deadline
                            // passes. With a 30 s timeout and a task still InProgress after 30 s,
                            // the method throws TimeoutException; any other final state that is
                            // not Success or Completed falls through to the generic failure.
                            while ((state.Value == "Idle" || state.Value == "InProgress") && DateTime.Now < endTime)
                            {
                                result = ConfigurationService.GetItem(refreshPath);
                                state = result.Properties.FirstOrDefault(p => p.Key == "State");
                            }
                            if (state.Value == "Success" || state.Value == "Completed")
                            {
                                return result;
                            }
                            if (state.Value == "Idle" || state.Value == "InProgress")
                            {
                                throw new TimeoutException("The operation did not complete within the allocated time");
                            }
                        }
                    }
                    throw new Exception(string.Format("Operation failed: {0}", state.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is absent, so a missing property and a null value look the
        /// same to callers.
        /// </summary>
        protected string GetStringValueFromKey(ConfigurationItem configItem, string key)
        {
            var prop = configItem.Properties.FirstOrDefault(p => p.Key == key);
            if (prop == null)
            {
                return null;
            }

            return prop.Value;
        }

        /// <summary>
        /// When ValueTypeInfos is null, only integer syntax is checked. Otherwise both MinValue and
        /// MaxValue entries are required and the range is inclusive: with 0 and 100, "100" passes
        /// and "101" throws ArgumentOutOfRangeException. The original string is returned.
        /// </summary>
        private string GetValidIntValue(Property property, string value)
        {
            if (!int.TryParse(value, out _))
            {
                throw new Exception(string.Format("Value {0} is not an integer, in property {1}", value, property.DisplayName));
            }

            if (property.ValueTypeInfos != null)
            {
                var minValueInfo = property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == "MinValue");
                var maxValueInfo = property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == "MaxValue");

                if (minValueInfo == null || maxValueInfo == null)
                {
                    throw new Exception(string.Format("Value info missing in property {0}", property.DisplayName));
                }

                if (int.Parse(value) < int.Parse(minValueInfo.Value) || int.Parse(value) > int.Parse(maxValueInfo.Value))
                {
                    throw new ArgumentOutOfRangeException(string.Format("Value {0} is out of range in property {1}", value, property.DisplayName));
                }
            }

            return value;
        }

        /// <summary>
        /// bool.TryParse ignores case and surrounding white space, so "TRUE" passes and is stored
        /// exactly as given.
        /// </summary>
        private string GetBoolValueFromName(Property property, string value)
        {
            if (!bool.TryParse(value, out _))
            {
                throw new Exception(string.Format("Value {0} is not a boolean in property {1}.", value, property.DisplayName));
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// By name, this matches ValueTypeInfo.Name and returns the matching Value, turning a
        /// display name into the stored value. Otherwise it matches on Value, so the result equals
        /// the identifier and the call only validates it. A null ValueTypeInfos throws.
        /// </summary>
        private string GetEnumValue(Property property, string identifier, bool byName)
        {
            var enumValueType = byName ? property.ValueTypeInfos.FirstOrDefault(vt => vt.Name == identifier) : property.ValueTypeInfos.FirstOrDefault(vt => vt.Value == identifier);
            
            if (enumValueType == null)
            {
                throw new Exception(string.Format("Enum value {0} not found in property {1}", identifier, property.DisplayName));
            }

            return enumValueType.Value;
        }

        /// <summary>
        /// Requires exactly this pattern, with no fractional seconds or time zone. The input string
        /// is returned as given, not a normalized form.
        /// </summary>
        private string GetDateTimeValue(Property property, string value)
        {
            if (!DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw new Exception(string.Format("Value {0} is not a valid DateTime, in property {1}", value, property.DisplayName));
            }
            return value;
        }

        private string GetTimeValue(Property property, string value)
        {
            // Note that the format provider is the InvariantCulture
            if (!DateTime.TryParseExact(value, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                throw new Exception(string.Format("Value {0} is not a valid time, in property {1}", value, property.DisplayName));
            }

            return value;
        }

        /// <summary>
        /// Only a value that matches PathRegex has its item type checked against ValueTypeInfos;
        /// any other text is returned without checks.
        /// </summary>
        private string GetPathValue(Property property, string value)
        {
            var match = PathRegex.Match(value);

            if (match.Success)
            {
                var itemType = match.Groups[1].Value;
                if (!property.ValueTypeInfos.Any(vt => vt.Value.Equals(itemType)))
                {
                    throw new Exception(string.Format("Value {0} is not a valid item type, in property {1}", value, property.DisplayName));
                }
            }

            return value;
        }

        /// <summary>
        /// Each semicolon-separated entry must start with an allowed type followed by "[". With
        /// type Camera, "Camera[a];Camera[b]" passes, while a trailing ";" leaves an empty entry
        /// that fails.
        /// </summary>
        private string GetPathListValue(Property property, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(string.Format("Value was empty or null in property {0}", property.DisplayName));
            }

            var list = value.Split(';').ToList();

            if (!list.All(v => property.ValueTypeInfos.Any(vt => v.StartsWith(vt.Value + "["))))
            {
                throw new ArgumentException(string.Format("One or more values {0} were invalid, in property {1}", value, property.DisplayName));
            }

            return value;
        }

        /// <summary>
        /// Each semicolon-separated token must equal an allowed value exactly, including case.
        /// </summary>
        private string GetSeparatorTypeValue(Property property, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(string.Format("Value was empty or null, in property {0}", property.DisplayName));
            }

            var list = value.Split(';').ToList();
            if (!list.All(v => property.ValueTypeInfos.Any(vt => vt.Value.Equals(v))))
            {
                throw new ArgumentException(string.Format("One or more values {0} were invalid, in property {1}", value, property.DisplayName));
            }

            return value;
        }
    }
    [Serializable]
    internal class ConfigApiClientConfigurationException : Exception
    {
        public ConfigApiClientConfigurationException()
        {
        }

        public ConfigApiClientConfigurationException(string message) : base(message)
        {
        }

        public ConfigApiClientConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that goes with the [Serializable] attribute on the class.
        /// </summary>
        protected ConfigApiClientConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
