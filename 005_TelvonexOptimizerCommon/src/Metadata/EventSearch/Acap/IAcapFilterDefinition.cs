namespace Telvonex.OptimizerCommon.Metadata.EventSearch.Acap
{
    /// <summary>
    /// A filter an application offers on its events.
    /// </summary>
    public interface IAcapFilterDefinition
    {
    }
}
