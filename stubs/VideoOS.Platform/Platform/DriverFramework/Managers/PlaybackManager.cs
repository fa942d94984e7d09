// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;
using VideoOS.Platform.DriverFramework.Data;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>
    /// Playback (remote retrieval): the host creates a playback per device, moves it to a time,
    /// then reads and navigates until ReadData returns null, and destroys it.
    /// </summary>
    public abstract class PlaybackManager : ManagerBase
    {
        protected PlaybackManager(Container container) : base(container)
        {
        }

        /// <summary>How many devices the host may play back at once.</summary>
        public int MaxParallelDevices { get; set; } = 1;

        public abstract Guid Create(string deviceId);

        public abstract void Destroy(Guid playbackId);

        public abstract bool MoveTo(Guid playbackId, DateTime dateTime, MoveCriteria moveCriteria);

        public abstract bool Navigate(Guid playbackId, NavigateCriteria navigateCriteria);

        public abstract PlaybackReadResponse ReadData(Guid playbackId);

        public abstract ICollection<SequenceEntry> GetSequences(Guid playbackId, SequenceType sequenceType, DateTime dateTime, TimeSpan maxTimeBefore, int maxCountBefore, TimeSpan maxTimeAfter, int maxCountAfter);
    }
}
