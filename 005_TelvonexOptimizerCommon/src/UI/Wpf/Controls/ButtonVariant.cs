/*
 * Visual button styles. Primary is 0, the default value.
 */
namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public enum ButtonVariant
    {
        Primary,
        Secondary,
        Link
    }
}
