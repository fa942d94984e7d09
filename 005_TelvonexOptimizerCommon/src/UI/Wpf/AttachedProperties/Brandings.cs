/*
 * Branding color choices. Blue is 0 and so is the default.
 */
namespace Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties
{
    public enum Brandings
    {
        Blue,
        Yellow
    }
}
