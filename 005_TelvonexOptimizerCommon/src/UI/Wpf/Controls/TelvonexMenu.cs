using System.Windows;
using System.Windows.Controls;

using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class TelvonexMenu : Menu
    {
        static TelvonexMenu()
        {
            BrandingProperty = DependencyProperty.Register(
                nameof(Branding),
                typeof(Brandings),
                typeof(TelvonexMenu),
                new FrameworkPropertyMetadata() { DefaultValue = Brandings.Blue });

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexMenu), new FrameworkPropertyMetadata(typeof(TelvonexMenu)));
        }

        public static readonly DependencyProperty BrandingProperty;

        /// <summary>
        /// Changes the background of hover and expanded state for top items on the TelvonexMenu
        /// </summary>
        public Brandings Branding
        {
            get { return (Brandings)GetValue(BrandingProperty); }
            set { SetValue(BrandingProperty, value); }
        }

        /// <summary>
        /// Creates and returns an TelvonexMenuItem when calling and item
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TelvonexMenuItem();
        }
    }
}
