// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Messaging
{
    public static class MessageId
    {
        public static class Control
        {
            public const string DriverCommand = "Control.DriverCommand";
            public const string DriverResponse = "Control.DriverResponse";
        }

        public static class Server
        {
            public const string NewEventIndication = "Server.NewEventIndication";
            public const string NewAlarmCommand = "Server.NewAlarmCommand";
        }

        public static class SmartClient
        {
            public const string SmartClientMessageCommand = "SmartClient.SmartClientMessageCommand";
            public const string SmartClientMessageButtonClickedIndication = "SmartClient.SmartClientMessageButtonClickedIndication";
            public const string SmartClientMessageRemovedIndication = "SmartClient.SmartClientMessageRemovedIndication";
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }
    }
}
