// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using VideoOS.Platform.StandIn;

namespace VideoOS.ConfigurationAPI
{
    /// <summary>
    /// The management server's configuration service at host:port, for the login given. Items
    /// handed out are copies: changes count once SetItem stores them. Methods run in two steps:
    /// InvokeMethod on an item returns an "InvokeInfo" item with the method's parameters, and
    /// InvokeMethod on that InvokeInfo item runs it.
    /// </summary>
    public class ConfigurationServiceClient : IConfigurationService
    {
        /// <summary>
        /// Only these five methods exist in this stub, and InvokeMethod throws an argument fault
        /// for any other id, while the real configuration service offers many more methods.
        /// </summary>
        private static readonly Dictionary<string, string[]> MethodParameters = new Dictionary<string, string[]>
        {
            { "AddHardware", new[] { "HardwareAddress", "HardwareDriverPath", "UserName", "Password", "CustomData" } },
            { "DeleteHardware", new[] { "ItemSelection" } },
            { "ReadPasswordHardware", new string[0] },
            { "ChangePasswordHardware", new[] { "Password" } },
            { "AddRole", new[] { "Name", "Description" } },
        };

        private readonly VmsSite site;

        private ConfigurationServiceClient(VmsSite site)
        {
            this.site = site;
        }

        public static IConfigurationService Create(string host, int port, LoginSettings loginSettings)
        {
            var site = VmsSite.Current;
            if (site == null || !site.IsAddress(host, port))
            {
                throw new EndpointNotFoundException("No management server at " + host + ":" + port);
            }

            if (loginSettings == null || loginSettings.Token != site.Token)
            {
                throw new FaultException<ConfigurationFaultException.UnauthorizedAccessFault>(
                    new ConfigurationFaultException.UnauthorizedAccessFault { Message = "Not logged in" }, "Unauthorized");
            }

            return new ConfigurationServiceClient(site);
        }

        private VmsSite Site
        {
            get
            {
                if (VmsSite.Current != site)
                {
                    throw new System.ServiceModel.Security.SecurityAccessDeniedException("The login session has ended");
                }

                return site;
            }
        }

        public ConfigurationItem GetItem(string path)
        {
            var item = Site.Find(path);
            if (item == null)
            {
                throw new FaultException<ConfigurationFaultException.ArgumentExceptionFault>(
                    new ConfigurationFaultException.ArgumentExceptionFault { Message = "Unknown path " + path }, "Unknown path " + path);
            }

            return Copy(item, true);
        }

        public ConfigurationItem[] GetChildItems(string path)
        {
            if (Site.Find(path) == null)
            {
                throw new FaultException<ConfigurationFaultException.ArgumentExceptionFault>(
                    new ConfigurationFaultException.ArgumentExceptionFault { Message = "Unknown path " + path }, "Unknown path " + path);
            }

            return Site.Children(path).Select(i => Copy(i, false)).ToArray();
        }

        /// <summary>
        /// The item at path with its children filled in down the tree: a child is kept when its type is
        /// one of itemTypes or the folder of one ("HardwareFolder" for "Hardware"), and, where an item
        /// filter names its type, when its properties match every property filter of it.
        /// </summary>
        public ConfigurationItem[] GetChildItemsHierarchy(string path, string[] itemTypes, ItemFilter[] itemFilters)
        {
            var item = Site.Find(path);
            if (item == null)
            {
                throw new FaultException<ConfigurationFaultException.ArgumentExceptionFault>(
                    new ConfigurationFaultException.ArgumentExceptionFault { Message = "Unknown path " + path }, "Unknown path " + path);
            }

            return new[] { Hierarchy(item, itemTypes, itemFilters ?? new ItemFilter[0]) };
        }

        private ConfigurationItem Hierarchy(ConfigurationItem item, string[] itemTypes, ItemFilter[] itemFilters)
        {
            var copy = Copy(item, false);
            copy.Children = Site.Children(item.Path)
                .Where(c => itemTypes.Any(t => c.ItemType == t || c.ItemType == t + "Folder"))
                .Where(c => itemFilters.Where(f => f.ItemType == c.ItemType).All(f => (f.PropertyFilters ?? new PropertyFilter[0]).All(p => p.Matches(c))))
                .Select(c => Hierarchy(c, itemTypes, itemFilters))
                .ToArray();
            copy.ChildrenFilled = true;
            return copy;
        }

