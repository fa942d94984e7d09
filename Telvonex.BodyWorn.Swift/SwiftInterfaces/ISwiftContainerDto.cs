using System;

namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// A container: a recording with the user, camera and trigger it was made with, or the user or
    /// device the request manages. Trigger locations read "latitude longitude accuracy epochSeconds".
    /// </summary>
    public interface ISwiftContainerDto
    {
        string UserId { get; }
        string UserName { get; }
        bool IsActive { get; }
        string RecordingContainerId { get; }
        DateTime TriggerOnTime { get; }
        DateTime TriggerOffTime { get; }
        string BwcSerialNumber { get; }
        string BwcModel { get; }
        string ScuSerialNumber { get; }
        string Category { get; }
        string AssignedTo { get; }
        string Trigger { get; }
        string TriggerOn { get; }
        string TriggerOff { get; }
        string TriggerOnLocation { get; }
        string TriggerOffLocation { get; }
    }
}
