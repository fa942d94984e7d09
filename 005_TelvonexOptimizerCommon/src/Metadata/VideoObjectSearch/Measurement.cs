/*
 * Summarises a series of numbers as average, maximum and minimum, either computed from a list or
 * restored from stored values through the JSON constructor; stored under the names Average, Max
 * and Min.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [Localizable(false)]
    public class Measurement
    {
        /// <summary>
        /// Example: [2, 6] gives average 4, max 6, min 2. An empty list throws ArgumentException up
        /// front rather than leaving Average, Max or Min to fail.
        /// </summary>
        public Measurement(List<double> dataSerie)
        {
            if (dataSerie.Count == 0)
            {
                throw new ArgumentException("Parameter dataSerie empty");
            }

            Average = dataSerie.Average();
            Max = dataSerie.Max();
            Min = dataSerie.Min();
        }

        [JsonConstructor]
        public Measurement(double average, double max, double min)
        {
            Average = average;
            Max = max;
            Min = min;
        }

        [DataMember(Name = "Average")]
        public double Average { get; }

        [DataMember(Name = "Max")]
        public double Max { get; }

        [DataMember(Name = "Min")]
        public double Min { get; }
    }
}
