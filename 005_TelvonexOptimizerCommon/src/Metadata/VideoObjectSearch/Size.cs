/*
 * Internal pair of double values X and Y, serialized under those names, whose ToString prints both
 * to three decimals.
 */
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    internal class Size
    {
        [JsonConstructor]
        public Size(double x, double y)
        {
            X = x;
            Y = y;
        }

        [DataMember(Name = "X")]
        public double X { get; set; }

        [DataMember(Name = "Y")]
        public double Y { get; set; }

        public override string ToString()
        {
            return string.Format("X: {0:0.000}, Y: {1:0.000}", X, Y);
        }
    }
}
