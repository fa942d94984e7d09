using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class ErrorDto
    {
        /// <summary>
        /// Represents the error object.
        /// </summary>
        /// <param name="code">The HTTP status code.</param>
        /// <param name="errors">Contains detailed validation information for errors that can be handled in the service.</param>
        /// <param name="id">A unique id of the request on the server used for error tracing.</param>
        /// <param name="message">Automatically generated message based on messageKey and messageParams</param>
        /// <param name="messageKey">
        /// A key that identifies a certain parameterized error.
        /// </param>
        /// <param name="messageParams">The parameters of the error</param>
        [JsonConstructor]
        public ErrorDto(int code, List<DetailedErrorDto> errors, string id, string message, string messageKey, List<string> messageParams)
        {
            Code = code;
            Errors = errors;
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), "ID cannot be null or empty.");
            Message = message;
            MessageKey = messageKey;
            MessageParams = messageParams;
        }

        [JsonProperty("code")]
        public int Code { get; }

        [JsonProperty("errors")]
        public List<DetailedErrorDto> Errors { get; }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("message")]
        public string Message { get; }

        [JsonProperty("messageKey")]
        public string MessageKey { get; }

        [JsonProperty("messageParams")]
        public List<string> MessageParams { get; }
    }
}
