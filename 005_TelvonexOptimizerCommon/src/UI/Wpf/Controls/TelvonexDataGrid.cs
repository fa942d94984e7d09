/*
 * A DataGrid with a Branding dependency property that defaults to Blue. Its default style is
 * looked up by this type.
 */
using System.Windows;
using System.Windows.Controls;

using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class TelvonexDataGrid : DataGrid
    {
        static TelvonexDataGrid()
        {
            BrandingProperty = DependencyProperty.Register(
                nameof(Branding),
                typeof(Brandings),
                typeof(TelvonexDataGrid),
                new FrameworkPropertyMetadata() { DefaultValue = Brandings.Blue });

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexDataGrid), new FrameworkPropertyMetadata(typeof(TelvonexDataGrid)));
        }

        /// <summary>
        /// This is declared after the static constructor but still assigned inside it. With no
        /// initializer, the declaration order has no effect.
        /// </summary>
        public static readonly DependencyProperty BrandingProperty;

        public Brandings Branding
        {
            get { return (Brandings)GetValue(BrandingProperty); }
            set { SetValue(BrandingProperty, value); }
        }
    }
}
