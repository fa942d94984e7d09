/*
 * Settable container that the JSON reader fills; afterwards the route writes the id from the path
 * over the matching property.
 */
using System;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    /// <summary>
    /// Container read from a request's JSON body; ids given in the path are set over it.
    /// </summary>
    public class SwiftContainerDto : ISwiftContainerDto
    {
        /// <summary>
        /// Set from the path on PUT users/{}, so a UserId in the body is overwritten.
        /// </summary>
        public string UserId { get; set; }
        public string UserName { get; set; }
        public bool IsActive { get; set; }
        public string RecordingContainerId { get; set; }
        /// <summary>
        /// Read as UTC because the serializer settings use DateTimeZoneHandling.Utc; when absent
        /// from the body it stays DateTime.MinValue.
        /// </summary>
        public DateTime TriggerOnTime { get; set; }
        public DateTime TriggerOffTime { get; set; }
        public string BwcSerialNumber { get; set; }
        public string BwcModel { get; set; }
        public string ScuSerialNumber { get; set; }
        public string Category { get; set; }
        public string AssignedTo { get; set; }
        public string Trigger { get; set; }
        public string TriggerOn { get; set; }
        public string TriggerOff { get; set; }
        public string TriggerOnLocation { get; set; }
        public string TriggerOffLocation { get; set; }
    }
}
