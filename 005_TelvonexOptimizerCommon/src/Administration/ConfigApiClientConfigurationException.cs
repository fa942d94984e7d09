/*
 * Serializable exception with the usual constructors: none, a message, a message with an inner
 * exception, and the protected serialization constructor used when an instance is deserialized.
 */
using System;

namespace Telvonex.OptimizerCommon.Administration
{
    [System.Serializable]
    public class ConfigApiClientConfigurationException : System.Exception
    {
        public ConfigApiClientConfigurationException() { }
        public ConfigApiClientConfigurationException(string message) : base(message) { }
        public ConfigApiClientConfigurationException(string message, System.Exception innerException) : base(message, innerException) { }
        protected ConfigApiClientConfigurationException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
