using System;
using System.Collections.Generic;

namespace Telvonex.ApplicationTracking
{
    /// <summary>
    /// Interface for tracking usage of app, especially event occurrences.
    /// </summary>
    public interface ITracker
    {
        /// <summary>
        /// Enabled/disable rethrowing of exceptions given to TrackError calls. This is mainly intended for use
        /// internally by development teams when integration tests are run, to make sure exceptions are not swallowed
        /// after they have been logged by Application Insights.
        /// </summary>
        bool ThrowOnError { get; set; }

        /// <summary>
        /// Returns a tracker for separate use. Whether its properties are independent depends on
        /// the implementation: Tracker copies them, NullTracker shares them.
        /// </summary>
        ITracker CopyMe();

        /// <summary>
        /// Sets property for the context, which means the property will be attached to ALL telemetry data
        /// posted via this instance. A common usage of this method would be at a request in a service; a
        /// few properties are set from the headers, and then the Tracker is passed down so that all
        /// function calls will post properties that can be used to filter the results based on which 
        /// type of client that initiated the request. 
        /// </summary>
        /// <param name="name">Name of the property. DEPEND ON GOOD NAMING HYGIENE</param>
        /// <param name="value"></param>
        void SetProperty(string name, string value);

       void TrackEvent(string name);

        void TrackEvent(string name, string propName, string propValue);

        void TrackEvent(string name, string metricName, double metricValue);

        void TrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics);

        /// <summary>
        /// name is also the key for the per-name error limit, so names with variable parts make the
        /// limit count each variant separately.
        /// </summary>
        void TrackError(string name, Exception ex = null, string info = null, params object[] infoArgs);

        /// <summary>
        /// Returns an opaque handle for StopMeasureOperation; it may be null.
        /// </summary>
        object StartMeasureOperation(string name);

        void StopMeasureOperation(object measurementContext);

        /// <summary>
        /// Always throws a TrackingException after recording, so it is meant to be called last in a
        /// handler.
        /// </summary>
        void TrackException(Exception ex, string description = null, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null);
    }
}
