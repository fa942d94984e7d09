/*
 * Carries one parsed simple event with its device and the caller's cookie. EventSearcher passes
 * all three into HandleSimpleEvent.
 */
using Telvonex.OptimizerCommon.Metadata.Events;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    public class SimpleEventDataEventArgs : System.EventArgs
    {
        public SimpleEventDataEventArgs(SimpleEvent simpleEvent, Item device, object cookie)
        {
            SimpleEvent = simpleEvent;
            Device = device;
            Cookie = cookie;
        }

        public SimpleEvent SimpleEvent { get; }

        public Item Device { get; }

        public object Cookie { get; }
    }
}
