/*
 * Persists BodyWornUser items by id in the file named by Constants.UserDataFile.
 */
using Telvonex.BodyWornCamera.Persistance;

namespace Telvonex.BodyWornCamera.ItemStore
{
    public class BodyWornUserStore : ItemStore<BodyWornUser>
    {
        public BodyWornUserStore() : base(Constants.UserDataFile)
        {
        }
    }
}
