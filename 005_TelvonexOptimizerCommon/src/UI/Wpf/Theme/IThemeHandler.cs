/*
 * Exposes the current theme hint, raises ThemeChanged, and keeps a register of themed resources
 * that can be added and removed.
 */
using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.UI.Wpf.Theme
{
    public interface IThemeHandler
    {
        event EventHandler ThemeChanged;

        ThemeHint Theme { get; }

        void RegisterThemedResource(ThemedResource resource);
        void UnregisterThemedResource(ThemedResource resource);
    }
}
