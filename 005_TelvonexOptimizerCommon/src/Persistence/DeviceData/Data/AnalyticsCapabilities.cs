/*
 * A flag set of analytics features. Each shift sets one bit, so LicensePlateInfo is 128.
 */
using System;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Data
{
	[Flags]
	public enum AnalyticsCapabilities
	{
		None = 0,
		Unknown = 1 << 0,
		ObjectShape = 1 << 1,
		ObjectTypes = 1 << 2,
		VehicleTypes = 1 << 3,
		VehicleColors = 1 << 4,
		ClothingColors = 1 << 5,
		Speed = 1 << 6,
		LicensePlateInfo = 1 << 7,
	}
}
