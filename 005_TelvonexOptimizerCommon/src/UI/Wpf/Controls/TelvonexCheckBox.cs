/*
 * A CheckBox with a Branding dependency property that defaults to Blue. Its default-style lookup
 * is keyed on this type.
 */
using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;

using System.Windows;
using System.Windows.Controls;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class TelvonexCheckBox : CheckBox
    {
        public static readonly DependencyProperty BrandingProperty;

        static TelvonexCheckBox()
        {
            // Every instance reads Blue until a style or a local value sets Branding.
            BrandingProperty = DependencyProperty.Register(
                nameof(Branding),
                typeof(Brandings),
                typeof(TelvonexCheckBox),
                new FrameworkPropertyMetadata() { DefaultValue = Brandings.Blue });

            // Without this, the plain CheckBox theme style would apply instead of one keyed to
            // TelvonexCheckBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexCheckBox), new FrameworkPropertyMetadata(typeof(TelvonexCheckBox)));
        }

        public Brandings Branding
        {
            get { return (Brandings)GetValue(BrandingProperty); }
            set { SetValue(BrandingProperty, value); }
        }
    }
}
