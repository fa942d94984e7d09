/*
 * Tracker that logs locally and also posts to Application Insights through a shared
 * TelemetryClient. Each event name gets the context prefix, and the event's properties are merged
 * with the context's properties before posting. TrackError reports an exception's type, message
 * and stack trace as properties, and it caps how many events one error name may post per process.
 * TrackException posts, flushes and always rethrows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telvonex.ApplicationTracking.Util;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{
    class Tracker : ITracker
    {
        /// <summary>
        /// Counts TrackError calls per unprefixed name across all Tracker instances in the process;
        /// the limit check at the end of TrackError reads it.
        /// </summary>
        static readonly ConcurrentDictionary<string, int> trackErrorEventCountMap = new ConcurrentDictionary<string, int>();

        // The client we use to actually post telemetry data
        private TelemetryClient tc;

        // Generic context info to be part of all telemetry
        private Context context;


        public Tracker(TelemetryClient telemetryClient, Context context)
        {
            this.tc = telemetryClient;
            
            if (context != null)
                this.context = context;
            else
                this.context = new Context();
        }

        public bool ThrowOnError { get; set; }

        public ITracker CopyMe()
        {
            // Unlike NullTracker, the copy gets its own Context, so properties set on it stay off
            // the original; the TelemetryClient is shared.
            return new Tracker(tc, context.CreateCopy()) { ThrowOnError = this.ThrowOnError };
        }

        public void SetProperty(string name, string value)
        {
            context.SetProperty(name, value);
        }

        #region Event Tracking

        public void TrackEvent(string name)
        {
            Log.Info(LogHelper.Prefix(name, context));
            InternalTrackEvent(name, null, null);
        }

        public void TrackEvent(string name, string propName, string propValue)
        {
            Log.Info(LogHelper.Prefix("{0} ({1}=\"{2}\")", context), name, propName, propValue);

            var props = new Dictionary<string, string>();
            props.Add(propName, propValue);
            InternalTrackEvent(name, props, null);
        }

        public void TrackEvent(string name, string metricName, double metricValue)
        {
            Log.Info(LogHelper.Prefix("{0} ({1}={2})", context), name, metricName, metricValue);

            var metrics = new Dictionary<string, double>();
            metrics.Add(metricName, metricValue);
            InternalTrackEvent(name, null, metrics);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            var dataStr = LogHelper.PropertiesAndMetricsToString(properties, metrics);
            Log.Info(LogHelper.Prefix("{0} ({1})", context), name, dataStr);

            InternalTrackEvent(name, properties, metrics);
        }

        #endregion

        #region Error Tracking

        // Lot of stuff to convert name and info to one string here but I think
        // it is needed in order to make the overloaded TrackError methods work.
        public void TrackError(string name, Exception ex = null, string info = null, params object[] infoArgs)
        {
            // An exception that already came out of a tracker is wrapped and rethrown again, not
            // logged or posted a second time.
            if (ex is TrackingException)
                throw new TrackingException(ex);

            var properties = new Dictionary<string, string>();
            // Every error event carries IsError=True, which sets it apart from ordinary events.
            properties.Add("IsError", true.ToString());

            string description = null;

            if (info != null)
            {
                try
                {
                    // Formats only when arguments are given. A format failure, or a null infoArgs
                    // array, falls back to the bare name and leaves ErrorInfo out.
                    info = infoArgs.Length == 0 ? info : string.Format(info, infoArgs);
                    properties.Add("ErrorInfo", info);
                    description = string.Format("{0} ({1})", name, info);
                }
                catch (Exception infoEx)
                {
                    Log.Error(LogHelper.Prefix("Failed to create error info", context), infoEx);
                    description = name;   
                }
            }
            else
            {
                description = name;
            }

            if (ex != null)
            {
                var aex = ex as AggregateException;
                // For an AggregateException with an inner exception, the inner exception's type
                // and message are reported, for example
                // AggregateException<System.TimeoutException>; the stack trace stays the outer
                // one.
                if (aex != null && aex.InnerException != null)
                {
                    properties.Add("ExceptionType", string.Format("AggregateException<{0}>", aex.InnerException.GetType()));
                    properties.Add("ExceptionMessage", aex.InnerException.Message);
                }
                else
                {
                    properties.Add("ExceptionType", ex.GetType().ToString());
                    properties.Add("ExceptionMessage", ex.Message);
                }

                properties.Add("ExceptionStackTrace", ex.StackTrace);
                Log.Error(LogHelper.Prefix(description, context), ex);
            }
            else
                Log.Error(LogHelper.Prefix(description, context));

            // Re-throw when the tracker is configured to do so
            if (ThrowOnError)
            {
                // Throwing here skips the post below: with ThrowOnError set, errors are only
                // logged and the counter is left unchanged.
                if (ex == null)
                    ex = new Exception(description);

                throw new TrackingException(ex);
            }

            // With the default limit of 100, calls 1 to 100 for one name post normally, call 101
            // posts a single "Error Tracking Limit Reached: " event, and every later call posts
            // nothing.
            var errorEventCounter = trackErrorEventCountMap.AddOrUpdate(name, 1, (k, v) => v + 1);
            if (errorEventCounter <= TrackerFactory.ErrorTrackingCountLimit)
                InternalTrackEvent(name, properties, null);
            else if (errorEventCounter - 1 == TrackerFactory.ErrorTrackingCountLimit)
                InternalTrackEvent("Error Tracking Limit Reached: " + name, properties, null);
        }

        #endregion

        #region Measurements

        public object StartMeasureOperation(string name)
        {
            // Returns the operation holder as an object. StopMeasureOperation stops it only if it
            // is an IOperationHolder<RequestTelemetry>, so the null from NullTracker is ignored.
            return tc.StartOperation<RequestTelemetry>(LogHelper.Prefix(name, context));
        }

        public void StopMeasureOperation(object measurementContext)
        {
            var operation = measurementContext as IOperationHolder<RequestTelemetry>;
            if (operation != null)
                tc.StopOperation(operation);
        }

        #endregion

        #region Exception/Crash tracking
        
        public void TrackException(Exception ex, string description = null, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (ex is TrackingException)
                throw new TrackingException(ex);

            if (string.IsNullOrEmpty(description))
            {
                Log.Error(LogHelper.Prefix("", context), ex);
            }
            else
            {
                Log.Error(LogHelper.Prefix(description, context), ex);

                if (properties == null)
                    properties = new Dictionary<string, string>();

                // When a dictionary was passed in, the description is added to that dictionary
                // itself, not to a copy.
                properties.Add("Description", description);
            }
            
            // Posts with the merged context properties, flushes the channel, then always throws
            // the wrapped exception.
            tc.TrackException(ex, CreateProperties(context, properties), metrics);
            tc.Flush();

            throw new TrackingException(ex);
        }

        #endregion
              

        #region Help functions

        private void InternalTrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            tc.TrackEvent(LogHelper.Prefix(name, context), CreateProperties(context, properties), metrics);
        }

        /// <summary>
        /// The context passed in is the instance field, which the constructor never leaves null.
        /// The result is therefore either the context properties merged with the given ones, or the
        /// context dictionary itself.
        /// </summary>
        private IDictionary<string,string> CreateProperties(Context context, IDictionary<string,string> properties)
        {
            if (context != null && properties != null)
                return context.Properties.ToArray().Union(properties).ToDictionary(k => k.Key, v => v.Value);
            else if (context == null && properties != null)
                return null;
            else if (context != null)
                return context.Properties;

            return properties;
        }

        #endregion
    }
}
