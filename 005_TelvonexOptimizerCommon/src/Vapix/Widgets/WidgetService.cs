/*
 * Talks to an intercom display's widget API by posting JSON through the device driver. Each
 * endpoint is a command name appended to a fixed display path. Listing deserializes the reply and
 * drops the default home widget. Showing and closing post a request and discard the reply.
 * Previewing decodes a hex-encoded PNG into a frozen WPF bitmap. Every request goes through
 * SendRequestAsync, which turns not-found and driver failures into VapixRequestException. The only
 * state is the injected driver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Telvonex.OptimizerCommon.Network;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
    [Localizable(false)]
    public class WidgetService : IWidgetService
    {
        /// <summary>
        /// Command names follow the colon directly, for example
        /// vapix/intercom/axdisplay:GetWidgets.
        /// </summary>
        private const string AxDisplayPath = "vapix/intercom/axdisplay:";

        private const string DefaultHomeWidgetId = "default.Home";

        private const string EndpointWidgets = "GetWidgets";
        private const string EndpointShowWidget = "ShowWidget";
        private const string EndpointCloseWidget = "CloseWidget";
        private const string EndpointPreviewWidget = "PreviewWidget";

        private readonly IDeviceDriver deviceDriver;

        public WidgetService(IDeviceDriver deviceDriver) => this.deviceDriver = deviceDriver;

        public async Task<IEnumerable<WidgetData>> ListAsync(CancellationToken ct = default)
        {
            var intercomWidgets = new List<WidgetData>();
            var path = AxDisplayPath + EndpointWidgets;
            var response = await SendRequestAsync(path);
            // A null or empty reply gives an empty list rather than a deserialization error.
            if(!string.IsNullOrEmpty(response))
            {
                var widgets = JsonConvert.DeserializeObject<WidgetsResponse>(response!).Widgets;
                // The home widget is removed by exact id match, so only the other widgets are
                // returned.
                intercomWidgets.AddRange(widgets.Where(w => w.Id != DefaultHomeWidgetId).ToList());
            }
            return intercomWidgets;
        }

        public async Task ShowWidgetAsync(WidgetData widgetData, string context)
        {
            var path = AxDisplayPath + EndpointShowWidget;
            // The widget id and caller context are sent with the fixed extra arguments true and
            // 300000, and the reply is ignored.
            var payload = JsonConvert.SerializeObject(new ShowWidgetRequest(widgetData.Id, context, true, 300000));
            await SendRequestAsync(path, payload);
        }

        public async Task CloseWidgetAsync(WidgetData widgetData, string context)
        {
            var path = AxDisplayPath + EndpointCloseWidget;
            // WidgetData may be null here, in which case the id is sent as null.
            var payload = JsonConvert.SerializeObject(new CloseWidgetRequest(widgetData?.Id, context));
            await SendRequestAsync(path, payload);
        }

        public async Task<BitmapImage> GetWidgetPreviewAsync(WidgetData widgetData)
        {
            var path = AxDisplayPath + EndpointPreviewWidget;
            var payload = JsonConvert.SerializeObject(new PreviewWidgetRequest(widgetData.Id));
            var response = await SendRequestAsync(path, payload);
            var responseObject = string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<PreviewWidgetResponse>(response!);
            var file = responseObject?.ImageFile;
            // A null reply, a missing image file or any content type other than image/png all end
            // in NotSupportedException.
            if(file?.ContentType != "image/png")
            {
                throw new NotSupportedException("Unsupported image type");
            }
            using var stream = new MemoryStream(HexToBytes(file.Content));
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the bitmap keeps its pixels after
            // the using disposes the stream. Freeze lets other threads use the bitmap.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0aff" gives 0x0A, 0xFF. A trailing odd
        /// digit is ignored, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        private static byte[] HexToBytes(string hexString)
        {
            var byteLength = hexString.Length / 2;
            var byteArray = new byte[byteLength];
            for(var i = 0; i < byteLength; i++)
            {
                byteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return byteArray;
        }

        private async Task<string> SendRequestAsync(string path, string payload = "")
        {
            try
            {
                // Only NotFoundException and DeviceDriverException are wrapped, with the original
                // kept as the inner exception; any other exception propagates unchanged.
                return await deviceDriver.SendPostCommandAsync(path, payload);
            }
            catch(Exception ex) when(ex is NotFoundException or DeviceDriverException)
            {
                throw new VapixRequestException("Widget API request failed", ex);
            }
        }
    }

    /// <summary>
    /// Reply shape for GetWidgets; the widgets array is bound through the constructor.
    /// </summary>
    public class WidgetsResponse
    {
        [JsonConstructor]
        public WidgetsResponse(List<WidgetData> widgets) => Widgets = widgets;

        [JsonProperty("widgets")]
        public List<WidgetData> Widgets { get; }
    }
}
