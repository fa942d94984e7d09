/*
 * Event data carrying the UTC time an image is wanted for and a settable Image for the reply.
 */
using System;
using System.Drawing;

namespace RecordingTransferDriver.DriverFramework
{
    public class NewImageNeededEventArgs : EventArgs
    {
        public NewImageNeededEventArgs(DateTime timestampUtc)
        {
            TimestampUtc = timestampUtc;
        }

        public Image Image { get; set; }
        public DateTime TimestampUtc { get; }
    }

}
