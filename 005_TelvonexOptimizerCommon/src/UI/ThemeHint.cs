/*
 * Theme hint values, plus an interface for applying a theme.
 */
namespace Telvonex.OptimizerCommon.UI
{
    public interface ISupportTheme
    {
        void ApplyTheme(Theme theme);
    }

    public enum ThemeHint
    {
        None,
        Light,
        Dark
    }
}
