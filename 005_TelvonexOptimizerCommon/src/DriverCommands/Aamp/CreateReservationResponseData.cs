/*
 * Reply to a reservation request that adds the reservation's Guid, a VMS speaker channel number
 * and an expiry time to the base status. The short constructor marks both codes OK and carries no
 * certificate. The JSON constructor restores all six values from a serialized reply.
 */
using System;
using System.Net;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class CreateReservationResponseData : BaseResponseData
    {
        public CreateReservationResponseData(Guid reservationId, int vmsSpeakerChannel, DateTime expiresUtc)
            : base(HttpStatusCode.OK, HttpStatusCode.OK)
        {
            ReservationId = reservationId;
            VmsSpeakerChannel = vmsSpeakerChannel;
            ExpiresUtc = expiresUtc;
        }

        [JsonConstructor]
        public CreateReservationResponseData(HttpStatusCode code,
                                             HttpStatusCode? aampCode,
                                             CertificateInfo certificateInfo,
                                             Guid reservationId,
                                             int vmsSpeakerChannel,
                                             DateTime expiresUtc)
            : base(code, aampCode, certificateInfo)
        {
            ReservationId = reservationId;
            VmsSpeakerChannel = vmsSpeakerChannel;
            ExpiresUtc = expiresUtc;
        }

        [JsonProperty("reservationId")]
        public Guid ReservationId { get; private set; }

        [JsonProperty("vmsSpeakerChannel")]
        public int VmsSpeakerChannel { get; private set; }

        /// <summary>
        /// The expiry travels under "expires" and is written and read as an ISO 8601 date string by
        /// Newtonsoft's IsoDateTimeConverter. Nothing here converts the value to UTC, so callers
        /// must supply a UTC time for the property name to hold.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("expires")]
        public DateTime ExpiresUtc { get; private set; }
    }
}
