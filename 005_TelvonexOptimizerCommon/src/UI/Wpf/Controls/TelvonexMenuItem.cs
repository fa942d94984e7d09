using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Telvonex.OptimizerCommon.UI.Wpf.AttachedProperties;
using IconsDictionary = Telvonex.OptimizerCommon.UI.Wpf.ResourceDictionaries.Icons;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class TelvonexMenuItem : MenuItem
    {
        public static readonly DependencyProperty BrandingProperty;
        public static readonly DependencyProperty IconPathProperty;
        public static readonly DependencyProperty IconProperty;

        static TelvonexMenuItem()
        {
            BrandingProperty = DependencyProperty.Register(
                nameof(Branding),
                typeof(Brandings),
                typeof(TelvonexMenuItem),
                new FrameworkPropertyMetadata { DefaultValue = Brandings.Blue });
            IconPathProperty = DependencyProperty.Register(
                nameof(IconPath),
                typeof(PathGeometry),
                typeof(TelvonexMenuItem),
                new FrameworkPropertyMetadata(new PathGeometry()));
            IconProperty = DependencyProperty.Register(
                nameof(Icon),
                typeof(Icons),
                typeof(TelvonexMenuItem),
                new FrameworkPropertyMetadata { DefaultValue = Icons.None, PropertyChangedCallback = OnIconChanged });

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelvonexMenuItem), new FrameworkPropertyMetadata(typeof(TelvonexMenuItem)));
        }

        /// <summary>
        /// Changes the background of hover and focus states
        /// </summary>
        public Brandings Branding
        {
            get { return (Brandings)GetValue(BrandingProperty); }
            set { SetValue(BrandingProperty, value); }
        }

        /// <summary>
        /// Path Icon that will be displayed if no path is set
        /// </summary>
        public Icons Icon
        {
            get { return (Icons)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Path to an Geometry of a graphic element that are used when Icon property is not set
        /// </summary>
        public PathGeometry IconPath
        {
            get { return (Icon != Icons.None) ? GetPathFromEnum(Icon) : (PathGeometry)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        /// <summary>
        /// Callback when Icon is changed
        /// </summary>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(IconPathProperty, GetPathFromEnum((Icons)e.NewValue));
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
