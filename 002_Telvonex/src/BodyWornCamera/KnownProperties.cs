/*
 * Collects fixed property-name strings in one place, so code that sets these names and code that
 * looks them up spell them the same way.
 */
namespace Telvonex.BodyWornCamera
{
    public class KnownProperties
    {
        public static string PropNameNotes => "Notes";
        public static string PropNameCategory => "Category";
        public static string PropNameTags => "Tags";
        public static string PropNameUserName => "UserName";
        public static string PropNameCameraName => "CameraName";
        public static string PropNameAssignedTo => "AssignedTo";
        /// <summary>
        /// The trigger names come in On/Off pairs for the trigger, its time and its location, next
        /// to the single Trigger name.
        /// </summary>
        public static string PropNameTrigger => "Trigger";
        public static string PropNameTriggerOnTime => "TriggerOnTime";
        public static string PropNameTriggerOffTime => "TriggerOffTime";
        public static string PropNameTriggerOn => "TriggerOn";
        public static string PropNameTriggerOff => "TriggerOff";
        public static string PropNameBwcModel => "BwcModel";
        public static string PropNameTriggerOnLocation => "TriggerOnLocation";
        public static string PropNameTriggerOffLocation => "TriggerOffLocation";
        public static string PropNameScuSerialNumber => "ScuSerialNumber";
        public static string PropNameBwcSerialNumber => "BwcSerialNumber";
    }
}
