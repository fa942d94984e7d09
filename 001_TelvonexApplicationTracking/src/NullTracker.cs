/*
 * Tracker that writes events and errors only to the local log and posts nothing; the factory hands
 * one out before Init and after process exit. Error handling matches Tracker: TrackError rethrows
 * only when ThrowOnError is set, and TrackException always rethrows as TrackingException.
 */
using System;
using System.Collections.Generic;
using Telvonex.ApplicationTracking.Util;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{
    class NullTracker : ITracker
    {
        public bool ThrowOnError { get; set; }

        private Context context;

        public NullTracker(Context context = null)
        {
            if (context != null)
                this.context = context;
            else
                this.context = new Context();
        }

        /// <summary>
        /// The copy shares this instance's Context object, so a property set through either tracker
        /// is seen by both.
        /// </summary>
        public ITracker CopyMe()
        {
            return new NullTracker(context) { ThrowOnError = this.ThrowOnError };
        }

        public void SetProperty(string name, string value)
        {
            context.SetProperty(name, value);
        }

        #region Event Tracking

        public void TrackEvent(string name)
        {
            Log.Info(LogHelper.Prefix(name, context));
        }

        public void TrackEvent(string name, string propName, string propValue)
        {
            // The context prefix is applied to the format string before the arguments are filled
            // in; with prefix Svc and arguments Click, Button, OK, the log line is Svc: Click
            // (Button="OK").
            Log.Info(LogHelper.Prefix("{0} ({1}=\"{2}\")", context), name, propName, propValue);
        }

        public void TrackEvent(string name, string metricName, double metricValue)
        {
            Log.Info(LogHelper.Prefix("{0} ({1}={2})", context), name, metricName, metricValue);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            var dataStr = LogHelper.PropertiesAndMetricsToString(properties, metrics);
            Log.Info(LogHelper.Prefix("{0} ({1})", context), name, dataStr);
        }

        #endregion

        #region Error Tracking

        // Lot of stuff to convert name and info to one string here but I think
        // it is needed in order to make the overloaded TrackError methods work.
        public void TrackError(string name, Exception ex = null, string info = null, params object[] infoArgs)
        {
            // An exception that already came out of a tracker is wrapped and rethrown again
            // without being logged a second time.
            if (ex is TrackingException)
                throw new TrackingException(ex);

            string description = null;

            if (info != null)
            {
                try
                {
                    // Formatting runs only when arguments are given, so braces in an info with no
                    // arguments pass through unchanged. For example, name Save with info "code
                    // {0}" and argument 7 gives "Save (code 7)". A bad format, or a null infoArgs
                    // array, lands in the catch and the description falls back to the name.
                    info = infoArgs.Length == 0 ? info : string.Format(info, infoArgs);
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
                Log.Error(LogHelper.Prefix(description, context), ex);
            else
                Log.Error(LogHelper.Prefix(description, context));

            // Re-throw when the tracker is configured to do so
            if (ThrowOnError)
            {
                // With no exception given, one is built from the description so the thrown
                // TrackingException still carries the message.
                if (ex == null)
                    ex = new Exception(description);

                throw new TrackingException(ex);
            }
        }

        #endregion

        #region Measurements

        public object StartMeasureOperation(string name)
        {
            // No operation is started; StopMeasureOperation accepts the null and does nothing.
            return null;
        }

        public void StopMeasureOperation(object measurementContext)
        {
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
            }

            // Thrown after logging in every case, so callers of TrackException never continue past
            // it.
            throw new TrackingException(ex);
        }

        #endregion
    }
}
