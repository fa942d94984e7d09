/*
 * Parses a space-separated trigger location into SwiftLocationData: latitude, longitude, accuracy
 * text and Unix seconds, in that order.
 */
using System;
using System.Globalization;
using System.Linq;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Swift.Metadata
{
    public class TriggerLocationParser
    {
        public static SwiftLocationData Parse(string triggerLocation)
        {
            try
            {
                // Repeated spaces are collapsed, so '1.5  -2.25 10 60' yields latitude 1.5,
                // longitude -2.25, accuracy '10' and a UTC time 60 seconds after the Unix epoch.
                var tokens = triggerLocation.Split(new []{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return new SwiftLocationData(ParseDouble(tokens[0]), ParseDouble(tokens[1]), tokens[2],
                    FromEpoc(long.Parse(tokens[3])));
            }
            catch (FormatException)
            {
                Log.Error($"Failed to extract location data from string: '{triggerLocation}'");
                // Format errors are logged together with the input and rethrown.
                throw;
            }
        }

        private static DateTime FromEpoc(long timeSec)
        {
            DateTime epoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoc.AddSeconds(timeSec);
        }

        private static double ParseDouble(string value)
        {
            // Only a leading sign and a decimal point are allowed, with invariant culture, so
            // '1,5' or '1e3' throws FormatException.
            return
                double.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, 
                    CultureInfo.InvariantCulture);
        }
    }


}
