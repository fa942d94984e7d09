/*
 * Lists trigger events and fires one. Both calls are synchronous.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Util.TriggerEvents
{
    public interface ITriggerEventService
    {
        IEnumerable<TriggerEvent> GetTriggerEvents();

        void TriggerEvent(TriggerEvent triggerEvent);
    }
}