        /// <summary>
        /// This stub checks only that the item and each property key exist and that Int values
        /// parse; it checks no ranges or allowed values, as the real service does.
        /// </summary>
        public ValidateResult ValidateItem(ConfigurationItem item)
        {
            var stored = Site.Find(item?.Path);
            var errors = new List<ErrorResult>();
            if (stored == null)
            {
                errors.Add(new ErrorResult { ErrorText = "Unknown item", ErrorTextId = "ErrorUnknownItem" });
            }
            else
            {
                foreach (var property in item.Properties ?? new Property[0])
                {
                    var target = stored.Properties.FirstOrDefault(p => p.Key == property.Key);
                    if (target == null)
                    {
                        errors.Add(new ErrorResult { ErrorProperty = property.Key, ErrorText = "Unknown property", ErrorTextId = "ErrorUnknownProperty" });
                    }
                    else if (target.ValueType == "Int" && !int.TryParse(property.Value, out _))
                    {
                        errors.Add(new ErrorResult { ErrorProperty = property.Key, ErrorText = "Not a number", ErrorTextId = "ErrorOutOfRange" });
                    }
                }
            }

            return new ValidateResult { ValidatedOk = errors.Count == 0, ErrorResults = errors.ToArray(), ResultItem = item };
        }

        public ValidateResult SetItem(ConfigurationItem item)
        {
            var result = ValidateItem(item);
            if (result.ValidatedOk)
            {
                var stored = Site.Find(item.Path);
                Site.Store(stored, item);
                result.ResultItem = Copy(stored, true);
            }

            return result;
        }

        public MethodInfo GetMethodInfo(string methodId)
        {
            return MethodParameters.ContainsKey(methodId) ? new MethodInfo { MethodId = methodId, DisplayName = methodId } : null;
        }

        public ConfigurationItem InvokeMethod(ConfigurationItem item, string methodId)
        {
            if (!MethodParameters.TryGetValue(methodId, out var parameters))
            {
                throw new FaultException<ConfigurationFaultException.ArgumentExceptionFault>(
                    new ConfigurationFaultException.ArgumentExceptionFault { Message = "Unknown method " + methodId }, "Unknown method " + methodId);
            }

            if (item.ItemType != "InvokeInfo")
            {
                var target = Site.Find(item.Path);
                if (target == null || !target.MethodIds.Contains(methodId))
                {
                    throw new FaultException<ConfigurationFaultException.ArgumentExceptionFault>(
                        new ConfigurationFaultException.ArgumentExceptionFault { Message = methodId + " not available on " + item.Path }, methodId + " not available");
                }

                return new ConfigurationItem
                {
                    ItemType = "InvokeInfo",
                    Path = item.Path,
                    ParentPath = item.Path,
                    DisplayName = methodId,
                    MethodIds = new[] { methodId },
                    Properties = parameters.Select(p => new Property { Key = p, DisplayName = p, Value = string.Empty, ValueType = "String" }).ToArray()
                };
            }

            string Parameter(string key) => item.Properties.FirstOrDefault(p => p.Key == key)?.Value;
            var results = new List<Property>();
            switch (methodId)
            {
                case "AddHardware":
                    var path = Site.AddHardware(item.Path, Parameter("HardwareAddress"), Parameter("HardwareDriverPath"),
                        Parameter("UserName"), Parameter("Password"), Parameter("CustomData"));
                    results.Add(new Property { Key = "Path", Value = path });
                    break;
                case "DeleteHardware":
                    Site.Delete(Parameter("ItemSelection"));
                    break;
                case "ReadPasswordHardware":
                    results.Add(new Property { Key = "Password", Value = Site.GetHardwarePassword(item.Path) });
                    break;
                case "ChangePasswordHardware":
                    Site.SetHardwarePassword(item.Path, Parameter("Password"));
                    break;
                case "AddRole":
                    results.Add(new Property { Key = "Path", Value = Site.AddRole(Parameter("Name"), Parameter("Description")) });
                    break;
            }

            // State is Success on every call in this stub, which never reports a failed method,
            // unlike the real service, which can return an Error state with error text.
            results.Add(new Property { Key = "State", Value = "Success" });
            return new ConfigurationItem { ItemType = "InvokeResult", Path = item.Path, DisplayName = methodId, Properties = results.ToArray() };
        }

        private ConfigurationItem Copy(ConfigurationItem item, bool withChildren)
        {
            return new ConfigurationItem
            {
                Path = item.Path,
                ParentPath = item.ParentPath,
                ItemType = item.ItemType,
                DisplayName = item.DisplayName,
                MethodIds = item.MethodIds.ToArray(),
                EnableProperty = item.EnableProperty == null ? null : new EnableProperty { Enabled = item.EnableProperty.Enabled, DisplayName = item.EnableProperty.DisplayName },
                Properties = item.Properties.Select(p => new Property
                {
                    Key = p.Key, Value = p.Value, DisplayName = p.DisplayName, ValueType = p.ValueType, IsSettable = p.IsSettable,
                    ValueTypeInfos = p.ValueTypeInfos?.Select(v => new ValueTypeInfo { Name = v.Name, Value = v.Value }).ToArray()
                }).ToArray(),
                Children = withChildren ? (item.Children ?? new ConfigurationItem[0]).Select(c => Copy(c, true)).ToArray() : new ConfigurationItem[0],
                ChildrenFilled = withChildren
            };
        }
    }
}
