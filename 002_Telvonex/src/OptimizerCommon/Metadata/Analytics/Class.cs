/*
 * Classification of an object: one candidate class plus a typed likelihood.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class Class
    {
        public ClassCandidate ClassCandidate { get; set; }

        public StringLikelihood<ObjectType> Type { get; set; }
    }
}
