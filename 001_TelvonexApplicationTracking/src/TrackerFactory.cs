/*
 * Process-wide entry point: Instance starts as a NullTracker, and Init replaces it with a Tracker.
 * The first Init builds one TelemetryClient from the shared configuration, optionally routes it
 * through a local relay, and hooks process exit. Later calls reuse that client and only swap in a
 * new Tracker with its own prefix and assembly properties. On exit, Instance falls back to a
 * NullTracker and pending data is flushed.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{ 
    public class TrackerFactory
    {
        static object initLock = new object();
        static ITracker tracker = new NullTracker(null);
        static TelemetryClient telemetryClient = null;
        static TelemetryProxy telemetryProxy = null;
        // The configuration Init builds the client from; Enabled and DeveloperMode act on it.
        static TelemetryConfiguration telemetryConfiguration = new TelemetryConfiguration();

        public static bool Enabled
        {
            get { return !telemetryConfiguration.DisableTelemetry; }
            set
            {
                telemetryConfiguration.DisableTelemetry = !value;
                Log.Info("Telemetry was {0}", value ? "enabled" : "disabled");
            }
        }

        public static bool? DeveloperMode
        {
            get { return telemetryConfiguration.TelemetryChannel.DeveloperMode; }
            set { telemetryConfiguration.TelemetryChannel.DeveloperMode = value; }
        }

        public static ITracker Instance
        {
            get
            {
                return tracker;
            }
        }

        /// <summary>
        /// Read by Tracker.TrackError: for each error name, this many events post normally, and one
        /// more reports that the limit was reached.
        /// </summary>
        public static int ErrorTrackingCountLimit { get; set; } = 100;

        public static void Init(TrackerConfiguration trackerConfiguration, string prefix = null, string userId = null, Assembly assemblyInfo = null, IWebProxy webProxy = null)
        {
            lock (initLock)
            {
                // The client we use to actually post telemetry data
                if (telemetryClient == null)
                {
                    telemetryConfiguration.ConnectionString = trackerConfiguration.ConnectionString;

                    // The proxy is set up only while the client is first created; a webProxy
                    // passed to later Init calls is not used.
                    if (webProxy != null)
                        SetupWebProxy(webProxy);

                    telemetryClient = new TelemetryClient(telemetryConfiguration);                   
                    
                    telemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
                    telemetryClient.Context.Device.OperatingSystem =  Environment.OSVersion.ToString();

                    if (userId != null)
                    {
                        telemetryClient.Context.User.Id = userId;
                        telemetryClient.Context.Cloud.RoleInstance = userId;
                    }

                    AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

                    Log.Debug("Created new TelemetryClient");
                }
                else
                {
                    // Later calls must match the first connection string and, if they give a user
                    // ID, the first user ID; otherwise they throw before Instance is touched.
                    if (trackerConfiguration.ConnectionString != telemetryClient.TelemetryConfiguration.ConnectionString)
                        throw new Exception("Using different connection strings in same process is not supported");
                    if (userId != null && userId != telemetryClient.Context.User.Id)
                        throw new Exception("Using multiple user IDs in same process is not supported");
                }

                // Every successful Init replaces Instance, so trackers handed out earlier keep
                // their old prefix and properties.
                tracker = new Tracker(telemetryClient, new Context(prefix, assemblyInfo));
                Log.Debug("Created new Tracker (" + prefix + ")");
            }
        }

        static void SetupWebProxy(IWebProxy webProxy)
        {
            try
            {
                telemetryProxy = new TelemetryProxy();
                telemetryProxy.WebProxy = webProxy;
                // The relay forwards to the channel's configured endpoint, and the channel is
                // pointed at the relay only after Start succeeds. If any step throws, the error is
                // logged and the channel keeps its own endpoint.
                telemetryProxy.DestinationUrl = telemetryConfiguration.TelemetryChannel.EndpointAddress;
                telemetryProxy.Start();

                telemetryConfiguration.TelemetryChannel.EndpointAddress = telemetryProxy.EndPoint;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to setup web proxy", ex);
            }
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // If app's closing down, it means we won't have to re-create
            tracker = new NullTracker(null);

            if (telemetryClient != null)
            {
                Log.Debug("Flushing telemetry data");
                telemetryClient.Flush();
                Thread.Sleep(1000); // We need to yield to allow the channel to send the data, flush is asynchronous
                telemetryClient = null;
            }

            // Stopped only after the flush above, since the channel may be sending through the
            // relay.
            if (telemetryProxy != null)
            {
                telemetryProxy.Stop();
                telemetryProxy = null;
            }
        }
    }
}
