using System;

namespace Telvonex.BodyWornCamera.Service
{
    /// <summary>
    /// Settings the manager hands to the service over IPC.
    /// </summary>
    [Serializable]
    public class ServiceSettings
    {
    }
}
