/*
 * Carries one analytics object tree with its device, a source string and the caller's cookie.
 * Source is the only settable property.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics;
using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class VideoObjectTreeEventArgs : EventArgs
    {
        public VideoObjectTreeEventArgs(ObjectTree objectTree, Item device, string source, object cookie)
        {
            ObjectTree = objectTree;
            Device = device;
            Source = source;
            Cookie = cookie;
        }

        public ObjectTree ObjectTree { get; }
        public Item Device { get; }
        public string Source { get; set; }

        public object Cookie { get; }
    }
}
