/*
 * Extension methods that turn a color enum value, plain or wrapped in SafeEnum, into a localized
 * display name from the resource strings.
 */
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public static class KnownColorDescription
    {
        public static string AsDisplayString(this KnownColor type)
        {
            switch (type)
            {
                case KnownColor.Unknown:
                    return Properties.Resources.ColorUnknown;
                case KnownColor.White:
                    return Properties.Resources.ColorWhite;
                case KnownColor.Black:
                    return Properties.Resources.ColorBlack;
                case KnownColor.Gray:
                    return Properties.Resources.ColorGray;
                case KnownColor.Red:
                    return Properties.Resources.ColorRed;
                case KnownColor.Blue:
                    return Properties.Resources.ColorBlue;
                case KnownColor.Green:
                    return Properties.Resources.ColorGreen;
                case KnownColor.Yellow:
                    return Properties.Resources.ColorYellow;
                case KnownColor.Beige:
                    return Properties.Resources.ColorBeige;
                default:
                    // Values without a dedicated resource fall back to the enum member's name, or
                    // to its number if it has no name.
                    return type.ToString();
            }
        }

        public static string AsDisplayString(this SafeEnum<KnownColor> type)
        {
            // Converts the wrapper back to the plain enum and reuses the switch above, so both
            // overloads return the same text.
            return ((KnownColor)type).AsDisplayString();
        }
    }
}
