/*
 * Windows service host that runs one background worker thread, started by OnStart. The worker
 * samples the performance monitor, set up with the two service names, every second and calls the
 * OnTick hook about once a day. OnStop sets the abort event and waits up to 30 seconds for the
 * thread to end, and Dispose goes through OnStop too. OnDebug runs the same start and stop
 * sequence from a console.
 */
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace Telvonex.BodyWornCameraService.Service
{
    public class CoreService : ServiceBase
    {
        private readonly AutoResetEvent abortEvent = new AutoResetEvent(false);
        /// <summary>
        /// Created once in the constructor, and a Thread can be started only once, so each instance
        /// can run its worker only once.
        /// </summary>
        private readonly Thread monitorThread;
        private readonly PerformanceMonitor performanceMonitor = new PerformanceMonitor();
        private  static TimeSpan tickFrequency = TimeSpan.FromHours(24);
        /// <summary>
        /// Starts one full period minus one minute in the past. A service started at 10:00 gets a
        /// last tick of 10:01 the previous day, so the first tick comes just after 10:01.
        /// </summary>
        private DateTime lastTickTime = DateTime.Now - tickFrequency + TimeSpan.FromMinutes(1); // This means a tick will happen within 1 minute
        private IContainer components;

        public CoreService()
        {
            InitializeComponent();
            CanShutdown = true;
            CanHandlePowerEvent = true;

            monitorThread = new Thread(Main);
        }

        public void OnDebug()
        {
            OnStart(null);
            Console.WriteLine("Press any key to stop the services and end the process...");
            Console.ReadKey();
            Console.WriteLine("Stopping service");
            OnStop();
        }

        // https://msdn.microsoft.com/en-us/library/system.componentmodel.component.dispose(v=vs.110).aspx
        protected override void Dispose(bool disposing)
        {
            Log.Debug("Disposing core service");

            if (disposing && components != null)
            {
                OnStop();
                components.Dispose();

                abortEvent.Dispose();
                performanceMonitor.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnStart(string[] args)
        {
            Log.Info("Core service started");

            // Clears any leftover signal so that an earlier Set does not end the loop at once.
            abortEvent.Reset();

            // This will kick off the worker thread
            monitorThread.Start();
        }

        protected override void OnStop()
        {
            Log.Info("Core service stopping...");

            // Stop worker thread
            if (monitorThread.IsAlive)
            {
                abortEvent.Set();

                // The stop goes on after 30 seconds even if the worker has not exited; the timeout
                // is only tracked.
                if (!monitorThread.Join(TimeSpan.FromSeconds(30)))
                {
                    TrackerFactory.Instance.TrackError("Monitor Thread Stop Timeout");
                }
            }

            Log.Info("Core service stopped");
        }

        protected override void OnShutdown()
        {
            Log.Info("System is shutting down");

            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Log.Debug($"New power event: {powerStatus}");

            return base.OnPowerEvent(powerStatus);
        }

        // Hook for performing regular tasks, called approximately once a day
        protected virtual void OnTick()
        {
        }

        private void Main()
        {
            performanceMonitor.Init(new List<string>
            {
                "BodyWornCameraService",

                "BodyWornCameraManager"
            });

            // WaitOne returns true once the abort event is set, so the loop ends within about a
            // second of OnStop; the same wait paces the one-second sampling.
            while (!abortEvent.WaitOne(1000))
            {
                performanceMonitor.Measure();

                if (DateTime.Now - lastTickTime > tickFrequency)
                {
                    lastTickTime = DateTime.Now;
                    OnTick();
                }
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = BodyWornCamera.Constants.ServiceName;
        }
    }
}
