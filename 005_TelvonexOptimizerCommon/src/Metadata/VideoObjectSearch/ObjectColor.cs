/*
 * Says which part of a found object a color refers to.
 */
namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public enum ObjectColor
    {
        Any,
        Vehicle,
        ClothingUpper,
        ClothingLower,
    }
}
