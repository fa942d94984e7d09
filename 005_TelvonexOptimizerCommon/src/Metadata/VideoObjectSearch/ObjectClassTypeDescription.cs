/*
 * Extension methods that map an object class value, plain or wrapped in SafeEnum, to a localized
 * display string from the resources. One switch covers the broad classes, such as human and
 * vehicle, and the vehicle subtypes, such as car and bus.
 */
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public static class ObjectClassTypeDescription
    {
        public static string AsDisplayString(this ObjectClassType type)
        {
            switch (type)
            {
                case ObjectClassType.Animal:
                    return Properties.Resources.ClassTypeAnimal;
                case ObjectClassType.Face:
                    return Properties.Resources.ClassTypeFace;
                case ObjectClassType.Human:
                    return Properties.Resources.ClassTypeHuman;
                case ObjectClassType.Vehicle:
                    return Properties.Resources.ClassTypeVehicle;
                case ObjectClassType.LicensePlate:
                    return Properties.Resources.ClassTypeLicensePlate;
                case ObjectClassType.Other:
                    return Properties.Resources.ClassTypeOther;
                case ObjectClassType.Unknown:
                    return Properties.Resources.VehicleTypeUnknown;
                case ObjectClassType.Bus:
                    return Properties.Resources.VehicleTypeBus;
                case ObjectClassType.Car:
                    return Properties.Resources.VehicleTypeCar;
                case ObjectClassType.Truck:
                    return Properties.Resources.VehicleTypeTruck;
                case ObjectClassType.Bike:
                    return Properties.Resources.VehicleTypeBike;
                default:
                    // Any value not listed falls back to its enum name, so a new enum member shows
                    // untranslated until a case is added here.
                    return type.ToString();
            }
        }

        public static string AsDisplayString(this SafeEnum<ObjectClassType> type)
        {
            // Delegates to the plain-enum overload, so both overloads return the same text.
            return ((ObjectClassType)type).AsDisplayString();
        }
    }
}
