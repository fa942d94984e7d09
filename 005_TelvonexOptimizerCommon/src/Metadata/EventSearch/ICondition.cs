namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    /// <summary>
    /// A condition on the simple items of an event.
    /// </summary>
    public interface ICondition
    {
        bool MatchAny(SimpleItemList itemHolder);
    }
}
