// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform.ConfigurationItems
{
    public class MIPOptionProperties
    {
        public MIPOptionProperties(Guid id, string propertiesXml)
        {
            Id = id;
            PropertiesXml = propertiesXml;
        }

        public Guid Id { get; }
        public string PropertiesXml { get; }
    }
}
