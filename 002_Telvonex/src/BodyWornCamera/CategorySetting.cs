/*
 * Holds one category's retention period in days and its alarm flag, serialized through the
 * data-member properties and shown as a short text by ToString.
 */
using System.Runtime.Serialization;
using Telvonex.BodyWornCamera.Recording;

namespace Telvonex.BodyWornCamera
{
    [DataContract]
    public class CategorySetting
    {
        public CategorySetting(Category category, int retentionTimeDays, bool triggerAlarm)
        {
            Category = category;
            RetentionTimeDays = retentionTimeDays;
            TriggerAlarm = triggerAlarm;
        }

        [DataMember]
        public Category Category { get; set; }
        [DataMember]
        public int RetentionTimeDays { get; set; }
        [DataMember]
        public bool TriggerAlarm { get; set; }

        /// <summary>
        /// For a category named Patrol with 30 days and the alarm on, this gives "[Patrol] 30 days
        /// (Alarm: True)".
        /// </summary>
        public override string ToString()
        {
            return $"[{Category.Name}] {RetentionTimeDays} days (Alarm: {TriggerAlarm})";
        }
    }
}
