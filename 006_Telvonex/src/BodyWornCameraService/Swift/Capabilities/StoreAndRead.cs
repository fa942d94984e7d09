/*
 * A set of boolean flags, one per store-and-read capability: bookmarks, audit trails for
 * recordings and devices, system ID, GNSS tracks and signed video.
 */
namespace Telvonex.BodyWornCameraService.Swift.Capabilities
{
    public class StoreAndRead
    {
        public bool StoreBookmarks { get; set; }

        public bool StoreAuditTrailRecording { get; set; }

        public bool StoreAuditTrailDevice { get; set; }

        public bool StoreReadSystemID { get; set; }

        public bool StoreGNSSTrackRecording { get; set; }

        public bool StoreGNSSTrackDevice { get; set; }

        public bool StoreSignedVideo { get; set; }
    }
}
