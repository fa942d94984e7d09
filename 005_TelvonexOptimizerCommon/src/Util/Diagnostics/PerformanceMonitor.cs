/*
 * Logs machine CPU load, available memory and the CPU share of named processes, read from Windows
 * performance counters. Init creates the counters, and only does so when logging is enabled.
 * Measure is then called repeatedly and uses the time of the last log to decide whether to write a
 * line now. If Init fails, the total-processor counter stays null, so every later Measure call
 * does nothing. Dispose releases all counters.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telvonex.OptimizerCommon.Util.Diagnostics
{
    [System.ComponentModel.Localizable(false)]
    public class PerformanceMonitor : IDisposable
    {
        private PerformanceCounter processorTimePerformanceCounter;
        private PerformanceCounter availableMemoryKBPerformanceCounter;
        private readonly List<PerformanceCounter> applicationProcessorTimeCounters = new List<PerformanceCounter>();
        /// <summary>
        /// CPU percentage above which a reading counts as critical, so it is logged at the short
        /// interval and as a warning.
        /// </summary>
        private float criticalProcessorTimeLimit = 75;
        /// <summary>
        /// A non-critical reading is logged at most once per hour; a critical one at most once
        /// every five seconds.
        /// </summary>
        private TimeSpan normalLogInterval = TimeSpan.FromMinutes(60);
        private TimeSpan criticalLogInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Measure after a successful Init passes the
        /// interval check.
        /// </summary>
        private DateTime lastMeasurement;

        public void Init(List<string> applicationNames)
        {

            // With no enabled log settings, no counters are created and Measure has nothing to do.
            if (Log.Settings is null || !Log.Settings.IsEnable)
            {
                return;
            }

            try
            {
                // A failure here or in the loop below goes to the catch, which disposes whatever
                // was already created and resets the fields, so a partial setup does not remain.
                processorTimePerformanceCounter = CreatePerformanceCounter("Processor", "% Processor Time", "_Total");
                availableMemoryKBPerformanceCounter = CreatePerformanceCounter("Memory", "Available kbytes", string.Empty);

                foreach (string processName in applicationNames)
                {
                    // One counter per given process name, using that name as the instance in the
                    // Process category.
                    applicationProcessorTimeCounters.Add(CreatePerformanceCounter("Process", "% Processor Time", processName));
                }
            }
            catch (Exception ex)
            {
                // Handling that required performance counters are not in this machine

                Log.Warn("Failed to initiate system monitor. " + ex.Message);

                processorTimePerformanceCounter?.Dispose();
                availableMemoryKBPerformanceCounter?.Dispose();
                applicationProcessorTimeCounters.ForEach(counter => counter.Dispose());
                processorTimePerformanceCounter = null;
                availableMemoryKBPerformanceCounter = null;
                applicationProcessorTimeCounters.Clear();
            }
        }

        private PerformanceCounter CreatePerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            PerformanceCounter counter;
            try
            {
                // The final true opens the counter read-only.
                counter = new PerformanceCounter(categoryName, counterName, instanceName, true);
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (FormatException)
            {
                throw;
            }
            catch (InvalidOperationException)
            {
                throw;
            }

            // The priming read is skipped when the instance is not present, for example a process
            // that is not running yet; Measure checks again before each read.
            if (PerformanceCounterCategory.InstanceExists(instanceName, categoryName))
            {
                // First value is always zero, the purpose of this read is to cause the second value
                // to be more correct.
                counter.NextValue();
            }

            return counter;
        }

        public void Measure()
        {
            // Null when Init was not called, logging was disabled or Init failed.
            if (processorTimePerformanceCounter == null)
            {
                return;
            }

            try
            {
                float processorTime = processorTimePerformanceCounter.NextValue();
                // The counter reports kilobytes and is divided by 1000 for the logged MB figure.
                float availableMemory = availableMemoryKBPerformanceCounter.NextValue() / 1000;

                TimeSpan timeSinceLastMeasure = DateTime.Now - lastMeasurement;

                bool isCritical = processorTime > criticalProcessorTimeLimit;

                // Example: with CPU at 80 and 6 seconds since the last log, a warning line is
                // written; at 50 percent nothing is written until 60 minutes have passed.
                if (timeSinceLastMeasure >= normalLogInterval || (isCritical && timeSinceLastMeasure >= criticalLogInterval))
                {
                    // Set before the message is built, so the next interval is counted from this
                    // log.
                    lastMeasurement = DateTime.Now;

                    string timeMessage = $"ProcessorTime: {processorTime:0} % " + (isCritical ? "[CPU overloaded]" : string.Empty);

                    timeMessage += " (";

                    foreach (PerformanceCounter applicationCounter in applicationProcessorTimeCounters)
                    {
                        // Handling transitional state where process is not yet up and running

                        if (PerformanceCounterCategory.InstanceExists(
                            applicationCounter.InstanceName,
                            "Process"))
                        {
                            // The per-process counter adds up time across all cores and can exceed
                            // 100; dividing by the core count gives a share of the whole machine,
                            // e.g. 200 on 8 cores logs 25 %.
                            float appProcessorTime = applicationCounter.NextValue() / Environment.ProcessorCount;

                            timeMessage += $" {applicationCounter.InstanceName}: {appProcessorTime:0} %";
                        }
                    }

                    timeMessage += $" ) AvailableMemory: {availableMemory:0} MB";

                    if (isCritical)
                    {
                        Log.Warn(timeMessage);
                    }
                    else
                    {
                        Log.Debug(timeMessage);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Resetting the clock means the next successful log waits a full interval, counted
                // from this failure.
                lastMeasurement = DateTime.Now;
                Log.Error("Failed to log performance metrics", ex);
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // This code added to correctly implement the disposable pattern.

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    processorTimePerformanceCounter?.Dispose();
                    availableMemoryKBPerformanceCounter?.Dispose();

                    foreach (var counter in applicationProcessorTimeCounters)
                    {
                        counter.Dispose();
                    }

                    applicationProcessorTimeCounters.Clear();
                }

                disposedValue = true;
            }
        }

        #endregion IDisposable Support
    }
}
