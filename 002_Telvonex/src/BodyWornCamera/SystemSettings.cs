/*
 * System-wide settings that are saved: the alarm switch, the per-category retention list, stored
 * secret bytes, offload options and the system mode.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera
{
    [DataContract]
    public class SystemSettings
    {
        [DataMember]
        public bool DisableAlarms { get; set; }
        [DataMember]
        public List<CategorySetting> CategorySettings { get; set; }
        [DataMember]
        public byte[] EncSystemSecret { get; set; }
        [DataMember]
        public bool OffloadCorruptRecordings { get; set; }
        [DataMember]
        public int OffloadRetentionTimeDays { get; set; }
        /// <summary>
        /// A stored Unset is changed to UserCentric by SystemSettingsService's constructor.
        /// </summary>
        [DataMember]
        public SystemMode SystemMode { get; set; } = SystemMode.Unset;
        [DataMember]
        public string OffloadFolder { get; set; } = string.Empty;
    }
}
