namespace Telvonex.OptimizerCommon.Metadata.EventSearch.Acap
{
    /// <summary>
    /// Licence plate applications on the camera whose events the searcher knows.
    /// </summary>
    public enum AcapType
    {
        Unknown,
        Vaxtor,
        Alpv,
        FfGroup,
        FfGroupCammra,
        FfGroupCammraAi
    }
}
