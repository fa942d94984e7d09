namespace Telvonex.OptimizerCommon.DriverCommands
{
    /// <summary>
    /// Posts the commands of its senders to the VMS and hands each response back to its sender.
    /// </summary>
    public interface IDriverCommandService
    {
        void Start();

        void Stop();

        void AddSender(ISendDriverCommands sender);

        void RemoveSender(ISendDriverCommands sender);
    }
}
