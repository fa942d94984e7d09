/*
 * Contract for managing body-worn camera sources as VMS hardware. It covers listing, adding,
 * updating, enabling and removing sources. It also finds the hardware item or camera behind a
 * source, or all three of its camera, microphone and metadata devices. The evidence lock service
 * uses GetDevices to collect device IDs, and the developer commands use listing, adding and
 * removal.
 */
using Telvonex.BodyWornCamera;
using System.Collections.Generic;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace Telvonex.BodyWornCameraService.Management
{
    internal interface IDriverManagement
    {
        Task<IEnumerable<SourceId>> GetSourcesAsync();
        Task RemoveAllHardwareAsync();
        Task AddSourceAsync(SourceId sourceId, string displayName, string groupName, bool enableState);
        Task UpdateSourceAsync(SourceId sourceId, string displayName, string groupName, bool enableState);
        Task RemoveSourceAsync(SourceId sourceId);

        Task<bool> IsSourceEnabledAsync(SourceId sourceId);

        Task SetEnableStateAsync(SourceId sourceId, bool enable);

        Task<Item> GetHardwareForSourceAsync(SourceId sourceId);

        Task<Item> GetCameraForSourceAsync(SourceId sourceId);

        void GetDevices(SourceId sourceId, out Camera camera, out Microphone microphone, out Metadata metadata);

        void GetCamera(SourceId sourceId, out Camera camera);
    }
}
