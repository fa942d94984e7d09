using System;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Service.ConnectionInfo
{
    /// <summary>
    /// The login to a VMS; each VMS kind derives its own connection info.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(XProtectConnectionInfo))]
    public abstract class VmsConnectionInfo
    {
    }
}
