/*
 * Comparison operators for numeric conversion. Equals is 0, the default.
 */
namespace Telvonex.OptimizerCommon.UI.Wpf.Converters
{
    public enum NumericConverterOperators
    {
        Equals,
        GreaterThanOrEquals,
        GreaterThan,
        LessThanOrEquals,
        LessThan
    }
}
