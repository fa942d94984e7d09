/*
 * Event data for a content destination check; IsReady defaults to true.
 */
using System;

namespace Telvonex.BodyWornCameraService.Swift
{
    public class ContentDestinationCheckEventArgs : EventArgs
    {
        public string Message { get; set; }

        public bool IsReady { get; set; } = true;
    }
}
