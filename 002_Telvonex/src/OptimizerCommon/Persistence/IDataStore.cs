namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// Interface for saving data to and loading data object from a data store
    /// </summary>
    public interface IDataStore<T>
    {
        /// <summary>
        /// Load set of settings
        /// </summary>
        /// <returns>Setting object</returns>
        T Load();

        /// <summary>
        /// Save data object
        /// </summary>
        /// <param name="data">Data object</param>
        void Save(T data);
    }
}
