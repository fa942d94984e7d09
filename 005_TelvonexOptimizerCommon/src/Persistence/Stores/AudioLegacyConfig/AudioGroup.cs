using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// A group of speakers (and zones of speakers) with the cameras it is used with. Devices are
    /// stored by id and found again in the VMS configuration when loaded: a device that no longer
    /// exists comes back as null.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Zone))]
    public class AudioGroup
    {
        [DataMember]
        private Guid id;

        [DataMember]
        private List<Guid> speakerIds = new List<Guid>();

        [DataMember]
        private List<Guid> cameraIds = new List<Guid>();

        public FQID Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The object id of the group this one is part of; empty for a top-level group.
        /// </summary>
        [DataMember]
        public Guid Parent { get; set; }

        public List<FQID> SpeakerList { get; set; } = new List<FQID>();

        public List<FQID> CameraList { get; set; } = new List<FQID>();

        [DataMember]
        public List<Zone> ZoneList { get; set; } = new List<Zone>();

        [DataMember]
        public bool ShowInSidePanelList { get; set; }

        protected static FQID Find(Guid objectId, Guid kind) =>
            objectId == Guid.Empty ? null : Configuration.Instance.GetItem(objectId, kind)?.FQID;

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            id = Id?.ObjectId ?? Guid.Empty;
            speakerIds = (SpeakerList ?? new List<FQID>()).Where(s => s != null).Select(s => s.ObjectId).ToList();
            cameraIds = (CameraList ?? new List<FQID>()).Where(c => c != null).Select(c => c.ObjectId).ToList();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Id = id == Guid.Empty ? null : new FQID(EnvironmentManager.Instance.MasterSite?.ServerId, Parent, id, FolderType.UserDefined, Kind.Speaker);
            SpeakerList = (speakerIds ?? new List<Guid>()).Select(s => Find(s, Kind.Speaker)).ToList();
            CameraList = (cameraIds ?? new List<Guid>()).Select(c => Find(c, Kind.Camera)).ToList();
        }
    }
}
