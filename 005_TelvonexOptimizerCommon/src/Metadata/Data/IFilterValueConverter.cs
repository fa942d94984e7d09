namespace Telvonex.OptimizerCommon.Metadata.Data
{
    /// <summary>
    /// Converts a metadata value to the text shown for it.
    /// </summary>
    public interface IFilterValueConverter
    {
        string GetValue(string value);
    }
}
