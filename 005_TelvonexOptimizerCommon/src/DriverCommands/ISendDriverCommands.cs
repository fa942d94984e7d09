namespace Telvonex.OptimizerCommon.DriverCommands
{
    public delegate void SendCommandEventHandler(object sender, SendCommandEventArgs e);

    /// <summary>
    /// Source of driver commands: raises a command and takes its response.
    /// </summary>
    public interface ISendDriverCommands
    {
        event SendCommandEventHandler OnSendDriverCommand;

        void HandleResponse(Response response);
    }
}
