/*
 * Adds three brush dependency properties to the icon toggle button. Styles can bind to them. It
 * also points WPF at a default style keyed to this type. The properties carry no logic and
 * register no default value, so each reads null until a style or a local value sets it.
 */
using System.Windows;
using System.Windows.Media;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class IconToggle : TelvonexToggleButton
    {
        public static readonly DependencyProperty
            PrimaryBrushProperty,
            PrimaryBrushCheckedProperty,
            HoverBackgroundBrushProperty;

        /// <summary>
        /// Runs once before any instance exists, so the readonly fields are assigned before the
        /// getters below read them.
        /// </summary>
        static IconToggle()
        {
            // Empty metadata gives a null default, so PrimaryBrush returns null, not a transparent
            // brush, until something sets it.
            PrimaryBrushProperty = DependencyProperty.Register(
                nameof(PrimaryBrush),
                typeof(Brush), typeof(IconToggle),
                new FrameworkPropertyMetadata());
            PrimaryBrushCheckedProperty = DependencyProperty.Register(
                nameof(PrimaryBrushChecked),
                typeof(Brush), typeof(IconToggle),
                new FrameworkPropertyMetadata());
            HoverBackgroundBrushProperty = DependencyProperty.Register(
                nameof(HoverBackgroundBrush),
                typeof(Brush), typeof(IconToggle),
                new FrameworkPropertyMetadata());

            // Without this, IconToggle would inherit TelvonexToggleButton's style key and pick up
            // that type's default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconToggle), new FrameworkPropertyMetadata(typeof(IconToggle)));
        }

        /// <summary>
        /// Color of the toggle on both unchecked and checked state
        /// </summary>
        public Brush PrimaryBrush
        {
            // The cast accepts null, so an unset brush comes out as null.
            get { return (Brush)GetValue(PrimaryBrushProperty); }
            set { SetValue(PrimaryBrushProperty, value); }
        }
        /// <summary>
        /// Primary Brush On Checked state
        /// </summary>
        public Brush PrimaryBrushChecked
        {
            get { return (Brush)GetValue(PrimaryBrushCheckedProperty); }
            set { SetValue(PrimaryBrushCheckedProperty, value); }
        }
        /// <summary>
        /// Background color on mouse hover and focus over the toggle
        /// </summary>
        public Brush HoverBackgroundBrush
        {
            get { return (Brush)GetValue(HoverBackgroundBrushProperty); }
            set { SetValue(HoverBackgroundBrushProperty, value); }
        }
    }
}
