/*
 * Mutable 2D coordinate stored as floats and serialized as X and Y. Rectangle and ImageMask use it
 * for normalized image positions, and ToString prints it to three decimals.
 */
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class Point
    {
        [JsonConstructor]
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        [DataMember(Name = "X")]
        public float X { get; set; }

        [DataMember(Name = "Y")]
        public float Y { get; set; }

        public override string ToString()
        {
            return string.Format("X: {0:0.000}, Y: {1:0.000}", X, Y);
        }
    }
}
