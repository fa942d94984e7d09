namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// Interface for object store implementations
    /// </summary>
    /// <typeparam name="T">Type of object that is to be stored</typeparam>
    internal interface IObjectStoreService<T>
    {
        /// <summary>
        /// Indicates if the object store exists.
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// Loads an object from the store. This object represents the data object that was stored.
        /// </summary>
        /// <returns>Loaded object if successfull, as determined by the store implementation. Use this to create a domain object.</returns>
        T Load();

        /// <summary>
        /// Save a data object to the store.
        /// </summary>
        /// <param name="dataObject">Object to save</param>
        /// <returns>True if object was successfully saved, false otherwise.</returns>
        bool Save(T dataObject);
    }
}
