/*
 * Persists BodyWornDevice items by id in the file named by Constants.DeviceDataFile.
 */
using Telvonex.BodyWornCamera.Persistance;

namespace Telvonex.BodyWornCamera.ItemStore
{
    public class BodyWornDeviceStore : ItemStore<BodyWornDevice>
    {
        public BodyWornDeviceStore() : base(Constants.DeviceDataFile)
        {
        }
    }
}
