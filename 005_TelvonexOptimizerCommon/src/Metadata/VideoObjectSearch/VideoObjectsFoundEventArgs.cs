/*
 * Event data for video objects found by a search: the objects plus a cookie object stored as
 * given, with one constructor for a sequence and one for a single object.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public class VideoObjectsFoundEventArgs : EventArgs
    {        
        public VideoObjectsFoundEventArgs(IEnumerable<VideoObject> videoObjects, object cookie)
        {
            // The sequence is stored as passed, not copied, so a lazy query runs again each time
            // VideoObjects is enumerated.
            VideoObjects = videoObjects;
            Cookie = cookie;
        }

        public VideoObjectsFoundEventArgs(VideoObject videoObject, object cookie)
        {
            // Wraps the single object in a one-element list, so consumers always get a sequence.
            VideoObjects = new List<VideoObject> { videoObject };
            Cookie = cookie;
        }

        public IEnumerable<VideoObject> VideoObjects { get; }

        public object Cookie { get; }
    }
}
