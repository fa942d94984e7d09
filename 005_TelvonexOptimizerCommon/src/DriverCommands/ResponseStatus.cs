namespace Telvonex.OptimizerCommon.DriverCommands
{
    /// <summary>
    /// Outcome of a driver command sent through the VMS.
    /// </summary>
    public enum ResponseStatus
    {
        Success,
        Empty,
        Timeout,
        Error,
        NotAllowed,
        NotSupportedByDevice,
        ServiceUnavailable,
        NotSupportedByServer,
        RemoteServerUnavailable,
        ConnectionClosed,
        MessageProcessingError,
        HttpsError,
        TokenError,
        HttpErrorCode
    }
}
