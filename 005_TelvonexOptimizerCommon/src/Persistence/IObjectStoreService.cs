/*
 * A store that reports whether its data exists, and whose Save returns a success flag.
 */
namespace Telvonex.OptimizerCommon.Persistence
{
    public interface IObjectStoreService<T>
    {
        bool Exists { get; }

        T Load();
        bool Save(T dataObject);
    }
}
