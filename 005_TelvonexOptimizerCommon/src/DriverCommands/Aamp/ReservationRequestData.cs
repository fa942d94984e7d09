/*
 * Reservation request payload holding a method string, the target ids and the reservation Guid.
 * All three are taken as given with no validation. The list reference passed in is stored as is,
 * so later changes to that list show up in the serialized request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class ReservationRequestData
    {
        [JsonConstructor]
        public ReservationRequestData(string method, List<string> targetIds, Guid reservationId)
        {
            Method = method;
            TargetIds = targetIds;
            ReservationId = reservationId;
        }

        [JsonProperty("method")]
        public string Method { get; private set; }

        [JsonProperty("targetIds")]
        public List<string> TargetIds { get; private set; }

        [JsonProperty("reservationId")]
        public Guid ReservationId { get; private set; }
    }

}
