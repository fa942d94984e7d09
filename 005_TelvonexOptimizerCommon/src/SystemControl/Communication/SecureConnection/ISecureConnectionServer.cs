using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    /// <summary>
    /// Answers authorization requests of <see cref="SecureConnectionClient"/> until disposed.
    /// </summary>
    public interface ISecureConnectionServer : IDisposable
    {
    }
}
