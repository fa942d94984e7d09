/*
 * Formats the names and data used in the log lines and event names that both trackers write.
 */
using System.Collections.Generic;
using System.Text;

namespace Telvonex.ApplicationTracking.Util
{
    class LogHelper
    {
        internal static string Prefix(string name, Context context)
        {
            // With prefix Svc, the name Started becomes "Svc: Started"; a null context or an empty
            // prefix returns the name unchanged.
            if (!string.IsNullOrEmpty(context?.Prefix))
                return string.Format("{0}: {1}", context.Prefix, name);

            return name;
        }

        internal static string PropertiesAndMetricsToString(IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            var ret = new StringBuilder();

            // The output starts with a space, and each pair ends with one: properties {a: 1} and
            // metrics {m: 2} give ` a="1" m=2 `.
            ret.Append(" ");

            if (properties != null)
            {
                foreach (var prop in properties)
                    ret.AppendFormat("{0}=\"{1}\" ", prop.Key, prop.Value);
            }

            if (metrics != null)
            {
                foreach (var metric in metrics)
                    ret.AppendFormat("{0}={1} ", metric.Key, metric.Value);
            }

            return ret.ToString();
        }
    }
}
