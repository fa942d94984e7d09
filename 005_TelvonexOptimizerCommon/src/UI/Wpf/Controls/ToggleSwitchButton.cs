/*
 * A ToggleButton with its own default style that adds SliderWidth and IsRunning properties for
 * that style. After a toggle it raises the routed event ManualToggleOn or ManualToggleOff. Both
 * come from OnToggle, which runs on clicks, so assigning IsChecked from code changes the state
 * without raising either.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class ToggleSwitchButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static ToggleSwitchButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ToggleSwitchButton),
                new FrameworkPropertyMetadata(typeof(ToggleSwitchButton)));
        }

        /// <summary>
        /// Registered without metadata, so it defaults to 0.0 and has no change callback; any
        /// effect comes from the style.
        /// </summary>
        public static readonly DependencyProperty SliderWidthProperty =
            DependencyProperty.Register("SliderWidth", typeof(double), typeof(ToggleSwitchButton));

        /// <summary>
        /// Defaults to false and is separate from IsChecked.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(ToggleSwitchButton));

        /// <summary>
        /// Bubbles, so a handler on any ancestor can react when the user turns a switch on.
        /// </summary>
        public static readonly RoutedEvent ManualToggleOnEvent =
            EventManager.RegisterRoutedEvent(
            "ManualToggleOn",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ToggleSwitchButton));

        public event RoutedEventHandler ManualToggleOn
        {
            add { AddHandler(ManualToggleOnEvent, value); }
            remove { RemoveHandler(ManualToggleOnEvent, value); }
        }

        public static readonly RoutedEvent ManualToggleOffEvent =
            EventManager.RegisterRoutedEvent(
            "ManualToggleOff",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ToggleSwitchButton));

        public event RoutedEventHandler ManualToggleOff
        {
            add { AddHandler(ManualToggleOffEvent, value); }
            remove { RemoveHandler(ManualToggleOffEvent, value); }
        }

        public double SliderWidth
        {
            get { return (double)GetValue(SliderWidthProperty); }
            set { SetValue(SliderWidthProperty, value); }
        }

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        protected override void OnToggle()
        {
            base.OnToggle();

            // Checked after base.OnToggle has updated IsChecked, so the event matches the new
            // state. A three-state button that moves to null raises neither event.
            if (IsChecked == true)
            {
                RaiseEvent(new RoutedEventArgs(ManualToggleOnEvent));
            }
            if (IsChecked == false)
            {
                RaiseEvent(new RoutedEventArgs(ManualToggleOffEvent));
            }
        }
    }
}
