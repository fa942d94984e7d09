using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;
using IconsDictionary = Telvonex.OptimizerCommon.UI.Wpf.ResourceDictionaries.Icons;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public enum ButtonVariant { Primary, Outlined, Transparent };
    public enum TabsVariant { General, Dashboard }

    public class TelvonexToggleButton : ToggleButton
    {
        public static readonly DependencyProperty VariantProperty;
        public static readonly DependencyProperty IconSizeProperty;
        public static readonly DependencyProperty IconPathProperty;
        public static readonly DependencyProperty IconCheckedPathProperty;
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty IconCheckedProperty;

        static TelvonexToggleButton()
        {
            VariantProperty = DependencyProperty.Register(
                nameof(Variant), typeof(ButtonVariant),
                typeof(TelvonexToggleButton), new FrameworkPropertyMetadata(ButtonVariant.Primary));
            IconSizeProperty = DependencyProperty.Register(
                nameof(IconSize), typeof(int),
                typeof(TelvonexToggleButton), new FrameworkPropertyMetadata(18));
            IconPathProperty = DependencyProperty.Register(
                nameof(IconPath),
                typeof(PathGeometry),
                typeof(TelvonexToggleButton),
                new FrameworkPropertyMetadata(new PathGeometry()));
            IconCheckedPathProperty = DependencyProperty.Register(
                nameof(IconCheckedPath),
                typeof(PathGeometry),
                typeof(TelvonexToggleButton),
                new FrameworkPropertyMetadata(new PathGeometry()));
            IconProperty = DependencyProperty.Register(
                nameof(Icon),
                typeof(Icons),
                typeof(TelvonexToggleButton),
                new FrameworkPropertyMetadata { DefaultValue = Icons.None, PropertyChangedCallback = OnIconChanged });
            IconCheckedProperty = DependencyProperty.Register(
                nameof(IconChecked),
                typeof(Icons),
                typeof(TelvonexToggleButton),
                new FrameworkPropertyMetadata { DefaultValue = Icons.None, PropertyChangedCallback = OnIconChanged });

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexToggleButton), new FrameworkPropertyMetadata(typeof(TelvonexToggleButton)));
        }

        /// <summary>
        /// Variant that will display primary, outlined or transparent styling of the one button
        /// </summary>
        public ButtonVariant Variant
        {
            get { return (ButtonVariant)GetValue(VariantProperty); }
            set { SetValue(VariantProperty, value); }
        }
        /// <summary>
        /// Icon that will be displayed of no path is set
        /// </summary>
        public Icons Icon
        {
            get { return (Icons)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        /// <summary>
        /// Icon that will be displayed of no path is set and the button is checked
        /// </summary>
        public Icons IconChecked
        {
            get { return (Icons)GetValue(IconCheckedProperty); }
            set { SetValue(IconCheckedProperty, value); }

        }
        /// <summary>
        /// Size of the icon
        /// </summary>
        public int IconSize
        {
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }
        /// <summary>
        /// Path to an Geometry of a graphic element that are used when Icon property is not set
        /// </summary>
        public PathGeometry IconPath
        {
            get { return (Icon != Icons.None) ? GetPathFromEnum(Icon): (PathGeometry)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }
        /// <summary>
        /// Path to an Geometry of a graphic element that are used when Icon property is not set, shown when the button is checked
        /// </summary>
        public PathGeometry IconCheckedPath
        {
            get { return (IconChecked != Icons.None) ? GetPathFromEnum(IconChecked) : (PathGeometry)GetValue(IconCheckedPathProperty); }
            set { SetValue(IconCheckedPathProperty, value); }
        }

        /// <summary>
        /// Callback when either Icon or IconChecked is changed
        /// </summary>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == IconProperty)
                d.SetValue(IconPathProperty, GetPathFromEnum((Icons)e.NewValue));
            else if (e.Property == IconCheckedProperty)
                d.SetValue(IconCheckedPathProperty, GetPathFromEnum((Icons)e.NewValue));
        }

        /// <summary>
        /// Matches the enum value to the resource key for path 
        /// </summary>
        private static PathGeometry GetPathFromEnum(Icons icon)
        {
            string key = $"{icon.ToString()}Path";

            // To My knowledge there is no way of getting the resource dictionaries from here without
            // looping through merged dictionaries. And that is more resource intensive than reopening the file

            IconsDictionary iconsDictionary = new IconsDictionary();
            iconsDictionary.InitializeComponent();

            if (iconsDictionary.Contains(key))
                return iconsDictionary[key] as PathGeometry ?? new PathGeometry();

            return new PathGeometry();
        }
    }
}
