/*
 * A RadioButton that adds two dependency properties for styles to read: Branding, defaulting to
 * Blue, and VerticalButtonAlignment, defaulting to Center. It redirects default-style lookup to a
 * style keyed on this type.
 */
using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;

using System.Windows;
using System.Windows.Controls;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class TelvonexRadioButton : RadioButton
    {
        public static readonly DependencyProperty BrandingProperty;
        public static readonly DependencyProperty VerticalButtonAlignmentProperty;

        static TelvonexRadioButton()
        {
            BrandingProperty = DependencyProperty.Register(
                nameof(Branding),
                typeof(Brandings),
                typeof(TelvonexRadioButton),
                new FrameworkPropertyMetadata() { DefaultValue = Brandings.Blue });
            // This is a separate property from the inherited VerticalContentAlignment. Changing
            // one does not affect the other.
            VerticalButtonAlignmentProperty = DependencyProperty.Register(
                nameof(VerticalButtonAlignment),
                typeof(VerticalAlignment),
                typeof(TelvonexRadioButton),
                new FrameworkPropertyMetadata() { DefaultValue = VerticalAlignment.Center});

            // Without this, the stock RadioButton style would be used and neither added property
            // would be read by it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexRadioButton), new FrameworkPropertyMetadata(typeof(TelvonexRadioButton)));
        }

        public Brandings Branding
        {
            get { return (Brandings)GetValue(BrandingProperty); }
            set { SetValue(BrandingProperty, value); }
        }

        /// <summary>
        /// Values are cast straight from the property, so a value set from XAML must parse as a
        /// VerticalAlignment member.
        /// </summary>
        public VerticalAlignment VerticalButtonAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalButtonAlignmentProperty); }
            set { SetValue(VerticalButtonAlignmentProperty, value); }
        }
    }
}
