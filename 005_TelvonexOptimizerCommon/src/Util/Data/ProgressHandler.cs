/*
 * Keeps only the most recent reported value, stored synchronously on the reporting thread.
 */
using System;

namespace Telvonex.OptimizerCommon.Util.Data
{
    public class ProgressHandler : IProgress<Double>
    {
        public Double Progress { get; private set; }
        public void Report(Double value)
        {
            Progress = value;
        }
    }
}
