/*
 * Serializable exception offering an empty or message constructor plus the protected constructor
 * used when an instance is deserialized.
 */
using System;

namespace Telvonex.OptimizerCommon.Administration
{
    [System.Serializable]
    public class ConfigApiException : System.Exception
    {
        public ConfigApiException() { }
        public ConfigApiException(string message) : base(message) { }
        protected ConfigApiException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
