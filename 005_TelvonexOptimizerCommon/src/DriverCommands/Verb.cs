namespace Telvonex.OptimizerCommon.DriverCommands
{
    /// <summary>
    /// HTTP verb of a driver command.
    /// </summary>
    public enum Verb
    {
        GET,
        POST
    }
}
