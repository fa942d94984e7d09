using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig
{
    /// <summary>
    /// Stores the AudioEdge configuration of the system. A global setting for all clients.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.Speaker.Common.AudioEdgeConfig")]
    internal class AudioEdgeConfiguration
    {
        /// <summary>
        /// Keep track of the revision of the data model.
        /// </summary>
        public static Version CurrentVersion { get; } = new Version(1, 0);

        /// <summary>
        /// Defines the revision of the stored data, used to detect stored format.
        /// </summary>
        [DataMember]
        public Version Version { get; private set; } = CurrentVersion;

        /// <summary>
        /// Gets or sets if the user already has seen the message about upgrading to AudioEdge.
        /// </summary>
        [DataMember]
        public bool ShownUpgradeToAudioEdgePrompt { get; set; }

        /// <summary>
        /// Gets the zones that is available in this system.
        /// </summary>
        [DataMember]
        public List<AudioEdgeZone> Zones { get; private set; } = new List<AudioEdgeZone>();

        /// <summary>
        /// Gets the camera relations
        /// The Key value is the camera Id the list contains all the zone Ids
        /// </summary>
        [DataMember]
        public Dictionary<string, List<string>> CameraRelations { get; private set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Gets or sets whether or not the system is in Legacy AudioEdge mode or self paging mode.
        /// </summary>
        [DataMember]
        public bool IsAudioEdgeMode { get; set; } = true;
    }
}
