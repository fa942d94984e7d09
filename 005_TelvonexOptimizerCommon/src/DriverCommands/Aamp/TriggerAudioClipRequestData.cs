/*
 * Request to play audio clips under an existing reservation. The method field starts as "play" and
 * is not a constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class TriggerAudioClipRequestData
    {
        [JsonProperty("method")]
        public string Method { get; private set; } = "play";

        [JsonConstructor]
        public TriggerAudioClipRequestData(Guid reservationId, List<string> audioClipIds)
        {
            // This is also the JSON constructor, so both checks run on deserialization too. An
            // empty Guid, or a null or empty clip list, throws ArgumentException before the object
            // exists.
            if (reservationId == Guid.Empty) throw new ArgumentException("reservationId cannot be an empty Guid.", nameof(reservationId));
            ReservationId = reservationId;

            if (audioClipIds == null || audioClipIds.Any() == false) throw new ArgumentException("audioClipIds cannot be null or empty.", nameof(audioClipIds));
            AudioClipIds = audioClipIds;
        }

        [JsonProperty("reservationId")]
        public Guid ReservationId { get; private set; }

        [JsonProperty("audioClipIds")]
        public List<string> AudioClipIds { get; private set; }
    }
}
