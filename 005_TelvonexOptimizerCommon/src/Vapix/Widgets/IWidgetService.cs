/*
 * Shows and closes widgets for a given context string, fetches a widget's preview as a WPF
 * BitmapImage, and lists widgets. Only ListAsync takes a cancellation token.
 */
using Telvonex.OptimizerCommon.Network;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
    public interface IWidgetService
    {
        Task ShowWidgetAsync(WidgetData widgetData, string context);
        Task CloseWidgetAsync(WidgetData widgetData, string context);
        Task<BitmapImage> GetWidgetPreviewAsync(WidgetData widgetData);
        Task<IEnumerable<WidgetData>> ListAsync(CancellationToken ct = default);
    }
}
