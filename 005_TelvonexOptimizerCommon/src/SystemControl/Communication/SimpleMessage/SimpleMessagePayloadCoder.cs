#region Using directives

using Newtonsoft.Json;

#endregion

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage
{
    /// <summary>
    /// Handles encoding and decoding as JSON string
    /// </summary>
    /// <typeparam name="T">The data type of the payload</typeparam>
    internal class SimpleMessagePayloadCoder<T>
    {
        public string EncodePayload(T data)
        {
            return JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        public T DecodePayload(string payload)
        {
            return JsonConvert.DeserializeObject<T>(payload);
        }
    }
}
