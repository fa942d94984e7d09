/*
 * A WPF control hosted in a Windows Forms window has no WPF application whose resources it could
 * find. This gives the control the library's own: the control templates and the colours of the
 * client's current theme, merged into its resources.
 */
using System;
using System.Linq;
using System.Windows;

namespace Telvonex.OptimizerCommon.UI.Wpf.Theme
{
    public static class HostedWpfResourcesHelper
    {
        private static readonly Uri GenericSource = new Uri("pack://application:,,,/Telvonex.OptimizerCommon;component/Themes/Generic.xaml");
        private static readonly Uri LightSource = new Uri("pack://application:,,,/Telvonex.OptimizerCommon;component/src/UI/Wpf/ResourceDictionaries/Colors.Light.xaml");
        private static readonly Uri DarkSource = new Uri("pack://application:,,,/Telvonex.OptimizerCommon;component/src/UI/Wpf/ResourceDictionaries/Colors.Dark.xaml");

        /// <summary>
        /// Calling it again, for example after a theme change, replaces the colours with those of the
        /// theme now in force.
        /// </summary>
        public static void SetHostedWpfControlResources(FrameworkElement element)
        {
            var merged = element.Resources.MergedDictionaries;
            foreach (var old in merged.OfType<ThemedResource>().ToList())
            {
                ThemeHandler.Instance.UnregisterThemedResource(old);
                merged.Remove(old);
            }

            if (!merged.Any(d => d.Source == GenericSource))
            {
                merged.Add(new ResourceDictionary { Source = GenericSource });
            }

            var colours = new ThemedResource { LightSource = LightSource, DarkSource = DarkSource };
            ThemeHandler.Instance.RegisterThemedResource(colours);
            merged.Add(colours);
        }
    }
}
