/*
 * Holds values fixed at construction and exposed through getter-only properties: an id, a UTC
 * expiry, a channel number, a Pro audio target and a device driver.
 */
using System;
using Telvonex.OptimizerCommon.Network;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    internal class ProSpeakerReservation
    {
        public ProSpeakerReservation(Guid id, DateTime expiresUtc, int vmsSpeakerChannel, ProAudioTarget proAudioTarget, IDeviceDriver deviceDriver)
        {
            Id = id;
            ExpiresUtc = expiresUtc;
            VmsSpeakerChannel = vmsSpeakerChannel;
            // A null target or driver throws, so every instance holds both; the id, expiry and
            // channel are stored without checks.
            ProAudioTarget = proAudioTarget ?? throw new ArgumentNullException(nameof(proAudioTarget));
            DeviceDriver = deviceDriver ?? throw new ArgumentNullException(nameof(deviceDriver));
        }

        public Guid Id { get; }

        public DateTime ExpiresUtc { get; }

        public int VmsSpeakerChannel { get; }

        public ProAudioTarget ProAudioTarget { get; }

        public IDeviceDriver DeviceDriver { get; }
    }
}
