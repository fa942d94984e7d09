/*
 * Carries one analytics frame object with its device, a source string and the caller's cookie.
 * Unlike the other fields, Source can be reassigned after creation.
 */
using System;
using VideoOS.Platform;
using Telvonex.OptimizerCommon.Metadata.Analytics;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class VideoFrameObjectEventArgs : EventArgs
    {
        public VideoFrameObjectEventArgs(FrameObject frameObject, Item device, string source, object cookie)
        {
            FrameObject = frameObject;
            Device = device;
            Source = source;
            Cookie = cookie;
        }

        public FrameObject FrameObject { get; }
        public Item Device { get; }
        public string Source { get; set; }
        public object Cookie { get; }
    }
}
