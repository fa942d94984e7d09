/*
 * Holds a prefix and the string properties that trackers attach to every event. When an assembly
 * is given, its name and version are added as ComponentName and Version. CreateCopy gives a
 * tracker its own property set.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace Telvonex.ApplicationTracking
{
    class Context
    {
        public Context(string prefix = null, Assembly assemblyInfo = null)
        {
            Properties = new ConcurrentDictionary<string, string>();

            Prefix = prefix;

            // Add assembly properties
            if (assemblyInfo != null)
            {
                Properties.TryAdd("ComponentName", assemblyInfo.GetName().Name);
                Properties.TryAdd("Version", assemblyInfo.GetName().Version.ToString());
            }
        }

        internal string Prefix { get; set; }

        internal ConcurrentDictionary<string, string> Properties { get; set; }

        public void SetProperty(string name, string value)
        {
            Properties[name] = value;
        }

        public Context CreateCopy()
        {
            // No assembly is passed, so the copy keeps whatever ComponentName and Version the
            // source had. Later SetProperty calls on either copy do not reach the other.
            return new Context(Prefix, null)
            {
                Properties = new ConcurrentDictionary<string, string>(Properties)
            };
        }
    }
}
