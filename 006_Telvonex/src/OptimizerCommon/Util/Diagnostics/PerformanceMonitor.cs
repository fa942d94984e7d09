/*
 * Logs system CPU, free memory and per-process CPU from Windows performance counters. Init creates
 * the counters only when logging is enabled, and Measure does nothing until then. Measure can be
 * called at any rate and writes a line based on elapsed time: hourly normally, and as often as
 * every 5 s while total CPU is above 75 %. Dispose releases all counters, and Init also calls it
 * on failure so that no partial set stays in use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Util.Diagnostics
{
    [Localizable(false)]
    internal class PerformanceMonitor : IDisposable
    {
        private readonly List<PerformanceCounter> applicationProcessorTimeCounters = new List<PerformanceCounter>();

        /// <summary>
        /// Total processor time above this percent counts as overloaded and is logged as a warning.
        /// </summary>
        private float criticalProcessorTimeLimit = 75F;
        private TimeSpan normalLogInterval = TimeSpan.FromMinutes(60);
        private TimeSpan criticalLogInterval = TimeSpan.FromSeconds(5);

        private PerformanceCounter processorTimePerformanceCounter;
        private PerformanceCounter availableMemoryKBPerformanceCounter;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first successful Measure after Init always logs.
        /// </summary>
        private DateTime lastMeasurement;

        public void Dispose()
        {
            processorTimePerformanceCounter?.Dispose();
            availableMemoryKBPerformanceCounter?.Dispose();
            foreach (var counter in applicationProcessorTimeCounters)
            {
                counter.Dispose();
            }
            applicationProcessorTimeCounters.Clear();
        }

        public void Init(List<string> applicationNames)
        {
            // With logging disabled, no counters are created, which leaves Measure a no-op.
            if (Log.Settings == null || !Log.Settings.IsEnable)
            {
                return;
            }

            try
            {
                // "Processor(_Total)\% Processor Time"
                processorTimePerformanceCounter = CreatePerformanceCounter("Processor", "% Processor Time", "_Total");

                // "Memory\Available kbytes"
                availableMemoryKBPerformanceCounter = CreatePerformanceCounter("Memory", "Available kbytes", string.Empty);

                // One counter per given name in the Process category. Any exception here abandons
                // every counter, not just the failing one.
                foreach (var applicationName in applicationNames)
                {
                    applicationProcessorTimeCounters.Add(CreatePerformanceCounter("Process", "% Processor Time", applicationName));
                }
            }
            catch (Exception x)
            {
                Log.Warn($"Failed to initiate system monitor. {x.Message}");
                // Dispose releases whatever was created so far. The fields are then nulled so that
                // Measure's null check treats monitoring as off.
                Dispose();
                processorTimePerformanceCounter = null;
                availableMemoryKBPerformanceCounter = null;
                applicationProcessorTimeCounters.Clear();
            }
        }

        public void Measure()
        {
            if (processorTimePerformanceCounter == null)
            {
                return;
            }

            try
            {
                var processorTimeInPercent = processorTimePerformanceCounter.NextValue(); // % Processor Time
                // Divides by 1000, not 1024; for example, 2,048,000 KB is reported as 2048 MB.
                var availableInMBytes = availableMemoryKBPerformanceCounter.NextValue() / 1000; // Available memory MBytes
                var elapsed = DateTime.Now - lastMeasurement;

                var isOverloaded = processorTimeInPercent > criticalProcessorTimeLimit;

                // Example: at 80 % CPU with 6 s since the last line, it logs. At 50 % CPU, it
                // waits until 60 minutes have passed.
                if (elapsed >= normalLogInterval || (isOverloaded && elapsed >= criticalLogInterval))
                {
                    lastMeasurement = DateTime.Now;
                    var message = $"ProcessorTime: {processorTimeInPercent:0} % " + (isOverloaded ? "[CPU overloaded]" : string.Empty);
                    message += " (";

                    foreach (var counter in applicationProcessorTimeCounters)
                    {
                        // Processes that are not running at this moment are left out of the
                        // message rather than making the read fail.
                        if (PerformanceCounterCategory.InstanceExists(counter.InstanceName, "Process"))
                        {
                            // A process counter can exceed 100 on multi-core machines, so it is
                            // divided by the core count. For example, 200 on 8 cores shows as 25
                            // %.
                            var normalized = counter.NextValue() / Environment.ProcessorCount;
                            message += $" {counter.InstanceName}: {normalized:0} %";
                        }
                    }
                    message += $" ) AvailableMemory: {availableInMBytes:0} MB";

                    if (isOverloaded)
                    {
                        Log.Warn(message);
                    }
                    else
                    {
                        Log.Debug(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Updating the timestamp on failure also restarts the interval for the next
                // successful line.
                lastMeasurement = DateTime.Now;
                Log.Error("Failed to log performance metrics", e);
            }
        }

        private PerformanceCounter CreatePerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            PerformanceCounter perfCounter;
            try
            {
                // Opened read-only. The three catch clauses below rethrow unchanged, so these
                // exceptions reach Init's handler.
                perfCounter = new PerformanceCounter(categoryName, counterName, instanceName, true);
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

            // Priming is skipped for instances that do not exist yet, since reading a missing
            // instance would throw.
            if (PerformanceCounterCategory.InstanceExists(instanceName, categoryName))
            {
                // The first reading of this counter will always be zero, we need to read it once to initialise internal state
                perfCounter.NextValue();
            }

            return perfCounter;
        }
    }
}
