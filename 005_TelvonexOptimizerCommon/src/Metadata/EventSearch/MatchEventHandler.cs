/*
 * Declares the handler signature for events that carry MatchEventArgs.
 */
namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    public delegate void MatchEventHandler(object sender, MatchEventArgs e);
}
