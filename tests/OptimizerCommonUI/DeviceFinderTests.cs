using System;
using System.Collections.Generic;
using System.Threading;
using Telvonex.OptimizerCommon.Util;
using Telvonex.Tests.OptimizerCommon;
using Xunit;

namespace Telvonex.Tests.OptimizerCommonUI
{
    /// <summary>
    /// The device finders over the VMS stand-in's configuration. The site holds no hardware of the
    /// maker's models, so no device counts as the maker's: what shows is the progress over the site's
    /// recording servers and the cancellation.
    /// </summary>
    public class DeviceFinderTests
    {
        private class Steps : IProgress<double>
        {
            public List<double> Values { get; } = new List<double>();

            public void Report(double value) => Values.Add(value);
        }

        [Fact]
        public void DeviceFinder2ReportsProgressPerRecordingServerAndStopsWhenCancelled()
        {
            Vms.Login();
            var steps = new Steps();

            var devices = new DeviceFinder2(new DeviceFinder2Settings(new List<string> { "Camera" }, onlyCamera1: true)).FindAllAsync(CancellationToken.None, steps).Result;

            Assert.Empty(devices);
            Assert.Equal(new[] { 0d, 0.5, 1d }, steps.Values);
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.Throws<AggregateException>(() => new DeviceFinder2().FindAllAsync(cancelled.Token).Wait());
        }
    }
}
