/*
 * Declares an empty type in the PTZ metadata namespace.
 */
namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    public class UtcTime
    {
    }
}
