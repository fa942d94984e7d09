using System;

namespace Telvonex.OptimizerCommon.Persistence
{
    /// <summary>
    /// The exception that is thrown when trying to load an incompaitble version of a store.
    /// </summary>
    [Serializable]
    public class IncompatibleVersionException : Exception
    {
        public IncompatibleVersionException(string message = null) : base(message)
        {
        }
    }
}
