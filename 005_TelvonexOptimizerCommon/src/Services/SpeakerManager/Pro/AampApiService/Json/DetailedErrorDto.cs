using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class DetailedErrorDto
    {
        private static readonly IEnumerable<string> ValidLocationTypes = new List<string> { "DATA_FIELD", "HEADER", "PARAMETER" };

        /// <summary>
        /// Represents the detailed error information.
        /// </summary>
        /// <param name="location">Based on the location type, location is either the header name, parameter name or JSON path to the data field causing error.</param>
        /// <param name="locationType">Represents the location type of the error.</param>
        /// <param name="message">The error message based on the reason and location of the error.</param>
        /// <param name="reason">Reason for the error.</param>
        [JsonConstructor]
        public DetailedErrorDto(string location, string locationType, string message, string reason)
        {
            Location = location;
            if (!ValidLocationTypes.Contains(locationType)) throw new System.ArgumentOutOfRangeException("Invalid location type: " + locationType);
            LocationType = locationType;
            Message = message;
            Reason = reason;
        }

        [JsonProperty("location")]
        public string Location { get; }

        [JsonProperty("locationType")]
        public string LocationType { get; }

        [JsonProperty("message")]
        public string Message { get; }

        [JsonProperty("reason")]
        public string Reason { get; }
    }
}
