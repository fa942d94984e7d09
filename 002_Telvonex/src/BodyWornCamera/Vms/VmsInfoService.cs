using System;
using System.Linq;
using System.ServiceProcess;

namespace Telvonex.BodyWornCamera.Vms
{
    /// <summary>
    /// Names the VMS for messages to the user: the brand of the recording server installed on
    /// this machine (Constants.RecServiceNameList), the first brand when none is found.
    /// </summary>
    public class VmsInfoService
    {
        private const string RecordingServerSuffix = " Recording Server";

        public string GetVmsName()
        {
            var serviceName = Constants.RecServiceNameList.First();
            try
            {
                var installed = ServiceController.GetServices().Select(s => s.DisplayName).ToList();
                serviceName = Constants.RecServiceNameList.FirstOrDefault(installed.Contains) ?? serviceName;
            }
            catch (Exception)
            {
                // No service list (not a Windows service host): the first brand is named.
            }

            return serviceName.EndsWith(RecordingServerSuffix, StringComparison.Ordinal)
                ? serviceName.Substring(0, serviceName.Length - RecordingServerSuffix.Length)
                : serviceName;
        }
    }
}
