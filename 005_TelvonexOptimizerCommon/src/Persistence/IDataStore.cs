/*
 * Loads and saves a single value of type T as a whole.
 */
namespace Telvonex.OptimizerCommon.Persistence
{
    public interface IDataStore<T>
    {
        T Load();
        void Save(T data);
    }
}
