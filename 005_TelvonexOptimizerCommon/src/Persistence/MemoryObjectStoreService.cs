/*
 * Holds one T in memory behind IObjectStoreService; nothing is persisted, and Save just swaps the
 * held reference and reports success.
 */
using System;

namespace Telvonex.OptimizerCommon.Persistence
{
    public class MemoryObjectStoreService<T> : IObjectStoreService<T>
    {
        private T dataObject;

        public bool Exists => dataObject != null;

        public T Load()
        {
            // On first load a default T is created, so Exists becomes true after any Load.
            if (dataObject == null)
            {
                dataObject = (T)Activator.CreateInstance(typeof(T));
            }

            return dataObject;
        }

        public bool Save(T dataObject)
        {
            this.dataObject = dataObject;
            return true;
        }
    }
}
