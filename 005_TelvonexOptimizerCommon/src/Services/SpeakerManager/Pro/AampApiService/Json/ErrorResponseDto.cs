using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class ErrorResponseDto
    {
        /// <summary>
        /// Represents the error response with nested error object.
        /// </summary>
        /// <param name="error">The error object</param>
        [JsonConstructor]
        public ErrorResponseDto(ErrorDto error)
        {
            Error = error;
        }

        [JsonProperty("error")]
        public ErrorDto Error { get; }
    }
}
