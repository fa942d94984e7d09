/*
 * A context menu used as an information popup: InfoPopupService opens it on a left click at the
 * mouse pointer instead of on a right click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public class InfoPopup : ContextMenu
    {
        static InfoPopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoPopup), new FrameworkPropertyMetadata(typeof(InfoPopup)));
        }
    }
}
