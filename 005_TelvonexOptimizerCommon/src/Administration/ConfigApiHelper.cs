/*
 * Static helpers for reading and writing a configuration item's properties, matching keys and item
 * types by exact, case-sensitive string comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.ConfigurationAPI;
 
namespace Telvonex.OptimizerCommon.Administration
{
     public class ConfigApiHelper
    {
        public static bool TryGetProperty(ConfigurationItem configItem, string propertyKey, out Property property)
        {
            // Returns false with property null when no key matches.
            property = configItem.Properties.FirstOrDefault(p => p.Key == propertyKey);
            return property != null;
        }
 
        public static Property GetProperty(ConfigurationItem configItem, string propertyKey)
        {
            // A null item yields null instead of an exception.
            if (configItem is null)
                return null;
 
            return configItem.Properties.FirstOrDefault(p => p.Key == propertyKey);
        }
 
        public static bool IsValidSubItemType(ConfigurationItem configItem, IEnumerable<string> validItemTypes)
        {
            // False when either argument is null.
            return configItem != null && validItemTypes != null
                && validItemTypes.Any(it => it.Equals(configItem?.ItemType));
        }
 
        /// <summary>
        /// Writes the value with none of SetParameter's type or range checks, and does nothing when
        /// the item or key is missing.
        /// </summary>
        public static void SetPropertyNoServerValidation(ConfigurationItem configItem, string propertyKey, string value)
        {
            var property = GetProperty(configItem, propertyKey);
            if (property != null)
                property.Value = value;
        }
    }
}
