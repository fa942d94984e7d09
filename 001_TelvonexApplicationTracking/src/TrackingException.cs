/*
 * Wraps an exception a tracker has already logged, keeping the inner exception's message; tracker
 * methods rethrow it without logging it again.
 */
using System;

namespace Telvonex.ApplicationTracking
{
    [Serializable()]
    public class TrackingException : AggregateException
    {
        public TrackingException()
            : base()
        {
        }

        // For the sake of Application Insights logging
        public TrackingException(Exception inner) : base(inner.Message, inner)
        {            
        }
    }
}
