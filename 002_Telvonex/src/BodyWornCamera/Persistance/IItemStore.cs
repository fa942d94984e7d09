/*
 * Contract for keyed storage: SetItem adds or replaces an item, and FindItem looks one up by id.
 */
namespace Telvonex.BodyWornCamera.Persistance
{
    public interface IItemStore<T>
    {
        void SetItem(string id, T item);

        bool FindItem(string id, out T item);
    }
}
