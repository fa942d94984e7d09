/*
 * Parses an Application Insights connection string into key=value pairs and requires
 * InstrumentationKey. For example, "InstrumentationKey=k1;..." yields k1, and a string without
 * that key throws ArgumentException.
 */
using System;
using System.Data.Common;

namespace Telvonex.ApplicationTracking
{
    public class TrackerConfiguration : DbConnectionStringBuilder
    {
        private const string instrumentationKeyPropName = "InstrumentationKey";

        public TrackerConfiguration(string connectionString)
        {
            ConnectionString = connectionString;

            object instrumentationKeyValue;
            if (!TryGetValue(instrumentationKeyPropName, out instrumentationKeyValue))
                throw new ArgumentException(string.Format("Connection string is missing mandatory property (string): '{0}'", instrumentationKeyPropName));

            InstrumentationKey = (string)instrumentationKeyValue;
        }

        public string InstrumentationKey { get; }
    }
}
