/*
 * A resource dictionary that holds one of two dictionaries, the light or the dark one, merged into
 * it. Apply swaps them when the theme changes; the theme handler calls it for every registered
 * resource.
 */
using System;
using System.Windows;

namespace Telvonex.OptimizerCommon.UI.Wpf.Theme
{
    public class ThemedResource : ResourceDictionary
    {
        public Uri LightSource { get; set; }

        public Uri DarkSource { get; set; }

        public void Apply(ThemeHint theme)
        {
            var source = theme == ThemeHint.Dark ? DarkSource : LightSource;
            MergedDictionaries.Clear();
            if (source != null)
            {
                MergedDictionaries.Add(new ResourceDictionary { Source = source });
            }
        }
    }
}
