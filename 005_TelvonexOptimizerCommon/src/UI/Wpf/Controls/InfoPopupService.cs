/*
 * An attached property that makes a left press on a FrameworkElement open that element's context
 * menu at the cursor, but only when the menu is an InfoPopup. Setting it true hooks a preview
 * handler and disables the normal context menu, and setting it false undoes both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public static class InfoPopupService
    {
        /// <summary>
        /// The callback fires only when the value actually changes, so setting false on a fresh
        /// element does nothing.
        /// </summary>
        public static readonly DependencyProperty OpenOnLeftClickProperty = DependencyProperty.RegisterAttached(
            "OpenOnLeftClick", typeof(bool), typeof(InfoPopupService), new PropertyMetadata(false, OnOpenOnLeftClickChanged));

        public static bool GetOpenOnLeftClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(OpenOnLeftClickProperty);
        }

        public static void SetOpenOnLeftClick(DependencyObject obj, bool value)
        {
            obj.SetValue(OpenOnLeftClickProperty, value);
        }

        private static void OnOpenOnLeftClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements are silently ignored.
            if (d is FrameworkElement element)
            {
                if ((bool)e.NewValue)
                {
                    element.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;

                    // Disable context menu otherwise it will cover the popup and intercept clicks for headers
                    ContextMenuService.SetIsEnabled(element, false);
                }
                else
                {
                    // Removal works because the same static method was added.
                    element.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;

                    ContextMenuService.SetIsEnabled(element, true);
                }
            }
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Any other menu type, or no menu, lets the click pass through untouched.
                if (element.ContextMenu is InfoPopup popup)
                {
                    popup.PlacementTarget = element;
                    // MousePoint opens the popup at the cursor rather than against the element's
                    // bounds.
                    popup.Placement = PlacementMode.MousePoint;
                    popup.IsOpen = true;
                    // Marking the press handled stops it reaching the element and its children.
                    e.Handled = true;
                }
            }
        }
    }
}
